/*
 * Validates the delivery date through the date base handler's field settings, then lets an
 * optional user exit have the final say on valid.
 */
using IWorkdoc = ICAL.ComponentAccess.IWorkdoc;
using IField = ICAL.ComponentAccess.IField;

namespace ICAL.Invoices.Event.Field.Invoices
{
	public class DeliveryDateValidate : DateFieldValidateEventHandler, ICAL.Framework.Event.Field.IFieldValidateEventHandler
	{
		public DeliveryDateValidate(ProjectContext ctx)
			: base(ctx)
		{
		}


		public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
		{
			PreValidate(workdoc, field, ref valid, false, true);
		}


		public void Validate(IWorkdoc workdoc, IField field, ref bool valid, ICAL.Framework.UserInteraction.IUIContext uiContext = null)
		{
			var invDoc = new InvoiceDocument(ctx, workdoc);
			ValidateWithFieldSettings(field, invDoc, ref valid);

			if (ctx.UserExits.DeliveryDateValidate != null)
			{
				// The exit receives valid by reference and runs last, so whatever it sets stands.
				ctx.UserExits.DeliveryDateValidate(field, workdoc, ref valid);
			}
		}
	}
}
