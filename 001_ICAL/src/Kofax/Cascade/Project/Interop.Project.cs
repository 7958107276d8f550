namespace Kofax.Cascade.Project
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Allow is 0 and Deny is 1 by declaration order, so the order must be kept.
    /// </summary>
    public enum CscLocatorRegionBackgroundType
    {
        CscLocRegionBackgroundAllow,
        CscLocRegionBackgroundDeny
    }

    public enum CscLocatorRegionUnitPercent
    {
        /// <summary>
        /// Flag values that can be combined, e.g. Left plus Top gives 3; All sets every bit up to
        /// 255.
        /// </summary>
        CscLocRegionUnitPercentNone = 0,
        CscLocRegionUnitPercentLeft = 1,
        CscLocRegionUnitPercentTop = 2,
        CscLocRegionUnitPercentWidth = 4,
        CscLocRegionUnitPercentHeight = 8,
        CscLocRegionUnitPercentAll = 255
    }
    
    #region Kofax.Cascade.Project.ICscLocatorRegion
    [ComImport, Guid("905F7392-58A2-4D38-945A-751A6BFE413B")]
    public interface ICscLocatorRegion
    {
        /// <summary>
        /// Indexed by one of the flags to read or set whether that region coordinate is given as a
        /// percentage.
        /// </summary>
        [DispId(8), IndexerName("UnitPercent")]
        bool this[[In] CscLocatorRegionUnitPercent Position] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)] [param: In] set; }
    }
    
    #endregion Kofax.Cascade.Project.ICscLocatorRegion
    
    // The types below are declared from what 001 and 010 call, with only those members. The
    // engine's ids for them aren't known here, so they carry no COM attributes.

    #region Kofax.Cascade.Project.CscProject
    public interface CscProject
    {
        /// <summary>
        /// The class of that name, or null when the project has none.
        /// </summary>
        CscClass this[string ClassName] { get; }
        CscDatabases Databases { get; }
    }

    public interface CscClass
    {
        string Name { get; }
        /// <summary>
        /// Null for a class at the top of the hierarchy.
        /// </summary>
        CscClass ParentClass { get; }
        CscLocatorDefs Locators { get; }
    }

    public interface CscLocatorDefs
    {
        /// <summary>
        /// The locator of that name, or null when the class defines none.
        /// </summary>
        CscLocatorDef this[string Name] { get; }
        bool ItemExists(string Name);
    }

    public interface CscLocatorDef
    {
        ICscExtractionMethod LocatorMethod { get; }
        CscLocatorRegions LocatorRegions { get; }
    }

    public interface CscLocatorRegions
    {
        /// <summary>
        /// Page flags as for a region: 1 first page, 2 middle pages, 4 last page, 255 all.
        /// </summary>
        int ActivePages { get; set; }
        void SetBackgroundAccessibility(CscLocatorRegionBackgroundType Background);
        void Clear();
        void AddRegion(string Name, double Left, double Top, double Width, double Height, int Flags, int ActivePages);
        ICscLocatorRegion GetRegion(int Index);
    }

    #endregion Kofax.Cascade.Project.CscProject

    #region Kofax.Cascade.Project.CscDatabase
    /// <summary>
    /// The callers name only CscAssociativeSearchType; every other database is searched as
    /// CscStandardDatabaseType.
    /// </summary>
    public enum CscDatabaseType
    {
        CscStandardDatabaseType,
        CscAssociativeSearchType
    }

    public enum CscQueryEvalMode
    {
        /// <summary>
        /// Returns the best records, best first.
        /// </summary>
        CscQueryEvalBestMatch,
        /// <summary>
        /// Returns the best record alone.
        /// </summary>
        CscQueryEvalNoAlt
    }

    public interface CscDatabases
    {
        CscDatabase this[string Name] { get; }
    }

    public interface CscDatabase
    {
        CscDatabaseType DatabaseType { get; }
        ICscAssociativeSearchDatabase AssociativeSearch { get; }
        void AddFilteringItem(string Column, string Value);
        void ClearFilteringItems();
        /// <summary>
        /// Searches the records for the query texts; Counts receives the number of records found
        /// for each query text.
        /// </summary>
        CscDatabaseResItems Search(ref string[] QueryTexts, ref int[] Counts, CscQueryEvalMode Mode, int MaxResults);
        string[] GetRecordData64(long RecID64);
    }

    public interface ICscAssociativeSearchDatabase
    {
        void AddFilter(string Column, string Value);
        void ClearFilters();
        /// <summary>
        /// Returns a Kofax.Cascade.XDoc.CscXDocField whose alternatives are the records found,
        /// best first, each with one sub-field per column.
        /// </summary>
        object SearchText(string Text, int Flags);
    }

    public interface CscDatabaseResItems
    {
        int Count { get; }
        CscDatabaseResItem this[int Index] { get; }
    }

    public interface CscDatabaseResItem
    {
        long RecID64 { get; }
        double Score { get; }
    }

    #endregion Kofax.Cascade.Project.CscDatabase
}
