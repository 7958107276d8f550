/*
 * Wraps a list of line item rows so callers can count, index and enumerate them, with each member
 * passing straight through to the Rows list.
 */
using System.Collections;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Data
{
    public class LineItemsTable : IEnumerable<LineItemsTableRow>
    {
        /// <summary>
        /// Replacing this list changes what every other member sees.
        /// </summary>
        public List<LineItemsTableRow> Rows { get; set; }

        public int Count
        {
            get { return Rows.Count; }
        }

        public LineItemsTableRow this[int index]
        {
            get { return Rows[index]; }
            // An index outside 0 to Count - 1 throws ArgumentOutOfRangeException from the list.
            set { Rows[index] = value; }
        }

        public LineItemsTable()
        {
            // Starts empty, so Count is 0 until rows are added.
            Rows = new List<LineItemsTableRow>();
        }
        
        public IEnumerator<LineItemsTableRow> GetEnumerator()
        {
            return ((IEnumerable<LineItemsTableRow>)Rows).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<LineItemsTableRow>)Rows).GetEnumerator();
        }
    }
}
