/*
 * Validates a local VAT amount field against its field settings alone. The amount cross-validation
 * of the base handler is turned off in the constructor.
 */
namespace ICAL.Invoices.Event.Field.Invoices
{
    using ICAL.ComponentAccess;
    using Framework.Event.Field;
    using ICAL.Framework.UserInteraction;

    public class LocalVATAmountValidate : AmountFieldValidateEventHandler, IFieldValidateEventHandler
    {
        public LocalVATAmountValidate(ProjectContext ctx) : base(ctx)
        {
            this.EnableAmountCrossValidation = false; 
        }

        public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
        {
            // Delegates to the base pre-validation with fixed arguments.
            PreValidate(workdoc, field, ref valid,
                true, false, null);
        }

        public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
        {
            // The workdoc is wrapped in an InvoiceDocument so that the settings-based check can
            // read document data.
            var doc = new InvoiceDocument(ctx, workdoc);
            this.ValidateWithFieldSettings(field, doc, ref valid);
        }
    }
}
