/*
 * Decides whether VAT registration numbers are checked and fills the BillToVATRegNo and
 * VendorVATRegNo fields. CheckVATCompliance turns settings and per-company exception lists into a
 * yes or no. ReadVATRegNumbers uses that answer, then takes the company's numbers from company
 * data and the vendor's from the vendor address, accepting the first one found in the document
 * text. IsVATCheckRequired combines the same check with rule, field and field-settings conditions.
 */
using System.Collections.Generic;

using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using ICAL.Framework.Util;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Event.Util
{
    public class VATCompliancyUtils : InvoicesBase
    {
        public VATCompliancyUtils(ProjectContext ctx) : base(ctx)
        {
        }

        /// <summary>
        /// Check if document field VATRegNo should be filled in
        /// </summary>
        public bool IsVATCheckRequired(InvoiceDocument invDoc, IField vendorIDField, string invalidReasonRule)
        {
            string companyCodeText = invDoc.GetFieldValue("CompanyCode");

            // Only no rule, or one of these three rules, keeps the check active.
            bool activeInvalidReasonRule = invalidReasonRule == null || invalidReasonRule == "THIRDPARTYFREIGHT" || invalidReasonRule == "ALLOWNONPOVENDOR" || invalidReasonRule == "STOCKINVOICE";
            bool docHasVATRegNoFields = invDoc.FieldExists("VendorVATRegNo") && invDoc.FieldExists("BillToVATRegNo");
            bool hasRequiredFields = docHasVATRegNoFields && !string.IsNullOrEmpty(vendorIDField.Text) && !string.IsNullOrEmpty(companyCodeText);

            // Called with neither the vendor nor the cross-border option, so only the general
            // ActivateVATComplianceCheck switch and its exception list decide.
            bool checkVATNO = CheckVATCompliance(companyCodeText, false, false);

            FieldSettings billToVATRegNoFS = this.ctx.FieldSettingsLookup.GetFieldSettings("BillToVATRegNo");
            FieldSettings vendorVATRegNoFS = this.ctx.FieldSettingsLookup.GetFieldSettings("VendorVATRegNo");

            bool requiredSysFields = (billToVATRegNoFS != null && vendorVATRegNoFS != null && billToVATRegNoFS.Active && vendorVATRegNoFS.Active);

            // Every other condition holds, but one of the two field settings is missing or
            // inactive, so the check is skipped with a warning rather than silently.
            if (hasRequiredFields && activeInvalidReasonRule && checkVATNO && !requiredSysFields)
            {
                ctx.Log.Warn("VAT compliancy check enabled, but BillToVATRegNo or VendorVATRegNo are set to inactive - skipping VAT compliancy check");
            }

            bool isVATRequired = (hasRequiredFields && activeInvalidReasonRule && checkVATNO && requiredSysFields);

            return isVATRequired;
        }

        /// <summary>
        /// Look in analysis area workdoc to see which vat nos are mentioned
        /// </summary>
        public void ReadVATRegNumbers(InvoiceDocument invDoc)
        {
            string companyCodeText = invDoc.GetFieldValue("CompanyCode");

            if (CheckVATCompliance(companyCodeText, false, false))
            {
                bool isPix = PixUtils.IsPixDocument(invDoc.Workdoc);
                SetBillToVATRegNo(invDoc, companyCodeText, isPix);
                SetVendorVATRegNo(invDoc, isPix);
            }
        }

        private void SetBillToVATRegNo(InvoiceDocument invDoc, string companyCodeText,bool isPix)
        {
            if (invDoc.FieldExists("BillToVATRegNo") && !string.IsNullOrEmpty(companyCodeText))
            {
                var fieldText = invDoc.GetFieldValue("BillToVATRegNo");

                // An existing value is kept in the verifier and for Pix documents; elsewhere a
                // filled field is still recomputed whenever company data is found.
                if (string.IsNullOrEmpty(fieldText) || (!this.ctx.ProjectData.IsVerifier && !isPix))
                {
                    CompanyData compData = this.ctx.CompanyDataLookup?.GetCompanyData(companyCodeText);
                    if (compData != null)
                    {
                        // FindVATRegNo returns null when no number matches, and that null is still
                        // written to the field.
                        string vatRegNo = FindVATRegNo(invDoc, compData.VATRegNumbers, compData.Country, isPix);

                        IField billToVATRegNoField = invDoc.GetField("BillToVATRegNo");
                        billToVATRegNoField.Text = vatRegNo;
                    }
                }
            }
        }

        private void SetVendorVATRegNo(InvoiceDocument invDoc, bool isPix)
        {
            if (invDoc.FieldExists("VendorVATRegNo"))
            {
                var fieldText = invDoc.GetFieldValue("VendorVATRegNo");

                if (string.IsNullOrEmpty(fieldText) || (!this.ctx.ProjectData.IsVerifier && !isPix))
                {
                    VendorAddress vendorAddress = GetVendorAddress(invDoc);
                    // A vendor address without a VAT number or country leaves the field untouched.
                    if (vendorAddress != null && vendorAddress.VATRegNo != null && vendorAddress.Country != null)
                    {
                        string vatRegNo = FindVATRegNo(invDoc, vendorAddress.VATRegNo, vendorAddress.Country, isPix);

                        IField vendorVATRegnoField = invDoc.GetField("VendorVATRegNo");
                        vendorVATRegnoField.Text = vatRegNo;
                    }
                }
            }
        }

        /// <summary>
        /// Check if VAT Compliance check should be done
        /// </summary>
        public bool CheckVATCompliance(string companyCode, bool checkVendor, bool checkCrossBorder)
        {
            bool returnValue = false;
            bool isActivated = Settings.GetBooleanSetting("TAX", "ActivateVATComplianceCheck");
            string exceptions = Settings.GetStringSetting("TAX", "VATCheckCompanyCodeExceptions");

            // The exception list inverts the switch: with the check activated, listed company
            // codes are excluded; with it off, only listed codes are checked.
            if ((isActivated && !StringUtils.IsValueInList(exceptions, companyCode)) || (!isActivated && StringUtils.IsValueInList(exceptions, companyCode)))
            {
                returnValue = true;
            }

            // A vendor check entirely replaces the result from above with the VendorVATCheckOnly
            // decision. A cross-border check then replaces that, so when both flags are set the
            // cross-border settings decide.
            if (checkVendor)
            {
                isActivated = Settings.GetBooleanSetting("TAX", "VendorVATCheckOnly");
                exceptions = Settings.GetStringSetting("TAX", "VendorVATCheckCoCodeExceptions");

                if ((isActivated && !StringUtils.IsValueInList(exceptions, companyCode)) || (!isActivated && StringUtils.IsValueInList(exceptions, companyCode)))
                {
                    returnValue = true;
                }
                else
                {
                    returnValue = false;
                }
            }

            if (checkCrossBorder)
            {
                isActivated = Settings.GetBooleanSetting("TAX", "CheckVATCrossBorder");
                exceptions = Settings.GetStringSetting("TAX", "CrossBorderCoCodeExceptions");

                if ((isActivated && !StringUtils.IsValueInList(exceptions, companyCode)) || (!isActivated && StringUtils.IsValueInList(exceptions, companyCode)))
                {
                    returnValue = true;
                }
                else
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        private string FindVATRegNo(InvoiceDocument invDoc, string VATRegNumbers, string country, bool isPix = false)
        {
            string textUpper = null;
            foreach (var vatRegNo in ValidVATRegNumbers(VATRegNumbers))
            {
                // The upper-cased document text, without spaces and hyphens, is built once on
                // first use and never for Pix documents.
                if (!isPix && textUpper == null)
                {
                    textUpper = invDoc.TextUpperCase.Replace(" ", "").Replace("-", "");
                }

                // A Pix document accepts the first valid number without looking at the text.
                // Otherwise a number matches as a whole, without its first two characters, or as a
                // fuzzy word match; for AB123456 the text is also searched for 123456.
                if (isPix || textUpper.IndexOf(vatRegNo) > -1 || textUpper.IndexOf(StringUtils.Right(vatRegNo, vatRegNo.Length - 2)) > -1 || invDoc.ContainsWords(vatRegNo, 5, 0.28))
                {
                    //Add country to help improve accuracy? Remember not all VATRegNo are numeric
                    if (StringUtils.IsNumeric(vatRegNo) && country != null)
                    {
                        // A purely numeric number gets the country prefixed: 123456 with country
                        // AB returns AB123456.
                        return country + vatRegNo;
                    }
                    else
                    {
                        return vatRegNo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the normalised VAT registration numbers that are longer than 2 characters.
        /// </summary>
        public IEnumerable<string> ValidVATRegNumbers(string VATRegNumbers)
        {
            // The sequence is evaluated lazily, so nothing is split until the caller iterates; a
            // null or empty list yields no items.
            if (!string.IsNullOrEmpty(VATRegNumbers))
            {
                IList<string> arr = StringUtils.Split(VATRegNumbers, ',');

                foreach (string str in arr)
                {
                    string vatRegNo = StringUtils.FormatTextToAZ09(str);

                    //Only select items with more than 2 chars (to remove country code)
                    if (vatRegNo.Length > 2)
                    {
                        yield return vatRegNo;
                    }
                }
            }
        }

        private VendorAddress GetVendorAddress(InvoiceDocument doc)
        {
            string vendorKey = doc.VendorKey;

            IAddressSearchField addressSearchField = ctx.VendorAddressFieldFactory.GetAddressSearchField(doc.Workdoc);

            // A missing address search field gives null, and so no vendor address.
            return addressSearchField?.GetAddress(vendorKey);

        }
    }
}
