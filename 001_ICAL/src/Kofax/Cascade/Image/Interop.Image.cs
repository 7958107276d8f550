/*
 * Declares the COM image interface through which a page image's width, height and horizontal and
 * vertical resolution are read. CscImage adds no members and is the type Document.GetImage casts
 * the page image to.
 */
namespace Kofax.Cascade.Image
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    #region Kofax.Cascade.Image.ICscImage
    /// <summary>
    /// ComImport with this GUID binds the interface to the engine's COM type, and each getter is
    /// called through its DispId.
    /// </summary>
    [ComImport, Guid("60625B09-783A-4B2D-9023-75EDA32D4992")]
    public interface ICscImage
    {
        [DispId(3)]
        int Width { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)] get; }
        [DispId(4)]
        int Height { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)] get; }

        [DispId(7)]
        double XResolution { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)] get; }

        [DispId(8)]
        double YResolution { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)] get; }
    }

    #endregion Kofax.Cascade.Image.ICscImage

    #region Kofax.Cascade.Image.CscImage
    /// <summary>
    /// Declared from what 001 calls; the engine's id for it isn't known here.
    /// </summary>
    public interface CscImage : ICscImage
    {
    }

    #endregion Kofax.Cascade.Image.CscImage
}
