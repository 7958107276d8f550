namespace ICAL.KTAAccess
{
    /// <summary>
    /// The compression of a written TIFF file: CCITT group 3 or 4 fax, LZW, or run-length
    /// (modified Huffman).
    /// </summary>
    public enum TiffTypes
    {
        TifG4,
        TifG3,
        TifLzw,
        TifHuf
    }
}
