/*
 * Validates a tax rate field against its field settings, with amount cross-validation switched off
 * in the constructor, and stores the result on the field. It then runs the VAT-row cross-check,
 * which fills an empty rate with "0" when the row's net amount is non-zero.
 */
using System;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Data;
using ICAL.Invoices.Event.Field;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Validation.Field
{
    public class TaxRateValidate : AmountFieldValidateEventHandler, IFieldValidateEventHandler
    {
        private TaxFieldCrossValidation taxFieldCrossValidation;

        public TaxRateValidate(ProjectContext ctx) : base(ctx)
        {
            EnableAmountCrossValidation = false;
            taxFieldCrossValidation = new TaxFieldCrossValidation(ctx);
        }

        public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
        {
            base.PreValidate(workdoc, field, ref valid);
        }

        public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
        {
            InvoiceDocument doc = new InvoiceDocument(ctx, workdoc);
            ValidateWithFieldSettings(field, doc, ref valid);
            field.Valid = valid;
            if (!taxFieldCrossValidation.Validate(doc, field, "0"))
            {
                valid = false;
            }
        }
        /// <summary>
        /// A non-empty DefaultValue always overwrites the text. DefaultIfNothingExtr is then
        /// applied when forced is true, or when the field is still empty and that default is set.
        /// Example: DefaultValue empty, DefaultIfNothingExtr "0" and an empty field give "0". With
        /// forced true the field takes DefaultIfNothingExtr even when that value is empty.
        /// </summary>
        protected override void SetDefaultValue(IField field, FieldSettings fs, bool forced = false)
        {
            if (!String.IsNullOrEmpty(fs.DefaultValue))
                field.Text = fs.DefaultValue;

            if (forced || (String.IsNullOrEmpty(field.Text) && !String.IsNullOrEmpty(fs.DefaultIfNothingExtr)))
                field.Text = fs.DefaultIfNothingExtr;
        }
    }
}
