/*
 * Holds the per-job state for material line pairing. This covers settings flags read from the LPR
 * section, invoice net amounts, PO and GR totals summed over the job's PO lines, and whether
 * exactly one invoice row carries material. The constructor reads the settings before calling
 * Initialize, because Initialize needs ExcludeFreightFromMIRAProcess to choose Net.
 * UpdateReportingStats derives the line counts and a reason code from LineData once pairing has
 * filled it.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Environment.LineIdentification;
using System;
using System.Linq;

namespace ICAL.Invoices.LinePairing.Processing.Material
{
    class MaterialLinePairingCtx : LinePairingCtx
    {
        public bool DeliveryNoteNeeded { get; set; }
        public bool ExcludeFreightFromMIRAProcess { get; set; }
        public bool FindGRWithDeliveryNumber { get; set; }
        public bool EnforceLineLevelPairing { get; set; }
        internal ILineIdentificationEngine LinesIdentificationEngine { get; set; }
        public float Net { get; private set; }
        public float NetNoFreight { get; private set; }
        public float POTotal { get; set; }
        public float GRTotal { get; set; }
        public bool SingleMaterialInvoiceLine { get; private set; }

        public int TableRowNum { get; set; }

        public MaterialLinePairingCtx(LinePairingEnv env, LinePairingJob job) : base(env, job)
        {
            // -1 means there is no single material row; Initialize replaces it only when exactly
            // one such row is found.
            this.TableRowNum = -1;

            var settings = env.Settings;
            this.DeliveryNoteNeeded = settings.GetBool("OnlyUseDeliveryNumberToFindGR", "LPR", false);
            this.ActivateSubDebCheck = settings.GetBool("ActivateSubDebCheck", "LPR", false);
            this.ExcludeFreightFromMIRAProcess = settings.GetBool("ExcludeFreightFromMIRAProcess", "LPR", false);
            this.FindGRWithDeliveryNumber = settings.GetBool("FindGRWithDeliveryNumber", "LPR", false);
            this.EnforceLineLevelPairing = settings.GetBool("EnforceLineLevelPairing", "LPR", false);

            this.Initialize();
        }

        private void Initialize()
        {
            var processedDoc = this.ProcessedDocument;
            var table = this.ProcessedDocument.Table;

            // Net leaves out the tax. For example, Total 110, Tax 10 and MiscChargesTotal 5 give
            // Net 100 and NetNoFreight 95, and with the freight flag set Net becomes 95 as well.
            this.Net = processedDoc.Total - processedDoc.Tax;
            this.NetNoFreight = processedDoc.Total - processedDoc.Tax - processedDoc.MiscChargesTotal;

            if (this.ExcludeFreightFromMIRAProcess)
            {
                this.Net = NetNoFreight;
            }

            foreach (var poItem in this.Job.POLines)
            {
                if (poItem.IsLimitsPOLine())
                {
                    // For these lines the remaining amount is recomputed as PO total less
                    // invoiced, floored at zero. A PO total of 500 with 650 invoiced gives 0, not
                    // -150, and this overwrites the line's TotalRemaining.
                    float balance = Math.Max(0, poItem.POTotal - poItem.TotalInvoiced);
                    this.GRTotal += balance;
                    poItem.TotalRemaining = balance;
                }
                else
                {
                    this.GRTotal += poItem.TotalRemaining;
                }

                this.POTotal += poItem.POTotal;
            }

            int materialRowCount = 0;
            int singleMaterialRowNum = -1;
            for (int rowNum = 0; rowNum < processedDoc.Table.Rows.Count; rowNum++)
            {
                // A material row has a nonzero total and no category; only if exactly one row
                // qualifies is it recorded as the single material line.
                if (table.Rows[rowNum].Total != 0 && table.Rows[rowNum].Category == null)
                {
                    materialRowCount++;
                    singleMaterialRowNum = rowNum;
                }
            }
            if (materialRowCount == 1)
            {
                this.TableRowNum = singleMaterialRowNum;
                this.SingleMaterialInvoiceLine = true;
            }
        }

        internal void UpdateReportingStats()
        {
            this.TotalLines = this.LineData.Count;
            this.PairedLines = 0;
            foreach (var lineData in this.LineData)
            {
                if (lineData.POItem != null)
                {
                    ++this.PairedLines;
                }
            }

            // Success needs every line-data entry to be paired. Otherwise a missing goods receipt
            // takes precedence over the generic unpaired reason. An empty LineData gives 0 == 0
            // and counts as success.
            if (this.TotalLines == this.PairedLines)
            {
                this.ReasonCode = ReasonCode.LinePairingSuccessful;
            }
            else if (this.GRNotFound)
            {
                this.ReasonCode = ReasonCode.MissingGoodsReceipt;
            }
            else
            {
                this.ReasonCode = ReasonCode.UnpairedMaterialInvoice;
            }
        }
    }
}
