/*
 * Base for material line-identification steps: it holds a tax-code resolver and a line selector
 * that callers may share, and it builds line data from a PO line's remaining quantity and amount.
 */
using ICAL.Framework.Logger;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;

namespace ICAL.Invoices.LinePairing.Processing.Material
{
    abstract class LineIdentificationBase : LinePairingBase
    {
        protected TaxCodeResolver taxCodeResolver;
        protected LineSelector lineSelector;

        public LineIdentificationBase(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
            : base(env)
        {
            // A null argument is replaced by a new resolver or selector built from env, so callers
            // can pass shared instances or none.
            this.taxCodeResolver = taxCodeResolver != null ? taxCodeResolver : new TaxCodeResolver(env);
            this.lineSelector = lineSelector != null ? lineSelector : new LineSelector(env);
        }

        protected LineData CopyFailedLineData(ERPLine poLine)
        {
            LineData lineData = new LineData
            {
                Quantity = poLine.QuantityRemaining,
                POUnit = poLine.UOM,
                Item_Amount = poLine.TotalRemaining,
                Description = poLine.Description,
                UnitPrice = poLine.UnitPrice,
                MaterialNo = poLine.MaterialNo,
                DeliveryNote = poLine.DeliveryNoteNumber
            };
            return lineData;
        }
    }
}
