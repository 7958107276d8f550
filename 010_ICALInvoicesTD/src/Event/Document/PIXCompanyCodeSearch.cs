/*
 * Splits the combined bill-to text and fills the company-code locator with associative-search
 * results. Execute reads BillToName, which PIXFieldCopy may have joined with address parts using
 * ';', and writes back only the part before the first ';'. It then searches the whole combined
 * text in the CompanyCodeASE database. Each result alternative and its subfields are copied onto
 * the DB_CompanyCode locator slot by slot, creating or removing entries so that the counts match
 * the search result.
 */
using System;
using ICAL.ComponentAccess;
using ICAL.CascadeAccess;
using ICAL.Framework.Settings;
using ICAL.Framework.Util.Numbers;
using ICAL.Invoices.Event.Document;
using ICAL.Invoices.Event.Document.PostExtract;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.Invoices.Data;
using Kofax.Cascade.Project;
using Kofax.Cascade.XDoc;

namespace ICAL.Invoices.TD.Event.Document
{
    /// <summary>
    /// This rule searches the company code for the bill-to address extracted by PIX.
    /// </summary>
    public class PIXCompanyCodeSearch : DocumentPostExtractRule
    {
        public PIXCompanyCodeSearch(ProjectContext ctx)
        : base(ctx)
        {
        }

        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            var BillToField = doc.GetFieldValue("BillToName", string.Empty) as String;
            var xdoc = ((ICAL.CascadeAccess.Document)doc.Workdoc).CscXDocument;
            // Only the field keeps the first segment, so "Name;Street;City" becomes "Name", while
            // the full joined string is still used for the search below.
            xdoc.Fields["BillToName"].Text = BillToField.Split(';')[0];
            var db = ((ICAL.CascadeAccess.Project)doc.Project).CscProject.Databases["CompanyCodeASE"];
            // For any other database type the search is skipped and the locator keeps its previous
            // alternatives.
            if (db.DatabaseType == CscDatabaseType.CscAssociativeSearchType) {
                var searchResult = (CscXDocField)((ICscAssociativeSearchDatabase)db.AssociativeSearch).SearchText(BillToField, 0);
                var xfield = xdoc.Locators.get_ItemByName("DB_CompanyCode");
                for (int i = 0; i < searchResult.Alternatives.Count; ++i) {
                    var src = searchResult.Alternatives[i];
                    // Existing alternatives are reused by index and new ones are created only past
                    // the end, so old entries are overwritten rather than duplicated.
                    var dst = i < xfield.Alternatives.Count ? xfield.Alternatives[i] : xfield.Alternatives.Create();
                    dst.Confidence = src.Confidence;
                    dst.Text = src.Text;
                    for (int j = 0; j < src.SubFields.Count; ++j) {
                        var subSrc = src.SubFields[j];
                        var subDst = j < dst.SubFields.Count ? dst.SubFields[j] : dst.SubFields.Create(subSrc.Name);
                        subDst.Confidence = subSrc.Confidence;
                        subDst.Text = subSrc.Text;
                    }
                    // Surplus subfields are removed from the back so the remaining indexes stay
                    // valid; with 5 old and 3 new subfields, indexes 4 and then 3 are removed.
                    for (int j = dst.SubFields.Count - 1; j >= src.SubFields.Count; --j) {
                        dst.SubFields.Remove(j);
                    }
                }
                // Alternatives are trimmed the same way, so a search with no alternatives leaves
                // the locator empty.
                for (int i = xfield.Alternatives.Count - 1; i >= searchResult.Alternatives.Count; --i) {
                    xfield.Alternatives.Remove(i);
                }
            }
        }
    }
}
