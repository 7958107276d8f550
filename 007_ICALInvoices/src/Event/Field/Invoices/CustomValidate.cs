/*
 * Validates a custom field by dispatching on its configured field type to a text, amount or date
 * handler. Any other or missing type falls back to this class's own field-settings check.
 */
using IWorkdoc = ICAL.ComponentAccess.IWorkdoc;
using IField = ICAL.ComponentAccess.IField;
using System.Collections.Generic;

namespace ICAL.Invoices.Event.Field.Invoices
{
	public class CustomValidate : FieldValidateEventHandler, ICAL.Framework.Event.Field.IFieldValidateEventHandler
	{
		/// <summary>
		/// One handler per type, created once in the constructor and reused for every call; the
		/// amount handler has cross-validation turned off.
		/// </summary>
		Dictionary<string, FieldValidateEventHandler> typeHandlers;

		public CustomValidate(ProjectContext ctx)
			: base(ctx)
		{
			typeHandlers = new Dictionary<string, FieldValidateEventHandler>();

			typeHandlers["TEXT"] = new TextFieldValidateEventHandler(ctx);
			typeHandlers["AMOUNT"] = new AmountFieldValidateEventHandler(ctx) {EnableAmountCrossValidation = false};
			typeHandlers["DATE"] = new DateFieldValidateEventHandler(ctx);
		}


		public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
		{
			PreValidate(workdoc, field, ref valid, true, false);
		}


		public void Validate(IWorkdoc workdoc, IField field, ref bool valid, ICAL.Framework.UserInteraction.IUIContext uiContext = null)
		{
			var invDoc = new InvoiceDocument (ctx, workdoc);

			var fs = ctx.FieldSettingsLookup.GetFieldSettings(ctx.FieldNameMapping.GetInternalName(field.Name));

			FieldValidateEventHandler handler = null;
			if (fs != null && fs.FieldType != null)
			{
				// The type is upper-cased, so "Amount" finds the AMOUNT handler; unknown types
				// such as "LIST" leave handler null.
				typeHandlers.TryGetValue(fs.FieldType.ToUpper(), out handler);
			}

			if (handler != null)
			{
				handler.ValidateWithFieldSettings(field, invDoc, ref valid);
			}
			else
			{
				ValidateWithFieldSettings(field, invDoc, ref valid);
			}
		}
	}
}
