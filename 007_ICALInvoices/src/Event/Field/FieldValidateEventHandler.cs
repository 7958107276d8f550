/*
 * Base for invoice field validation handlers. It normalizes a field's text according to its field
 * settings and checks length and masks, reconciles the header amounts with the line items and VAT
 * table, and applies defaults, required-field rules and country filters. ValidateWithFieldSettings
 * runs these settings-driven rules and calls the overridable ValidateType hook for non-empty text.
 * The Validate overloads find the handler registered for a field, start from the field's current
 * Valid flag and write the handler's result back. Decision responses from a UI context are copied
 * into document storage under "Response." keys, so they can be read back when the context no
 * longer holds them.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Util.Numbers;

namespace ICAL.Invoices.Event.Field
{
    /// <summary>
    /// Abstract base class: derived handlers supply their type-specific check through ValidateType
    /// and may override PreValidate, FieldTextFormatting and SetDefaultValue.
    /// </summary>
    public abstract class FieldValidateEventHandler : FieldEventHandler
    {
        /// <summary>
        /// Extra gate for the amount cross validation in ValidateWithFieldSettings. It defaults to
        /// true, and the AMT DeactivateCrossValidation setting and the verifier check must also
        /// allow it before ValidateAmount runs there.
        /// </summary>
        public bool EnableAmountCrossValidation { get; set; } = true;

        /// <summary>
        /// Key of a boolean in the TAX settings section. When it is on, the subtotal comes from the
        /// VAT table's taxable amounts, AmountSubtotal and AmountTax are not rewritten by the cross
        /// validation, and an extra total check applies.
        /// </summary>
        public const string ExtractTaxIntoVATTable = "ExtractTaxIntoVATTable";

        /// <summary>
        /// Numbers of the validation messages in the ERR messages table, between the amount
        /// messages (13 to 17) and the invoice number message (25).
        /// </summary>
        protected static class ValidationErrorMessage
        {
            public const int FieldNotValid = 18;
            public const int AmountNotValid = 19;
            public const int DateNotValid = 20;
            public const int DateNotInCurrentMonth = 21;
            public const int DateOutsideOfRange = 22;
            public const int DateTooFarInFuture = 23;
        }

        /// <summary>
        /// Built once from the project settings when the handler is constructed.
        /// </summary>
        protected VendorUtils vendorUtils;

        protected FieldValidateEventHandler(ProjectContext ctx) : base(ctx)
        {
            vendorUtils = new VendorUtils(Settings);
        }

        /// <summary>
        /// True only when both the PON ValidateFromSAP and the SAP ConnectToSAP settings are on; a
        /// missing setting counts as off.
        /// </summary>
        protected bool ValidateFromSAP
        {
            get
            {
                return
                    Settings.GetBooleanSetting("PON", "ValidateFromSAP", false)
                    && Settings.GetBooleanSetting("SAP", "ConnectToSAP", false);
            }
        }

        /// <summary>
        /// Pre validation method.
        /// </summary>
        /// <param name="workdoc"></param>
        /// <param name="field"></param>
        /// <param name="valid"></param>
        public virtual void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
        {
        }

        /// <summary>
        /// Pre validation method
        /// </summary>
        /// <param name="workdoc"></param>
        /// <param name="field"></param>
        /// <param name="valid"></param>
        /// <param name="alwaysValid"></param>
        /// <param name="emtpyValueAllowed"></param>
        public void PreValidate(IWorkdoc workdoc, IField field, ref bool valid, bool alwaysValid, bool emtpyValueAllowed = false, List<string> allowedValues = null)
        {
            // The three checks are exclusive and run in this order. alwaysValid wins over
            // everything and clears the error text. An allowed empty value is accepted without
            // touching ErrorDescription. Only after that is the allowed-value list consulted, and
            // if none of the three applies, valid and the field are left as they came in.
            if (alwaysValid)
            {
                field.Valid = true;
                field.ErrorDescription = string.Empty;
                valid = true;
                return;
            }

            if (emtpyValueAllowed && string.IsNullOrEmpty(field.Text))
            {
                field.Valid = true;
                valid = true;
                return;
            }

            // Matching uses List.Contains, so it is exact and case-sensitive. For allowedValues
            // ["A","B"] and text "C", the field becomes invalid with "Value must be one of: A, B".
            if (allowedValues != null)
            {
                if (!allowedValues.Contains(field.Text))
                {
                    field.Valid = false;
                    valid = false;

                    var all = new StringBuilder();
                    foreach (var allowed in allowedValues)
                    {
                        // The separator is written only between entries, so the list never ends in
                        // a comma.
                        if (all.Length > 0) all.Append(", ");
                        all.Append(allowed);
                    }
                    field.ErrorDescription = "Value must be one of: " + all.ToString();
                }
                else
                {
                    field.Valid = true;
                    valid = true;
                    field.ErrorDescription = "";
                }
            }
        }

        /// <summary>
        /// Formatting the text from the document field
        /// </summary>
        /// <param name="textContainer"></param>
        /// <param name="fieldName"></param>
        /// <param name="fs"></param>
        /// <param name="country"></param>
        /// <returns>isValid</returns>
        public virtual FieldState FieldTextFormatting(ITextContainer textContainer, string fieldName, FieldSettings fs, string country)
        {
            // textContainer, fieldName and fs must all be non-null.
            if (textContainer == null)
            {
                throw new ArgumentNullException("textContainer", "text container cannot be null");
            }
            if (fieldName == null)
            {
                throw new ArgumentNullException("fieldName", "field name cannot be null");
            }
            if (fs == null)
            {
                throw new ArgumentNullException("fs", "field settings cannot be null");
            }
            // The state starts valid, and each failing length or mask check below overwrites
            // Message, so when several checks fail the last one's message is returned. All edits
            // happen in place on textContainer, and each check sees the text as the earlier steps
            // left it.
            var state = new FieldState(true, string.Empty);
            char[] seperator = { ',' };
            bool validMask = false;
            bool validMask2 = false;
            string validMaskList = string.Empty;
            // Remove Blanks
            if (fs.RemoveBlanks)
            {
                // Walking from the end keeps the indexes still to be visited stable while
                // characters are removed.
                for (var i = textContainer.Text.Length - 1; i >= 0; i -= 1)
                {
                    if (char.IsWhiteSpace(textContainer.Text[i]))
                    {
                        textContainer.Remove(i, 1);
                    }
                }
            }

            // Remove chars not allowed at start or end of string
            if (fs.RemoveStartEnd)
            {
                // Strips any run of characters that are neither letters nor digits from both ends;
                // a text made only of punctuation becomes empty.
                while (textContainer.Text.Length > 0 && !char.IsLetterOrDigit(textContainer.Text[0]))
                    textContainer.Remove(0, 1);
                while (textContainer.Text.Length > 0 && !char.IsLetterOrDigit(textContainer.Text[textContainer.Text.Length - 1]))
                    textContainer.Remove(textContainer.Text.Length - 1, 1);
            }

            // Remove All Specials
            if (fs.RemoveAllSpecials)
            {
                // Whitespace survives this step even though it is neither letter nor digit, and so
                // does any character listed in KeepCertainSpecials (IndexOf gives -1 for a
                // character that is not listed).
                for (var i = textContainer.Text.Length - 1; i >= 0; i -= 1)
                {
                    if (!char.IsLetterOrDigit(textContainer.Text[i]) && !char.IsWhiteSpace(textContainer.Text[i]))
                    {
                        if (fs.KeepCertainSpecials == null || fs.KeepCertainSpecials.IndexOf(textContainer.Text[i]) <= -1)
                        {
                            textContainer.Remove(i, 1);
                        }
                    }
                }
            }

            // Remove Leading Zeros
            if (fs.RemoveLeadingZeros)
            {
                // Strips every leading '0', so "000" becomes empty rather than "0".
                while (textContainer.Text.Length > 0 && textContainer.Text[0] == '0')
                {
                    textContainer.Remove(0, 1);
                }
            }

            //Substring
            if (fs.SubstringStartPos != 0 && fs.SubstringLength > 0)
            {
                // A start or length of 0 skips the substring step entirely. A positive start is
                // 1-based, and the text must be longer than start+length-1. For example, "ABCDEFG"
                // with start 3 and length 2 passes (7 > 4), loses indexes 1 and 0 to become
                // "CDEFG", and is cut to "CD". Text of four characters or fewer is left unchanged.
                if (fs.SubstringStartPos > 0)
                {
                    if (textContainer.Text.Length > fs.SubstringStartPos + fs.SubstringLength - 1)
                    {
                        if (fs.SubstringStartPos > 1)
                        {
                            for (var i = fs.SubstringStartPos - 2; i >= 0; i -= 1)
                            {
                                textContainer.Remove(i, 1);
                            }
                        }
                        if (textContainer.Text.Length > fs.SubstringLength)
                        {
                            for (var i = textContainer.Text.Length - 1; i > fs.SubstringLength - 1; i -= 1)
                            {
                                textContainer.Remove(i, 1);
                            }
                        }
                    }
                }
                else if (fs.SubstringStartPos < 0
                    && textContainer.Text.Length >= Math.Abs(fs.SubstringStartPos)
                    && fs.SubstringLength <= Math.Abs(fs.SubstringStartPos))
                {
                    // A negative start counts from the end and applies only when the text has at
                    // least that many characters and the length fits inside them. For example,
                    // "ABCDEFG" with start -4 and length 2 drops indexes 2 down to 0 to become
                    // "DEFG", then is cut to "DE".
                    if (textContainer.Text.Length > Math.Abs(fs.SubstringStartPos))
                    {
                        for (var i = textContainer.Text.Length - Math.Abs(fs.SubstringStartPos) - 1; i >= 0; i -= 1)
                        {
                            textContainer.Remove(i, 1);
                        }
                    }
                    if (textContainer.Text.Length > fs.SubstringLength)
                    {
                        for (var i = textContainer.Text.Length - 1; i > fs.SubstringLength - 1; i -= 1)
                        {
                            textContainer.Remove(i, 1);
                        }
                    }
                }
            }

            // Validate MaxLength
            if (fs.MaxLength > 0)
            {
                // When MinLength equals MaxLength, the text needs exactly that many characters and
                // any other length reports message 246. Otherwise too-long text reports message
                // 164, and shorter non-blank text is padded instead of rejected.
                if (fs.MinLength == fs.MaxLength && textContainer.Text.Length != fs.MaxLength)
                {
                    state.Valid = false;
                    state.Message = GetFieldErrorMessage(246, fs.FieldName).Replace("%NUM", fs.MaxLength.ToString());
                }
                else if (textContainer.Text.Length > fs.MaxLength)
                {
                    state.Valid = false;
                    state.Message = GetFieldErrorMessage(164, fs.FieldName).Replace("%NUM", fs.MaxLength.ToString());
                }
                else if (textContainer.Text.Length < fs.MaxLength && !string.IsNullOrEmpty(fs.PadChar) && fs.PadChar.Length == 1 && textContainer.Text.Trim().Length > 0)
                {
                    // Padding needs a PadChar of exactly one character. RightJustify puts the pads
                    // in front, so "123" with MaxLength 6 and PadChar "0" becomes "000123", and
                    // "123000" without RightJustify. The loop ends because each insert adds one
                    // character.
                    while (textContainer.Text.Length < fs.MaxLength)
                    {
                        if (fs.RightJustify)
                            textContainer.Insert(0, fs.PadChar);
                        else
                            textContainer.Insert(textContainer.Text.Length, fs.PadChar);
                    }
                }
            }

            // Validate MinLength
            if (fs.MinLength > 0 && fs.MinLength != fs.MaxLength)
            {
                // Skipped when MinLength equals MaxLength, because the exact-length check above
                // already covers that case; otherwise text that is too short reports message 163.
                if (textContainer.Text.Length < fs.MinLength)
                {
                    state.Valid = false;
                    state.Message = GetFieldErrorMessage(163, fs.FieldName).Replace("%NUM", fs.MinLength.ToString());
                }
            }

            // Validate Field Mask
            if (!string.IsNullOrEmpty(fs.FieldMask) && fs.FieldMask.Trim().Length > 0)
            {
                // FieldMask is a comma-separated list of alternatives. A mask matches only when
                // its trimmed length equals the text length and every position is equal, or is '#'
                // over a digit, '@' over a letter, or '?' over a letter or digit. The first
                // matching mask ends the search.
                var valid_masks = fs.FieldMask.Split(seperator);
                // If the setting starts with a comma, the first entry is empty and no mask is
                // checked at all.
                if (valid_masks.Count() > 0 && valid_masks[0].Length > 0)
                {
                    validMask = false;
                    validMaskList = "";
                    for (var m = 0; m <= valid_masks.Length - 1; m++)
                    {
                        if (valid_masks[m].Trim().Length > 0)
                        {
                            // validMaskList gathers the untrimmed non-blank masks, joined with "
                            // or ", for the %MSK placeholder of message 173. With masks
                            // "##-@@,####" and text "12-A1", the '1' under '@' fails the first
                            // mask and the second has the wrong length, so the message lists
                            // "##-@@ or ####".
                            if (validMaskList.Length == 0)
                            {
                                validMaskList = valid_masks[m];
                            }
                            else
                            {
                                validMaskList = validMaskList + " or " + valid_masks[m];
                            }
                            valid_masks[m] = valid_masks[m].Trim();
                            if (valid_masks[m].Length == textContainer.Text.Length)
                            {
                                validMask2 = true;
                                for (var i = 0; i < textContainer.Text.Length; i++)
                                {
                                    var mask_char = valid_masks[m][i];
                                    var fld_char = textContainer.Text[i];
                                    if (mask_char != fld_char)
                                    {
                                        if (mask_char != '#' || !char.IsDigit(fld_char))
                                        {
                                            if (mask_char != '@' || !char.IsLetter(fld_char))
                                            {
                                                if (mask_char != '?' || !char.IsLetterOrDigit(fld_char))
                                                {
                                                    validMask2 = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (validMask2)
                                {
                                    validMask = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!validMask)
                    {
                        state.Valid = false;
                        state.Message = GetFieldErrorMessage(173, fs.FieldName).Replace("%MSK", validMaskList);
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Reconciles the header amounts with each other, with the line items and with the tax. In
        /// the verifier with cross validation on, it writes the outcome onto the amount fields, and
        /// it then flags a zero AmountTotal. The returned state carries the same outcome, except
        /// that the zero-total error reaches it only when the field being validated is AmountTotal
        /// itself.
        /// </summary>
        public FieldState ValidateAmount(IField field, InvoiceDocument invoiceDoc)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field", "field cannot be null");
            }
            if (invoiceDoc == null)
            {
                throw new ArgumentNullException("invoiceDoc", "invoice document cannot be null");
            }
            double lineItemSums;
            string errorMessage = "";
            var state = new FieldState(true, string.Empty);

            var tolerance = invoiceDoc.Tolerance;
            var itemTableField = invoiceDoc.GetField("LineItems");
            var itemTable = itemTableField.Table;
            // Runs before Flags is read below.
            invoiceDoc.UpdateMiraFlag();
            bool valid = false;         
            var invoiceAmount = invoiceDoc.GetFieldValueAsAmount("AmountTotal", true);

            // lineAmount is the subtotal: the sum of the VAT table's taxable amounts when TAX
            // extraction is on, otherwise the AmountSubtotal field.
            var lineAmount = GetSumSubTotal(invoiceDoc, tolerance.NoDecimalPlaces);
            var freight = invoiceDoc.GetFieldValueAsAmount("AmountFreightPrepaidAndAdded", true);
            var withholding = invoiceDoc.GetFieldValueAsAmount("AmountWithholdingTax", true);
            // This tax sum feeds every balance below and the negative-tax check.
            var taxAmount = invoiceDoc.SumTax(false);
            var discount = invoiceDoc.GetFieldValueAsAmount("AmountDiscount", true);
            var amountTotalField = invoiceDoc.GetField("AmountTotal");

            var fieldName = ctx.FieldNameMapping.GetInternalName(field.Name);

            // ISRRetention, when the field exists, counts as extra withholding in every balance
            // below.
            if (invoiceDoc.FieldExists("ISRRetention"))
            {
                withholding += invoiceDoc.GetFieldValueAsAmount("ISRRetention", true);
            }

            var sumOfMiscAmounts = invoiceDoc.SumMiscHeaderCharges;
            var flags = invoiceDoc.Flags;
            // An invoice already flagged invalid skips all balance checks and counts as valid
            // here.
            if (flags.Invalid)
            {
                valid = true;
            }
            else
            {
                lineItemSums = 0;
                // Line totals that do not parse are skipped rather than failing the sum.
                for (var i = 0; i < itemTable.RowCount; i += 1)
                {
                    // Sum the line items
                    var sa = itemTable.GetCellText(LineItemColumnNames.Total, i);
                    var tempAmount = AmountUtils.Parse(sa, new NumberParsingSettings(ParserType.Amount, invoiceDoc.Workdoc.Id));
                    if (tempAmount.HasValue)
                        lineItemSums += tempAmount.Value;
                }

                if (Math.Abs(invoiceAmount - taxAmount - freight - sumOfMiscAmounts + withholding + discount - lineItemSums) <=
                        tolerance.HeaderTolerance)
                {
                    valid = true;
                    errorMessage = "";
                }
                else
                {
                    // The fallback applies only when one of the listed flags is set. Then either
                    // the same balance, computed against the subtotal instead of the line items,
                    // is accepted, or the flags alone suffice when neither TAX extraction nor an
                    // active AmountSubtotal setting is configured. Flagged invoices that still
                    // fail get message 14, and unflagged ones get message 15.
                    var extractTaxIntoVATTable = Settings.GetBooleanSetting("TAX", ExtractTaxIntoVATTable, false) ||
                                                     ctx.FieldSettingsLookup.GetFieldSettings("AmountSubtotal").Active;
                    if (((Math.Abs(invoiceAmount - taxAmount - freight - sumOfMiscAmounts + withholding + discount - lineAmount) <=
                            tolerance.HeaderTolerance) || extractTaxIntoVATTable == false)
                        && (flags.Credit || flags.MIRA || flags.Service || flags.FI
                            || flags.NoLineItems || flags.PONotReleased || flags.ThirdPartyFreight))
                    {
                        valid = true;
                        errorMessage = "";
                    }
                    else if (flags.Credit || flags.MIRA || flags.Service || flags.FI
                             || flags.NoLineItems || flags.PONotReleased || flags.ThirdPartyFreight)
                    {
                        errorMessage = GetErrorMessage(14);
                    }
                    else
                    {
                        errorMessage = GetErrorMessage(15);
                    }
                }                
                //if no line items cross check when tax extraction is on
                if (valid && Settings.GetBooleanSetting("TAX", ExtractTaxIntoVATTable, false) && !flags.Invalid &&
                    Math.Abs(invoiceAmount - taxAmount - lineAmount + withholding) > tolerance.HeaderTolerance)
                {
                    // Even a balanced invoice fails with message 14 when TAX extraction is on and
                    // total minus tax minus subtotal plus withholding misses the tolerance.
                    // Freight, misc charges and discount are not part of this check.
                    valid = false;
                    errorMessage = GetErrorMessage(14);
                }
            }

            // A negative tax sum with a non-negative total is rejected with message 244, whatever
            // the balances gave, but only for invoices not flagged invalid.
            if (valid && !flags.Invalid && taxAmount < 0 && invoiceAmount >= 0)
            {
                valid = false;
                errorMessage = GetErrorMessage(244);

            }
            // Every listed amount field receives the same outcome and message, so a mismatch marks
            // all of them and a match clears all of them. AmountSubtotal and AmountTax are left
            // alone when TAX extraction is on.
            if (!Settings.GetBooleanSetting("AMT", "DeactivateCrossValidation", false) && ctx.ProjectData.IsVerifier)
            {
                if (!Settings.GetBooleanSetting("TAX", ExtractTaxIntoVATTable, false))
                {
                    SetAmountField(invoiceDoc, "AmountSubtotal", valid, errorMessage, tolerance.NoDecimalPlaces);
                    SetAmountField(invoiceDoc, "AmountTax", valid, errorMessage, tolerance.NoDecimalPlaces);
                }

                SetAmountField(invoiceDoc, "AmountFreightPrepaidAndAdded", valid, errorMessage, tolerance.NoDecimalPlaces);
                SetAmountField(invoiceDoc, "AmountWithholdingTax", valid, errorMessage, tolerance.NoDecimalPlaces);
                SetAmountField(invoiceDoc, "AmountDiscount", valid, errorMessage, tolerance.NoDecimalPlaces);
                SetAmountField(invoiceDoc, "PST", valid, errorMessage, tolerance.NoDecimalPlaces);
                SetAmountField(invoiceDoc, "HST", valid, errorMessage, tolerance.NoDecimalPlaces);
                SetAmountField(invoiceDoc, "AmountTotal", valid, errorMessage, tolerance.NoDecimalPlaces);
                SetAmountField(invoiceDoc, "ISRRetention", valid, errorMessage, tolerance.NoDecimalPlaces);


                // Misc charge fields are found by name: any field whose internal name starts with
                // "AMOUNTMISC", compared case-insensitively, gets the same treatment.
                for (var s = 0; s < invoiceDoc.Workdoc.FieldCount; s++)
                {
                    var csf = invoiceDoc.Workdoc.GetField(s);
                    var fn = ctx.FieldNameMapping.GetInternalName(csf.Name);
                    if (fn.Left(10).ToUpper().Equals("AMOUNTMISC"))
                    {
                        SetAmountField(invoiceDoc, ctx.FieldNameMapping.GetInternalName(fn), valid, errorMessage, tolerance.NoDecimalPlaces );
                    }
                }

            }
            // The balance outcome is stored first; the zero-total check below may overwrite it.
            state.Valid = valid;
            state.Message = errorMessage;

            // Check for Zero Value Invoice
            if (invoiceAmount == 0 && ctx.FieldSettingsLookup.GetFieldSettings("AmountTotal").Active)
            {
                // This part runs only for a zero total with an active AmountTotal setting. Text
                // that does not parse as an amount, with or without decimals as the tolerance
                // says, gets message 167 naming the field; otherwise message 13 is used.
                string totalValue = invoiceDoc.GetFieldValue("AmountTotal", null);
                string amountError = null;

                if (!AmountUtils.Parse(totalValue, new NumberParsingSettings(tolerance.NoDecimalPlaces ? ParserType.NoDecimals : ParserType.Amount, invoiceDoc.Workdoc.Id, tolerance.NoDecimalPlaces)).HasValue)
                {
                    amountError = GetFieldErrorMessage(167, ctx.FieldNameMapping.GetExternalName("AmountTotal", false));
                }

                // Nothing is flagged when the document's invalid reason is the zero-value rule or
                // the invoice is flagged invalid. Otherwise the AmountTotal field is marked
                // invalid, while the returned state is changed only when the field being validated
                // is AmountTotal, compared case-insensitively.
                if (invoiceDoc.InvalidReason?.RuleID != "ZEROVALUEINVOICE" && !flags.Invalid)
                {
                    amountError = amountError ?? GetErrorMessage(13);
                    if (fieldName.ToUpper().Equals("AmountTotal".ToUpper()))
                    {
                        state.Valid = false;
                        state.Message = amountError;
                    }

                    amountTotalField.Valid = false;
                    amountTotalField.ErrorDescription = amountError;

                }
            }


            return state;
        }

        /// <summary>
        /// Applies the settings-driven rules to one field. isValid comes in holding the caller's
        /// current result and changes only when a rule fires. Settings are looked up by internal
        /// name, so a field without settings is left untouched.
        /// </summary>
        public void ValidateWithFieldSettings(IField field, InvoiceDocument invoiceDoc, ref bool isValid)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field", "field cannot be null");
            }
            if (invoiceDoc == null)
            {
                throw new ArgumentNullException("invoiceDoc", "invoice document cannot be null");
            }
            var errMessage = string.Empty;
            var fieldName = ctx.FieldNameMapping.GetInternalName(field.Name);

            FieldSettings fs = ctx.FieldSettingsLookup.GetFieldSettings(fieldName);
            if (fs == null) return;

            // BYPASS validation because settings indicate name is empty
            // Possibly name is not empty, but it does not match any field setting names
            // In either case, by setting valid to true, we can avoid triggering a notice to 
            // the user about an undocumented and invalid field
            if (string.IsNullOrEmpty(fs.FieldName))
            {
                isValid = true;
                invoiceDoc.Workdoc.GetField(field.Name).Valid = true;
                field.ErrorDescription = "";
                return;
            }

            // Messages use VerifierLabel, and the internal name stands in when that label is
            // empty.
            string fieldLabel = fs.VerifierLabel;
            if (string.IsNullOrEmpty(fieldLabel))
            {
                fieldLabel = fieldName;
            }

            // A field that arrives valid loses any stale error text; one that arrives invalid
            // keeps its description until a rule below rewrites it.
            if (isValid)
            {
                field.ErrorDescription = "";
            }

            // The user exit may supply the country when neither the vendor address nor the VND
            // DefaultCountry setting gives one. The country is passed to ValidateType and used by
            // the country filter.
            string vendorCountry = GetVendorCountry(invoiceDoc);
            if (string.IsNullOrEmpty(vendorCountry) && ctx.UserExits.SetVendorCountry != null)
            {
                ctx.UserExits.SetVendorCountry(ref vendorCountry, invoiceDoc.Workdoc);
            }

            // Defaults are applied before the active check, so even an inactive field receives
            // DefaultValue.
            SetDefaultValue(field, fs);

            if (!fs.Active)
            {
                // An inactive field without DefaultValue is reset to DefaultIfNothingExtr or
                // emptied, and it always counts as valid.
                if (string.IsNullOrEmpty(fs.DefaultValue))
                {
                    field.Text = string.IsNullOrEmpty(fs.DefaultIfNothingExtr) ? string.Empty : fs.DefaultIfNothingExtr;
                }
                isValid = true;
                invoiceDoc.Workdoc.GetField(field.Name).Valid = true;
                field.ErrorDescription = "";
                return;
            }

            if (!string.IsNullOrEmpty(field.Text))
            {
                // ValidateType is the per-type hook; here it receives the display label in its
                // fieldName parameter.
                ValidateType(field, invoiceDoc, ref isValid, fs, ref errMessage, fieldLabel, vendorCountry);

                // ForceVerify outside the verifier fails any non-empty value with message 166,
                // overriding whatever ValidateType decided.
                if (fs.ForceVerify && !ctx.ProjectData.IsVerifier)
                {
                    isValid = false;
                    invoiceDoc.Workdoc.GetField(field.Name).Valid = false;
                    field.ErrorDescription = GetFieldErrorMessage(166, fieldLabel);
                }
            }

            // Handle required fields
            if (string.IsNullOrEmpty(field.Text))
            {
                // The verifier requirement takes precedence. The RTS requirement applies only
                // outside the verifier and uses message 165, which carries no field label.
                if (fs.RequiredInVerifier)
                {
                    isValid = false;
                    invoiceDoc.Workdoc.GetField(field.Name).Valid = false;
                    field.ErrorDescription = GetFieldErrorMessage(162, fieldLabel);
                }
                else if (fs.RequiredInRTS && !ctx.ProjectData.IsVerifier)
                {
                    isValid = false;
                    invoiceDoc.Workdoc.GetField(field.Name).Valid = false;
                    field.ErrorDescription = GetErrorMessage(165);
                }

                // A country filter that does not list the vendor country clears the required-field
                // error, so required fields only bind for the listed countries.
                if (!string.IsNullOrEmpty(fs.CountryFilter) && !StringUtils.IsValueInList(fs.CountryFilter, vendorCountry))
                {
                    isValid = true;
                    invoiceDoc.Workdoc.GetField(field.Name).Valid = true;
                    field.ErrorDescription = "";
                }

                // Amount cross validation.
                // Check whether AmountTotal = AmountSubtotal + AmountFreightPrepaidAndAdded + AmountMisc + AmountTax - AmountWithholdingTax - AmountDiscount
                if (fs.FieldType.Equals("AMOUNT") && ctx.ProjectData.IsVerifier && !Settings.GetBooleanSetting("AMT", "DeactivateCrossValidation", false) && EnableAmountCrossValidation)
                {
                    // This sits inside the empty-text branch, so it runs only when this amount
                    // field is empty. Its result replaces whatever the required and country rules
                    // decided, and FieldType is compared case-sensitively.
                    isValid = ValidateAmount(field, invoiceDoc).Valid;
                }
            }
        }

        /// <summary>
        /// DefaultValue, when set, always overwrites the text. DefaultIfNothingExtr then fills an
        /// empty text or a bare "0", or replaces the text unconditionally when forced. For example,
        /// with no DefaultValue, DefaultIfNothingExtr "EUR" and text "0", the result is "EUR".
        /// </summary>
        protected virtual void SetDefaultValue(IField field, FieldSettings fs, bool forced = false)
        {
            if (!string.IsNullOrEmpty(fs.DefaultValue))
            {
                field.Text = fs.DefaultValue;
            }
            if (forced || ((string.IsNullOrEmpty(field.Text) ||field.Text.Equals("0")) && !string.IsNullOrEmpty(fs.DefaultIfNothingExtr)))
            {
                field.Text = fs.DefaultIfNothingExtr;
            }
        }

        /// <summary>
        /// Resolves the settings from the field's internal name before delegating.
        /// </summary>
        protected void SetDefaultValue(IField field, bool forced = false)
        {
            string fieldName = ctx.FieldNameMapping.GetInternalName(field.Name);
            FieldSettings fs = ctx.FieldSettingsLookup.GetFieldSettings(fieldName);
            SetDefaultValue( field, fs, forced);
        }

        /// <summary>
        /// Empty hook: subclasses put the checks for their field type here and report through
        /// isValid and errMessage.
        /// </summary>
        protected virtual void ValidateType(IField field, InvoiceDocument invoiceDoc, ref bool isValid, FieldSettings fs, ref string errMessage, string fieldName, string vendorCountry)
        {
        }

        /// <summary>
        /// Rewrites one amount field with the shared cross-validation outcome. Fields that do not
        /// exist, or whose settings are missing or inactive, are skipped.
        /// </summary>
        private void SetAmountField(InvoiceDocument invoiceDoc, string fieldName, bool isValid, string errMessage, bool noDecimalPlaces)
        {
            string textToFormat = string.Empty;
            if (invoiceDoc.FieldExists(fieldName))
            {
                FieldSettings fs = ctx.FieldSettingsLookup.GetFieldSettings(fieldName);
                if (fs != null && fs.Active)
                {
                    textToFormat = invoiceDoc.GetFieldValue(fieldName, null);
                    // The stored text is rewritten to the parsed value's string form, so the
                    // displayed amount is normalized. Text that does not parse is kept as it is.
                    var amount = AmountUtils.Parse(textToFormat, noDecimalPlaces, invoiceDoc.Workdoc.Id);
                    textToFormat = amount.HasValue ? amount.ToString() : textToFormat ?? string.Empty;
                    invoiceDoc.GetField(fieldName).Text = textToFormat;
                    invoiceDoc.GetField(fieldName).Valid = isValid;
                    invoiceDoc.GetField(fieldName).ErrorDescription = errMessage;
                }
            }
        }

        /// <summary>
        /// VAT rows whose taxable amount does not parse count as 0, and an empty VAT table gives 0.
        /// </summary>
        private double GetSumSubTotal(InvoiceDocument invoiceDoc, bool noDecimalPlaces)
        {
            double sumVATAmount = 0;
            var validateExtractTaxIntoVATTable = Settings.GetBooleanSetting("TAX", ExtractTaxIntoVATTable, false);
            if (validateExtractTaxIntoVATTable)
            {
                //Taxable amount for the if tax extraction to VATTable set
                var vatTable = invoiceDoc.VATTable;
                for (int i = 0; i < vatTable.RowCount; i++)
                {
                    string amountSubtotal = vatTable.GetTaxableAmount(i);
                    var taxableAmount = AmountUtils.Parse(amountSubtotal, noDecimalPlaces,invoiceDoc.Workdoc.Id );
                    sumVATAmount += taxableAmount.HasValue ? taxableAmount.Value : 0;
                }
            }
            else
            {
                sumVATAmount = invoiceDoc.GetFieldValueAsAmount("AmountSubtotal", true);
            }
            return sumVATAmount;
        }

        /// <summary>
        /// Falls back to the VND DefaultCountry setting, which may be null, when there is no
        /// address search field, the vendor key has no address, or the address has no country.
        /// </summary>
        public string GetVendorCountry(InvoiceDocument doc)
        {
            string vendorID = doc.VendorKey;
            var addressFields = ctx.VendorAddressFieldFactory.GetAddressSearchField(doc.Workdoc);
            VendorAddress vendorAddress = addressFields?.GetAddress(vendorID);
            if (vendorAddress == null || string.IsNullOrEmpty(vendorAddress.Country))
            {
                return Settings.GetStringSetting("VND", "DefaultCountry", null);
            }
            return vendorAddress.Country;
        }

        /// <summary>
        /// Returns null when no address search field is available for the document.
        /// </summary>
        public VendorAddress GetVendorAddress(InvoiceDocument doc)
        {
            string vendorID = doc.VendorKey;
            var addressFields = ctx.VendorAddressFieldFactory.GetAddressSearchField(doc.Workdoc);
            return addressFields?.GetAddress(vendorID);
        }

        /// <summary>
        /// Same lookup, but with an explicit vendor ID instead of the document's vendor key.
        /// </summary>
        public VendorAddress GetVendorAddress(InvoiceDocument doc, string vendorID)
        {
            var addressFields = ctx.VendorAddressFieldFactory.GetAddressSearchField(doc.Workdoc);
            return addressFields?.GetAddress(vendorID);
        }

        /// <summary>
        /// The label starts as the external name and is replaced by VerifierLabel whenever settings
        /// exist, even if that label is empty. Only the given placeholder is replaced here; callers
        /// replace %NUM or %MSK on the result themselves.
        /// </summary>
        protected string GetFieldErrorMessage(int errorCode, string fieldName, string placeholder = "%FLD")
        {
            string fieldLabel = ctx.FieldNameMapping.GetExternalName(fieldName, false);
            var internalName = ctx.FieldNameMapping.GetInternalName(fieldName);
            var fs = ctx.FieldSettingsLookup.GetFieldSettings(internalName);
            if (fs != null)
            {
                fieldLabel = fs.VerifierLabel;
            }
            return GetErrorMessage(errorCode).Replace(placeholder, fieldLabel);
        }

        /// <summary>
        /// A null replacement is treated as empty text.
        /// </summary>
        public void ChangeCellText(ITable table, string columnName, int rowNumber, string replacementText)
        {
            if (replacementText == null)
            {
                replacementText = string.Empty;
            }
            int columnNumber;
            string colName = columnName.ToUpper();
            // The column is matched by case-insensitive name. If none matches, the loop ends with
            // columnNumber equal to ColumnCount and that index is still passed on; any exception
            // from the cell access or edit is logged at info level and the cell keeps its text.
            for (columnNumber = 0; columnNumber < table.ColumnCount; columnNumber++)
            {
                if (colName == table.GetColumnName(columnNumber).ToUpper())
                    break;
            }
            try
            {
                var textContainer = table.GetCellTextContainer(columnNumber, rowNumber);

                // An empty cell gets its text assigned directly; otherwise Substitute replaces the
                // whole existing range.
                if (string.IsNullOrEmpty(textContainer.Text))
                {
                    textContainer.Text = replacementText;
                }
                else
                {
                    textContainer.Substitute(0, textContainer.Text.Length, replacementText);
                }
            }
            catch (Exception ex)
            {
                Log.Info("Unable to change cell " + columnName + ", " + rowNumber + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Adapted from the one in Source class, written originally for PDF converted scans, not used on verification
        /// </summary>
        /// <param name="quantityCandidate"></param>
        /// <param name="totalQuantity"></param>
        /// <returns></returns>
        [Obsolete]
        public string ReplaceQuantityOld(string quantityCandidate, string totalQuantity)
        {
            // Null or empty input comes back unchanged. When no numeric result can be made, or an
            // exception occurs, the method falls back to the original untrimmed input.
            if (string.IsNullOrEmpty(quantityCandidate))
            {
                return quantityCandidate;
            }

            try
            {
                var candidate = quantityCandidate.Trim();
                // These OCR readings of zero with the letter o are mapped to "0.00".
                if (candidate == "o.oo" || candidate == ".oo")
                {
                    candidate = "0.00";
                }
                // The sign is recorded before sanitizing, because '-' and parentheses are stripped
                // below; it is put back as a leading "-" at the end.
                var negative = (candidate.StartsWith("-") || candidate.EndsWith("-"))
                    || (candidate.StartsWith("(") && candidate.EndsWith(")"));

                candidate = AmountUtils.HandleHyphenOldAmount(candidate);

                var allowedChars = new StringBuilder();
                var commaCount = 0;
                var periodCount = 0;
                var spaceCount = 0;

                //Sanitize the string by keeping only digits, commas, dots and spaces.
                for (var i = 0; i < candidate.Length; i += 1)
                {
                    // Every other character, letters and sign included, is dropped. The separator
                    // counts drive the decisions below.
                    var c = candidate[i];
                    if (char.IsDigit(c))
                    {
                        allowedChars.Append(c);
                    }
                    else if (c == ',')
                    {
                        commaCount += 1;
                        allowedChars.Append(c);
                    }
                    else if (c == '.')
                    {
                        periodCount += 1;
                        allowedChars.Append(c);
                    }
                    else if (c == ' ')
                    {
                        spaceCount += 1;
                        allowedChars.Append(c);
                    }
                }

                candidate = allowedChars.ToString().Trim();

                var pos = 0;

                // A single period followed by exactly three characters could be either a thousands
                // or a decimal separator, so totalQuantity decides. If totalQuantity uses a comma
                // before its last two digits, the period here is a thousands separator and is
                // removed. For example, candidate "1.234" with totalQuantity "2,50" becomes
                // "1234".
                if (periodCount == 1 && candidate.Length > 4 && candidate.IndexOf('.') == candidate.Length - 4)
                {
                    //This is here in case we find a case like "1.234.00"
                    //which IS impossible as a quantity cannot have 2 decimal places (ie be more granular than 1/100th of an item)
                    if (candidate.Right(3).IsNumeric(false) && totalQuantity.Trim().Length > 3)
                    {
                        //We start from the end, move backwards in checks
                        for (var i = totalQuantity.Length - 1; i >= 0; i--)
                        {
                            // Counting digits from the end, only a non-digit met while the count
                            // is exactly two is examined. A comma there decides the case, and any
                            // other character ends the scan without change.
                            if (char.IsDigit(totalQuantity[i]))
                            {
                                pos++;
                            }
                            else if (pos == 2)
                            {
                                //if we found a comma at position.length - 3 => our quantityCandidate is valid
                                if (totalQuantity[i] != ',')
                                {
                                    break;
                                }
                                else //we found our comma candidate => reset the periodCount which invalidates the quantity candidate
                                {
                                    candidate = candidate.Replace(".", "");
                                    periodCount = 0;
                                    break;
                                }
                            }
                        }
                        //This check avoids situations like "1.234.56" where "totalQuantity" cannot have 2 decimal places as well
                        //| A valid possible numeric value | totalQuantity |
                        //| 3.234.00                       | 2.234.00      | INVALID
                        //| 3.234.00                       | 2,234.00      | VALID
                    }
                }
                else if (
                        commaCount == 1
                        && candidate.Length > 4
                        && candidate.IndexOf(",") == candidate.Length - 4
                        && candidate.Right(3).IsNumeric(false)
                        && totalQuantity.Trim().Length > 3
                ) //searching for a pattern like 1,234.000 while respecting the logic that a quantity cannot have 3 decimal places (well, not in a state that's usable in business)
                {
                    //We start from the end, move backwards in checks
                    for (var i = totalQuantity.Length - 1; i >= 0; i--)
                    {
                        // Mirror case for a single comma followed by three digits. If
                        // totalQuantity shows a comma before its last two digits, the comma here
                        // becomes a decimal point, so "1,234" with totalQuantity "10,00" gives
                        // "1.234". Otherwise the comma stays and is later removed as a thousands
                        // separator, giving "1234". commaCount stays 1, but the replaced comma is
                        // no longer found below.
                        if (char.IsDigit(totalQuantity[i]))
                        {
                            pos++;
                        }
                        else if (pos == 2)
                        {
                            //if we found a comma at position.length - 3 => our quantityCandidate is valid
                            if (totalQuantity[i] != ',')
                            {
                                break;
                            }

                            //we found our comma candidate =>
                            //Reset the commaCount
                            //Package quantityCandidate as valid
                            candidate = candidate.Replace(",", ".");
                            periodCount = 0;
                            break;
                        }
                    }
                    //This check avoids situations like "1,234,356" where "totalQuantity" cannot have 3 decimal places
                    //| A valid possible numeric value | totalQuantity |
                    //| 3,234,00                       | 2,234,00112      | INVALID
                    //| 3,234,00                       | 2,234,001        | VALID
                }

                candidate = candidate.Trim();

                //Although these cases seem destructive of the main logic of replaceQuantity, their meant to handle cases where OCR / scan can't get this crystal clear
                if (periodCount == 1 && commaCount == 1)
                {
                    // With one of each, whichever separator comes last is the decimal point:
                    // "10,182.00" becomes "10182.00" and "1.234,56" becomes "1234.56". The counts
                    // are not updated, so the commaCount == 1 branch below still runs but finds no
                    // comma.
                    if (candidate.IndexOf(".") > candidate.IndexOf(","))
                    {
                        //this is like 10,182.00, remove the first character which is a comma
                        candidate = candidate.Replace(",", "");
                    }
                    else
                    {
                        candidate = candidate.Replace(".", "");
                        candidate = candidate.Replace(",", ".");
                    }
                }

                // With several periods, commas and spaces are removed. When at most three
                // characters follow the last period, that period stays as the decimal point and
                // the others are dropped, so "1.234.56" becomes "1234.56". A longer tail restores
                // the original input.
                if (periodCount > 1)
                {
                    candidate = candidate.Replace(",", "");
                    candidate = candidate.Replace(" ", "");
                    var lastPeriodPos = candidate.LastIndexOf(".");
                    if ((candidate.Length - (lastPeriodPos + 1)) <= 3)
                    {
                        candidate = candidate.Left(lastPeriodPos).Replace(".", "") + "." + candidate.Right(candidate.Length - (lastPeriodPos + 1)).Replace(".", "");
                    }
                    else
                    {
                        candidate = quantityCandidate;
                    }
                }
                else if (commaCount == 1)
                {
                    if (candidate.IndexOf(',') != candidate.Length - 4)
                    {
                        //a comma followed by exactly three digits is kept as a thousands separator and removed below
                        //otherwise our comma is a decimal separator and needs to be replaced with a period for appropriate downstream systems treatment
                        candidate = candidate.Replace(",", ".");
                    }
                }
                else if (commaCount == 0 && spaceCount == 1)
                {
                    // A single space with no comma is read as the decimal point, so "12 50"
                    // becomes "12.50".
                    candidate = candidate.Replace(" ", ".");
                }
                else if (commaCount == 2 && candidate.IndexOf(",") > 0)
                {
                    // With two commas not at the start, the first is dropped and the second
                    // becomes the decimal point, so "1,234,50" becomes "1234.50".
                    candidate = candidate.Left(candidate.IndexOf(",")) +
                        candidate.Right(candidate.Length - candidate.IndexOf(",") - 1);
                    candidate = candidate.Replace(",", ".");
                }

                // Any comma still present at this point is a thousands separator and is removed.
                candidate = candidate.Replace(",", "");

                // A result that is not numeric falls back to the original input, and a leading
                // decimal point gets a zero, so ".5" becomes "0.5".
                if (!candidate.IsNumeric(false))
                {
                    candidate = quantityCandidate;
                }
                else
                {
                    candidate = candidate.StartsWith(".") ? "0" + candidate : candidate;
                }

                if (negative)
                {
                    candidate = "-" + candidate;
                }

                return candidate;
            }
            catch (Exception)
            {
                return quantityCandidate;
            }
        }

        protected void ValidateInvoiceTypeSettings(InvoiceDocument doc )
        {
            // Switches InvoiceType from "NON-PO" to "PO" when a PO number is present and the ITY
            // SetToPOIfPOPopulated setting is on. The type comparison is exact and case-sensitive.
            var invoiceTypeField = doc.GetField("InvoiceType");
            if (!string.IsNullOrEmpty(doc.GetFieldValue("PONumber", null)) 
                && invoiceTypeField.Text == "NON-PO" 
                && Settings.GetBooleanSetting("ITY", "SetToPOIfPOPopulated", false))
            {
                invoiceTypeField.Text = "PO";
            }
        }

        protected void ResetVendorBasedFields(InvoiceDocument doc )
        {
            // Clears the values tied to the previously chosen vendor. The bank fields and
            // temporary storage values are emptied, and the yes/no flags are set to "NO" rather
            // than emptied.
            doc.Workdoc.SetStorageFieldValue("PIVendor", string.Empty);
            doc.GetField("BankAccount").Text = string.Empty;
            doc.GetField("BankAccountCode").Text = string.Empty;
            doc.Workdoc.SetStorageFieldValue("MIRA", "NO");
            doc.Workdoc.SetStorageFieldValue("UtilityFlag", "NO");
            doc.Workdoc.SetStorageFieldValue("POReleaseFlag", string.Empty);
            doc.Workdoc.SetStorageFieldValue("tmpPOValue", string.Empty);
            doc.Workdoc.SetStorageFieldValue("ThirdPartyFreight", "NO");
            doc.Workdoc.SetStorageFieldValue("tmpLimits", "NO");
        }

        protected void SetUtilityFlag(InvoiceDocument doc, VendorAddress vendorAddress)
        {
            // The previous utility state is recorded before the flag is overwritten below.
            // vendorAddress must be non-null whenever the NUM UTILITYALIAS setting is set, because
            // its UtilityFlag is read.
            ctx.GetDocumentData(doc.Workdoc)
                .PreviousWasUtilityVendor = doc.Workdoc.GetStorageFieldValue("UtilityFlag") == "YES";

            string utilityFlags = ctx.Settings.GetStringSetting("NUM", "UTILITYALIAS", null);
            if (utilityFlags != null && StringUtils.IsValueInList(utilityFlags, vendorAddress.UtilityFlag))
            {
                doc.Workdoc.SetStorageFieldValue("UtilityFlag", "YES");
                // With SkipForUtilityVendor on, which is the default, a utility vendor's invoice
                // number is marked valid and its error cleared.
                if (ctx.Settings.GetBooleanSetting("NUM", "SkipForUtilityVendor", true))
                {
                    IField iField = doc.GetField("InvoiceNumber");
                    iField.Valid = true;
                    iField.ErrorDescription = string.Empty;
                }
            }
            else
            {
                doc.Workdoc.SetStorageFieldValue("UtilityFlag", "NO");
            }
        }

        /// <summary>
        /// Runs validation on a field. Determines the validation based on the UI component and
        /// the action is taken upon it, if this action is a decision, and if any response has been processed.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="fieldName"></param>
        /// <param name="runPreValidate"></param>
        /// <param name="uiContext"></param>
        /// <returns></returns>
        protected bool Validate(InvoiceDocument doc, string fieldName, IUIContext uiContext, bool runPreValidate = false)
        {
            // The handler is looked up by the name exactly as given, while the UI context records
            // the mapped internal name. A missing handler or field counts as valid.
            var handler = ctx.FieldValidateHandlers.Get(fieldName);
            if (handler != null)
            {
                var field = doc.GetField(fieldName);
                if (field != null)
                {
                    if (uiContext != null)
                    {
                        uiContext.ValidatedFields.Add(ctx.FieldNameMapping.GetInternalName(field.Name));
                    }

                    // The handler starts from the field's current Valid flag, and its result is
                    // written back to the field.
                    bool isValid = field.Valid;


                    // PreValidate runs first only on request, so it can change the starting value
                    // that the handler's Validate sees.
                    if (runPreValidate)
                    {
                        handler.PreValidate(doc.Workdoc, field, ref isValid);
                    }
                    handler.Validate(doc.Workdoc, field, ref isValid, uiContext);
                    field.Valid = isValid;
                    return isValid;
                }
            }
            return true;
        }

        protected bool Validate(InvoiceDocument doc, IField iField, IUIContext uiContext)
        {
            if (iField != null)
            {
                // Unlike the name-based overload, this one maps to the internal name before the
                // lookup and never runs PreValidate. A null field, or a field without a handler,
                // counts as valid.
                var handler = ctx.FieldValidateHandlers.Get(ctx.FieldNameMapping.GetInternalName(iField.Name));
                if (handler != null)
                {
                    if (uiContext != null)
                    {
                        uiContext.ValidatedFields.Add(ctx.FieldNameMapping.GetInternalName(iField.Name));
                    }

                    bool isValid = iField.Valid;
                    handler.Validate(doc.Workdoc, iField, ref isValid, uiContext);
                    iField.Valid = isValid;
                    return isValid;
                }
            }
            return true;
        }

        protected void ClearPendingRequests(IField field, IUIContext uiContext)
        {
            // Without a UI context there are no pending decision requests to remove.
            if (uiContext != null)
            {
                uiContext.RemoveDecisionRequestsForField(field.Name);
            }
        }

        protected void WriteResponseToDocument(InvoiceDocument doc, IUserDecisionResponse response, string data = null)
        {
            // Stored as "YES" or "NO", with the trimmed data appended after a ';' when given; an
            // accepted response with data " 42 " is stored as "YES;42".
            string actionToken = response.Accepted ? "YES" : "NO";
            if (data != null)
            {
                actionToken = actionToken + ";" + data.Trim();
            }
            doc.Workdoc.SetStorageFieldValue("Response." + response.Key, actionToken);
        }

        protected void ClearDecisionResponse(InvoiceDocument doc, string key)
        {
            // Empties the value under the same "Response." key that the writer and reader use.
            doc.Workdoc.SetStorageFieldValue("Response." + key, string.Empty);
        }

        protected IUserDecisionResponse ReadResponseFromDocument(InvoiceDocument doc, string key, string data = null)
        {
            string response = doc.Workdoc.GetStorageFieldValue("Response." + key);
            if (response != null)
            {
                // Without data, Accepted is true only when the whole stored value is "YES", so a
                // value stored with data, such as "YES;42", reads as not accepted.
                if (data == null)
                {
                    return new UserDecisionResponse {
                    	Key = key, 
                    	Accepted = response == "YES" };
                }

                // With data, the value is split at the first ';' only, and a response is returned
                // only when the stored data matches exactly. A null stored value or different data
                // gives null.
                string[] parts = response.Split( new [] {';'}, 2);
                if (parts.Length == 2 && parts[1] == data)
                {
                    return new UserDecisionResponse {
                    	Key = key, 
                    	Accepted = parts[0] == "YES" };
                }
            }
            return null;
        }

        protected IUserDecisionResponse GetDecisionResponse(InvoiceDocument doc, IUIContext uiContext, string key,
            string data = null)
        {
            // A response held by the UI context wins and is persisted to the document, so a later
            // call whose context lacks it can still read it back. uiContext must be non-null.
            var response = uiContext.GetResponse(key);
            if (response == null)
            {
                response = ReadResponseFromDocument(doc, key, data);
            }
            else
            {
                WriteResponseToDocument(doc, response, data);
            }
            return response;
        }
    }
}
