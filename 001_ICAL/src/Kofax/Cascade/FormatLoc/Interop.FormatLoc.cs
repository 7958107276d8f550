namespace Kofax.Cascade.FormatLoc
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    
    /// <summary>
    /// The names and order fix the values 0 to 3 that the engine expects, so members must not be
    /// reordered.
    /// </summary>
    [TypeIdentifier("DD5E81E7-C5F8-423F-8082-DA17D093457F", @"Kofax.Cascade.FormatLoc.CscFormatDefinitionType")]
    public enum CscFormatDefinitionType
    {
        RegularExpression,
        SimpleExpression,
        Levenshtein,
        Trigram
    }

    #region Kofax.Cascade.FormatLoc.ICscFormatLocator
    /// <summary>
    /// Local COM type definition keyed by its GUID; dispatch ids must match the engine's own
    /// interface.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("77AB907C-364C-4FF3-B3F7-927BEAF47E05")]
    public interface ICscFormatLocator : ICscExtractionMethod
    {
        [DispId(111)]
        CscFormatDefinitions FormatDefinitions { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(111)] get; }
    }
    
    #endregion Kofax.Cascade.FormatLoc.ICscFormatLocator
}
