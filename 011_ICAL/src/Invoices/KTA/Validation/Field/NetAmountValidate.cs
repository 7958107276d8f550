/*
 * Validates a net amount field against its field settings, then optionally cross-checks it with
 * the tax rate and tax amount of the same VAT row through TaxFieldCrossValidation. The result of
 * the settings check is written to field.Valid before the cross-check, because the cross-check
 * reads that flag to decide whether to compare the three values. Setting CrossValidateTaxFields to
 * false skips the cross-check entirely.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Settings;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Data;
using ICAL.Invoices.Event.Field;
using ICAL.Invoices.Util;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Validation.Field
{
    public class NetAmountValidate : AmountFieldValidateEventHandler, IFieldValidateEventHandler
    {
        private TaxFieldCrossValidation taxFieldCrossValidation;


        public bool VATTableOnly { get; private set; }

        #region IFieldValidateEventHandler

        /// <summary>
        /// True only when tax is not extracted into the VAT table and the handler was not built as
        /// VAT-table-only; with the constructor default vatTableOnly = true it is false.
        /// </summary>
        public override bool InvalidateOnCrossValidationError
        {
            get { return !Settings.GetBooleanSetting("TAX", "ExtractTaxIntoVATTable") && !VATTableOnly; }
        }

        public bool CrossValidateTaxFields { get; set; } = true;

        public NetAmountValidate(ProjectContext ctx, bool vatTableOnly = true) : base(ctx)
        {
            taxFieldCrossValidation = new TaxFieldCrossValidation(ctx);
            VATTableOnly = vatTableOnly;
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
            if (CrossValidateTaxFields)
            {
                if (!taxFieldCrossValidation.Validate(doc, field))
                {
                    valid = false;
                }
            }
        }
        #endregion
    }
}
