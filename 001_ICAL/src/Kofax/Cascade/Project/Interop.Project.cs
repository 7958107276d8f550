namespace Kofax.Cascade.Project
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    
    /// <summary>
    /// Allow is 0 and Deny is 1 by declaration order, so the order must be kept.
    /// </summary>
    [TypeIdentifier("C8227721-C1CB-49D2-85C5-F4C247B3503E", @"Kofax.Cascade.Project.CscLocatorRegionBackgroundType")]
    public enum CscLocatorRegionBackgroundType
    {
        CscLocRegionBackgroundAllow,
        CscLocRegionBackgroundDeny
    }

    [TypeIdentifier("C8227721-C1CB-49D2-85C5-F4C247B3503E", @"Kofax.Cascade.Project.CscLocatorRegionUnitPercent")]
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
    [ComImport, TypeIdentifier, Guid("905F7392-58A2-4D38-945A-751A6BFE413B")]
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
}
