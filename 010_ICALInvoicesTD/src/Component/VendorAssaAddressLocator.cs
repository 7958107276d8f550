/*
 * Vendor variant of the address locator. It uses a 35-column record layout and reads its client
 * filter column from GRL VendorFilterColumn. When an address is filled, it first fills the base
 * fields, then reads many vendor-specific fields through SRC mappings and derives EUMember. Last,
 * it calls the optional ReadVendorAddress user exit with the locator field, the id and the
 * address.
 */
using Kofax.Cascade.XDoc;
using ICAL.Framework.Logger;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.IPA;
using ICAL.CascadeAccess;
using ICAL.ComponentAccess;
using Kofax.Cascade.Project;

namespace ICAL.Invoices.TD.Component
{
    public class VendorAssaAddressLocator : AssaAddressLocator
    {
        /// <summary>
        /// Matches the last entry of the column list and the column name that AddFilter maps from
        /// 0/1 to False/True.
        /// </summary>
        public const string ColumnIntercompany = "InterCompany";
        /// <summary>
        /// Subfields from a database search are named by position from this list, in the database
        /// record order.
        /// </summary>
        private static readonly string[] columns = { "IndexID", "PartitionID", "ID", "SiteID",
"Name", "Address1", "Address2", "City", "Zip", "State", "Country", "POBox", "POBoxZip", "EUMember",
"Currency", "TaxID1", "TaxID2", "VATRegNo", "TaxJurCode", "TelNo", "InvoiceType",
"PaymentMethods", "BankDetails", "WithholdingTaxDetails", "CompanyCodes", "UtilityFlag", "PORSubscriberNo",
"ExternalVendorID", "ExternalSiteID", "VendorAccountGroup",
"AlternatePayee", "PermittedPayee", "SiretID", "VendorIdentifier",
"InterCompany"
                                                        };

        /// <summary>
        /// May be null, in which case no user exit runs.
        /// </summary>
        private UserExitRegistry userExitRegistry;
        protected override string[] ColumnNames
        {
            get { return columns; }
        }


        public VendorAssaAddressLocator(ILogger log, IProjectSettingStore settings, CscProject project, UserExitRegistry userExitRegistry, CscXDocument doc, string locatorName)
            : base(log, settings, project, doc, locatorName)
        {
            this.userExitRegistry = userExitRegistry;
            clientFilterColumn = settings.GetStringSetting("GRL", "VendorFilterColumn", null);
        }

        /// <summary>
        /// Subfields from a database search carry only names from the column list, so an SRC
        /// mapping to any other name logs an invalid-mapping error and leaves that property null.
        /// </summary>
        protected override void FillVendorAddress(string id, CscXDocFieldAlternative alternative, VendorAddress address)
        {
            base.FillVendorAddress(id, alternative, address);
            address.SiteID = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "SITEID", null), true);
            address.VATRegNo = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "VATREGNO", null));
            address.InvoiceType = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "INVOICETYPE", null), true);
            address.Currency = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "CURRENCY", null), true);
            address.UtilityFlag = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "UTILITYFLAG", null), true);
            address.BankDetails = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "BANKDETAILS", null), true);
            address.IBAN = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "IBAN", null), true);
            address.WHTaxDetails = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "WithholdingTaxDetails", null), true);
            address.PORSubNo = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "PORSubscriberNo", null));
            address.TaxJurCode = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "TAXJURCODE", null));
            address.POBox = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "POBOX", null));
            address.POBoxZip = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "POBOXZIP", null));
            address.PaymentMethods = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "PAYMENTMETHODS", null));
            address.ExternalID = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "EXTERNALVENDORID", null), true);
            address.ExternalSiteID = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "EXTERNALSITEID", null), true);
            address.AccountGroup = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "VENDORACCOUNTGROUP", null), true);
            address.AlternatePayee = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "ALTERNATEPAYEE", null), true);
            address.PermittedPayee = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "PERMITTEDPAYEE", null), true);
            address.CompanyCodes = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "COMPANYCODES", null), true);
            address.SiretID = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "SIRETID", null), true);
            address.VendorIdentifier = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "VENDORIDENTIFIER", null), true);
            address.Custom1 = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "CUSTOM1", null), true);
            address.Custom2 = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "CUSTOM2", null), true);
            address.Custom3 = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "CUSTOM3", null), true);
            address.Custom4 = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "CUSTOM4", null), true);
            address.Custom5 = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "CUSTOM5", null), true);

            var euMemberString = GetSubfieldValue(alternative, settings.GetStringSetting("SRC", "EUMEMBER", null));
            // True only when the trimmed subfield text equals the EUMemberAlias setting exactly;
            // for example " Y " with alias "Y" gives true. With no alias set, or no subfield
            // value, the result is false.
            address.EUMember = euMemberString != null && (euMemberString == settings.GetStringSetting("SRC", "EUMemberAlias", null));

            // Runs after every property is set, so the user exit sees the filled address and can
            // override any value.
            if (userExitRegistry != null && userExitRegistry.ReadVendorAddress != null)
                userExitRegistry.ReadVendorAddress(new Field { CscXDocField = this.field }, id, address);
        }
    }
}
