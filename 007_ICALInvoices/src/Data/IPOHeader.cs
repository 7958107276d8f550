using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
    /// <summary>
    /// The GUID and dual interface type fix the COM identity, so changing either, or reordering
    /// members, breaks existing COM clients.
    /// </summary>
    [Guid("F8C4D9E3-751E-4319-AB1F-944F6DB51598")]
    [ComVisible(true)]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IPOHeader
    {
        /// <summary>
        /// Purchase order header text
        /// </summary>
        string PONumber { get; set; }

        /// <summary>
        /// Document Type
        /// </summary>
        string DocType { get; set; }

        /// <summary>
        /// Company Code
        /// </summary>
        string CompanyCode { get; set; }

        /// <summary>
        /// Vendor Number Header text
        /// </summary>
        string VendorID { get; set; }

        /// <summary>
        /// Plant
        /// </summary>
        string SiteID { get; set; }

        /// <summary>
        /// Currency
        /// </summary>
        string Curr { get; set; }

        /// <summary>
        /// Release indicator
        /// </summary>
        string ReleaseFlag { get; set; }
        /// <summary>
        /// These are plain strings; the code places no format on them, unlike ExRate, which
        /// IPOHeaderStructure carries as a double.
        /// </summary>
        string DocCond { get; set; }
        string DiffInv { get; set; }
        string Status { get; set; }
        string ExRate { get; set; }
        string FreightVendors { get; set; }
        string BusinessUnit { get; set; }
        /// <summary>
        /// Members are dispatched by vtable order for dual interfaces, so add new ones only at the
        /// end.
        /// </summary>
        string ProfileID { get; set; }

        /// <summary>
        /// There are 3 types of APAR
        /// FRT, ... 1
        /// NAPAR, .. 2
        /// APAR ... 3
        /// </summary>
        string POPartition { get; set; }
        /// <summary>
        /// IDocument exposes a property of the same name for the invoice side.
        /// </summary>
        bool MultiLineLimits { get; set; }
    }
}
