/*
 * Extends the invoice document with properties set and read after extraction: an unrounded total
 * as text, two tax flags and the chosen subtotal candidate.
 */
#region

using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Util;

#endregion

namespace ICAL.Invoices.Event.Document.PostExtract {
    public class PostExtractDocument : InvoiceDocument {
        

        public PostExtractDocument(ProjectContext ctx, IWorkdoc doc) : base (ctx, doc) {
            
        }

        public string AmountTotalNonRounded { get; set; }

        public bool TaxExtracted { get; set; }

        public bool TaxConfident { get; set; }

        public ICandidate BestSubtotalCandidate { get; set; }

    }
}
