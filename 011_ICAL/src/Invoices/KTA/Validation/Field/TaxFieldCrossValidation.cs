/*
 * Checks that a VAT row's net amount, tax rate and tax amount agree, taking the row from the
 * trailing digit of the validated field's name. The check passes at once unless the
 * TAX/ExtractTaxIntoVATTable setting is on and the document is not flagged invalid. Rate and
 * amount must be active when net amount is. A non-zero net amount then gets a default filled in
 * and a number-format check. Last, tax amount is compared with net times rate over 100. Verifier
 * mode marks errors on all three row fields, other modes only on the validated field.
 */
using System;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Event;
using ICAL.ComponentAccess;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.KTA.Validation.Field
{
    public class TaxFieldCrossValidation : InvoicesBase
    {
        private TextMessageLookup errorMsgLookup;

        public TaxFieldCrossValidation(ProjectContext ctx) : base(ctx)
        {
            errorMsgLookup = new TextMessageLookup(ctx.Settings, "ERR", ctx.ProjectData);
        }

        /// <summary>
        /// Returning false means the caller's field counts as invalid; the offending fields are
        /// marked through MarkInvalid.
        /// </summary>
        public bool Validate(InvoiceDocument doc, IField field, string defaultIfNothingExtracted = null)
        {
            if (!Settings.GetBooleanSetting("TAX", "ExtractTaxIntoVATTable"))
                return true;

            if (doc.Flags.Invalid)
                return true;

            // The row comes from the last character of the name: TaxRate2 gives suffix '2' and the
            // fields NetAmount2, TaxRate2 and TaxAmount2, while a name with no trailing digit,
            // such as NetAmount, throws ArgumentException.
            char suffix = field.Name[field.Name.Length - 1];
            if (!Char.IsDigit(suffix))
                throw new ArgumentException("Tax field cross validation not applicable for " + field.Name);

            IField netAmount = doc.GetField("NetAmount" + suffix);
            IField taxRate = doc.GetField("TaxRate" + suffix);
            IField taxAmount = doc.GetField("TaxAmount" + suffix);

            // With an active net amount, an inactive rate or amount field marks the rate field
            // with an ERR lookup message and fails the check. The message's %FLD placeholder is
            // replaced by a field name.
            if (IsActive(netAmount.Name))
            {
                if (!IsActive(taxRate.Name))
                {
                    MarkInvalid(taxRate, errorMsgLookup.GetText(255).Replace("%FLD", taxRate.Name));
                    return false;
                }

                if (!IsActive(taxAmount.Name))
                {
                    MarkInvalid(taxRate, errorMsgLookup.GetText(255).Replace("%FLD", taxAmount.Name));
                    return false;
                }
            }

            // All three texts are normalised with AmountUtils.Format before conversion; the rate
            // passes false where the amounts pass doc.Tolerance.NoDecimalPlaces.
            string netAmountText = AmountUtils.Format(netAmount.Text, doc.Tolerance.NoDecimalPlaces, doc.Workdoc.Id);
            string taxRateText = AmountUtils.Format(taxRate.Text, false, doc.Workdoc.Id);
            string taxAmountText = AmountUtils.Format(taxAmount.Text, doc.Tolerance.NoDecimalPlaces, doc.Workdoc.Id);
            double netValue = StringUtils.ToDouble(netAmountText, false);
            double taxRateValue = StringUtils.ToDouble(taxRateText, false);
            double taxAmountValue = StringUtils.ToDouble(taxAmountText, false);

            // Default filling and format checks happen only for a net amount with text and a
            // non-zero value; an empty or zero net amount goes straight to the comparison below.
            if (!String.IsNullOrEmpty(netAmount.Text) && netValue != 0)
            {
                // Only an empty field takes the default, and only when the caller passed one:
                // TaxAmountValidate passes "0.00", TaxRateValidate "0", NetAmountValidate none.
                if (String.IsNullOrEmpty(field.Text) && defaultIfNothingExtracted != null)
                    field.Text = defaultIfNothingExtracted;

                if (!CheckNumeric(field, AmountUtils.Format(field.Text, doc.Tolerance.NoDecimalPlaces, doc.Workdoc.Id)))
                {
                    return false;
                }

                // In verifier mode the other row fields that are still valid are format-checked
                // too; their results are not returned, but a non-numeric one gets marked invalid.
                if (ctx.ProjectData.IsVerifier)
                {
                    if (netAmount.Valid)
                    {
                        CheckNumeric(netAmount, netAmountText);
                    }

                    if (taxRate.Valid)
                    {
                        CheckNumeric(taxRate, taxRateText);
                    }

                    if (taxAmount.Valid)
                    {
                        CheckNumeric(taxAmount, taxAmountText);
                    }
                }
            }

            string crossValidationErrMsg = GetErrorMessage(172);

            // The comparison runs only while the validated field is still valid, so a field
            // already failed by its field-settings check is not compared.
            if (field.Valid)
            {
                // Example: net 100, rate 20 and tax 20 give |20 - 100 * 0.2| = 0 and pass; tax
                // 19.50 gives a difference of 0.5 and fails whenever TaxTolerance is below 0.5.
                if (Math.Abs(taxAmountValue - netValue * (taxRateValue / 100)) > doc.Tolerance.TaxTolerance)
                {
                    if (ctx.ProjectData.IsVerifier)
                    {
                        MarkInvalid(netAmount, crossValidationErrMsg);
                        MarkInvalid(taxRate, crossValidationErrMsg);
                        MarkInvalid(taxAmount, crossValidationErrMsg);
                    }
                    else
                    {
                        MarkInvalid(field, crossValidationErrMsg);
                    }

                    return false;
                }
                else
                {
                    // Only sibling errors that carry exactly the cross-check message are cleared,
                    // so errors set by other checks stay; the validated field is not touched here.
                    if (field.Name != netAmount.Name && netAmount.ErrorDescription == crossValidationErrMsg)
                    {
                        MarkValid(netAmount);
                    }

                    if (field.Name != taxRate.Name && taxRate.ErrorDescription == crossValidationErrMsg)
                    {
                        MarkValid(taxRate);
                    }

                    if (field.Name != taxAmount.Name && taxAmount.ErrorDescription == crossValidationErrMsg)
                    {
                        MarkValid(taxAmount);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Marks the field invalid with an ERR message and returns false when the text is empty or
        /// not numeric.
        /// </summary>
        private bool CheckNumeric(IField field, string text)
        {
            if (String.IsNullOrEmpty(text) || !StringUtils.IsNumeric(text, true))
            {
                FieldSettings fs = ctx.FieldSettingsLookup.GetFieldSettings(ctx.FieldNameMapping.GetInternalName(field.Name));

                MarkInvalid(field, GetErrorMessage(167));
                return false;
            }

            return true;
        }

        /// <summary>
        /// A field counts as active only when its settings exist and have Active set; a field with
        /// no settings counts as inactive.
        /// </summary>
        private bool IsActive(string fieldName)
        {
            FieldSettings fs = ctx.FieldSettingsLookup.GetFieldSettings(ctx.FieldNameMapping.GetInternalName(fieldName));
            return fs != null && fs.Active;
        }

        private void MarkInvalid(IField field, string errMsg)
        {
            field.Valid = false;
            field.ErrorDescription = errMsg;
        }

        /// <summary>
        /// The error is reset to an empty string, not null.
        /// </summary>
        private void MarkValid(IField field)
        {
            field.Valid = true;
            field.ErrorDescription = String.Empty;
        }

    }
}
