/*
 * Adapts one engine table cell to ITextContainer, reading and writing its text directly. Each edit
 * method replaces the whole text with the result of the matching TextContainer helper.
 * SetCellTextContainer copies the entire engine cell when handed one of these.
 */
using ICAL.ComponentAccess;

namespace ICAL.CascadeAccess
{
    public class TableCell : ITextContainer
    {
        public Kofax.Cascade.XDoc.CscXDocTableCell CscXDocTableCell { get; set; }

        /// <summary>
        /// This is fixed at -1 for every cell; no line count is computed.
        /// </summary>
        public int LineCount => -1;

        public string Text
        {
            get
            {
                return CscXDocTableCell.Text;
            }
            set
            {
                CscXDocTableCell.Text = value;
            }
        }

        public void Insert(int startIndex, string value)
        {
            CscXDocTableCell.Text = TextContainer.Insert(CscXDocTableCell.Text, startIndex, value);
        }

        public void Remove(int startIndex, int length)
        {
            CscXDocTableCell.Text = TextContainer.Remove(CscXDocTableCell.Text, startIndex, length);
        }

        public void Substitute(int startIndex, int length, string value)
        {
            CscXDocTableCell.Text = TextContainer.Substitute(CscXDocTableCell.Text, startIndex, length, value);
        }

        public T unwrap<T>()
        {
            return (T)(object)CscXDocTableCell;
        }
    }
}
