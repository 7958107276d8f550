namespace ICAL.Invoices.KTA.LinePairingCorrection
{
    /// <summary>
    /// One unallocated invoice line on the form. Each Original* value holds the loaded state for
    /// change detection.
    /// </summary>
    public class UnallocatedLineFormData
    {

        /// <summary>
        /// Indicates whether to use this line for payment
        /// </summary>
        public bool ApplyLine { get; set; }

        /// <summary>
        /// The Distiller Line type of the line
        /// </summary>
        public string LineNumber { get; set; }

        /// <summary>
        /// The description of the line
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The quantity of the line
        /// </summary>
        public float Quantity { get; set; }

        /// <summary>
        /// The unit price of the line.
        /// </summary>
        public float UnitPrice { get; set; }

        /// <summary>
        /// The unit of measure of the line.
        /// </summary>
        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// The total of the line.
        /// </summary>
        public float LineTotal { get; set; }
        
        /// <summary>
        /// The index of the line in the line pairing data of the document.
        /// </summary>
        public int LineIndex { get; set; }

        /// <summary>
        /// Whether to use the line for payment. Used to retrieve former value.
        /// </summary>
        public bool OriginalApplyLine { get; set; }

        /// <summary>
        /// The original description of the line.
        /// </summary>
        public string OriginalDescription { get; set; }

        /// <summary>
        /// The original quantity of the line.
        /// </summary>
        public float OriginalQuantity { get; set; }

        /// <summary>
        /// The original unit price of the line.
        /// </summary>
        public float OriginalUnitPrice { get; set; }

        /// <summary>
        /// The original unit of measure of the line.
        /// </summary>
        public string OriginalUnitOfMeasure { get; set; }

        /// <summary>
        /// The original total of the line.
        /// </summary>
        public float OriginalLineTotal { get; set; }

        /// <summary>
        /// The original Distiller line type of the line.
        /// </summary>
        public string OriginalLineNumber { get; set; }
    }

    /// <summary>
    /// Form state for line pairing correction. It is round-tripped through UpdateDataToDocument and
    /// checked with CheckChanges.
    /// </summary>
    public class LineMatchingFormData
    {
        /// <summary>
        /// Null when the document is already balanced on load.
        /// </summary>
        public AvailableLineFormData[] AvailableLines { get; set; }

        public UnallocatedLineFormData[] UnallocatedLines { get; set; }

        public string DocumentType { get; set; }

        public string VendorName { get; set; }

        public string VendorId { get; set; }

        public string InvoiceCurrency { get; set; }

        /// <summary>
        /// Amounts are carried as formatted text and parsed again when balancing.
        /// </summary>
        public string InvoiceTotal { get; set; }

        public string TaxTotal { get; set; }

        public double UnplannedCosts { get; set; }

        public double OriginalUnplannedCosts { get; set; }

        /// <summary>
        /// Set by UpdateBalanced, and only a balanced form is saved.
        /// </summary>
        public bool Balanced { get; set; }

        public string ErrorMessage { get; set; }
    }
}
