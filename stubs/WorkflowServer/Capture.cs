// Stand-in for the workflow server SDK's capture model (documents, fields, field properties,
// tables, pages, words, alternatives, source files): the server can't be had here. Only the
// members that part 011 calls; TotalAgility.Sdk.CaptureDocumentService fills them from the
// in-memory store (ServerStore.cs).
using System.Collections.Generic;
using System.Drawing;

namespace Agility.Sdk.Model.Capture
{
    /// <summary>A document as GetDocument returns it: a copy, not changed by later updates.</summary>
    public class Document
    {
        public string FileName { get; set; }
        public DocumentTypeSummary DocumentType { get; set; }
        public RuntimeFieldDataCollection Fields { get; set; }
        public PageCollection Pages { get; set; }
    }

    public class DocumentTypeSummary
    {
        public DocumentTypeIdentity Identity { get; set; }
    }

    public class DocumentTypeIdentity
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class RuntimeFieldData
    {
        public string Name { get; set; }
        public bool Valid { get; set; }
    }

    public class RuntimeFieldDataCollection : List<RuntimeFieldData> { }

    /// <summary>A field's new value for UpdateDocumentFieldValue.</summary>
    public class RuntimeField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Names a field, or with TableRow and TableColumn (zero-based) a cell of a table field; -1
    /// in both names the field itself. A field's id is its name.
    /// </summary>
    public class RuntimeFieldIdentity
    {
        public RuntimeFieldIdentity()
        {
            TableRow = -1;
            TableColumn = -1;
        }

        public RuntimeFieldIdentity(string name, int tableRow, int tableColumn)
        {
            Name = name;
            TableRow = tableRow;
            TableColumn = tableColumn;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public int TableRow { get; set; }
        public int TableColumn { get; set; }
    }

    public class RuntimeFieldIdentityCollection : List<RuntimeFieldIdentity> { }

    /// <summary>Names the field whose alternatives GetDocumentFieldAlternatives2 returns.</summary>
    public class FieldIdentity : RuntimeFieldIdentity
    {
        public FieldIdentity(string name, int tableRow, int tableColumn) : base(name, tableRow, tableColumn) { }
    }

    /// <summary>
    /// A property of a field, cell or page by name: Value, Valid, ErrorDescription, Left, Top,
    /// Width, Height, PageIndex; TableColumns, TableRows, TableErrorDescription of a table field;
    /// Words of a page.
    /// </summary>
    public class FieldSystemPropertyIdentity
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class FieldSystemPropertyIdentityCollection : List<FieldSystemPropertyIdentity> { }

    public class FieldSystemProperty
    {
        public FieldSystemProperty(FieldSystemPropertyIdentity systemFieldIdentity, object value)
        {
            SystemFieldIdentity = systemFieldIdentity;
            Value = value;
        }

        public FieldSystemPropertyIdentity SystemFieldIdentity { get; set; }
        public object Value { get; set; }
    }

    public class FieldSystemPropertyCollection : List<FieldSystemProperty> { }

    /// <summary>Asks for the named properties of one field or cell.</summary>
    public class FieldPropertiesIdentity
    {
        public FieldPropertiesIdentity(string fieldName, FieldSystemPropertyIdentityCollection systemProperties)
            : this(new RuntimeFieldIdentity { Name = fieldName }, systemProperties)
        {
        }

        public FieldPropertiesIdentity(RuntimeFieldIdentity field, FieldSystemPropertyIdentityCollection systemProperties)
        {
            Field = field;
            SystemProperties = systemProperties;
        }

        internal RuntimeFieldIdentity Field { get; }
        internal FieldSystemPropertyIdentityCollection SystemProperties { get; }
    }

    public class FieldPropertiesIdentityCollection : List<FieldPropertiesIdentity> { }

    /// <summary>The property values of one field or cell, read or to be written.</summary>
    public class FieldProperties
    {
        public FieldProperties(RuntimeFieldIdentity identity, FieldSystemPropertyCollection propertyCollection)
        {
            Identity = identity;
            PropertyCollection = propertyCollection;
        }

        public RuntimeFieldIdentity Identity { get; set; }
        public FieldSystemPropertyCollection PropertyCollection { get; set; }
    }

    public class FieldPropertiesCollection : List<FieldProperties> { }

    /// <summary>
    /// A status for SetDocumentFieldsStatus: 0 failed (ErrorMessage, FieldValue the text),
    /// 1 verified (FieldValue the text, or none for a table), 6 manual override (FieldValue a bool).
    /// </summary>
    public class FieldStatus
    {
        public RuntimeFieldIdentity FieldIdentity { get; set; }
        public short Status { get; set; }
        public string ErrorMessage { get; set; }
        public object FieldValue { get; set; }
    }

    public class FieldStatusCollection : List<FieldStatus> { }

    public class FieldAlternative2
    {
        public string Text { get; set; }
        public double Confidence { get; set; }
    }

    public class FieldAlternative2Collection : List<FieldAlternative2> { }

    public class RuntimeTableColumn
    {
        public string Name { get; set; }
    }

    public class RuntimeTableColumnCollection : List<RuntimeTableColumn> { }

    public class RuntimeTableRow
    {
        public bool Valid { get; set; }
        public string ErrorDescription { get; set; }
        public int PageIndex { get; set; }
        public List<PageRectangle> PageRectangles { get; set; }
    }

    public class RuntimeTableRowCollection : List<RuntimeTableRow> { }

    public class PageRectangle
    {
        public int PageIndex { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class RowIndex
    {
        public int Index { get; set; }
    }

    public class RowIndexCollection : List<RowIndex> { }

    public class Page
    {
        public string Id { get; set; }
        public string ImageId { get; set; }
        public Size Size { get; set; }
        public double HorizontalResolution { get; set; }
        public double VerticalResolution { get; set; }
        /// <summary>Clockwise rotation in degrees: 0, 90, 180 or 270.</summary>
        public int RotationType { get; set; }
    }

    public class PageCollection : List<Page> { }

    public class PagePropertiesIdentity
    {
        public string Id { get; set; }
        public FieldSystemPropertyIdentityCollection SystemProperties { get; set; }
    }

    public class PagePropertiesIdentityCollection : List<PagePropertiesIdentity> { }

    public class PageProperties
    {
        public FieldSystemPropertyCollection PropertyCollection { get; set; }
    }

    public class PagePropertiesCollection : List<PageProperties> { }

    public class Word
    {
        public string Text { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int LineIndex { get; set; }
        public int PageIndex { get; set; }
        public double Confidence { get; set; }
    }

    public class WordCollection : List<Word> { }

    public class TextLine
    {
        public string Text { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int PageIndex { get; set; }
    }

    public class DocumentSourceFile
    {
        public string MimeType { get; set; }
        public byte[] SourceFile { get; set; }
    }

    public class StringCollection : List<string> { }
}

namespace Agility.Sdk.Model.Capture.Validation
{
    /// <summary>Component 1 is the verifier.</summary>
    public class ValidationExecutionContext
    {
        public int Component { get; set; }
    }
}

namespace Agility.Sdk.Model.Capture.Variant
{
    /// <summary>A document type variant that exists; GetDocumentTypeVariant returns null otherwise.</summary>
    public class DocumentVariantInfo { }
}
