/*
 * Validates the withholding tax amount with the amount base handler's configured field settings
 * and no extra rule.
 */
using IWorkdoc = ICAL.ComponentAccess.IWorkdoc;
using IField = ICAL.ComponentAccess.IField;

namespace ICAL.Invoices.Event.Field.Invoices
{
	public class AmountWithholdingTaxValidate : AmountFieldValidateEventHandler, ICAL.Framework.Event.Field.IFieldValidateEventHandler
	{
		public AmountWithholdingTaxValidate(ProjectContext ctx)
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

			// No user exit is called afterwards, so valid ends as the field-settings check leaves
			// it.
			ValidateWithFieldSettings(field, invDoc, ref valid);
		}
	}
}
