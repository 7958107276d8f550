/*
 * Moves text typed into an employee index field into EmployeeID. Only non-empty text is handled:
 * it is adjusted through vendorUtils and written to EmployeeID with the error cleared. EmployeeID
 * is then validated through the inherited Validate, and the index field is emptied. The handler
 * itself always reports valid.
 */
using System;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Data;
using ICAL.Invoices.Event.Field;
using ICAL.Invoices.Util;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Validation.Field
{
    public class EmployeeIndexIDValidate : FieldValidateEventHandler, IFieldValidateEventHandler
    {

        public EmployeeIndexIDValidate(ProjectContext ctx) : base(ctx)
        {

        }

        public void Validate(IWorkdoc doc, IField field, ref bool valid, IUIContext uiContext = null)
        {
            valid = true;

            if (!String.IsNullOrEmpty(field.Text))
            {
                // When several fields are validated together nothing is copied, and the index text
                // stays.
                if (uiContext != null && uiContext.FieldNames.Count > 1)
                    return;

                InvoiceDocument invoiceDoc = new InvoiceDocument(ctx, doc);
                IField employeeIDField = doc.GetField("EmployeeID");
                employeeIDField.Text = vendorUtils.AdjustEmployeeID(field.Text, false);
                employeeIDField.Valid = true;
                employeeIDField.ErrorDescription = null;
                Validate(invoiceDoc, "EmployeeID", uiContext, false);
                field.Text = String.Empty;
            }
        }
    }
}
