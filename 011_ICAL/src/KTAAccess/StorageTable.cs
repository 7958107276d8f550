/*
 * Keeps a table as rows of string cells parsed from text, with rows separated by newlines and
 * cells by tabs. Callers read and replace rows by index and then call Commit, which joins the rows
 * the same way and saves the text as an extension named "XValue." plus the table name.
 */
using ICAL.ComponentAccess;
using System;
using System.Collections.Generic;
using System.Text;
using TotalAgility.Sdk;

namespace ICAL.KTAAccess
{
    public class StorageTable : IStorageTable
    {
        public StorageTable(string xValue, string sessionId, string documentId, string name, CaptureDocumentService documentService)
        {
            this.xValue = xValue;
            this.sessionId = sessionId;
            this.documentId = documentId;
            this.name = name;
            this.documentService = documentService;
            IntializeFromXValue();
        }
        public string XValue
        {
            get { return xValue; }
            // Assigning new text reparses it, which discards any rows changed since the last
            // parse.
            set
            {
                xValue = value;
                IntializeFromXValue();
            }
        }

        /// <summary>
        /// Null or empty text gives zero rows. "a\tb\nc" gives [a,b] and [c], and a trailing
        /// newline adds a final row holding one empty cell.
        /// </summary>
        private void IntializeFromXValue()
        {
            rows.Clear();
            if (this.xValue != null && this.xValue.Length > 0)
            {
                var xValueRows = this.xValue.Split('\n');
                foreach (var xValueRow in xValueRows)
                {
                    var values = xValueRow.Split('\t');
                    rows.Add(values);
                }
            }
        }
        public string[] this[int row]
        {
            get
            {
                // Reading past the last row returns null rather than throwing.
                if (row >= rows.Count)
                {
                    return null;
                }
                return rows[row];
            }
            set
            {
                if (row < rows.Count)
                {
                    rows[row] = value;
                }
                else
                {
                    // Writing past the end pads with empty rows first. With 2 rows, setting row 4
                    // adds empty rows 2 and 3 and then the value as row 4.
                    for (var i = rows.Count; i < row; ++i)
                    {
                        rows.Add(new string[0]);
                    }
                    rows.Add(value);
                }
            }
        }
        public int RowCount
        {
            get { return rows.Count; }
        }
        public void Clear()
        {
            rows.Clear();
        }
        /// <summary>
        /// Tabs inside cells become spaces so they are not read back as cell boundaries. After
        /// Clear, this saves an empty string. The stored xValue text is not updated here.
        /// </summary>
        public void Commit()
        {
            var xValueBuilder = new StringBuilder();
            for (var i = 0; i < rows.Count; ++i)
            {
                if (i > 0)
                {
                    xValueBuilder.Append("\n");
                }
                var values = rows[i];
                for (var j = 0; j < values.Length; ++j)
                {
                    if (j > 0)
                    {
                        xValueBuilder.Append('\t');
                    }
                    var value = values[j].Replace('\t', ' ');
                    xValueBuilder.Append(value);
                }
            }
            this.documentService.SaveTextExtension(this.sessionId, null, this.documentId, "XValue." + this.name, xValueBuilder.ToString());
        }

        private string xValue;
        private string sessionId;
        private string documentId;
        private string name;
        private CaptureDocumentService documentService;
        private List<string[]> rows = new List<string[]>();
    }
}
