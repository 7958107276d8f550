/*
 * Represents one invoice line as prepared for pairing. The constructor copies the row at the given
 * index from the owning ProcessedDocument's table and upper-cases description and material. It
 * then derives a net line total and unit price, taking ICMS out of the line when the document
 * carries it. TaxPc holds the row's VAT rate or 99999 when none is given, and POKey is resolved
 * lazily from the row's PO text and the document.
 */
using System;
using System.Linq;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Framework.Util;

namespace ICAL.Invoices.LinePairing.Processing
{
    internal class ProcessedLineItem : LinePairingBase
    {
        #region Fields

        private ProcessedDocument pdoc;
        private POKey poKey = null;

        #endregion

        #region Properties

        public LineItemsTableRow Data { get; private set; }

        public int RowNum { get; private set; }

        public float LineTotal { get; private set; }

        public float Quantity { get; private set; }

        public string UOM
        {
            get { return this.Data.UnitOfMeasurement; }
        }

        public string Description { get; private set; }

        public string Material { get; private set; }

        public float PriceUnit { get; private set; }

        public float UnitPrice { get; private set; }
        
        public float TaxPc { get; private set; }

        public POKey POKey
        {
            get
            {
                // A null result is not cached, so GetPOKey runs again on every access until it
                // returns a key.
                if (this.poKey == null) 
                {
                    this.poKey = GetPOKey(this.Data.PO, this.pdoc.Document);
                }
                return poKey;
            }
        }

        #endregion

        #region Constructor 

        public ProcessedLineItem(ProcessedDocument pdoc, int lineItemsRow, bool singleMaterialInvoiceLine)
            : base(pdoc.Env)
        {
            this.pdoc = pdoc;

            this.Data = pdoc.Table.Rows[lineItemsRow];
            this.RowNum = lineItemsRow;
            this.LineTotal = this.Data.Total;
            this.Quantity = this.Data.Quantity;
            this.Description = this.Data.Description != null ? this.Data.Description.ToUpper().Trim() : null;
            this.Material = this.Data.MaterialNo != null ? this.Data.MaterialNo.ToUpper().Trim() : null;
            // A price unit of 0 is read as 1.
            this.PriceUnit = this.Data.PriceUnit == 0 ? 1 : this.Data.PriceUnit;

            if (this.pdoc.ICMS > 0)
            {
                #region ICMS Tax - subtract from total
                // A line that is the invoice's only material line absorbs the whole document ICMS.
                if (singleMaterialInvoiceLine)
                {
                    this.LineTotal -= pdoc.ICMS;
                }
                else if (this.Data.VATAmount != null)
                {
                    this.LineTotal = this.LineTotal - this.Data.VATAmount.Value;
                }
                else
                {
                    // A row with neither a VAT amount nor a rate keeps its total.
                    float divisor = this.Data.VATRate.HasValue ? 1 + (this.Data.VATRate.Value / 100) : 1;
                    if (divisor != 0)
                    {
                        // Removes the tax share from a gross amount: total 110 at rate 10 gives
                        // divisor 1.1 and leaves 100.
                        this.LineTotal -= (this.LineTotal - (this.LineTotal / divisor));
                    }
                }

                // With ICMS removed the price is per single unit, hence PriceUnit 1; a zero
                // quantity keeps the whole total as the price.
                this.UnitPrice = Quantity != 0 ? this.LineTotal / Quantity : this.LineTotal;
                this.PriceUnit = 1;
                #endregion
            }
            else
            {
                this.UnitPrice = pdoc.GetUnitPrice(lineItemsRow);
            }

            // 99999 marks an unknown rate, the same value TaxCodeResolver treats as no given
            // percentage.
            this.TaxPc = (this.Data.VATRate != null) ? this.Data.VATRate.Value : 99999f;
        }

        #endregion

        #region Methods
        
        public override string ToString()
        {
            return this.Description + ":" + this.Material + ":" + this.Quantity + ":" + this.UOM + ":" + this.UnitPrice + ":" + this.PriceUnit + ":" + this.LineTotal;
        }

        public bool MatchesPOKey(POKey poKey)
        {
            // A line without a PO key matches any key.
            return this.POKey == null || this.POKey.Equals(poKey);
        } 

        #endregion
    }
}
