/*
 * Validates a tax amount field against its field settings and stores that result on the field,
 * then always runs the VAT-row cross-check, which reads the stored flag. The cross-check fills an
 * empty tax amount with "0.00" when the row's net amount is non-zero.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Settings;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Event.Field;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Validation.Field
{
    public class TaxAmountValidate : AmountFieldValidateEventHandler, IFieldValidateEventHandler
    {
        private TaxFieldCrossValidation taxFieldCrossValidation;

        public bool VATTableOnly { get; private set; }

        /// <summary>
        /// Same rule as in NetAmountValidate: true only when ExtractTaxIntoVATTable is off and
        /// VATTableOnly is false, so it is false by constructor default.
        /// </summary>
        public override bool InvalidateOnCrossValidationError
        {
            get { return !Settings.GetBooleanSetting("TAX", "ExtractTaxIntoVATTable") && !VATTableOnly; }
        }

        public TaxAmountValidate(ProjectContext ctx, bool vatTableOnly = true) : base(ctx)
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
            if (!taxFieldCrossValidation.Validate(doc, field, "0.00"))
            {
                valid = false;
            }
        }
    }
}
