// Stand-in for the capture engine's extraction results (Kofax.Cascade.XDoc as 001 declares it):
// fields and locators with their alternatives, sub-fields and tables, held in memory. The engine's
// locators are not rebuilt: what they found comes from the input file (Loader.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Kofax.Cascade;
using Kofax.Cascade.XDoc;

namespace CaptureEngine
{
    public class XField : Element, CscXDocField
    {
        public string Name { get; set; }
        public double Confidence { get; set; }
        public bool ExtractionConfident { get; set; }
        public bool Valid { get; set; } = true;
        public string ErrorDescription { get; set; } = "";
        public bool Preserve { get; set; }
        public CscExtractionFieldType FieldType { get; set; } = CscExtractionFieldType.CscFieldTypeSimpleField;
        public CscXDocFieldAlternatives Alternatives { get; } = new XAlternatives();
        public CscXDocTable Table { get; set; }
        public CscXDocWords Words { get; } = new XWords();
    }

    /// <summary>
    /// Fields by position or name; a name the document lacks throws ArgumentException.
    /// </summary>
    public class XFields : CscXDocFields
    {
        readonly List<CscXDocField> fields = new List<CscXDocField>();

        public int Count { get { return fields.Count; } }
        public CscXDocField this[int index] { get { return fields[index]; } }
        public CscXDocField this[string name] { get { return get_ItemByName(name); } }
        public IndexedProperty<string, CscXDocField> ItemByName { get { return new Indexed<string, CscXDocField>(get_ItemByName); } }
        public IndexedProperty<string, bool> Exists { get { return new Indexed<string, bool>(get_Exists); } }

        public void Add(CscXDocField field)
        {
            fields.Add(field);
        }

        public CscXDocField get_ItemByName(string name)
        {
            CscXDocField field = fields.Find(f => f.Name == name);
            if (field == null)
                throw new ArgumentException("No field or locator named " + name);
            return field;
        }

        public bool get_Exists(string name)
        {
            return fields.Any(f => f.Name == name);
        }
    }

    public class XAlternative : Element, CscXDocFieldAlternative
    {
        public double Confidence { get; set; }
        public string StringTag { get; set; }
        public CscXDocWords Words { get; } = new XWords();
        public CscXDocSubFields SubFields { get; } = new XSubFields();
        public CscXDocTable Table { get; set; }
    }

    public class XAlternatives : CscXDocFieldAlternatives
    {
        readonly List<CscXDocFieldAlternative> alternatives = new List<CscXDocFieldAlternative>();

        public CscXDocFieldAlternative this[int index] { get { return alternatives[index]; } }
        public int Count { get { return alternatives.Count; } }

        public CscXDocFieldAlternative Create()
        {
            var alternative = new XAlternative();
            alternatives.Add(alternative);
            return alternative;
        }

        public void Remove(int index)
        {
            alternatives.RemoveAt(index);
        }
    }

    public class XSubField : Element, CscXDocSubField
    {
        public string Name { get; set; }
        public double Confidence { get; set; }
        public CscXDocWords Words { get; } = new XWords();
    }

    /// <summary>
    /// Sub-fields by position or name; a name the alternative lacks throws ArgumentException.
    /// </summary>
    public class XSubFields : CscXDocSubFields
    {
        readonly List<CscXDocSubField> subFields = new List<CscXDocSubField>();

        public int Count { get { return subFields.Count; } }
        public CscXDocSubField this[int index] { get { return subFields[index]; } }
        public IndexedProperty<string, CscXDocSubField> ItemByName { get { return new Indexed<string, CscXDocSubField>(get_ItemByName); } }
        public IndexedProperty<string, bool> Exists { get { return new Indexed<string, bool>(name => subFields.Any(s => s.Name == name)); } }

        public CscXDocSubField get_ItemByName(string name)
        {
            CscXDocSubField subField = subFields.Find(s => s.Name == name);
            if (subField == null)
                throw new ArgumentException("No sub-field named " + name);
            return subField;
        }

        public CscXDocSubField Create(string name)
        {
            var subField = new XSubField { Name = name };
            subFields.Add(subField);
            return subField;
        }

        public void Remove(int index)
        {
            subFields.RemoveAt(index);
        }
    }

    public class XColumn : CscXDocTableColumn
    {
        public string Name { get; set; }
    }

    public class XCell : Element, CscXDocTableCell
    {
        public string ErrorDescription { get; set; } = "";
        public bool Valid { get; set; } = true;
        public bool ExtractionConfident { get; set; }

        /// <summary>
        /// Appends the word's text after a blank and widens the cell's box to cover the word.
        /// </summary>
        public void AddWordData(CscXDocWord word)
        {
            var placed = new List<Element> { new Element { Left = word.Left, Top = word.Top, Width = word.Width, Height = word.Height, PageIndex = word.PageIndex } };
            if (PageIndex == word.PageIndex)
                placed.Add(this);
            Cover(placed);
            Text = string.IsNullOrEmpty(Text) ? word.Text : Text + " " + word.Text;
        }

        public void CopyTo(CscXDocTableCell target)
        {
            target.Text = Text;
            target.ErrorDescription = ErrorDescription;
            target.Valid = Valid;
            target.ExtractionConfident = ExtractionConfident;
            target.Left = Left;
            target.Top = Top;
            target.Width = Width;
            target.Height = Height;
            target.PageIndex = PageIndex;
        }
    }

    /// <summary>
    /// A row's cells, one a column, by column index or name; an unknown name throws
    /// ArgumentException.
    /// </summary>
    public class XRow : CscXDocTableRow, CscXDocTableCells
    {
        readonly IndexedList<CscXDocTableColumn> columns;

        public XRow(IndexedList<CscXDocTableColumn> columns)
        {
            this.columns = columns;
            for (int i = 0; i < columns.Count; i++)
                CellList.Add(new XCell());
        }

        public List<XCell> CellList { get; } = new List<XCell>();
        public CscXDocTableCells Cells { get { return this; } }
        public bool Valid { get; set; } = true;
        public string ErrorDescription { get; set; } = "";

        public CscXDocTableCell this[int columnIndex] { get { return CellList[columnIndex]; } }

        public CscXDocTableCell this[string columnName]
        {
            get
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i].Name == columnName)
                        return CellList[i];
                }
                throw new ArgumentException("No column named " + columnName);
            }
        }

        /// <summary>
        /// The first page that a cell of the row is placed on, or -1.
        /// </summary>
        public int StartPage
        {
            get { return CellList.Where(c => c.PageIndex >= 0).Select(c => c.PageIndex).DefaultIfEmpty(-1).Min(); }
        }

        public IndexedProperty<int, int> Left { get { return new Indexed<int, int>(page => BoxOn(page).Left); } }
        public IndexedProperty<int, int> Top { get { return new Indexed<int, int>(page => BoxOn(page).Top); } }
        public IndexedProperty<int, int> Width { get { return new Indexed<int, int>(page => BoxOn(page).Width); } }
        public IndexedProperty<int, int> Height { get { return new Indexed<int, int>(page => BoxOn(page).Height); } }

        /// <summary>
        /// The box around the row's cells on that page; all zero when none is there.
        /// </summary>
        public Element BoxOn(int page)
        {
            var box = new Element();
            box.Cover(CellList.Where(c => c.PageIndex == page));
            return box;
        }
    }

    public class XRows : CscXDocTableRows
    {
        readonly IndexedList<CscXDocTableColumn> columns;

        public XRows(IndexedList<CscXDocTableColumn> columns)
        {
            this.columns = columns;
        }

        public List<XRow> RowList { get; } = new List<XRow>();
        public int Count { get { return RowList.Count; } }
        public CscXDocTableRow this[int index] { get { return RowList[index]; } }

        public CscXDocTableRow Append()
        {
            var row = new XRow(columns);
            RowList.Add(row);
            return row;
        }

        public void Remove(int index)
        {
            RowList.RemoveAt(index);
        }
    }

    public class XTable : CscXDocTable
    {
        public XTable(IEnumerable<string> columnNames)
        {
            Columns = new Items<CscXDocTableColumn>(columnNames.Select(name => new XColumn { Name = name }));
            Rows = new XRows(Columns);
        }

        public CscXDocTableRows Rows { get; private set; }
        public IndexedList<CscXDocTableColumn> Columns { get; private set; }
        public bool Valid { get; set; } = true;
        public string ErrorDescription { get; set; } = "";

        IEnumerable<int> Pages
        {
            get { return ((XRows)Rows).RowList.SelectMany(row => row.CellList).Where(c => c.PageIndex >= 0).Select(c => c.PageIndex); }
        }

        public int StartPage { get { return Pages.DefaultIfEmpty(-1).Min(); } }
        public int EndPage { get { return Pages.DefaultIfEmpty(-1).Max(); } }

        /// <summary>
        /// The width of the box around the table's cells on that page.
        /// </summary>
        public int this[int pageIndex]
        {
            get
            {
                var box = new Element();
                box.Cover(((XRows)Rows).RowList.SelectMany(row => row.CellList).Where(c => c.PageIndex == pageIndex));
                return box.Width;
            }
        }
    }
}
