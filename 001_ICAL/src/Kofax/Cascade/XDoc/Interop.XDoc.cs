namespace Kofax.Cascade.XDoc
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    
    /// <summary>
    /// Values 0 to 3 follow declaration order and must match the engine.
    /// </summary>
    [TypeIdentifier("CADE4D54-607D-417F-B00A-AC658CDDBD91", @"Kofax.Cascade.XDoc.CscExtractionFieldType")]
    public enum CscExtractionFieldType
    {
        CscFieldTypeEmpty,
        CscFieldTypeSimpleField,
        CscFieldTypeFieldGroup,
        CscFieldTypeTable
    }

    #region Kofax.Cascade.XDoc.ICscXDocFieldAlternative
    /// <summary>
    /// Dispatch ids are fixed by the engine and must stay as declared; ids 1 and 8 are not
    /// declared, so the gaps are intentional.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("3CF3DC33-D876-49F8-98DF-1D2D61F871C9")]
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
        [DispId(11)]
        CscXDocSubFields SubFields { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(11)] get; }
        [DispId(12)]
        int PageIndex { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12)] [param: In] set; }
        [DispId(13)]
        CscXDocTable Table { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(13)] get; }
    }
    
    #endregion Kofax.Cascade.XDoc.ICscXDocFieldAlternative
    
    #region Kofax.Cascade.XDoc.ICscXDocFieldAlternatives
    [ComImport, TypeIdentifier, Guid("AE75F0F9-337E-44C3-9797-34ED0142C294")]
    public interface ICscXDocFieldAlternatives
    {
        /// <summary>
        /// Indexed by position; declared as the default dispatch member, id 0.
        /// </summary>
        [DispId(0), IndexerName("ItemByIndex")]
        CscXDocFieldAlternative this[[In] int Index] { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] get; }
        [DispId(2)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; }
        /// <summary>
        /// Create returns a new alternative; Remove takes a position, so removing shifts the
        /// indexes of later items.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CscXDocFieldAlternative Create();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        void Remove([In] int Index);
    }
    
    #endregion Kofax.Cascade.XDoc.ICscXDocFieldAlternatives
}
