/*
 * Declares the managed interfaces through which engine documents are read and changed: the
 * document and its OCR representations, words, text lines, blocks, pages and page images, named
 * stored values, fields and locators with their alternatives and sub-fields, and tables with rows
 * and cells. Only the two alternative interfaces carry a GUID and dispatch ids. Document reads
 * representation 0 throughout, checks XValues through the bool indexer before touching ItemByName,
 * and reaches locator alternatives through Locators, which uses the field interface.
 */
namespace Kofax.Cascade.XDoc
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// The members have no explicit values, so they are 0 to 3 in declaration order. Reordering or
    /// inserting one changes what each number read from a field's FieldType means.
    /// </summary>
    public enum CscExtractionFieldType
    {
        CscFieldTypeEmpty,
        CscFieldTypeSimpleField,
        CscFieldTypeFieldGroup,
        CscFieldTypeTable
    }

    #region Kofax.Cascade.XDoc.ICscXDocFieldAlternative
    /// <summary>
    /// The getter and setter of each property share the property's DispId. MethodCodeType.Runtime
    /// marks the accessors as supplied by the runtime's COM call, not by managed code.
    /// </summary>
    [ComImport, Guid("3CF3DC33-D876-49F8-98DF-1D2D61F871C9")]
    public interface ICscXDocFieldAlternative
    {
        [DispId(2)]
        double Confidence { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] [param: In] set; }
        [DispId(3)]
        CscXDocWords Words { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)] get; }
        [DispId(4)]
        int Left { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)] [param: In] set; }
        [DispId(5)]
        int Top { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)] [param: In] set; }
        [DispId(6)]
        int Width { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)] [param: In] set; }
        [DispId(7)]
        int Height { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)] [param: In] set; }
        [DispId(9)]
        string StringTag { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(9)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(9)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(10)]
        string Text { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// A dotted candidate-list name in Document passes its second part as the sub-field name
        /// alongside these alternatives.
        /// </summary>
        [DispId(11)]
        CscXDocSubFields SubFields { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(11)] get; }
        [DispId(12)]
        int PageIndex { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12)] [param: In] set; }
        [DispId(13)]
        CscXDocTable Table { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(13)] get; }
    }
    
    #endregion Kofax.Cascade.XDoc.ICscXDocFieldAlternative
    
    #region Kofax.Cascade.XDoc.ICscXDocFieldAlternatives
    [ComImport, Guid("AE75F0F9-337E-44C3-9797-34ED0142C294")]
    public interface ICscXDocFieldAlternatives
    {
        /// <summary>
        /// IndexerName makes the generated property ItemByIndex instead of Item. C# callers still
        /// write alternatives[i], and DispId 0 makes it the default member for dispatch callers.
        /// </summary>
        [DispId(0), IndexerName("ItemByIndex")]
        CscXDocFieldAlternative this[[In] int Index] { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] get; }
        [DispId(2)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CscXDocFieldAlternative Create();
        /// <summary>
        /// Takes a position, matching the ItemByIndex indexer, not an alternative object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        void Remove([In] int Index);
    }
    
    #endregion Kofax.Cascade.XDoc.ICscXDocFieldAlternatives
    
    // The types below are declared from what 001 and 010 call, with only those members. The
    // engine's ids for them aren't known here, so they carry no COM attributes.

    #region Kofax.Cascade.XDoc.ICscXDocument
    public interface ICscXDocument
    {
        string GUID { get; }
        /// <summary>
        /// Document.FileName returns this only when no configured stored value overrides it.
        /// </summary>
        string FileName { get; }
        string ExtractionClass { get; }
        string OriginalClassBeforeRedirection { get; }
        /// <summary>
        /// The OCR results; scripts read the first one.
        /// </summary>
        IndexedList<CscXDocRepresentation> Representations { get; }
        /// <summary>
        /// The OCR-side page list, which Document counts and wraps in GetPage. Page images, source
        /// file names and resolution come from CDoc.Pages instead.
        /// </summary>
        IndexedList<CscXDocPage> Pages { get; }
        CscXDocFields Fields { get; }
        /// <summary>
        /// Locators use the field interface, so Document looks one up by name through ItemByName
        /// and wraps its Alternatives as a candidate list.
        /// </summary>
        CscXDocFields Locators { get; }
        /// <summary>
        /// Document tests a key with the bool indexer before every read through ItemByName, and
        /// adds a missing key before setting MustSynchronize.
        /// </summary>
        CscXValues XValues { get; }
        /// <summary>
        /// The page images the document was read from.
        /// </summary>
        CscCDoc CDoc { get; }
        /// <summary>
        /// GetTextForPageArea calls this with a page index and rectangle, then removes tall words
        /// from the returned collection before reading its Text.
        /// </summary>
        CscXDocWords GetWordsInRect(int PageIndex, int Left, int Top, int Width, int Height);
        void Reclassify(string ClassName, double Confidence);
    }

    /// <summary>
    /// Document's CscXDocument property has this type, so unwrap&lt;T&gt; with T as CscXDocument or
    /// ICscXDocument fits the wrapped object.
    /// </summary>
    public interface CscXDocument : ICscXDocument
    {
    }

    #endregion Kofax.Cascade.XDoc.ICscXDocument

    #region Kofax.Cascade.XDoc.CscXDocRepresentation
    public interface CscXDocRepresentation
    {
        string Text { get; }
        /// <summary>
        /// Document.GetWord indexes this collection and sizes its word cache from Count.
        /// </summary>
        CscXDocWords Words { get; }
        IndexedList<CscXDocTextLine> TextLines { get; }
        IndexedList<CscXDocBlock> Blocks { get; }
        /// <summary>
        /// Document drops its cached line and block wrappers right after calling this, so the next
        /// reads rebuild them from TextLines and Blocks.
        /// </summary>
        void AnalyzeLines();
        /// <summary>
        /// Groups words into blocks; MaxDistance is the largest gap in pixels inside a block.
        /// </summary>
        void AnalyzeBlocks(int MaxDistance);
    }

    #endregion Kofax.Cascade.XDoc.CscXDocRepresentation

    #region Kofax.Cascade.XDoc.CscXDocWord
    public interface CscXDocWord
    {
        string Text { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int PageIndex { get; set; }
        double Confidence { get; }
        /// <summary>
        /// Word copies this into ID when the word is assigned.
        /// </summary>
        int IndexOnDocument { get; }
        /// <summary>
        /// Word reads this on every LineIndex call instead of copying it.
        /// </summary>
        int LineIndex { get; }
    }

    public interface CscXDocWords
    {
        int Count { get; }
        CscXDocWord this[int Index] { get; }
        string Text { get; }
        void Append(CscXDocWord Word);
        /// <summary>
        /// Removal is by index, which is why Document walks the collection from the end while
        /// filtering.
        /// </summary>
        void Remove(int Index);
    }

    #endregion Kofax.Cascade.XDoc.CscXDocWord

    #region Kofax.Cascade.XDoc.CscXDocTextLine
    /// <summary>
    /// Lines and blocks expose the same read-only text, rectangle, page index and words. Document
    /// wraps them as TextLine and TextBlock, both returned as ITextBlock.
    /// </summary>
    public interface CscXDocTextLine
    {
        string Text { get; }
        int Left { get; }
        int Top { get; }
        int Width { get; }
        int Height { get; }
        int PageIndex { get; }
        CscXDocWords Words { get; }
    }

    public interface CscXDocBlock
    {
        string Text { get; }
        int Left { get; }
        int Top { get; }
        int Width { get; }
        int Height { get; }
        int PageIndex { get; }
        CscXDocWords Words { get; }
    }

    #endregion Kofax.Cascade.XDoc.CscXDocTextLine

    #region Kofax.Cascade.XDoc.CscXDocPage
    /// <summary>
    /// Page width and height are doubles, unlike the integer rectangles of words, fields and cells.
    /// </summary>
    public interface CscXDocPage
    {
        string SourceFileName { get; }
        double Width { get; }
        double Height { get; }
    }

    /// <summary>
    /// Holds the page images. Document reads page 0's XRes here to turn millimetres into a pixel
    /// gap for AnalyzeBlocks, and it reads each page's SourceFileName in GetDocFileName.
    /// </summary>
    public interface CscCDoc
    {
        IndexedList<CscCDocPage> Pages { get; }
        void UnloadImages();
    }

    public interface CscCDocPage
    {
        string SourceFileName { get; }
        int XRes { get; }
        Kofax.Cascade.Image.ICscImage GetImage();
    }

    #endregion Kofax.Cascade.XDoc.CscXDocPage

    #region Kofax.Cascade.XDoc.CscXValues
    /// <summary>
    /// Named text values stored with the document; the default indexer tells whether one exists.
    /// </summary>
    public interface CscXValues
    {
        bool this[string Key] { get; }
        IndexedProperty<string, CscXValue> ItemByName { get; }
        bool get_ItemExists(string Key);
        CscXValue get_ItemByName(string Key);
        /// <summary>
        /// Document.SetStorageFieldValue always passes true as the third argument for values it
        /// creates.
        /// </summary>
        void Add(string Key, string Value, bool Persistent);
        void Delete(string Key);
    }

    public interface CscXValue
    {
        string Value { get; set; }
        /// <summary>
        /// Document sets this true after every write made through SetStorageFieldValue.
        /// </summary>
        bool MustSynchronize { get; set; }
    }

    #endregion Kofax.Cascade.XDoc.CscXValues

    #region Kofax.Cascade.XDoc.CscXDocField
    public interface CscXDocField
    {
        string Name { get; }
        string Text { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int PageIndex { get; set; }
        double Confidence { get; set; }
        bool ExtractionConfident { get; set; }
        bool Valid { get; set; }
        string ErrorDescription { get; set; }
        /// <summary>
        /// Keeps the field's value when the document is reclassified.
        /// </summary>
        bool Preserve { get; set; }
        CscExtractionFieldType FieldType { get; }
        /// <summary>
        /// Document's candidate lists wrap this collection for locators, which are CscXDocField
        /// objects too.
        /// </summary>
        CscXDocFieldAlternatives Alternatives { get; }
        CscXDocTable Table { get; }
        CscXDocWords Words { get; }
    }

    /// <summary>
    /// The document's fields, and its locators, which the engine holds as fields too.
    /// </summary>
    public interface CscXDocFields
    {
        int Count { get; }
        CscXDocField this[int Index] { get; }
        CscXDocField this[string Name] { get; }
        IndexedProperty<string, CscXDocField> ItemByName { get; }
        /// <summary>
        /// Document.FieldExists indexes Exists by field name, and GetField uses ItemByName for
        /// names and the int indexer for positions.
        /// </summary>
        IndexedProperty<string, bool> Exists { get; }
        CscXDocField get_ItemByName(string Name);
        bool get_Exists(string Name);
    }

    /// <summary>
    /// These empty interfaces inherit the dispatch-bound interfaces above, so their members carry
    /// those DispIds.
    /// </summary>
    public interface CscXDocFieldAlternatives : ICscXDocFieldAlternatives
    {
    }

    public interface CscXDocFieldAlternative : ICscXDocFieldAlternative
    {
    }

    #endregion Kofax.Cascade.XDoc.CscXDocField

    #region Kofax.Cascade.XDoc.CscXDocSubField
    public interface CscXDocSubField
    {
        string Name { get; }
        string Text { get; set; }
        double Confidence { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int PageIndex { get; set; }
        CscXDocWords Words { get; }
    }

    public interface CscXDocSubFields
    {
        int Count { get; }
        CscXDocSubField this[int Index] { get; }
        IndexedProperty<string, CscXDocSubField> ItemByName { get; }
        IndexedProperty<string, bool> Exists { get; }
        CscXDocSubField get_ItemByName(string Name);
        CscXDocSubField Create(string Name);
        void Remove(int Index);
    }

    #endregion Kofax.Cascade.XDoc.CscXDocSubField

    #region Kofax.Cascade.XDoc.CscXDocTable
    public interface CscXDocTable
    {
        CscXDocTableRows Rows { get; }
        IndexedList<CscXDocTableColumn> Columns { get; }
        bool Valid { get; set; }
        string ErrorDescription { get; set; }
        int StartPage { get; }
        int EndPage { get; }
        /// <summary>
        /// The width in pixels that the table covers on the page of that index.
        /// </summary>
        int this[int PageIndex] { get; }
    }

    public interface CscXDocTableColumn
    {
        string Name { get; }
    }

    public interface CscXDocTableRows
    {
        int Count { get; }
        CscXDocTableRow this[int Index] { get; }
        CscXDocTableRow Append();
        void Remove(int Index);
    }

    public interface CscXDocTableRow
    {
        CscXDocTableCells Cells { get; }
        bool Valid { get; set; }
        string ErrorDescription { get; set; }
        int StartPage { get; }
        /// <summary>
        /// A row can span pages, so its position is read per page index.
        /// </summary>
        IndexedProperty<int, int> Left { get; }
        IndexedProperty<int, int> Top { get; }
        IndexedProperty<int, int> Width { get; }
        IndexedProperty<int, int> Height { get; }
    }

    /// <summary>
    /// A cell is looked up either by column position or by column name; the table's Columns lists
    /// the names.
    /// </summary>
    public interface CscXDocTableCells
    {
        CscXDocTableCell this[int ColumnIndex] { get; }
        CscXDocTableCell this[string ColumnName] { get; }
    }

    public interface CscXDocTableCell
    {
        string Text { get; set; }
        string ErrorDescription { get; set; }
        bool Valid { get; set; }
        bool ExtractionConfident { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int PageIndex { get; set; }
        /// <summary>
        /// Adds the word to the cell: its text and its place on the page.
        /// </summary>
        void AddWordData(CscXDocWord Word);
        void CopyTo(CscXDocTableCell Target);
    }

    #endregion Kofax.Cascade.XDoc.CscXDocTable
}
