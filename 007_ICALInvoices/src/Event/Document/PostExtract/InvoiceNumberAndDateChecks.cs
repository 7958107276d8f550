using ICAL.ComponentAccess;
using ICAL.Framework;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.Invoices.Util;
using ICAL.Invoices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICAL.Invoices.Event.Document.PostExtract
{
    /// <summary>
    /// Rule for checking and changing the extracted invoice number.
    /// Select a candidate for the invoice date if none was found and ensure the correct
    /// invoice number candidate is selected.
    /// </summary>
    public class InvoiceNumberAndDateChecks : DocumentPostExtractRule
    {
        /// <summary>
        /// Reference to the date utils object
        /// </summary>
        protected DateUtils dateUtils;

        /// <summary>
        /// Initializes a new instance of the <see cref="InvoiceNumberAndDateChecks"/> class.
        /// </summary>
        /// <param name="ctx">Project context object.</param>
        public InvoiceNumberAndDateChecks(ProjectContext ctx) : base(ctx)
        {
            dateUtils = new DateUtils(ctx.Settings);
        }

        /// <summary>
        /// Executes the check.
        /// Select invoice number and date candidates if not found.
        /// </summary>
        /// <param name="doc">Extracted document object.</param>
        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            IFieldAccessor fieldInvoiceNo = GetField(doc, "InvoiceNumber");
            IFieldAccessor fieldDate = GetField(doc, "InvoiceDate");

            // Date first, so the later invoice number checks can compare against a selected date
            // position.
            SelectDateIfMissing(fieldInvoiceNo, fieldDate);

            SelectDateBesideCity(fieldDate, doc, vendorAddress);

            // Strip any date text glued onto the invoice number before checking whether the number
            // sits inside the date area.
            RemoveDateFromInvNo(fieldInvoiceNo, fieldDate);

            SelectInvoiceNumber(fieldInvoiceNo, fieldDate);
        }

        /// <summary>
        /// Select the date candidate if missing
        /// </summary>
        /// <param name="fieldInvoice">Invoice number field object</param>
        /// <param name="fieldDate">Invoice date field object</param>
        internal void SelectDateIfMissing(IFieldAccessor fieldInvoice, IFieldAccessor fieldDate)
        {
            if (!string.IsNullOrEmpty(fieldInvoice.Text) && string.IsNullOrEmpty(fieldDate.Text))
            {
                for (int i = 0; i < fieldDate.Candidates.Count; i++)
                {
                    ICandidate candidate = fieldDate.Candidates[i];
                    // Only a date candidate on the same page as the invoice number, with weight
                    // above 0.1, a top within one candidate height and a different left edge, is
                    // considered.
                    if (fieldInvoice.PageIndex == candidate.PageIndex && candidate.Weight > 0.1 &&
                        Math.Abs(fieldInvoice.Top - candidate.Top) <= candidate.Height && candidate.Left != fieldInvoice.Left)
                    {
                        string fdate = candidate.Text;
                        fdate = dateUtils.FormatDate(fdate, null, ctx.ProjectData.IsVerifier);
                        if (dateUtils.IsDate(fdate, false, true))
                        {
                            // Accept a date to the right of the number, or one ending at most 1000
                            // units to its left.
                            if (candidate.Left >= fieldInvoice.Left || fieldInvoice.Left - (candidate.Left + candidate.Width) <= 1000)
                            {
                                // Select candidate and exit
                                candidate.Weight = 1;
                                fieldDate.SelectCandidate(candidate);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Select date candidates by looking for a location/building beside them.
        /// </summary>
        /// <param name="fieldDate">Invoice date field object</param>
        /// <param name="doc">Extracted document object.</param>
        /// <param name="vendorAddress">Vendor address object.</param>
        private void SelectDateBesideCity(IFieldAccessor fieldDate, InvoiceDocument doc, VendorAddress vendorAddress)
        {
            // If we have a valid vendor and there are multiple date candidates, look for a city and building alias
            // to determine which is correct
            if (vendorAddress != null && !string.IsNullOrEmpty(vendorAddress.City) && fieldDate.Candidates.Count > 1)
            {
                // Sorting descending makes index 0 the highest weight, which a boosted candidate
                // must beat to be selected.
                fieldDate.SortCandidatesByWeight(true);
                double highestWeight = fieldDate.Candidates[0].Weight;
                List<WordMatch> locationMatches = doc.FindMatchingWords(vendorAddress.City, 1, 0.13, true, null, null);
                if (locationMatches != null)
                {
                    for (int i = 0; i < fieldDate.Candidates.Count; i++)
                    {
                        ICandidate dateCandidate = fieldDate.Candidates[i];
                        for (int j = 0; j < locationMatches.Count; j++)
                        {
                            IWord location = doc.Workdoc.GetWord(locationMatches[j].WordId);
                            // The city word must be on the same page, within 20 units vertically,
                            // and end left of the date with a gap of at most 200 units.
                            if (location.PageIndex == dateCandidate.PageIndex &&
                                Math.Abs(location.Top - dateCandidate.Top) <= 20 &&
                                location.Left + location.Width < dateCandidate.Left && (dateCandidate.Left - (location.Left + location.Width)) <= 200)
                            {
                                // Each date gets at most one 0.4 boost, because the break stops
                                // after the first matching city word.
                                dateCandidate.Weight += 0.4;
                                // A candidate that beats the top weight is selected and set to 1,
                                // so a later candidate in the loop can no longer pass this test.
                                if (dateCandidate.Weight > 0.5 && dateCandidate.Weight > highestWeight)
                                {
                                    dateCandidate.Weight = 1;
                                    fieldDate.SelectCandidate(dateCandidate);
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Select a better candidate for the invoice number
        /// </summary>
        /// <param name="fieldInvoice">Invoice number accessor</param>
        /// <param name="fieldDate">Invoice date accessor</param>
        private void SelectInvoiceNumber(IFieldAccessor fieldInvoice, IFieldAccessor fieldDate)
        {
            ICandidate candidateToSelect = null;
            // Runs only when the selected number lies inside the horizontal span of the date on
            // the same line, within 5 units.
            if (Math.Abs(fieldInvoice.Top - fieldDate.Top) <= 5 && fieldInvoice.Left >= fieldDate.Left &&
                !string.IsNullOrEmpty(fieldDate.Text) && !string.IsNullOrEmpty(fieldInvoice.Text) &&
                fieldInvoice.Left + fieldInvoice.Width <= fieldDate.Left + fieldDate.Width)
            {
                for (int i = 0; i < fieldInvoice.Candidates.Count; i++)
                {
                    ICandidate candidate = fieldInvoice.Candidates[i];
                    // Candidates outside that date span compete, and the one with the highest
                    // weight wins.
                    if (Math.Abs(candidate.Top - fieldDate.Top) > 5 || candidate.Left < fieldDate.Left ||
                        candidate.Left + candidate.Width > fieldDate.Left + fieldDate.Width)
                    {
                        // Prefer candidate with highest weight but not in the date area
                        if (candidateToSelect == null || candidate.Weight > candidateToSelect.Weight)
                        {
                            candidateToSelect = candidate;
                        }
                    }
                }
                if (candidateToSelect != null)
                {
                    // Select candidate and exit
                    candidateToSelect.Weight = 1;
                    fieldInvoice.SelectCandidate(candidateToSelect);
                    // The new number may also carry date text, so it is stripped again.
                    RemoveDateFromInvNo(fieldInvoice, fieldDate);
                }
            }
        }

        /// <summary>
        /// Remove date from invoice number
        /// </summary>
        /// <param name="objInvoice">Invoice number field object</param>
        /// <param name="objDate">Invoice date field object</param>
        private void RemoveDateFromInvNo(IFieldAccessor objInvoice, IFieldAccessor objDate)
        {
            // Only when the date starts inside the number's span and the number is longer than the
            // date can a date be a suffix of it.
            if (Math.Abs(objInvoice.Top - objDate.Top) <= 10 && objDate.Left < objInvoice.Left + objInvoice.Width &&
                objDate.Left > objInvoice.Left && !string.IsNullOrEmpty(objDate.Text) &&
                objInvoice.Text.Length > 1 && objInvoice.Text.Length > objDate.Text.Length)
            {
                int pos = -1;
                string dateOverlap = "";
                int st = 0;
                // Finds the first position where the number's tail matches the start of the date.
                // Example: number "4711" with date "11.03" matches at position 2, leaving "47".
                for (pos = 0; pos < objInvoice.Text.Length; pos++)
                {
                    st = Math.Min(objInvoice.Text.Length - pos, objDate.Text.Length);
                    string InvNoOverlap = objInvoice.Text.Substring(pos, st);
                    dateOverlap = objDate.Text.Substring(0, st);
                    if (InvNoOverlap == dateOverlap)
                        break;
                }
                // Position 0 would clear the whole number, so it is never cut.
                if (pos > 0)
                {
                    // Removing from the end keeps the lower indexes valid while characters are
                    // deleted.
                    for (int pos2 = (objInvoice.Text.Length - 1); pos2 >= pos; pos2--)
                    {
                        objInvoice.TextContainer.Remove(pos2, 1);
                    }
                }
            }
            if (objInvoice.Text.Length > 3)
            {
                string invNoText = objInvoice.Text.ToUpper().Trim();
                // Trailing words that precede a date on the same line are cut off the number.
                string[] remStr = { "DU", "DEL", "FECHA" };
                foreach (string str in remStr)
                {
                    if (invNoText.EndsWith(str))
                    {
                        CandidateCleaner.RemoveStringFromCandidate(objInvoice.TextContainer, str);
                    }
                }
            }
        }
    }
}
