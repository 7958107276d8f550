/*
 * Gives access to a workdoc's amount fields and computes its net and tax amounts. The constructor
 * builds one field accessor per named amount field through the context's factory and gets the
 * document's VAT table when a VAT table factory exists. NetAmount and TaxAmount prefer that VAT
 * table and otherwise fall back to the subtotal or tax field. Both convert values with
 * AmountUtils.Convert, using the document ID and the no-decimals flag saved at construction.
 */
using System;
using System.Text;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Util.AmountAccess
{
    public class AmountFieldAccessor : IAmountFieldAccessor
    {
        private IFieldAccessor freight;
        private IFieldAccessor hst;
        private IFieldAccessor pst;
        private IFieldAccessor subtotal;
        private IFieldAccessor tax;
        private IFieldAccessor total;
        private IFieldAccessor discount;
        private string docId;
        private bool noDecimals;
        /// <summary>
        /// Stays null when the context has no VAT table factory; that switches both computed
        /// amounts to the single-field fallback.
        /// </summary>
        private IVATTable vatTable = null;

        public IFieldAccessor Freight
        {
            get { return freight; }
        }

        public IFieldAccessor HST
        {
            get { return hst; }
        }

        /// <summary>
        /// Sums the converted taxable amount of every VAT row; for example, rows converting to
        /// 100.0 and 50.0 give 150.0. A VAT table with zero rows gives 0.0 and does not fall back
        /// to the subtotal.
        /// </summary>
        public double NetAmount
        {
            get
            {
                double netAmount = 0.0;
                if (vatTable != null)
                {
                    for (int i = 0; i < vatTable.RowCount; i++)
                    {
                        netAmount += AmountUtils.Convert(vatTable.GetTaxableAmount(i), docId, noDecimals);
                    }
                }
                else if (Subtotal.IsSet())
                {
                    netAmount = AmountUtils.Convert(Subtotal.Text, docId, noDecimals);
                }
 
                return netAmount;
            }
        }

        public IFieldAccessor PST
        {
            get { return pst; }
        }

        public IFieldAccessor Subtotal
        {
            get { return subtotal; }
        }

        public IFieldAccessor Tax
        {
            get { return tax; }
        }

        public IFieldAccessor Discount
        {
            get { return discount; }
        }

        /// <summary>
        /// Works like NetAmount but sums each row's tax amount. Without a VAT table it converts the
        /// tax field, or returns 0.0 when that field is unset.
        /// </summary>
        public double TaxAmount
        {
            get
            {
                double taxAmount = 0.0;
                if (vatTable != null)
                {
                    for (int i = 0; i < vatTable.RowCount; i++)
                    {
                        taxAmount += AmountUtils.Convert(vatTable.GetTaxAmount(i), docId, noDecimals);
                    }
                }
                else if (Tax.IsSet())
                {
                    taxAmount = AmountUtils.Convert(Tax.Text, docId, noDecimals);
                }

                return taxAmount;
            }
        }

        public IFieldAccessor Total
        {
            get { return total; }
        }

        /// <summary>
        /// Every accessor is created eagerly by its field name, so all seven are available before
        /// any property is read.
        /// </summary>
        public AmountFieldAccessor(ProjectContext ctx, IWorkdoc doc, bool noDecimalPlaces)
        {
            docId = doc.Id;
            noDecimals = noDecimalPlaces;
            total = ctx.FieldAccessorFactory.Create(ctx, doc, "AmountTotal");
            subtotal = ctx.FieldAccessorFactory.Create(ctx, doc, "AmountSubtotal");
            freight = ctx.FieldAccessorFactory.Create(ctx, doc, "AmountFreightPrepaidAndAdded");
            tax = ctx.FieldAccessorFactory.Create(ctx, doc, "AmountTax");
            discount = ctx.FieldAccessorFactory.Create(ctx, doc, "Discount");
            hst = ctx.FieldAccessorFactory.Create(ctx, doc, "HST");
            pst = ctx.FieldAccessorFactory.Create(ctx, doc, "PST");

            if (ctx.VATTableFactory != null)
            {
                vatTable = ctx.VATTableFactory.GetVATTable(doc);
            }
        }
    }
}
