/*
 * Validates the document type. Pre-validation restricts it to CREDIT or INVOICE, and credits can
 * optionally be rejected outside the verifier. An optional user exit then runs, and in the
 * verifier the line items are revalidated.
 */
using System.Collections.Generic;

using IWorkdoc = ICAL.ComponentAccess.IWorkdoc;
using IField = ICAL.ComponentAccess.IField;
using ITextContainer = ICAL.ComponentAccess.ITextContainer;

namespace ICAL.Invoices.Event.Field.Invoices
{
	public class DocumentTypeValidate : TextFieldValidateEventHandler, ICAL.Framework.Event.Field.IFieldValidateEventHandler
	{
		/// <summary>
		/// Passed to the base PreValidate as the list of allowed values.
		/// </summary>
		readonly List<string> allowedValues = new List<string>{"CREDIT", "INVOICE" };

		public DocumentTypeValidate(ProjectContext ctx)
			: base(ctx)
		{
		}


		public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
		{
			PreValidate(workdoc, field, ref valid, false, false, allowedValues);
		}
		

		public void Validate(IWorkdoc workdoc, IField field, ref bool valid, ICAL.Framework.UserInteraction.IUIContext uiContext = null)
		{
			var invDoc = new InvoiceDocument (ctx, workdoc);

			//Block invoice credits
			if (Settings.GetBooleanSetting("DTY", "StopAllCredits", false) &&
				field.Text == "CREDIT" &&
                !ctx.ProjectData.IsVerifier)
			{
				// The comparison is exact, so only "CREDIT" in upper case is blocked, and only
				// when DTY StopAllCredits is on; message 148 is then shown.
				valid = false;
				invDoc.GetField("DocumentType").Valid = false;
				invDoc.GetField("DocumentType").ErrorDescription = GetErrorMessage (148,
					"Credit documents are not allowed in this project");
			}

			if (ctx.UserExits.DocumentTypeValidate != null)
			{
				ctx.UserExits.DocumentTypeValidate (field, workdoc, ref valid);
			}

			if (ctx.ProjectData.IsVerifier) Validate(invDoc, "LineItems", uiContext, false);
        }
    }
}
