/*
 * Declares a COM-visible dual interface for purchase order header fields. Unlike IPOHeader, it has
 * no PONumber, and ExRate is a double rather than a string.
 */
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
    [Guid("E554A30F-7532-4190-A2DD-5FB97290A29C")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPOHeaderStructure
    {
        string DocType { get; set; }
        string CompanyCode { get; set; }
        string VendorID { get; set; }
        string SiteID { get; set; }
        string Curr { get; set; }
        string ReleaseFlag { get; set; }
        string DocCond { get; set; }
        string DiffInv { get; set; }
        string Status { get; set; }
        double ExRate { get; set; }
    }
}
