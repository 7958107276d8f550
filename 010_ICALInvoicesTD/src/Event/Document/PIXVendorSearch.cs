/*
 * Joins six vendor fields with ';' into one query and runs the vendor address search. The first
 * hit becomes vendorAddress.
 */
using System.Text;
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
    /// This rule searches the vendor address from the vendor fields extracted by PIX.
    /// </summary>
    public class PIXVendorSearch : DocumentPostExtractRule
    {
        public PIXVendorSearch(ProjectContext ctx)
        : base(ctx)
        {
        }

        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(doc.GetFieldValue("VendorName1", string.Empty) + ";");
			sb.Append(doc.GetFieldValue("VendorName2", string.Empty) + ";");
            sb.Append(doc.GetFieldValue("VendorStreet1", string.Empty) + ";");
            sb.Append(doc.GetFieldValue("VendorStreet2", string.Empty) + ";");
            sb.Append(doc.GetFieldValue("VendorCity", string.Empty) + ";");
            sb.Append(doc.GetFieldValue("VendorZip", string.Empty) + ";");

            // Six empty fields still give ";;;;;;", which is 6 characters, so the search runs only
            // when the fields hold at least 10 characters between them.
            if (sb.Length > 15)
            {
                doc.VendorAddressField.Search(sb.ToString());

                // A search with no hits sets vendorAddress to null, replacing any address from
                // earlier rules. When the text is too short, the passed value stays untouched.
                if (doc.VendorAddressField.Count > 0)
                {
                    vendorAddress = doc.VendorAddressField.GetAddress(0);
                    return;
                }
                vendorAddress = null;
            }
        }
    }
}
