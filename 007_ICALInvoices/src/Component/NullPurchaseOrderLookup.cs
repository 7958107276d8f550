/*
 * Purchase order lookup that never returns an order. Every call throws, either a
 * RepositoryLookupException with the message given to the constructor or a PONotFoundException.
 */
namespace ICAL.Invoices.Component
{
    using ICAL.Invoices.Data;

    public class NullPurchaseOrderLookup : IPurchaseOrderLookup
    {
        private bool throwError = false;

        private string errorMsg = null;

        public NullPurchaseOrderLookup() { }

        /// <summary>
        /// A null message leaves throwError false, so the lookup behaves as if made with the
        /// parameterless constructor.
        /// </summary>
        public NullPurchaseOrderLookup(string errorMsg)
        {
            if (errorMsg != null)
            {
                throwError = true;
                this.errorMsg = errorMsg;
            }
        }

        public PurchaseOrder GetPurchaseOrder(InvoiceDocument doc, POKey key, bool loadAdditionalInfo = true)
        {
            if (throwError)
            {
                throw new RepositoryLookupException(errorMsg);
            }
            throw new PONotFoundException("PO lookup not configured");
        }
    }
}
