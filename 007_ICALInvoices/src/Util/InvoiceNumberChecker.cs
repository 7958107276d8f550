/*
 * Checks a captured invoice number against the vendor's earlier invoice numbers and throws an
 * ICALException when too few of them share its shape. Check reads its limits from the NUM
 * settings. Only when ValidateFromDB is set does it fetch up to MaxRecords history entries for the
 * vendor and document-type alias; otherwise it returns without checking. Each sample of equal
 * length is compared position by position, digit against digit and letter against letter,
 * optionally after InvoiceNumberSubstition has rewritten OCR misreads in the invoice number
 * itself. A sequencing test can take a match back when the number lies far below a numeric sample.
 */
using System;
using System.Collections.Generic;

using ICAL.ComponentAccess;
using ICAL.Framework;
using ICAL.Framework.Util;

namespace ICAL.Invoices.Util
{
    /// <summary> Checks an invoice number against the invoice number history of the vendor.</summary>
    public class InvoiceNumberChecker : InvoicesBase
    {
        public InvoiceNumberChecker(ProjectContext ctx) : 
            base(ctx)
        {
        }

        public void Check(ITextContainer invoiceNumber, string vendorID, string documentType)
        {
            string text = invoiceNumber.Text;

            // Missing text, vendor or document type makes the check a no-op rather than an error.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(documentType) || string.IsNullOrEmpty(vendorID))
            {
                return;
            }
            
            // A MaxRecords setting below 1 falls back to 20.
            int maxRecords = ctx.Settings.GetIntSetting("NUM", "MaxRecords", 20);
            if (maxRecords < 1)
            {
                maxRecords = 20;
            }

            // NoOfHits is raised to at least 2, so one matching history entry is never enough.
            int noOfHits = ctx.Settings.GetIntSetting("NUM", "NoOfHits", 2);
            if (noOfHits < 2)
            {
                noOfHits = 2;
            }

            string docTypeAlias;
            // INVOICE and CREDIT are mapped to their configured aliases for the history lookup;
            // other types are used as given.
            switch (documentType)
            {
                case "INVOICE":
                    docTypeAlias = ctx.Settings.GetStringSetting("NUM", "INVOICEALIAS", "INVOICE");
                    break;
                case "CREDIT":
                    docTypeAlias = ctx.Settings.GetStringSetting("NUM", "CREDITALIAS", "CREDIT");
                    break;
                default:
                    docTypeAlias = documentType;
                    break;
            }

            List<string> samples = new List<string>();

            bool validateFromDB = Settings.GetBooleanSetting("NUM", "ValidateFromDB", false);
            if (validateFromDB)
            {
                samples = ctx.InvoiceNumberHistory.GetInvoiceNumbers(vendorID, docTypeAlias, maxRecords);
                // Too little history to ever reach the required hits is reported as error 11, for
                // example one stored number when two hits are needed.
                if (samples.Count < noOfHits)
                {
                    throw new ICALException(GetErrorMessage(11));
                }

                // A SequencingLimit of zero or less falls back to 100.
                double threshold = Settings.GetDoubleSetting("NUM", "SequencingLimit", 100);
                if (threshold <= 0)
                {
                    threshold = 100;
                }

                int matchCount = 0;

                bool correctOCRMisreads = Settings.GetBooleanSetting("NUM", "CorrectOCRMisreads", false);

                foreach (string sample in samples)
                {
                    // Samples of another length never match and skip the character comparison.
                    bool match = sample.Length == text.Length;
                    if (match)
                    {
                        for (int i = 0; i < text.Length; i++)
                        {
                            // c1 comes from the text read at the start, so a substitution made in
                            // the invoice number does not change the characters compared later in
                            // this loop.
                            char c1 = text[i];
                            char c2 = sample[i];

                            bool substitutionMade = false;
                            
                            if (correctOCRMisreads)
                            {
                                bool breakLoop = false;
                                substitutionMade = InvoiceNumberSubstition(invoiceNumber, samples, i, noOfHits, c2, c1, 'I', '1', out breakLoop);
                                if (breakLoop)
                                {
                                    break;
                                }
                                
                                if (substitutionMade == false)
                                {
                                    substitutionMade = InvoiceNumberSubstition(invoiceNumber, samples, i, noOfHits, c2, c1, 'O', '0', out breakLoop);
                                    if (breakLoop)
                                    {
                                        break;
                                    }
                                }
                                
                                if (substitutionMade == false)
                                {
                                    substitutionMade = InvoiceNumberSubstition(invoiceNumber, samples, i, noOfHits, c2, c1, 'O', 'Q', out breakLoop);
                                    if (breakLoop)
                                    {
                                        break;
                                    }
                                }
                            }

                            // Without a substitution, a digit in the sample requires a digit in
                            // the invoice number and a letter requires a letter. Other sample
                            // characters accept anything, so AB-123 matches CD/456.
                            if (substitutionMade == false)
                            {
                                int digit = 0;
                                if (int.TryParse(sample.Substring(i, 1), out digit))
                                {
                                    if (!int.TryParse(c1.ToString(), out digit))
                                    {
                                        match = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (StringUtils.IsAlpha(sample.Substring(i, 1)) && !StringUtils.IsAlpha(c1.ToString()))
                                    {
                                        match = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (match)
                    {
                        matchCount++;

                        // With CheckSequencing on, which is the default, a match is taken back
                        // when both values are numeric and the invoice number lies more than the
                        // threshold below the sample. With threshold 100 and sample 5000, 4850 is
                        // below 4900 and is not counted.
                        bool checkSequencing = Settings.GetBooleanSetting("NUM", "CheckSequencing", true);
                        if (checkSequencing)
                        {
                            bool bothNumeric = StringUtils.IsNumeric(invoiceNumber.Text) && StringUtils.IsNumeric(sample);
                            if (bothNumeric)
                            {
                                // invoiceNumber.Text here includes any OCR substitution made
                                // above.
                                double invoiceNumberValue = StringUtils.ToDouble(invoiceNumber.Text);
                                double sampleValue = StringUtils.ToDouble(sample);

                                // if invoice number is lower than sample minus the threshold reduce match count
                                if (invoiceNumberValue < sampleValue - threshold)
                                {
                                    matchCount--;
                                }
                            }
                        }
                    }

                    // The scan stops early once matches exceed NoOfHits, for example after the
                    // third match when two are required.
                    if (matchCount > noOfHits)
                    {
                        // Enough matches found
                        break;
                    }
                }

                // Fewer matches than NoOfHits are reported as error 12.
                if (matchCount < noOfHits)
                {
                    throw new ICALException(GetErrorMessage(12));
                }
            }
        }

        /// <summary> Evaluate 1 candidate OCR substitution.</summary>
        /// <remarks>If the substitution fails: but the current char in the sample and the remaining candidate characters match, 
        /// the loop is interrupted and need not be continued.</remarks>
        /// <param name="invoiceNumber">The invoice number value under test.</param>
        /// <param name="samples">The historical samples of this invoice number.</param>
        /// <param name="charIndex">The current character position.</param>
        /// <param name="requiredNoOfHits">The number of hits required when matching.</param>
        /// <param name="sampleChar">The character in the current place in the sample.</param>
        /// <param name="invoceNumberChar">The character in the current place in the invoice number.</param>
        /// <param name="sampleCandidate">The sample character: the 'real' substituible character.</param>
        /// <param name="invoiceNumberCandidate">The invoice number character: the 'real' character.</param>
        /// <param name="breakLoop">Whether to interrupt the loop.</param>
        /// <returns> true if it succeeds, false if it fails.</returns>
        private bool InvoiceNumberSubstition(ITextContainer invoiceNumber, List<string> samples, int charIndex, int requiredNoOfHits, 
            char sampleChar, char invoceNumberChar, char sampleCandidate, char invoiceNumberCandidate, out bool breakLoop)
        {
            bool substitutionMade = false;
            breakLoop = false;

            // substitute on first occurance only
            if (sampleChar == sampleCandidate && invoceNumberChar == invoiceNumberCandidate)
            {
                int substitionCount = 0;

                // Counts each sample of the invoice number's current length with sampleCandidate
                // at charIndex, including the sample being compared. The length check keeps
                // charIndex inside each counted sample.
                foreach (string sample in samples)
                {
                    if (sample.Length == invoiceNumber.Text.Length)
                    {
                        if (sample[charIndex] == sampleCandidate)
                        {
                            substitionCount++;
                        }
                    }
                }

                if (substitionCount >= requiredNoOfHits)
                {
                    invoiceNumber.Substitute(charIndex, 1, sampleCandidate.ToString());
                    substitutionMade = true;
                }
                else
                {
                    breakLoop = true;
                }
            }

            return substitutionMade;
        }
    }
}
