/*
 * Clears fields that apply only to certain vendor countries or settings. PST is cleared unless the
 * vendor country is CA, and the Mexican UUID unless it is MX. HST is cleared unless the TAX
 * setting BreakOutHSTForCanada is on. The invoice number of Korean documents is cleared when the
 * NUM setting RemoveInvNoForKorean is on.
 */
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util.FieldAccess;


namespace ICAL.Invoices.Event.Document.PostExtract
{
    public class CountryFieldChecks : DocumentPostExtractRule
    {
        public CountryFieldChecks(ProjectContext ctx) : base(ctx)
        {
        }

        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            // With no vendor address the country is null, so both PST and the Mexican UUID are
            // cleared.
            string vendorCountry = vendorAddress?.Country;

            IFieldAccessor pstFieldAccessor = GetField(doc, "PST");
            if (pstFieldAccessor != null && vendorCountry != "CA")
            {
                pstFieldAccessor.ClearValue();
            }

            IFieldAccessor cfdiUUIDFieldAccessor = GetField(doc, "MexicanUUID");
            if (cfdiUUIDFieldAccessor != null && vendorCountry != "MX")
            {
                cfdiUUIDFieldAccessor.ClearValue();
            }

            if (!Settings.GetBooleanSetting("TAX", "BreakOutHSTForCanada"))
            {
                IFieldAccessor hstFieldAccessor = GetField(doc, "HST");
                if (hstFieldAccessor != null)
                {
                    hstFieldAccessor.ClearValue();
                }
            }

            if (Settings.GetBooleanSetting("NUM", "RemoveInvNoForKorean") && doc.Korean)
            {
                IFieldAccessor invoiceNumberFieldAccessor = GetField(doc, "InvoiceNumber");
                if (invoiceNumberFieldAccessor != null)
                {
                    invoiceNumberFieldAccessor.ClearValue();
                }
            }
        }
    }
}
