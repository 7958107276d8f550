/*
 * Validates an amount field. It parses the text using the document's tolerance settings and
 * replaces the text with the formatted amount. If parsing fails, it marks the field and its
 * workdoc field invalid. Outside the verifier, cross-validation through ValidateAmount runs before
 * parsing; in the verifier it runs after formatting. When InvalidateOnCrossValidationError holds,
 * the cross-validation result overwrites isValid and the field's Valid flag.
 */
using ICAL.ComponentAccess;
using ICAL.Invoices.Component;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Numbers;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Event.Field
{
    /// <summary>
    /// Handles the validation of amount formatting for amount fields that are on workdoc
    /// </summary>
    public class AmountFieldValidateEventHandler : FieldValidateEventHandler
    {
        public AmountFieldValidateEventHandler(ProjectContext ctx) : base(ctx)
        {
        }

        /// <summary>
        /// whether or not validation of field crossvalidation of amount should result in completed document being invalid
        /// </summary>
        public virtual bool InvalidateOnCrossValidationError => true;

        protected override void ValidateType(IField field, InvoiceDocument invoiceDoc,
            ref bool isValid,
            FieldSettings fs,
            ref string errMessage, 
            string fieldName, string vendorCountry)
        {
            FieldState isAmountValid;

            if (!ctx.ProjectData.IsVerifier && EnableAmountCrossValidation)
            {
                isAmountValid = ValidateAmount(field, invoiceDoc);

                if (InvalidateOnCrossValidationError)
                {
                    isValid = isAmountValid.Valid;
                    invoiceDoc.Workdoc.GetField(field.Name).Valid = isAmountValid.Valid;

                    // Outside the verifier, this setting only swaps the detailed cross-validation
                    // message for the generic field-not-valid one; the validity result still
                    // applies.
                    bool deactivateCrossValidation = Settings.GetBooleanSetting("AMT", "DeactivateCrossValidation");

                    if (!deactivateCrossValidation)
                    {
                        field.ErrorDescription = isAmountValid.Message;
                    }
                    else
                    {
                        field.ErrorDescription = GetFieldErrorMessage(ValidationErrorMessage.FieldNotValid, fieldName, "%FLD");
                    }
                }
            }

            Tolerance tol = invoiceDoc.Tolerance;
            var parsingSettings = new NumberParsingSettings(tol.NoDecimalPlaces ? ParserType.NoDecimals : ParserType.Amount, invoiceDoc.Workdoc.Id, tol.NoDecimalPlaces);

            Amount amount = AmountUtils.Parse(field.Text, parsingSettings); 

            // A parse failure returns before the text is reformatted and before the verifier
            // cross-validation, so the unparsable text stays as entered.
            if (!amount.HasValue)
            {
                isValid = false;
                invoiceDoc.Workdoc.GetField(field.Name).Valid= false;
                field.ErrorDescription = GetFieldErrorMessage(ValidationErrorMessage.AmountNotValid, fieldName, "%FLD");
                return;
            }

            field.Text = amount.Formated;

            // In the verifier, DeactivateCrossValidation skips cross-validation entirely, unlike
            // the earlier path, and here the check sees the already formatted text.
            if (ctx.ProjectData.IsVerifier && !Settings.GetBooleanSetting("AMT", "DeactivateCrossValidation") && EnableAmountCrossValidation)
            {
                isAmountValid = ValidateAmount(field, invoiceDoc);
                if (InvalidateOnCrossValidationError)
                {
                    // This is an assignment, not an AND: a passing cross-validation sets isValid
                    // true even if it was false on entry.
                    isValid = isAmountValid.Valid;
                    invoiceDoc.Workdoc.GetField(field.Name).Valid = isAmountValid.Valid;
                    field.ErrorDescription = isAmountValid.Message;
                }
            }
        }
    }
}
