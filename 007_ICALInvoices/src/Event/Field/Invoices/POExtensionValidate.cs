using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.UserInteraction;

namespace ICAL.Invoices.Event.Field.Invoices
{
    public class POExtensionValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
    {
        public POExtensionValidate(ProjectContext ctx) : base(ctx) {}

        /// <summary>
        /// Pre-validation uses the same base call and flags as payment reference validation.
        /// </summary>
        public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
        {
            PreValidate(workdoc, field, ref valid, true, false, null);
        }

        /// <summary>
        /// Validation of PO extension field.
        /// Only validated when the project is verifier, else keep whatever is in the field.
        /// </summary>
        public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
        {
            // Outside verification the field is left as entered and valid is never changed.
            if (ctx.ProjectData.IsVerifier)
            {
                ICAL.Invoices.InvoiceDocument idoc = new ICAL.Invoices.InvoiceDocument(ctx, workdoc);
                // Checks this field against the "PONumber" field through the base validation, with
                // the final flag false.
                Validate(idoc, "PONumber", uiContext, false);
            }
        }
    } 
}
