/*
 * Checks that a non-empty company code exists, using the project's company code checker. It then
 * applies field settings and an optional user exit, which runs last and may override valid.
 */
using IWorkdoc = ICAL.ComponentAccess.IWorkdoc;
using IField = ICAL.ComponentAccess.IField;
using ITextContainer = ICAL.ComponentAccess.ITextContainer;

namespace ICAL.Invoices.Event.Field.Invoices
{
	public class CompanyCodeValidate : TextFieldValidateEventHandler, ICAL.Framework.Event.Field.IFieldValidateEventHandler
	{
		public CompanyCodeValidate(ProjectContext ctx)
			: base(ctx)
		{
		}


		public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
		{
			PreValidate(workdoc, field, ref valid, true, false);
		}

		public void Validate(IWorkdoc workdoc, IField field, ref bool valid, ICAL.Framework.UserInteraction.IUIContext uiContext = null)
		{
			var invDoc = new InvoiceDocument (ctx, workdoc);

			// An empty code skips the existence check and keeps the incoming valid, leaving
			// emptiness to the field settings.
			if (!string.IsNullOrEmpty (field.Text))
			{
				try
				{
					// Exists receives a copy in val, and this call does not change the field text
					// itself.
					var val = field.Text;
					valid = ctx.CompanyCodeChecker.Exists (ref val);
					if (!valid)
					{
						field.Valid = false;
						field.ErrorDescription = GetErrorMessage (32,
							"This value does not exist or is not allowed");
					}
					else
					{
						field.Valid = true;
						field.ErrorDescription = "";
					}
				}
				catch (Framework.ICALException e)
				{
					// A lookup failure makes the field invalid, shows the exception message and
					// logs it.
					valid = false;
					field.Valid = false;
					field.ErrorDescription = e.Message;
					Log.Error ("Company Code Validate: " + e.Message);
				}
			}

			ValidateWithFieldSettings (field, invDoc, ref valid);

			if (ctx.UserExits.CompanyCodeValidate != null)
			{
				ctx.UserExits.CompanyCodeValidate (field, workdoc, ref valid);
			}
		}
	}
}
