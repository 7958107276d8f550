/*
 * Line pairing result codes with fixed, non-contiguous numbers; only Successful has the value
 * zero.
 */
namespace ICAL.Invoices.LinePairing
{
    public enum ErrorCode
    {
        Successful = 0,
        Unsuccessful = 31,
        MiscChargesConditionLookupError = 35,
        NoConditionsForMiscCharges = 37,
        InvoiceValueGreaterThanEntrySheetValue = 155,
        CannotApportionAccrossMultiSheets = 156,
    }
}
