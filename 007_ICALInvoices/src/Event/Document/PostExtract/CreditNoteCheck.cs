/*
 * Marks a document as a credit note by setting its document type to CREDIT when the total looks
 * negative, unless the DTY setting IgnoreNegativeTotal is on. It checks for a leading minus, then
 * a trailing minus after a digit. It then checks the total's text line for minus, CR, CREDIT or
 * parenthesis forms.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.Util.FieldAccess;
using System;
using System.Linq;
using ICAL.Invoices.Component;

namespace ICAL.Invoices.Event.Document.PostExtract
{
    public class CreditNoteCheck : DocumentPostExtractRule
    {
        public CreditNoteCheck(ProjectContext ctx) : base(ctx)
        {
            
        }

        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            IFieldAccessor amountTotalField = GetField(doc, "AmountTotal");
            IFieldAccessor documentTypeField = GetField(doc, "DocumentType");

            // After sorting by weight, Candidates[0] below is the first-ranked total candidate.
            amountTotalField.SortCandidatesByWeight(true);

            if (!Settings.GetBooleanSetting("DTY", "IgnoreNegativeTotal"))
            {
                if (amountTotalField.Text.StartsWith("-"))
                {
                    documentTypeField.AssignText("CREDIT");
                    return;
                }
                else if (amountTotalField.Text.EndsWith("-") && amountTotalField.Text.Length > 1)
                {
                    // A trailing minus counts only after a digit, e.g. 125.00-; a text ending in a
                    // minus after another character skips the line checks below.
                    if (char.IsDigit(amountTotalField.Text[amountTotalField.Text.Length - 2]))
                    {
                        documentTypeField.AssignText("CREDIT");
                        return;
                    }
                }
                else if (amountTotalField.Candidates.Count > 0 && amountTotalField.Candidates[0].WordCount > 0)
                {
                    int lindex= amountTotalField.Candidates[0].GetWord(0).LineIndex;
                    if (lindex > -1)
                    {
                        // Spaces are removed so that 125.00 CR matches 125.00CR; the match is
                        // case-sensitive.
                        string line = doc.Workdoc.GetTextLine(lindex).Text.Replace(" ", "");
                        string amountVal = amountTotalField.Candidates[0].Text;
                        if (line.Contains("-" + amountVal) ||
                            line.Contains(amountVal + "CR") ||
                            line.Contains("CREDIT" + amountVal))
                        {
                            // The minus, CR and CREDIT forms also need CREDIT somewhere in the
                            // upper-case document text.
                            if (doc.TextUpperCase.Contains("CREDIT"))
                            {
                                documentTypeField.AssignText("CREDIT");
                                return;
                            }
                        }
                        // A total in parentheses on the line, such as (125.00), marks a credit on
                        // its own.
                        if (line.IndexOf("(" + amountTotalField.Text + ")") > -1)
                        {
                            documentTypeField.AssignText("CREDIT");
                            return;
                        }
                    }
                }
            }
        }
    }
}
