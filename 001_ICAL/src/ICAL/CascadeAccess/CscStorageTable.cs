using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using ICAL.ComponentAccess;
using ICAL.CascadeAccess.StorageTableDto;
using Kofax.Cascade.XDoc;

namespace ICAL.CascadeAccess
{
    /// <summary>
    /// A table kept in one stored value of the document as the JSON of StorageTableDto. Rows are
    /// read when the value is assigned; rows written through the indexer reach it on Commit.
    /// </summary>
    public class CscStorageTable : IStorageTable
    {
        static readonly DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(StorageTable));
        CscXValue xValue;
        StorageTable table;

        public CscXValue XValue
        {
            get
            {
                return xValue;
            }
            set
            {
                xValue = value;
                table = string.IsNullOrEmpty(value.Value)
                    ? new StorageTable()
                    : (StorageTable)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(value.Value)));
            }
        }

        public int RowCount
        {
            get { return table.Rows.Count; }
        }

        /// <summary>
        /// Reading past the last row gives null; writing past it adds empty rows up to the one
        /// written, so rows can be appended at RowCount.
        /// </summary>
        public string[] this[int row]
        {
            get
            {
                return row < RowCount ? table.Rows[row].Cells.Select(cell => cell.Text).ToArray() : null;
            }
            set
            {
                while (RowCount <= row)
                    table.Rows.Add(new Row { Cells = new List<Cell>() });
                table.Rows[row].Cells = value.Select(text => new Cell { Text = text }).ToList();
            }
        }

        public void Commit()
        {
            var stream = new MemoryStream();
            serializer.WriteObject(stream, table);
            xValue.Value = Encoding.UTF8.GetString(stream.ToArray());
        }

        public void Clear()
        {
            table.Rows.Clear();
        }
    }
}
