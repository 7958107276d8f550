/*
 * Validates the vendor ID of an invoice and, when a vendor record is found, copies vendor data
 * into related fields. Validate first records invoice-number and currency state in the document
 * data and clears pending UI requests. It then asks IsValidationRequired whether to check the
 * vendor at all; if so, an empty field is an error and otherwise ValidateFromAssa looks the
 * address up by the document's vendor key. A found address sets site, vendor ID, currency, utility
 * flag and bank data; outside the verifier it also sets the invoice type and runs plausibility
 * checks. In the verifier the PO number is validated last.
 */
using System;
using System.Collections.Generic;

using ICAL.Invoices.Data;

using ICAL.ComponentAccess;
using ICAL.Framework;
using ICAL.Framework.Util;
using ICAL.Framework.Event.Field;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Component;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Event.Field.Invoices
{
    public class VendorIDValidate : FieldValidateEventHandler, IFieldValidateEventHandler
    {
        /// <summary>
        /// One key serves both for posting the currency decision request and for reading its
        /// response, so the two stay linked.
        /// </summary>
        public const string KeyCurrencyFromVendor = "CurrencyFromVendor";


        /// <summary>
        /// Texts from the "INF" section; entry 1 is the currency prompt, whose "[CUR]" placeholder
        /// is replaced by the vendor currency.
        /// </summary>
        ICAL.Invoices.Util.TextMessageLookup infoTextLookup;
        /// <summary>
        /// Used only for NON-PO invoices; an ICALException it throws becomes the invoice number
        /// field's error text.
        /// </summary>
        ICAL.Invoices.Util.InvoiceNumberChecker invoiceNumberChecker;
        ICAL.Invoices.Event.Util.BankAccountExtractor bankAccountExtractor;

        public VendorIDValidate(ProjectContext ctx) : base(ctx)
        {
            vendorUtils = new ICAL.Invoices.Util.VendorUtils(ctx.Settings);
            infoTextLookup = new ICAL.Invoices.Util.TextMessageLookup(ctx.Settings, "INF", ctx.ProjectData, true);
            invoiceNumberChecker = new ICAL.Invoices.Util.InvoiceNumberChecker(ctx);
            bankAccountExtractor = new ICAL.Invoices.Event.Util.BankAccountExtractor(ctx);
        }

        public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
        {
            PreValidate(workdoc, field, ref valid, false, true, null);
        }

        /// <summary>
        /// The vendor ID result is written to the valid parameter, the field's Valid flag and its
        /// ErrorDescription together.
        /// </summary>
        public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
        {
            var doc = new InvoiceDocument(ctx, workdoc);

            // Null when the document has no invalid reason; it decides whether validation is
            // needed and whether ValidateFromAssa stops before copying vendor data.
            var invalidReasonRule = doc.InvalidReason?.RuleID;

            // Captures the invoice number's validity before ManualAddressDetermination may
            // invalidate it further down.
            ctx.GetDocumentData(workdoc).INOK = doc.GetField("InvoiceNumber").Valid;
            // Only ever true outside the verifier, and only when the currency field is empty.
            ctx.GetDocumentData(workdoc).NoCurrency = string.IsNullOrEmpty(doc.GetField("Currency").Text) && !ctx.ProjectData.IsVerifier;

            ClearPendingRequests(field, uiContext); // for e.g. overwritting request for currency message, when vendor address is corrected
            ctx.GetDocumentData(workdoc).CurrencyMessageShown = false;

            ValidateInvoiceTypeSettings(doc);
            ValidateWithFieldSettings(field, doc, ref valid);

            // An empty vendor ID gives error 3 and clears the vendor address and vendor-based
            // fields. Lookups run only while VND/VALIDATEFROMASSA is on, which defaults to true.
            if (IsValidationRequired(doc, invalidReasonRule)) {
                if (string.IsNullOrEmpty(field.Text))
                {
                    valid = false;
                    field.Valid = false;
                    field.ErrorDescription = GetErrorMessage(3);
                    doc.VendorAddressField.SetAddress(null, null);
                    ResetVendorBasedFields(doc);
                }
                else if (ctx.Settings.GetBooleanSetting("VND", "VALIDATEFROMASSA", true))
                {
                    ValidateFromAssa(doc, field, invalidReasonRule, ref valid, uiContext);
                }
            }
            else
            {
                // When no check is needed, the vendor ID is accepted as it stands. For documents
                // set to valid, with NUM/SkipForUtilityVendor on (default true), the invoice
                // number is accepted too.
                valid = true;
                doc.GetField("VendorID").Valid = true;
                field.ErrorDescription = "";

                if (doc.IsSetVendorToValid && ctx.Settings.GetBooleanSetting("NUM", "SkipForUtilityVendor", true))
                {
                    IField invoiceNumberField = doc.GetField("InvoiceNumber");
                    invoiceNumberField.Valid = true;
                    invoiceNumberField.ErrorDescription = string.Empty;
                }
            }

            // The returned flag is re-read from the vendor field after the PO number check, so any
            // change made there decides the result.
            if (ctx.ProjectData.IsVerifier)
            {
                Validate(doc, "PONumber", uiContext);
                valid = field.Valid;
            }
        }

        /// <summary>
        /// Requires the VendorID field setting to be active and the document not set to valid. In
        /// the verifier one more condition must hold: a reason rule of ALLOWNONPOVENDOR,
        /// THIRDPARTYFREIGHT, SETPOTOVALID or STOCKINVOICE; a PO invoice validated neither from SAP
        /// nor from the database; tmpDuplicatePO equal to "X"; VND/IGNOREPOVENDOR on; or type
        /// NON-PO. For example, a verifier PO invoice validated from SAP with no reason rule skips
        /// the vendor check.
        /// </summary>
        private bool IsValidationRequired(InvoiceDocument doc, string invalidReasonRule)
        {
            bool validationRequired = ctx.FieldSettingsLookup.GetFieldSettings("VendorID").Active;
            validationRequired &= !doc.IsSetVendorToValid;

            string invoiceType = doc.GetFieldValue("InvoiceType");

            if (validationRequired && ctx.ProjectData.IsVerifier) {
                bool reasonValid = invalidReasonRule == "ALLOWNONPOVENDOR" ||
                                   invalidReasonRule == "THIRDPARTYFREIGHT" ||
                                   invalidReasonRule == "SETPOTOVALID" ||
                                   invalidReasonRule == "STOCKINVOICE";
                bool poButPoNumberNotValidatedFromSap = invoiceType == "PO" && !ValidateFromSAP && !ctx.Settings.GetBooleanSetting("PON", "ValidateFromDB", false);

                validationRequired &= reasonValid
                                      || poButPoNumberNotValidatedFromSap
                                      || doc.Workdoc.GetStorageFieldValue("tmpDuplicatePO") == "X"
                                      || ctx.Settings.GetBooleanSetting("VND", "IGNOREPOVENDOR", false)
                                      || invoiceType == "NON-PO";

            }

            return validationRequired;
        }

        /// <summary>
        /// A missing vendor key gives error 83, and a key without an address gives error 4; both
        /// clear the address and vendor-based fields. Otherwise the vendor ID is marked valid
        /// first, and later steps may mark it invalid again.
        /// </summary>
        private void ValidateFromAssa(InvoiceDocument doc, IField field, string invalidReasonRule, ref bool valid,
            IUIContext uiContext)
        {
            IAddressSearchField searchField = doc.VendorAddressField;
            string externalVendorId = doc.VendorKey;

            if (string.IsNullOrEmpty(externalVendorId))
            {
                MarkVendorIDInvalid(doc, 83, ref valid);
                doc.VendorAddressField.SetAddress(null, null);
                 return;
            }
            var vendorAddress = searchField.GetAddress(externalVendorId);
            if (vendorAddress == null)
            {
                MarkVendorIDInvalid(doc, 4, ref valid);
                doc.VendorAddressField.SetAddress(null, null);
                return;
            }


            valid = true;
            doc.GetField("VendorID").Valid = true;
            field.ErrorDescription = string.Empty;

            // Under these two rules the address found is neither applied to the search field nor
            // copied into other fields.
            if (invalidReasonRule == "ALLOWNONPOVENDOR" || invalidReasonRule == "THIRDPARTYFREIGHT")
            {
                //don't validate further for ALLOWNONPOVENDOR rule. leave open for verifier to work with it.
                return;
            }

            searchField.SetAddress(vendorAddress);
            doc.GetField("SiteID").Text = vendorAddress.SiteID;
            if (StringUtils.Trim(vendorAddress.ExternalID) != null)
            {
                field.Text = vendorAddress.ExternalID;
            }
            CheckForCurrency(doc, vendorAddress, uiContext);
            SetUtilityFlag(doc, vendorAddress);
            bankAccountExtractor.CheckBankAccount(doc, vendorAddress);

            // SetInvoiceTypeFromVendor must run first, because ManualAddressDetermination reads
            // the InvoiceType it may update.
            if (!ctx.ProjectData.IsVerifier)
            {
                SetInvoiceTypeFromVendor(doc, vendorAddress);
                ManualAddressDetermination(doc, searchField, vendorAddress, ref valid);
            }
        }

        /// <summary>
        /// Used when no vendor address exists, so vendor-derived field values are cleared as well.
        /// </summary>
        private void MarkVendorIDInvalid(InvoiceDocument doc, int errorCode, ref bool valid)
        {
            MarkVendorIDInvalidWithoutResetFields(doc, errorCode, ref valid);
            ResetVendorBasedFields(doc);
        }

        /// <summary>
        /// Used by the plausibility checks after an address has been applied, so the copied vendor
        /// data stays in place.
        /// </summary>
        private void MarkVendorIDInvalidWithoutResetFields(InvoiceDocument doc, int errorCode, ref bool valid)
        {
            valid = false;
            doc.GetField("VendorID").Valid = false;
            doc.GetField("VendorID").ErrorDescription = GetErrorMessage(errorCode);
        }

        /// <summary>
        /// Both branches depend on CUR/DefaultVendorCurrency (default true). An empty currency
        /// field takes the vendor currency in upper case and becomes valid.
        /// </summary>
        private void CheckForCurrency(InvoiceDocument doc, VendorAddress vendorAddress, IUIContext uiContext)
        {
            string vendorAddressCurrency = vendorAddress != null ? vendorAddress.Currency : null;
            IField currencyField = doc.GetField("Currency");

            if (Settings.GetBooleanSetting("CUR", "DefaultVendorCurrency", true) && string.IsNullOrEmpty(currencyField.Text) && !string.IsNullOrEmpty(vendorAddressCurrency))
            {
                currencyField.Text = vendorAddressCurrency.ToUpper();
                currencyField.Valid = true;
                currencyField.ErrorDescription = "";

                //! is avoided when processing a verify task (check for $ unwanted in this, e.g.for AUD or CAD invoice )
                if (!ctx.ProjectData.IsVerifier && ctx.GetDocumentData(doc.Workdoc).DollarFound)
                {
                    //$ on invoice but e.g. AUD from master data
                    var currency = ctx.CurrencyLookup.GetCurrencies().Find(cur => cur.ISOCode == currencyField.Text);
                    if (currency?.Symbol != null && !new List<string>(currency.Symbol).Contains("$"))
                    {
                        ctx.GetDocumentData(doc.Workdoc).CurrencyInvalid = true;
                        currencyField.Valid = false;
                    }

                }
            }
            // In the verifier this only runs when field and vendor currency differ. The comparison
            // is case-sensitive, so "EUR" against "eur" counts as a difference.
            if (ctx.ProjectData.IsVerifier &&
                Settings.GetBooleanSetting("CUR", "DefaultVendorCurrency", true) &&
                !string.IsNullOrEmpty(currencyField.Text) &&
                !string.IsNullOrEmpty(vendorAddressCurrency) &&
                currencyField.Text != vendorAddressCurrency)
            {
                // With the popup disabled, the vendor currency is written in upper case without
                // asking.
                if (Settings.GetBooleanSetting("INF", "DisableCurrencyPopup", false))
                {
                    currencyField.Text = vendorAddressCurrency.ToUpper();
                    return;
                }

                if (uiContext != null)
                {
                    // The second value passed is the vendor currency, a hyphen and the field
                    // currency, e.g. "USD-EUR". An existing response overwrites the field only if
                    // accepted; with no response yet, a request is posted.
                    IUserDecisionResponse response = GetDecisionResponse(doc, uiContext, KeyCurrencyFromVendor, vendorAddressCurrency + "-" + currencyField.Text);
                    if (null != response)
                    {
                        if (response.Accepted)
                        {
                            currencyField.Text = vendorAddressCurrency;
                        }
                    }
                    else
                    {
                        string tmpStr = infoTextLookup.GetText(1);
                        tmpStr = tmpStr.Replace("[CUR]", vendorAddressCurrency);
                        uiContext.AddDecisionRequest(new UserDecisionRequest
                                                     {
                                                         Key = KeyCurrencyFromVendor,
                                                         FieldName = ctx.FieldNameMapping.GetExternalName("VendorID"),
                                                         MessageText = tmpStr
                                                     });
                    }
                }
            }
        }

        /// <summary>
        /// Copies the vendor's invoice type in three cases: SetByVendor is on and the company code
        /// is filled and not in the exception list; SetByVendor is off and the code is filled and
        /// listed; or SetByVendor is on and no exception setting exists. A vendor type equal to
        /// POVALUE after upper-casing gives "PO", and NPOVALUE gives "NON-PO". Any other type
        /// leaves the field unchanged.
        /// </summary>
        private void SetInvoiceTypeFromVendor(InvoiceDocument doc, IVendorAddress vendorAddress)
        {
            if (vendorAddress != null && !string.IsNullOrEmpty(vendorAddress.InvoiceType))
            {
                bool setByVendor = ctx.Settings.GetBooleanSetting("ITY", "SetByVendor", false);
                bool onlyForCCContainingFile = !string.IsNullOrEmpty(doc.GetFieldValue("CompanyCode"));
                bool inCCFileExceptions = onlyForCCContainingFile && StringUtils.IsValueInList(Settings.GetStringSetting("ITY", "SetByVendorCCExceptions"), doc.GetFieldValue("CompanyCode"));
                if ((setByVendor && onlyForCCContainingFile && !inCCFileExceptions) ||
                    (!setByVendor && onlyForCCContainingFile && inCCFileExceptions) ||
                    (setByVendor && Settings.GetStringSetting("ITY", "SetByVendorCCExceptions") == null))
                {
                    if (vendorAddress.InvoiceType.ToUpper() == Settings.GetStringSetting("ITY", "POVALUE")) {
                        doc.GetField("InvoiceType").Text = "PO";
                    }
                    else if (vendorAddress.InvoiceType.ToUpper() == Settings.GetStringSetting("ITY", "NPOVALUE")) {
                        doc.GetField("InvoiceType").Text = "NON-PO";
                    }
                }
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. A score below 20 gives error 26. A
        /// second address scoring at least as high gives error 34 unless its adjusted ID is a
        /// permitted payee. A failed name/VAT check gives error 26. For example, scores 45 and 45
        /// fail, while 45 and 44 pass.
        /// </summary>
        private void ManualAddressDetermination(InvoiceDocument doc, IAddressSearchField searchField, VendorAddress vendorAddress, ref bool valid)
        {
            int vendorSearchScore = VendorUtils.ValidateVendorInfo(doc, vendorAddress);
            if (vendorSearchScore < 20)
            {
                //no match
                MarkVendorIDInvalidWithoutResetFields(doc, 26, ref valid);
                return;
            }
            if (searchField.Count > 1)
            {
                //Std: Plausibility check
                VendorAddress secondaddress = searchField.GetAddress(1);
                if (secondaddress != null)
                {
                    if (VendorUtils.ValidateVendorInfo(doc, secondaddress) >= vendorSearchScore &&
                        !StringUtils.IsValueInList(vendorAddress.PermittedPayee, vendorUtils.AdjustVendorID(secondaddress.ID, false)))
                    {
                        MarkVendorIDInvalidWithoutResetFields(doc, 34, ref valid);
                        return;
                    }
                }
            }
            if (!CheckVendorAddress(doc, vendorAddress))
            {
                MarkVendorIDInvalidWithoutResetFields(doc, 26, ref valid);
                return;
            }
            // The invoice number is checked against the stored internal vendor ID, or else the
            // vendor ID text. It is skipped only for utility vendors while
            // NUM/SkipForUtilityVendor is on. A failure invalidates the invoice number but leaves
            // the vendor valid.
            if (doc.GetFieldValue("InvoiceType") == "NON-PO")
            {
                //std: validate invoice number
                if (doc.Workdoc.GetStorageFieldValue("UtilityFlag") != "YES" || !Settings.GetBooleanSetting("NUM", "SkipForUtilityVendor", true))
                {
                    IField invoiceNoField = doc.GetField("InvoiceNumber");
                    string internalVendorId = doc.Workdoc.GetStorageFieldValue("InternalVendorID");
                    string externalVendorId = string.IsNullOrEmpty(internalVendorId) ? doc.GetField("VendorID").Text : internalVendorId;
                    try
                    {
                        invoiceNumberChecker.Check(invoiceNoField, externalVendorId, doc.GetFieldValue("DocumentType"));

                    }
                    catch (ICALException exception)
                    {
                        invoiceNoField.Valid = false;
                        invoiceNoField.ErrorDescription = exception.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Passes outright unless VND/CheckNameForNOPO is on. Otherwise the upper-cased vendor name
        /// is searched as words, or, with spaces removed from both sides, as a case-insensitive
        /// substring. If that fails, the VAT number is searched the same way, but its substring
        /// search is case-sensitive. An empty name fails without trying the VAT number.
        /// </summary>
        private bool CheckVendorAddress(InvoiceDocument doc, VendorAddress vendorAddress)
        {
            if (!Settings.GetBooleanSetting("VND", "CheckNameForNOPO", false))
            {
                return true;
            }
            string searchVendor = !string.IsNullOrEmpty(vendorAddress.Name) ? vendorAddress.Name.ToUpper() : null;
            if (searchVendor != null)
            {
                // Cutting happens only when the first blank lies past index 4: "HARBOUR SUPPLIES"
                // becomes "HARBOUR", while "BLUE SKY LTD" stays whole because "BLUE" has four
                // letters.
                int indexOfFirstBlank = searchVendor.IndexOf(' ');
                if (indexOfFirstBlank > 4)
                {
                    //if first word has more than 4 characters, search only for this word.
                    searchVendor = searchVendor.Substring(0, indexOfFirstBlank);
                }
                string docText = doc.Workdoc.Text.Replace(" ", "");
                if (doc.ContainsWords(searchVendor, 4, 0.28, false, null) || docText.IndexOf(searchVendor.Replace(" ", "") , System.StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(vendorAddress.VATRegNo))
                {
                    if (doc.ContainsWords(vendorAddress.VATRegNo, 4, 0.28, false, null) || docText.IndexOf(vendorAddress.VATRegNo.Replace(" ", "")) > -1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
