namespace ICAL.Invoices.LinePairing
{
    /// <summary>
    /// Numbering is contiguous from 0; LinePairingSuccessful is 10, so success is not the zero
    /// value here.
    /// </summary>
    public enum ReasonCode
    {
        NotRelevantForLinePairing = 0,
        UnableToResolveCurrencies = 1,
        AllPOLinesUsedOrDeleted = 2,
        NoAvailablePOLines = 3,
        MissingGoodsReceipt = 4,
        MissingServiceEntry = 5,
        UnpairedMaterialInvoice = 6,
        UnpairedServiceInvoice = 7,
        UnableToResolveMiscCharges = 8,
        UnableToResolveThirdPartyFreight = 9,
        LinePairingSuccessful = 10,
        PONumberNotUniqueInDatabase = 11,
        POTooLarge = 12,
        MissingPOCurrency = 13,
        /// <summary>
        /// Append new reasons with the next number instead of renumbering.
        /// </summary>
        MissingExchangeRate = 14,
        /// <summary>
        /// Pairing stopped on an internal error; such a result is never offered for correction.
        /// </summary>
        Fail = 15
    }

}
