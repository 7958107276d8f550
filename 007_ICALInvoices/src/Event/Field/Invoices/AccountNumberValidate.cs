/*
 * Validates the account number against a utility-vendor rule read from the workdoc's storage field
 * UtilityFlag. It then applies the configured field settings, and finally runs an optional user
 * exit that can still change the result.
 */
using ICAL.Framework.Event.Field;
using ICAL.Framework.UserInteraction;

using IWorkdoc = ICAL.ComponentAccess.IWorkdoc;
using IField = ICAL.ComponentAccess.IField;
using ITextContainer = ICAL.ComponentAccess.ITextContainer;

namespace ICAL.Invoices.Event.Field.Invoices
{
	public class AccountNumberValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
	{
		public AccountNumberValidate (ProjectContext ctx)
			: base (ctx)
		{
		}

		public override void PreValidate (IWorkdoc workdoc, IField field, ref bool valid)
		{
			PreValidate (workdoc, field, ref valid, false, true, null);
		}

		public void Validate (IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
		{
			var invDoc = new InvoiceDocument (ctx, workdoc);
			// Only an exact "YES" counts as a utility vendor. Any other value, including empty,
			// takes the else branch and marks the field valid.
			if (invDoc.Workdoc.GetStorageFieldValue ("UtilityFlag") == "YES")
			{
				// With NUM SkipForUtilityVendor on (the default), the invoice number's error is
				// cleared and an empty account number fails with message 24. A filled account
				// number leaves valid as the caller passed it.
				if (Settings.GetBooleanSetting ("NUM", "SkipForUtilityVendor", true))
				{
					invDoc.GetField ("InvoiceNumber").Valid = true;
					invDoc.GetField ("InvoiceNumber").ErrorDescription = "";
					if (string.IsNullOrEmpty (((ITextContainer)field).Text))
					{
						valid = false;
						invDoc.GetField ("AccountNumber").Valid = false;
						field.ErrorDescription = GetErrorMessage (24,
							"Account number is missing, but it is required for utility vendors");
					}
				}
				else
				{
					valid = true;
					invDoc.GetField ("AccountNumber").Valid = true;
					field.ErrorDescription = "";
				}
			}
			else
			{
				valid = true;
				invDoc.GetField ("AccountNumber").Valid = true;
				field.ErrorDescription = "";
			}

			ValidateWithFieldSettings (field, invDoc, ref valid);

			if (ctx.UserExits.AccountNumberValidate != null)
			{
				ctx.UserExits.AccountNumberValidate (field, workdoc, ref valid);
			}
		}
	}
}
