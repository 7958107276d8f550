/*
 * Validates an invoice's VAT registration numbers when a VAT check applies, then hands the result
 * to an optional user exit. Validate has the numbers read onto the document, and only if that
 * succeeds does it run the rule checks. These are a PIX comparison against master numbers,
 * reverse-charge rules chosen by the tax sum, country-prefix matching and a local-amount or
 * exchange-rate check. A failure marks the VendorVATRegNo, BillToVATRegNo, LocalVATAmount,
 * ExchangeRate or CompanyCode field invalid with a numbered message. It also sets the valid flag,
 * which passes by reference through every step, to false.
 */
using ICAL.ComponentAccess;
using ICAL.Framework;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Event.Util;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Event.Document.Invoices
{
    public class Invoices_Document_Validate : DocumentEventHandler, Framework.Event.Document.IDocumentValidateEventHandler
    {
        /// <summary>
        /// Built once per handler from the project context and used for every VAT decision: whether
        /// a check is required, reading numbers, compliance settings and splitting master number
        /// lists.
        /// </summary>
        private readonly VATCompliancyUtils vatCompliancyCheck;

        public Invoices_Document_Validate(ProjectContext ctx) : base(ctx)
        {
            vatCompliancyCheck = new VATCompliancyUtils(ctx);
        }

        /// <summary>
        /// When a VAT check is required, the incoming valid flag is replaced by the outcome of
        /// reading the numbers, so a false from the caller becomes true if the read succeeds. The
        /// user exit always runs last and can change the final value.
        /// </summary>
        public void Validate(IWorkdoc workdoc, ref bool valid)
        {
            InvoiceDocument doc = new InvoiceDocument(ctx, workdoc);

            string invReason = doc.InvalidReason?.RuleID;

            if (vatCompliancyCheck.IsVATCheckRequired(doc, doc.GetField("VendorID"), invReason))
            {
                bool vatRegNumbersSet = SetVATRegNumbers(doc);
                valid = vatRegNumbersSet;

                if (vatRegNumbersSet)
                {
                    ValidateVATRegNumbers(doc, ref valid);
                }
            }

            ValidateViaUserExit(workdoc, ref valid);
        }

        /// <summary>
        /// Checks again whether VAT validation applies, so this method can be called on its own. It
        /// returns true only when the numbers were read. A read failure puts the exception message
        /// on the CompanyCode field and returns false.
        /// </summary>
        public bool SetVATRegNumbers(InvoiceDocument doc)
        {
            string invReason = doc.InvalidReason?.RuleID;
            if (!vatCompliancyCheck.IsVATCheckRequired(doc, doc.GetField("VendorID"), invReason))
            {
                return false;
            }

            try
            { 
                // Set the invoice VAT Reg Numbers from Vendor Master
                vatCompliancyCheck.ReadVATRegNumbers(doc);
            }
            catch (ICALException e)
            {
                HandleError(doc, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the VAT rules to the numbers already on the document. It stops early when no
        /// check is required, or when a PIX check fails, which has already set valid to false. It
        /// also stops when either VAT field is already invalid, so errors on those fields are not
        /// overwritten.
        /// </summary>
        public void ValidateVATRegNumbers(InvoiceDocument doc, ref bool valid)
        {
            try
            {
                string invReason = doc.InvalidReason?.RuleID;

                if (!vatCompliancyCheck.IsVATCheckRequired(doc, doc.GetField("VendorID"), invReason))
                {
                    return;
                }

                // For non-PIX documents, and in the verifier, CheckPIXDocument returns true
                // without comparing anything, so validation continues.
                if (!CheckPIXDocument(doc, ref valid))
                {
                    return;
                }

                // A missing CompanyCode field gives an empty company code for the lookups below.
                var companyCode = doc.GetField("CompanyCode") != null ? doc.GetField("CompanyCode").Text : "";

                IField invoiceVendorVATRegNoField = doc.GetField("VendorVATRegNo");
                IField invoiceBillToVATRegNoField = doc.GetField("BillToVATRegNo");
                
                if (!invoiceVendorVATRegNoField.Valid || !invoiceBillToVATRegNoField.Valid)
                {
                    return;
                }

                //Validate tax amounts to see if the Vendor and/ or Bill-To VAT Reg Number should be available
                // If there are no taxes on the invoice apply reverse charge logic for an EU Vendor
                // Invalidate an empty Vendor VAT Reg Nr. if the Vendor country is not the same as the company Country and both countries are EU members.
                double sumTaxAmount = doc.SumTax(false);
                // The zero-tax rules also need the company compliance check to pass. For example,
                // take a vendor record in "DE" with a VAT number, a company in "FR", both EU
                // members, and no tax on the invoice. A filled vendor field with an empty bill-to
                // field then gets message 87 on the bill-to field only.
                if (sumTaxAmount == 0 && vatCompliancyCheck.CheckVATCompliance(companyCode, false, true))
                {
                    VendorAddress vendorAddress = GetVendorAddress(doc, doc.VendorKey);
                    if (vendorAddress != null && vendorAddress.EUMember && !string.IsNullOrEmpty(vendorAddress.VATRegNo))
                    {
                        CompanyData companyAddress = ctx.CompanyDataLookup.GetCompanyData(companyCode);
                        if (companyAddress != null && !string.IsNullOrEmpty(companyAddress.Country) && companyAddress.Country != vendorAddress.Country)
                        {
                            CountryData companyCountryData = ctx.CountryDataLookup.GetCountryData(companyAddress.Country);
                            if (companyCountryData != null && companyCountryData.EUMember)
                            {
                                if (string.IsNullOrEmpty(invoiceVendorVATRegNoField.Text))
                                {
                                    valid = false;
                                    invoiceVendorVATRegNoField.Valid = false;
                                    invoiceVendorVATRegNoField.ErrorDescription = GetErrorMessage(86);
                                }

                                if (string.IsNullOrEmpty(invoiceBillToVATRegNoField.Text))
                                {
                                    valid = false;
                                    invoiceBillToVATRegNoField.Valid = false;
                                    invoiceBillToVATRegNoField.ErrorDescription = GetErrorMessage(87);
                                }
                            }
                        }
                    }
                }
                // If there are taxes on the invoice, show an error if the Bill-To VAT Reg Nr. or the Vendor VAT Reg Nr. Is empty 
                // or the country codes of both VAT Reg Nrs don't match.
                else if (sumTaxAmount > 0)
                {
                    // Check only if at least a Vendor or Bill-to VAT Registration number is empty or both have a different Country code
                    // then an error must be shown 
                    // (in both cases).
                    if (string.IsNullOrEmpty(invoiceVendorVATRegNoField.Text) || string.IsNullOrEmpty(invoiceBillToVATRegNoField.Text) ||
                            (
                                !string.IsNullOrEmpty(invoiceVendorVATRegNoField.Text) && !string.IsNullOrEmpty(invoiceBillToVATRegNoField.Text) &&
                                StringUtils.Left(invoiceVendorVATRegNoField.Text, 2) != StringUtils.Left(invoiceBillToVATRegNoField.Text, 2) &&
                                StringUtils.IsAlpha(StringUtils.Left(invoiceBillToVATRegNoField.Text, 2))))
                    {
                        // Check if reverse charge logic is applicable (failing the previous rule):
                        //      - if the Vendor is an EU Member
                        //      - if the company country is an EU Member 
                        //      - return an error if the Vendor VAT Registration Number is empty otherwise check for the other rule.
                        VendorAddress vendorAddress = GetVendorAddress(doc, doc.VendorKey);
                        // This block runs when either VAT field is empty, or when both are filled
                        // and their first two characters differ while the bill-to prefix is
                        // alphabetic. "DE123" against "FR456" qualifies; "DE123" against "123456"
                        // goes to the currency check instead. A negative tax sum enters neither
                        // branch. If the vendor is not an EU member, or the company or its country
                        // is missing, no field is marked and valid stays as it is.
                        if (vendorAddress != null && vendorAddress.EUMember)
                        {
                            CompanyData companyAddress = ctx.CompanyDataLookup.GetCompanyData(companyCode);

                            if (companyAddress != null && !string.IsNullOrEmpty(companyAddress.Country))
                            {
                                CountryData companyCountryData = ctx.CountryDataLookup.GetCountryData(companyAddress.Country);
                                // Unlike the zero-tax branch, this one does not require the
                                // company country to differ from the vendor country.
                                if (companyCountryData != null && companyCountryData.EUMember)
                                {
                                    if (string.IsNullOrEmpty(invoiceVendorVATRegNoField.Text))
                                    {
                                        valid = false;
                                        invoiceVendorVATRegNoField.Valid = false;
                                        invoiceVendorVATRegNoField.ErrorDescription = GetErrorMessage(86);
                                    }

                                    // If the reverse charge succeeds (Bill-To Vat Reg Nr.is missing, but now valid)
                                    // do the Local Amount and Exchange Rate check to see if at least one is available
                                    // otherwise show in both an error if the an Bill-to VAT Reg. Nr. is not available
                                    if (string.IsNullOrEmpty(invoiceBillToVATRegNoField.Text))
                                    {
                                        // If the compliance setting allows a missing bill-to
                                        // number, the field is cleared of errors and validity
                                        // depends on the local amount or exchange rate. An
                                        // earlier vendor error keeps the document invalid.
                                        if (vatCompliancyCheck.CheckVATCompliance(companyCode, true, false))
                                        {
                                            invoiceBillToVATRegNoField.Valid = true;
                                            invoiceBillToVATRegNoField.ErrorDescription = "";

                                            valid = CheckForLocalCurrencyOrExchangeRate(doc) && invoiceVendorVATRegNoField.Valid;
                                        }
                                        else
                                        {
                                            valid = false;
                                            invoiceBillToVATRegNoField.Valid = false;
                                            invoiceBillToVATRegNoField.ErrorDescription = GetErrorMessage(87);
                                        }
                                    }

                                    // Both fields get message 89 when filled numbers carry
                                    // different alphabetic prefixes, as with "DE123" and "AT456".
                                    if (!string.IsNullOrEmpty(invoiceBillToVATRegNoField.Text) && !string.IsNullOrEmpty(invoiceVendorVATRegNoField.Text) &&
                                        StringUtils.Left(invoiceVendorVATRegNoField.Text, 2) != StringUtils.Left(invoiceBillToVATRegNoField.Text, 2) &&
                                        StringUtils.IsAlpha(StringUtils.Left(invoiceBillToVATRegNoField.Text, 2)))
                                    {
                                        valid = false;
                                        invoiceVendorVATRegNoField.Valid = false;
                                        invoiceVendorVATRegNoField.ErrorDescription = GetErrorMessage(89);
                                        invoiceBillToVATRegNoField.Valid = false;
                                        invoiceBillToVATRegNoField.ErrorDescription = GetErrorMessage(89);
                                    }
                                }
                            }
                        }
                    }
                    // Otherwise do the Local Amount and Exchange Rate check to see if at least one is available
                    else
                    {
                        // Both numbers are filled here, and they either share their two-character
                        // prefix or the bill-to prefix is not alphabetic, so only the currency
                        // check decides valid.
                        valid = CheckForLocalCurrencyOrExchangeRate(doc);
                    }
                }

                //The reverse charge error messages were overwritten in the Reverse chargelogic if any fields are not valid.
                //Write back the old error messages.
                if (!invoiceVendorVATRegNoField.Valid || !invoiceBillToVATRegNoField.Valid)
                {
                    // The current messages are saved, then the PIX comparison is forced even in
                    // the verifier. CheckPIXDocument returns false only for a PIX document whose
                    // comparison failed. In that case, each field whose message was replaced ends
                    // up with the earlier message, a line break and the PIX message.
                    string oldVendorError = invoiceVendorVATRegNoField.ErrorDescription;
                    string oldBillToError = invoiceBillToVATRegNoField.ErrorDescription;
                    bool isPix = CheckPIXDocument(doc, ref valid, true);
                    if (!isPix && !oldVendorError.Equals(invoiceVendorVATRegNoField.ErrorDescription))
                    {
                        string reverseError = invoiceVendorVATRegNoField.ErrorDescription;
                        invoiceVendorVATRegNoField.ErrorDescription = oldVendorError + System.Environment.NewLine + reverseError;
                    }
                    if (!isPix && !oldBillToError.Equals(invoiceBillToVATRegNoField.ErrorDescription))
                    {
                        string reverseError = invoiceBillToVATRegNoField.ErrorDescription;
                        invoiceBillToVATRegNoField.ErrorDescription = oldBillToError + System.Environment.NewLine + reverseError;
                    }
                }
            }
            catch (ICALException e)
            {
                // Any ICALException from the checks makes the document invalid and is reported on
                // the CompanyCode field.
                valid = false;
                HandleError(doc, e);
            }
        }

        /// <summary>
        /// Returns true without checking when the workdoc is not a PIX document, or in the verifier
        /// unless force is set; &amp;&amp; binds tighter than ||. Both comparisons run before their
        /// results are combined, so both fields are marked even when the first one fails.
        /// </summary>
        private bool CheckPIXDocument(InvoiceDocument doc, ref bool valid, bool force = false)
        {
            if(!PixUtils.IsPixDocument(doc.Workdoc) || !force && this.ctx.ProjectData.IsVerifier)
            {
                return true;
            }
            bool checkBillToVat = CheckPIXBillToVATRegNo(doc, ref valid);
            bool checkVendorvat = CheckPIXVendorVATRegNo(doc, ref valid);
            return checkBillToVat && checkVendorvat;
        }

        private bool CheckPIXBillToVATRegNo(InvoiceDocument doc, ref bool valid)
        {
            bool billToVatIsValid = true;
            IField billToVatField = doc.GetField("BillToVATRegNo");
            string companyCode = doc.GetField("CompanyCode") != null ? doc.GetField("CompanyCode").Text : "";
            // The null-conditional call treats a missing lookup like a missing company, and
            // without company data the bill-to check passes.
            CompanyData companyData = ctx.CompanyDataLookup?.GetCompanyData(companyCode);
            if (companyData != null)
            {
                billToVatIsValid = CheckPixVATNumber(companyData.VATRegNumbers, companyData.Country, billToVatField, 273, ref valid);
            }
            return billToVatIsValid;
        }

        private bool CheckPIXVendorVATRegNo(InvoiceDocument doc, ref bool valid)
        {
            bool vendorVatIsValid = true;
            IField vendorVatField = doc.GetField("VendorVATRegNo");
            VendorAddress vendorAddress = GetVendorAddress(doc, doc.VendorKey);
            if (vendorAddress != null)
            {
                // Vendor numbers come from the vendor address record, and without an address the
                // check passes.
                vendorVatIsValid = CheckPixVATNumber(vendorAddress.VATRegNo, vendorAddress.Country, vendorVatField, 274, ref valid);
            }
            return vendorVatIsValid;
        }

        /// <summary>
        /// Compares a field with a master list of numbers. Numeric entries get the country put in
        /// front, so "123456789" with country "DE" is compared as "DE123456789". The comparison is
        /// exact and stops at the first match. If the list yields no non-empty number, the field is
        /// left alone and true is returned.
        /// </summary>
        private bool CheckPixVATNumber(string VATRegNumbers, string country, IField field, int errorCode, ref bool valid)
        {
            bool vatIsValid = true;
            bool vatFound = false;
            bool vatListFilled = false;
            string vendorVATRegNoList = string.Empty;
            foreach (string VATregNo in vatCompliancyCheck.ValidVATRegNumbers(VATRegNumbers))
            {
                string vatNumber = StringUtils.IsNumeric(VATregNo, false) && (country != null) ? country + VATregNo : VATregNo;
                if (!string.IsNullOrEmpty(vatNumber))
                {
                    vendorVATRegNoList += vatNumber + ", ";
                    vatListFilled = true;
                    if (vatNumber.Equals(field.Text))
                    {
                        vatFound = true;
                        break;
                    }
                }
            }
            if (vatListFilled && !vatFound)
            {
                vatIsValid = false;
                field.Valid = false;
                // Drops the trailing ", ", turning "DE1, DE2, " into "DE1, DE2". The result
                // replaces the "%VENDORVAT " placeholder, trailing space included, in the message
                // for errorCode.
                string errorMessage = vendorVATRegNoList.Remove(vendorVATRegNoList.Length - 2);
                field.ErrorDescription = GetErrorMessage(errorCode).Replace("%VENDORVAT ", errorMessage);
                valid = false;
            }
            return vatIsValid;
        }

        public void ValidateViaUserExit(IWorkdoc workdoc, ref bool valid)
        {
            // Does nothing when no DocumentValidate exit is registered. Otherwise the exit
            // receives valid by reference and can change the final result.
            ctx.UserExits.DocumentValidate?.Invoke(workdoc, ref valid);
        }

        /// <summary>
        /// Errors from reading or checking VAT numbers are reported on the CompanyCode field, not
        /// on the VAT fields.
        /// </summary>
        private void HandleError(InvoiceDocument doc, ICALException e)
        {
            IField CompanyCodeField = doc.GetField("CompanyCode");
            // Set Validate flag
            CompanyCodeField.Valid = false;
            CompanyCodeField.ErrorDescription = e.Message;
        }

        private VendorAddress GetVendorAddress(InvoiceDocument doc, string vendorID)
        {
            // The vendor address comes from the workdoc's address search field. Without that field
            // there is no address, and callers skip their vendor rules.
            IAddressSearchField vendorAddressField = ctx.VendorAddressFieldFactory.GetAddressSearchField(doc.Workdoc);

            if (vendorAddressField == null)
            {
                return null;
            }

            return vendorAddressField.GetAddress(vendorID);
        }

        /// <summary>
        /// Returns false when the country given by the vendor VAT number's first two characters has
        /// a currency that differs from the invoice Currency, and LocalVATAmount and ExchangeRate
        /// both parse to 0. Both of those fields then get message 88. For example, a number
        /// starting "GB" whose country data holds "GBP", on an invoice in "EUR" with zero in both
        /// fields, fails. This method never sets valid itself; callers assign its result.
        /// </summary>
        private bool CheckForLocalCurrencyOrExchangeRate(InvoiceDocument doc)
        {
            try
            {
                CountryData vendorCountryData = ctx.CountryDataLookup.GetCountryData(StringUtils.Left(doc.GetField("VendorVATRegNo").Text, 2));

                if (vendorCountryData != null && !string.IsNullOrEmpty(vendorCountryData.Currency) && doc.GetField("Currency").Text != vendorCountryData.Currency &&
                    AmountUtils.ParseAmount(doc.GetField("LocalVATAmount").Text, false) == 0.0 && AmountUtils.ParseAmount(doc.GetField("ExchangeRate").Text, false) == 0.0)
                {
                    doc.GetField("LocalVATAmount").Valid = false;
                    doc.GetField("LocalVATAmount").ErrorDescription = GetErrorMessage(88);
                    doc.GetField("ExchangeRate").Valid = false;
                    doc.GetField("ExchangeRate").ErrorDescription = GetErrorMessage(88);
                    return false;
                }
            }
            catch (RepositoryLookupException e)
            {
                // A failed country lookup is reported on the vendor VAT field, using the full
                // exception text when the message is empty.
                doc.GetField("VendorVATRegNo").Valid = false;
                doc.GetField("VendorVATRegNo").ErrorDescription = string.IsNullOrEmpty(e.Message) ? e.ToString() : e.Message;
                return false;
            }

            return true;
        }
    }
}
