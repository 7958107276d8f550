/*
 * Validates the Mexican UUID field against its settings, then passes the result to an optional
 * user exit that can change it.
 */
namespace ICAL.Invoices.Event.Field.Invoices
{
    using ICAL.ComponentAccess;
    using ICAL.Framework.UserInteraction;
    using Framework.Event.Field;

    public class MexicanUUIDValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
    {
        public MexicanUUIDValidate(ProjectContext ctx) : base(ctx)
        {
        }

        public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
        {
            PreValidate(workdoc, field, ref valid,
                true, false, null);
        }

        public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
        {
            var doc = new InvoiceDocument(ctx, workdoc);
            // The settings-based check runs first. The user exit gets the same valid flag by
            // reference, so it sees that result and may overturn it in either direction.
            this.ValidateWithFieldSettings(field, doc, ref valid);

            // validate the MexicanUUID using user exit if available.
            if (this.ctx.UserExits.MexicanUUIDValidate != null)
            {
                this.ctx.UserExits.MexicanUUIDValidate(field, workdoc, ref valid);
            }
        }
    }
}
