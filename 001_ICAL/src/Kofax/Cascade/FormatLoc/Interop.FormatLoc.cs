namespace Kofax.Cascade.FormatLoc
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// The names and order fix the values 0 to 3 that the engine expects, so members must not be
    /// reordered.
    /// </summary>
    public enum CscFormatDefinitionType
    {
        RegularExpression,
        SimpleExpression,
        Levenshtein,
        Trigram
    }

    #region Kofax.Cascade.FormatLoc.ICscFormatLocator
    /// <summary>
    /// COM type definition keyed by its GUID; dispatch ids must match the engine's own
    /// interface.
    /// </summary>
    [ComImport, Guid("77AB907C-364C-4FF3-B3F7-927BEAF47E05")]
    public interface ICscFormatLocator : ICscExtractionMethod
    {
        [DispId(111)]
        CscFormatDefinitions FormatDefinitions { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(111)] get; }
    }
    
    #endregion Kofax.Cascade.FormatLoc.ICscFormatLocator
    
    // The types below are declared from what 001 calls, with only those members. The engine's
    // ids for them aren't known here, so they carry no COM attributes.

    #region Kofax.Cascade.FormatLoc.CscFormatLocator
    public interface CscFormatLocator : ICscFormatLocator
    {
    }

    public interface CscFormatDefinitions
    {
        int MaxGapBetweenWords { get; set; }
        int MaxWordCount { get; set; }
        int MaxAlternativeLength { get; set; }
        double MaxCompareDistance { get; set; }
        void Clear();
        CscFormatDefinition Add(string Expression);
    }

    public interface CscFormatDefinition
    {
        string IgnoreChars { get; set; }
        CscFormatDefinitionType FormatType { get; set; }
        bool IgnoreCase { get; set; }
        bool IgnoreBlanks { get; set; }
    }

    #endregion Kofax.Cascade.FormatLoc.CscFormatLocator
}
