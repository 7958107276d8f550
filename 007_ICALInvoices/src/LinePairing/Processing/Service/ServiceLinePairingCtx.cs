/*
 * Pairing context for service invoices that adds the service value, the document total less tax
 * and miscellaneous charges, and turns the collected LineData into line counts and a reason code.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    internal class ServiceLinePairingCtx : LinePairingCtx
    {
        #region Properties

        internal float TotalSheetValue { get; set; }
        internal float ServiceValue {get; set;}

        #endregion

        public ServiceLinePairingCtx(LinePairingEnv env, LinePairingJob job) : base(env, job)
        {
          // E.g. total 1000, tax 100 and misc charges 50 give 850.
          ServiceValue = ProcessedDocument.Total - ProcessedDocument.Tax - ProcessedDocument.MiscChargesTotal ;
        }

        internal void DetermineLinePairingReason()
        {
            // A line counts as paired only when a PO item was assigned.
            this.TotalLines = LineData.Count;
            this.PairedLines = 0;
            foreach (LineData liData in LineData)
            {
                if (liData.POItem != null)
                {
                    this.PairedLines++;
                }
            }

            ReasonCode = (TotalLines == PairedLines) ? ReasonCode.LinePairingSuccessful : ReasonCode.UnpairedServiceInvoice;
        }

        internal void UpdateStatus()
        {
            // A positive reason code already set elsewhere is kept as it is.
            if (this.ReasonCode > 0)
            {
                return;
            }

            if (GRNotFound)
            {
                ReasonCode = ReasonCode.MissingServiceEntry;
                // A missing service entry, like having no lines, is reported as one unpaired line,
                // so the counts are never 0 of 0.
                TotalLines = 1;
                PairedLines = 0;
            }
            else if (this.LineData.Count == 0)
            {
                this.ReasonCode = ReasonCode.UnpairedServiceInvoice;
                TotalLines = 1;
                PairedLines = 0;
            }
            else
            {
                this.ReasonCode = ReasonCode.LinePairingSuccessful;
                TotalLines = LineData.Count;
                PairedLines = TotalLines;
            }
        }
    }
}
