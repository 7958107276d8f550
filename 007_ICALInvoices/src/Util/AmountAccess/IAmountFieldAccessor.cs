using ICAL.Invoices.Util.FieldAccess;
using System.Linq;

namespace ICAL.Invoices.Util.AmountAccess
{
    public interface IAmountFieldAccessor
    {
        /// <summary>
        /// Accessor for the total amount on an invoice
        /// </summary>
        IFieldAccessor Total { get; }
        /// <summary>
        /// These accessors feed NetAmount and TaxAmount below.
        /// </summary>
        IFieldAccessor Freight { get; }
        IFieldAccessor Subtotal { get; }
        IFieldAccessor Tax { get; }
        /// <summary>
        /// For some APAR customers the Discount
        /// reduces (!) the Total amount
        /// </summary>
        IFieldAccessor Discount { get; }
        IFieldAccessor PST { get; }
        IFieldAccessor HST { get; }
        /// <summary>
        /// Calculates the net amount of the invoice from
        /// Subtotal
        /// Discount
        /// Freight
        /// Tax! <- this is the difference to the TaxAmount
        /// </summary>
        double NetAmount { get; }

        /// <summary>
        /// Unlike NetAmount, this covers tax only.
        /// </summary>
        double TaxAmount { get; }
    }
}
