using System;
using System.Collections.Generic;
using System.Linq;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.LinePairing
{
    /// <summary>
    /// the result of the line pairing process
    /// </summary>
    public class LinePairingResult
    {

        /// <summary>
        /// the pairing information 
        /// corresponding to the lines in the invoice.
        /// </summary>
        public List<LineData> LineData { get; set; }
        /// <summary>
        /// how many lines were on the invoice
        /// </summary>
        public int TotalLines { get; set; }
        /// <summary>
        /// how many of the lines on the invoice were paired
        /// </summary>
        public int PairedLines { get; set; }
        /// <summary>
        /// How many are unpaired
        /// </summary>
        public int UnpairedLines
        {
            get
            {
                if (LineData != null)
                {
                    // Lines marked "U" are unpaired; a null LineData counts as zero.
                    return LineData.Count(el => el.PairingResultType == "U");
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// How many are available for pairing
        /// </summary>
        public int AvailableLines
        {
            get
            {
                if (LineData != null)
                {
                    // A line with no pairing type yet is counted as available, the same as one
                    // marked "A".
                    return LineData.Count(el => (el.PairingResultType == null || el.PairingResultType == "A"));
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// The reason for any failure in line pairing
        /// </summary>
        public ReasonCode ReasonCode { get; set; }
        /// <summary>
        /// The error code if there is a failure in line pairing
        /// </summary>
        public ErrorCode ErrorCode { get; set; }
        /// <summary>
        /// Did we fail to find any GR lines in an otherwise valid scenario?
        /// Handy way to query if the RF correction status needs to be  N instead of F
        /// </summary>
        public bool GRNotFound { get; set; }
        /// <summary>
        /// This is just used for detailed debugging
        /// </summary>
        public List<AccountingData> GLData { get; set; }

        public float UnplannedDelCost { get; set; }
        /// <summary>
        /// True only when pairing was attempted and ended in a reason that calls for correction.
        /// </summary>
        public bool CorrectionRequired
        {
            get
            {
                // These reasons are excluded because they end without correction; in addition, if
                // no line is available and none is paired, pairing was not attempted, so no
                // correction is asked for either.
                return (this.ReasonCode != ReasonCode.Fail && // if internal error - always set to F
                    this.ReasonCode != ReasonCode.LinePairingSuccessful && // means we are OK! no correction
                    this.ReasonCode != ReasonCode.AllPOLinesUsedOrDeleted && // if all used or deleted - F?
                    this.ReasonCode != ReasonCode.NoAvailablePOLines && // no free line on PO - F?
                    this.ReasonCode != ReasonCode.PONumberNotUniqueInDatabase && // if dup PO  - always set to F 
                    this.ReasonCode != ReasonCode.POTooLarge &&
                    (this.AvailableLines != 0 || this.PairedLines != 0)); // i.e. no available lines or paired lines at all,
                // means that we did not attempt pairing at all- no correction or possibly NP?
            }
        }

        /// <summary>
        /// This is used to record a block string in the document.
        /// Outputed from Invoice Line Pairing status.
        /// Requested by design document to have this information
        /// and then record it in the data base.
        /// </summary>
        public string Block { get; set; }


        public LinePairingResult()
        {
            // Both lists start empty so the counting properties and callers can add to them
            // without null checks.
            LineData = new List<LineData>();
            GLData = new List<AccountingData>();
        }


    }
}
