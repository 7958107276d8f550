/*
 * Validates the total amount through the amount base handler's field settings only.
 */
using IWorkdoc = ICAL.ComponentAccess.IWorkdoc;
using IField = ICAL.ComponentAccess.IField;

namespace ICAL.Invoices.Event.Field.Invoices
{
	public class AmountTotalValidate : AmountFieldValidateEventHandler, ICAL.Framework.Event.Field.IFieldValidateEventHandler
	{
		public AmountTotalValidate(ProjectContext ctx)
			: base(ctx)
		{
		}


		/// <summary>
		/// PreValidate is not overridden here, so the inherited one applies to the total.
		/// </summary>
		public void Validate(IWorkdoc workdoc, IField field, ref bool valid, ICAL.Framework.UserInteraction.IUIContext uiContext = null)
		{
			var invDoc = new InvoiceDocument(ctx, workdoc);

			ValidateWithFieldSettings(field, invDoc, ref valid);
		}
	}
}
