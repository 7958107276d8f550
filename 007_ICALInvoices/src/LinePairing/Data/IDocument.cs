using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Data
{
    /// <summary>
    /// Read-only view of an invoice as seen by line pairing.
    /// </summary>
    public interface IDocument
    {
        string PONumber { get; }
        List<IFieldCandidate> PONumberCandidates { get; }
        string Text { get; }
        string CompanyCode { get; }
        string InvoiceNumber { get; }
        string POType { get; }
        bool ThirdPartyFreight { get; }
        InvalidReasonCode InvalidReason { get; }
        string VendorID { get; }
        string DocumentType { get; }
        /// <summary>
        /// Amounts are floats; nullable ones such as ICMS and HST may be absent, while PST and
        /// AmountTax are not.
        /// </summary>
        float AmountTax { get; }
        float? ICMS { get; }
        float? ISRRetention { get; }
        float AmountWithholdingTax { get; }
        float AmountTotal { get; }
        float PST { get; }
        float? HST { get; }
        List<VATTableRow> VATTable { get; }
        string POExtension { get; }
        bool MultiLineLimits { get; }

        Tolerance Tolerance { get; }
        /// <summary>
        /// Takes a field name as text, so a misspelt name is only caught at run time.
        /// </summary>
        float GetFieldValueAsAmount(string fieldName);
        string GetLineNo(IFieldCandidate candidate);
    }

    /// <summary>
    /// Reasons that a candiate can be invalid
    /// Also defines the priority
    /// the lower the worse (more important)
    /// 
    /// Higher value means higher priority for selection
    /// </summary>
    public enum InvalidReasonCode
    {
        /// <summary>
        /// Per the summary, a higher value means higher priority, so ThirdPartyFreight outranks
        /// Other.
        /// </summary>
        Other = 0,
        ThirdPartyFreight = 1
    }
}
