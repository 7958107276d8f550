/*
 * Validates the discount amount by first dropping a leading minus sign, so the amount checks see
 * the value without its sign, then applying the configured field settings.
 */
using IWorkdoc = ICAL.ComponentAccess.IWorkdoc;
using IField = ICAL.ComponentAccess.IField;
using ITextContainer = ICAL.ComponentAccess.ITextContainer;

namespace ICAL.Invoices.Event.Field.Invoices
{
	public class AmountDiscountValidate : AmountFieldValidateEventHandler, ICAL.Framework.Event.Field.IFieldValidateEventHandler
	{
		public AmountDiscountValidate(ProjectContext ctx)
			: base(ctx)
		{
		}


		public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
		{
			PreValidate(workdoc, field, ref valid, false, true);
		}


		public void Validate(IWorkdoc workdoc, IField field, ref bool valid, ICAL.Framework.UserInteraction.IUIContext uiContext = null)
		{
			var invDoc = new InvoiceDocument (ctx, workdoc);

			StripLeadingMinus (field);

			ValidateWithFieldSettings (field, invDoc, ref valid);
		}
        

        //Discount value should be calculated as positive instead of a negative value
        private void StripLeadingMinus(IField field)
        {
            // The field's settings are found through its internal name; with no active settings
            // the text is left as it is.
            var fieldSettings = ctx.FieldSettingsLookup.GetFieldSettings(ctx.FieldNameMapping.GetInternalName(field.Name));
            
            // Requiring a length above 1 keeps a lone "-" untouched. For "- 12.50" the minus is
            // removed, then the loop removes the space, leaving "12.50".
            if (fieldSettings != null && fieldSettings.Active && field.Text != null && field.Text.Length > 1 &&
                field.Text[0] == '-')
            {
                field.Remove (0, 1);

                while (field.Text.Length > 0 && char.IsWhiteSpace(field.Text[0]))
                {
                    field.Remove(0, 1);
                }
            }
        }
	}
}
