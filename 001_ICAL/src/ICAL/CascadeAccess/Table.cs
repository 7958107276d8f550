/*
 * Wraps an engine table and exposes row and cell operations by row index and by a cell identifier.
 * The identifier is either a column name (string) or a column index (int). Most cell methods
 * branch on that type and throw ArgumentException for anything else, but SetCellLocation and
 * SetCellTextContainer do nothing instead. Cell positions travel as BoundingBox values whose
 * bottom and right are top plus height and left plus width. Text moves in and out through
 * ITextContainer, and column validity is built from per-cell validity over all rows.
 */
using System;
using ICAL.ComponentAccess;

namespace ICAL.CascadeAccess
{
    public class Table : ITable
    {
        public Kofax.Cascade.XDoc.CscXDocTable CscXDocTable { get; set; }

        public int RowCount 
        {
            get
            {
                // Read live from the engine on each call, so the loops below re-read it on every
                // iteration.
                return CscXDocTable.Rows.Count;
            }
        }

        public int ColumnCount 
        {
            get
            {
                return CscXDocTable.Columns.Count;
            }
        }

        public string GetColumnName(int columnIndex)
        {
            return CscXDocTable.Columns[columnIndex].Name;
        }

        public void DeleteRow(int rowIndex)
        {
            // Only an empty table is rejected here. The row index itself is passed straight to the
            // engine's Remove.
            if (CscXDocTable.Rows.Count != 0)
            {
                CscXDocTable.Rows.Remove(rowIndex);
            }
            else
                throw new ArgumentException("Invalid row index");
        }

        public string GetCellText(object cellIdentifier, int rowIndex)
        {
            // A string picks the cell by column name and an int by column index, and the same
            // dispatch recurs in the cell methods below. A boxed short or long is not int and
            // takes the throwing branch.
            if (cellIdentifier is string)
            {
                string cellName = cellIdentifier as string;
                return CscXDocTable.Rows[rowIndex].Cells[cellName].Text;
            }
            else if (cellIdentifier is int)
            {
                int columnIndex = (Int32)cellIdentifier;
                return CscXDocTable.Rows[rowIndex].Cells[columnIndex].Text;
            }
            else
                throw new ArgumentException("Cell identifier must be of type string or int");
        }

        public void SetCellText(object cellIdentifier, int rowIndex, string cellValue)
        {
            if (cellIdentifier is string)
            {
                string cellName = cellIdentifier as string;
                CscXDocTable.Rows[rowIndex].Cells[cellName].Text = cellValue;
                return;
            }
            else if (cellIdentifier is int)
            {
                int columnIndex = (Int32)cellIdentifier;
                CscXDocTable.Rows[rowIndex].Cells[columnIndex].Text = cellValue;
                return;
            }
            else
                throw new ArgumentException("Cell identifier must be of type string or int");
        }

        public void SetCellErrorDescription(object cellIdentifier, int rowIndex, string value)
        {
            if (cellIdentifier is string)
            {
                string cellName = cellIdentifier as string;
                CscXDocTable.Rows[rowIndex].Cells[cellName].ErrorDescription = value;
                return;
            }
            else if (cellIdentifier is int)
            {
                int columnIndex = (Int32)cellIdentifier;
                CscXDocTable.Rows[rowIndex].Cells[columnIndex].ErrorDescription = value;
                return;
            }
            else
                throw new ArgumentException("Cell identifier must be of type string or int");
        }

        public string GetCellErrorDescription(object cellIdentifier, int rowIndex)
        {
            if (cellIdentifier is string)
            {
                string cellName = cellIdentifier as string;
                return CscXDocTable.Rows[rowIndex].Cells[cellName].ErrorDescription;
            }
            else if (cellIdentifier is int)
            {
                int columnIndex = (Int32)cellIdentifier;
                return CscXDocTable.Rows[rowIndex].Cells[columnIndex].ErrorDescription;
            }
            else
                throw new ArgumentException("Cell identifier must be of type string or int");
        }

        public bool Valid
        {
            get
            {
                return CscXDocTable.Valid;
            }
            set
            {
                CscXDocTable.Valid = value;
            }
        }

        public string TableErrorDescription
        {
            get
            {
                return CscXDocTable.ErrorDescription;
            }
            set
            {
                CscXDocTable.ErrorDescription = value;
            }
        }

        public bool IsRowValid(int rowIndex)
        {
            return CscXDocTable.Rows[rowIndex].Valid;
        }

        public void SetRowValid(int rowIndex, bool valid)
        {
            CscXDocTable.Rows[rowIndex].Valid = valid;
        }

        /// <summary>
        /// A column is valid when each of its cells is.
        /// </summary>
        public bool IsColumnValid(object columnIdentifier)
        {
            // Stops at the first invalid cell. A table with no rows reports every column valid.
            for (int i = 0; i < RowCount; i++)
            {
                if (!GetCellValidState(columnIdentifier, i))
                    return false;
            }
            return true;
        }

        public void SetColumnValid(object columnIdentifier, bool valid)
        {
            // Sets the same state on the column's cell in every row. The table's and the rows' own
            // Valid flags are not touched.
            for (int i = 0; i < RowCount; i++)
                SetCellValidState(columnIdentifier, i, valid);
        }

        public void RemoveAllRows()
        {
            // Always removes the first row until none remain, so the index used never points past
            // the shrinking end.
            while (CscXDocTable.Rows.Count > 0)
            {
                CscXDocTable.Rows.Remove(0);
            }
        }

        public void SetRowErrorDescription(int rowIndex, string value)
        {
            // Does nothing when no engine table is set. The other methods use CscXDocTable without
            // this check.
            if (CscXDocTable != null)
            {
                CscXDocTable.Rows[rowIndex].ErrorDescription = value;
            }
        }

        public string GetRowErrorDescription(int rowIndex)
        {
            return CscXDocTable.Rows[rowIndex].ErrorDescription;
        }

        /// <summary>
        /// Used by SetColumnValid for each row. A bad identifier throws on the first row before any
        /// cell changes, but with zero rows the column methods never call this and raise no error.
        /// </summary>
        public void SetCellValidState(object cellIdentifier, int rowIndex, bool value)
        {
            if (cellIdentifier is string)
            {
                string cellName = cellIdentifier as string;
                CscXDocTable.Rows[rowIndex].Cells[cellName].Valid = value;
                return;
            }
            else if (cellIdentifier is int)
            {
                int columnIndex = (Int32)cellIdentifier;
                CscXDocTable.Rows[rowIndex].Cells[columnIndex].Valid = value;
                return;
            }
            else
                throw new ArgumentException("Cell identifier must be of type string or int");
        }

        public bool GetCellValidState(object cellIdentifier, int rowIndex)
        {
            if (cellIdentifier is string)
            {
                string cellName = cellIdentifier as string;
                return CscXDocTable.Rows[rowIndex].Cells[cellName].Valid;
            }
            else if (cellIdentifier is int)
            {
                int columnIndex = (Int32)cellIdentifier;
                return CscXDocTable.Rows[rowIndex].Cells[columnIndex].Valid;
            }
            else
                throw new ArgumentException("Cell identifier must be of type string or int");
        }

        public int AddRow()
        {
            CscXDocTable.Rows.Append();
            // Returns the row count after appending, not a zero-based index: a table of 3 rows
            // returns 4.
            return CscXDocTable.Rows.Count;
        }

        public int GetRowPageNr(int rowIndex)
        {
            // Returns the row's StartPage, the same value GetRowLocation uses as the page index.
            return CscXDocTable.Rows[rowIndex].StartPage;
        }

        public BoundingBox GetRowLocation(int rowIndex)
        {
            Kofax.Cascade.XDoc.CscXDocTableRow tableRow = CscXDocTable.Rows[rowIndex];
            // Top, Left, Height and Width are indexed per page. Only the start page's values are
            // read, so a row covering several pages yields just its part on that page.
            var startPage = tableRow.StartPage;

            // With Top 100 and Height 20 on the start page, Bottom is 120. Right is Left plus
            // Width in the same way.
            BoundingBox boundingBox = new BoundingBox
            {
                PageIndex = startPage,
                Top = tableRow.Top[startPage],
                Left = tableRow.Left[startPage],
                Bottom = tableRow.Top[startPage] + tableRow.Height[startPage],
                Right = tableRow.Left[startPage] + tableRow.Width[startPage]
            };

            return boundingBox;
        }


        public T unwrap<T>()
        {
            return (T)(object)CscXDocTable;
        }

        public BoundingBox GetCellLocation(object cellIdentifier, int rowIndex)
        {
            if (cellIdentifier is string)
            {
                // Bottom and Right are derived as Top + Height and Left + Width, the inverse of
                // what SetCellLocation stores.
                BoundingBox boundingBox = new BoundingBox();
                string cellName = cellIdentifier as string;

                boundingBox.PageIndex = CscXDocTable.Rows[rowIndex].Cells[cellName].PageIndex;
                boundingBox.Top = CscXDocTable.Rows[rowIndex].Cells[cellName].Top;
                boundingBox.Left = CscXDocTable.Rows[rowIndex].Cells[cellName].Left;
                boundingBox.Bottom = CscXDocTable.Rows[rowIndex].Cells[cellName].Top + CscXDocTable.Rows[rowIndex].Cells[cellName].Height;
                boundingBox.Right = CscXDocTable.Rows[rowIndex].Cells[cellName].Left + CscXDocTable.Rows[rowIndex].Cells[cellName].Width;

                return boundingBox;
            }
            else if (cellIdentifier is int)
            {
                BoundingBox boundingBox = new BoundingBox();
                int columnIndex = (Int32)cellIdentifier;

                boundingBox.PageIndex = CscXDocTable.Rows[rowIndex].Cells[columnIndex].PageIndex;
                boundingBox.Top = CscXDocTable.Rows[rowIndex].Cells[columnIndex].Top;
                boundingBox.Left = CscXDocTable.Rows[rowIndex].Cells[columnIndex].Left;
                boundingBox.Bottom = CscXDocTable.Rows[rowIndex].Cells[columnIndex].Top + CscXDocTable.Rows[rowIndex].Cells[columnIndex].Height;
                boundingBox.Right = CscXDocTable.Rows[rowIndex].Cells[columnIndex].Left + CscXDocTable.Rows[rowIndex].Cells[columnIndex].Width;

                return boundingBox;
            }
            else
                throw new ArgumentException("Cell identifier must be of type string or int");
        }

        public void SetCellLocation(object cellIdentifier, int rowIndex, BoundingBox box)
        {
            // Height and width are stored as bottom minus top and right minus left, so a box read
            // by GetCellLocation writes back unchanged. An identifier that is neither string nor
            // int is ignored without an exception.
            if (cellIdentifier is string)
            {
                string cellName = cellIdentifier as string;
                CscXDocTable.Rows[rowIndex].Cells[cellName].PageIndex = box.PageIndex;
                CscXDocTable.Rows[rowIndex].Cells[cellName].Top = box.Top;
                CscXDocTable.Rows[rowIndex].Cells[cellName].Left = box.Left;
                CscXDocTable.Rows[rowIndex].Cells[cellName].Height = box.Bottom - box.Top;
                CscXDocTable.Rows[rowIndex].Cells[cellName].Width = box.Right - box.Left;
            }
            else if (cellIdentifier is int)
            {
                int columnIndex = (Int32)cellIdentifier;
                CscXDocTable.Rows[rowIndex].Cells[columnIndex].PageIndex = box.PageIndex;
                CscXDocTable.Rows[rowIndex].Cells[columnIndex].Top = box.Top;
                CscXDocTable.Rows[rowIndex].Cells[columnIndex].Left = box.Left;
                CscXDocTable.Rows[rowIndex].Cells[columnIndex].Height = box.Bottom - box.Top;
                CscXDocTable.Rows[rowIndex].Cells[columnIndex].Width = box.Right - box.Left;
            }
        }

        public ITextContainer GetCellTextContainer(object cellIdentifier, int rowIndex)
        {
            // The returned TextContainer holds only a copy of the cell's text and no reference to
            // the cell. Edits reach the table only through SetCellTextContainer.
            if (cellIdentifier is string)
            {
                string cellName = cellIdentifier as string;
                TextContainer textContainer = new TextContainer();
                textContainer.Text = CscXDocTable.Rows[rowIndex].Cells[cellName].Text;

                return textContainer;
            }
            else if (cellIdentifier is int)
            {
                TextContainer textContainer = new TextContainer();
                int columnIndex = (Int32)cellIdentifier;
                textContainer.Text = CscXDocTable.Rows[rowIndex].Cells[columnIndex].Text;

                return textContainer;
            }
            else
                throw new ArgumentException("Cell identifier must be of type string or int", "cellIdentifier");
        }

        public void SetCellTextContainer(object cellIdentifier, int rowIndex, ITextContainer textContainer)
        {
            // Stays null for an identifier that is neither string nor int, and the method then
            // does nothing.
            Kofax.Cascade.XDoc.CscXDocTableCell cscTableCell = null;

            if (cellIdentifier is string)
            {
                string cellName = cellIdentifier as string;
                cscTableCell = CscXDocTable.Rows[rowIndex].Cells[cellName];
            }
            else if (cellIdentifier is int)
            {
                int columnIndex = (Int32)cellIdentifier;
                cscTableCell = CscXDocTable.Rows[rowIndex].Cells[columnIndex];
            }

            if (cscTableCell != null)
            {
                // Word-carrying containers such as TextBlock and TextLine are checked first, and
                // each of their words is added to the cell. A TableCell copies its whole engine
                // cell onto this one. Anything else sets only the text.
                if (textContainer is IWordsContainer)
                {
                    // For TextBlock and TextLine this is the live engine word list of the wrapped
                    // block or line.
                    var words = (textContainer as IWordsContainer).Words;

                    for (int i = 0; i < words.Count; i++)
                        cscTableCell.AddWordData(words[i]);
                }
                else if (textContainer is TableCell)
                {
                    var tableCell = textContainer as TableCell;
                    tableCell.CscXDocTableCell.CopyTo(cscTableCell);
                }
                else
                {
                    cscTableCell.Text = textContainer.Text;
                }

                // Whichever branch ran, the cell's text is finally forced to equal the container's
                // Text.
                if (cscTableCell.Text != textContainer.Text)
                    cscTableCell.Text = textContainer.Text;
            }
        }


    }
}
