/*
 * Revalidates the VAT table through the inherited field validation, mapping each name to its
 * internal name first. Rows 0 to 4 are covered. Row 0 validates only NetAmount0, and rows 1 to 4
 * each validate NetAmount, TaxRate and TaxAmount, 13 fields in all.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Event.Field.Invoices;
using ICAL.Invoices.KTA.Data;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Validation.Field
{
    public class KTAInvalidReasonValidate : InvalidReasonValidate
    {
        public KTAInvalidReasonValidate(ProjectContext ctx) : base(ctx)
        {

        }

        protected override void ValidateVATTable(InvoiceDocument doc, IUIContext uiContext)
        {
            for (int index = 0; index <= 4; index++)
            {
                Validate(doc, ctx.FieldNameMapping.GetInternalName("NetAmount" + index), uiContext, true);

                if (index > 0)
                {
                    Validate(doc, ctx.FieldNameMapping.GetInternalName("TaxRate" + index), uiContext, true);
                    Validate(doc, ctx.FieldNameMapping.GetInternalName("TaxAmount" + index), uiContext, true);
                }
            }
        }        
    }
}
