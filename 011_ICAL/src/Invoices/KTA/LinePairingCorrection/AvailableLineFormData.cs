/*
 * Holds the editable values of one available line for the line pairing correction form, together
 * with Original copies of some of them. Comparing each value with its Original copy shows what the
 * user changed.
 */
namespace ICAL.Invoices.KTA.LinePairingCorrection
{
    /// <summary>
    /// This class represents a Form of data for the Available Line.
    /// </summary>
    public class AvailableLineFormData
    {
        #region Public Properties

        public bool ApplyLine { get; set; }

        public float Quantity { get; set; }

        public float InvoiceLineAmount { get; set; }

        public string TaxCode { get; set; }

        public bool SubsequentDebitFlag { get; set; }

        public string UnitOfMeasure { get; set; }

        public string ItemDescription { get; set; }

        public string PurchaseOrderNumber { get; set; }

        public string PurchaseOrderItem { get; set; }

        public string DeliveryNote { get; set; }

        public int LineIndex { get; set; }

        #endregion Public Properties

        #region Original values

        /// <summary>
        /// Only the apply flag, quantity, amount, tax code and subsequent debit flag have Original
        /// copies; the description, unit, order fields, delivery note and index have none.
        /// </summary>
        public bool OriginalApplyLine { get; set; }

        public float OriginalQuantity { get; set; }

        public float OriginalInvoiceLineAmount { get; set; }

        public string OriginalTaxCode { get; set; }

        public bool OriginalSubsequentDebitFlag { get; set; }

        #endregion Original values
    }
}
