/*
 * Validates a text field through the base class's FieldTextFormatting, marking the field and its
 * workdoc field invalid with the returned message. It then passes the field, workdoc, validity
 * flag, field settings and client data to the TextFieldFormatting user exit, if one is registered.
 */
using ICAL.ComponentAccess;
using ICAL.Invoices.Component;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;


namespace ICAL.Invoices.Event.Field
{
    /// <summary>
    /// Handles the validation/formatting of text fields that are on workdoc
    /// </summary>
    public class TextFieldValidateEventHandler : FieldValidateEventHandler
    {
        public TextFieldValidateEventHandler(ProjectContext ctx) : base(ctx)
        {
        }

        protected override void ValidateType(IField field, InvoiceDocument invoiceDoc,
        ref bool isValid,
        FieldSettings fs,
        ref string errMessage, 
        string fieldName, string vendorCountry)
        {
            FieldState isFieldValid = FieldTextFormatting(field, fieldName, fs, vendorCountry);
            ClientData clientData = Settings.ClientData;
       
            if (!isFieldValid.Valid)
            {
                isValid = false;
                invoiceDoc.Workdoc.GetField(field.Name).Valid = false;
                field.ErrorDescription = isFieldValid.Message;
            }

            if (ctx.UserExits.TextFieldFormatting != null)
            {
                // The exit runs whether or not formatting passed, and it receives isValid by
                // reference, so it can override the outcome.
                ctx.UserExits.TextFieldFormatting(field, invoiceDoc.Workdoc, ref isValid, fs, clientData);
            }          
        }
    }
}
