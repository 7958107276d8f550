using System.Collections.Generic;
using System.Linq;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;

namespace ICAL.Invoices.LinePairing.Processing
{
    /// <summary>
    /// the shared state used by line pairing
    /// </summary>
    internal class LinePairingCtx
    {
        #region fields
        /// <summary>
        /// All counts and line data in this context are read from and written to this one result,
        /// which is what PairLines returns.
        /// </summary>
        private LinePairingResult result;
        #endregion

        #region properties
        public LinePairingJob Job { get; private set; }

        public ProcessedDocument ProcessedDocument { get; private set; }


        public int TotalLines
        {
            get { return this.result.TotalLines; }
            set { this.result.TotalLines = value; }
        }

        public int PairedLines
        {
            get { return this.result.PairedLines; }
            set { this.result.PairedLines = value; }
        }

        public ReasonCode ReasonCode
        {
            get { return this.result.ReasonCode; }
            set { this.result.ReasonCode = value; }
        }

        public ErrorCode ErrorCode
        {
            get { return this.result.ErrorCode; }
            set { this.result.ErrorCode = value; }
        }

        /// <summary>
        /// Did we fail to find any GR lines in an otherwise valid scenario?
        /// Handy way to query if the RF correction status needs to be  N instead of F
        /// </summary>
        public bool GRNotFound
        {
            get { return this.result.GRNotFound; }
            set { this.result.GRNotFound = value; }
        }

        /// <summary>
        /// Starts true; a caller sets it to false once a line fails to pair.
        /// </summary>
        public bool AllLinesPaired { get; set; } = true;

        public List<LineData> LineData
        {
            get { return this.result.LineData; }
        }

        public LinePairingResult Result
        {
            get { return this.result; }
        }

        /// <summary>
        /// Is "Substitute Debits" feature enabled?
        /// </summary>
        public bool ActivateSubDebCheck { get; set; }

        #endregion

        #region construction
        public LinePairingCtx(LinePairingEnv env, LinePairingJob job)
        {
            this.Job = job;
            // The processed document is built once per context from the job's document and table.
            this.ProcessedDocument = new ProcessedDocument(env, job.Document, job.Table);

            result = new LinePairingResult();

            var settings = env.Settings;

            this.ActivateSubDebCheck = settings.GetBool("ActivateSubDebCheck", "LPR", false);
        }
        #endregion

        public void Add(LineData data)
        {
            //The following number for InvoiceDocItem is used both by external and internal systems, so
            //fundamentally this number must be equal to the the document number of the input document line.
            //It is calculated starting from 1 to the amount of lines.
            data.InvoiceDocItem = result.LineData.Count + 1;

            result.LineData.Add(data);
        }

        /// <summary>
        /// Patch up fields that are valid to pass back for an invoice with 3rd party freight invoices
        /// </summary>
        public void SetThirdPartyFreightStats()
        {
            // Applies when the document is flagged as third party freight or was marked invalid
            // for that reason.
            if (this.Job.Document.ThirdPartyFreight || this.Job.Document.InvalidReason == InvalidReasonCode.ThirdPartyFreight) 
            {
                if (this.ReasonCode == ReasonCode.UnableToResolveMiscCharges) // join up failure case - best have - in case future issues
                {
                    // The whole invoice is reported as one unpaired line with a freight-specific
                    // reason.
                    this.TotalLines = 1;
                    this.PairedLines = 0; // can't link this individual line because insufficient HKONT detail
                    this.ReasonCode = ReasonCode.UnableToResolveThirdPartyFreight;
                }
                else // try and pass back paired line where available - likelihood is that is a service line
                {
                    // Any other outcome is overwritten as successful, including earlier failure
                    // reasons.
                    this.ReasonCode = ReasonCode.LinePairingSuccessful;
                    // With more than one line every line is counted as paired; otherwise one
                    // paired line is reported even when LineData is empty.
                    if (this.LineData.Count > 1) // we have service lines or something that needs pairing
                    {
                        this.TotalLines = this.LineData.Count;
                        this.PairedLines = this.LineData.Count;
                    }
                    else // no service lines or similar - still should pass as OK (e.g. GR only)
                    {
                        this.TotalLines = 1;
                        this.PairedLines = 1;
                    }
                }
            }
        }
    }
}
