/*
 * Wraps one invoice document and its line-item table for line pairing. At construction it fixes
 * the export totals (tax, withholding, grand total) and groups miscellaneous charges by category.
 * Afterwards it answers per-row questions used when invoice lines are matched to purchase-order
 * lines. The constructor runs InitTotalsForExport before InitMiscCharges, and both write only to
 * this instance's private-set properties, so the figures no longer change once construction ends.
 * GetUnitPrice recovers a discounted unit price. GetConvertedQuantity picks the quantity to
 * compare with a PO line through an ordered cascade of tests, falling back to ConvertQuantityToUOM
 * and its stored conversion rules, and TextContains searches a lazily built normalized copy of the
 * document text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing;
using ICAL.Framework.Util;

namespace ICAL.Invoices.LinePairing.Processing
{
    internal class ProcessedDocument : LinePairingBase
    {
        #region Fields

        /// <summary>
        /// Cache behind TextAZ09; null until first read, then holds FormatTextToAZ09 of the
        /// document text.
        /// </summary>
        private string textAZ09;

        #endregion

        #region Properties

        public IDocument Document { get; private set; }

        public LineItemsTable Table { get; private set; }

        /// <summary>
        /// ICMS amount from the document, 0 when absent; set to 0 again when ExtractTaxIntoVATTable
        /// or ShortPay is on.
        /// </summary>
        public float ICMS { get; private set; }

        /// <summary>
        /// Withholding tax plus ISR retention; e.g. withholding 5 and ISR 2 give 7.
        /// </summary>
        public float WHTax { get; private set; }

        /// <summary>
        /// Document total with WHTax added back; under ShortPay the tax is then subtracted from it.
        /// </summary>
        public float Total { get; private set; }

        /// <summary>
        /// Result of GetSumTax(true) taken at construction, or 0 under ShortPay.
        /// </summary>
        public float Tax { get; private set; }

        public float ISR { get; private set; }

        public float PST { get; private set; }

        public float HST { get; private set; }

        public List<MiscCharges> MiscCharges { get; private set; }

        /// <summary>
        /// Sum of Amount over every entry in MiscCharges; stays 0 when third-party freight skips
        /// InitMiscCharges.
        /// </summary>
        public float MiscChargesTotal { get; private set; }

        public bool ThirdPartyFreight
        {
            get
            {
                // True when the document flags third-party freight itself or was marked invalid
                // for that reason; either way the constructor skips miscellaneous charges.
                return this.Document.ThirdPartyFreight || (this.Document.InvalidReason == InvalidReasonCode.ThirdPartyFreight);
            }
        }

        /// <summary>
        /// Built on first access and then reused, so a later change to Document.Text is not
        /// reflected here.
        /// </summary>
        protected string TextAZ09
        {
            get
            {
                if (this.textAZ09 == null) 
                {
                    textAZ09 = FormatTextToAZ09(Document.Text);
                }
                return textAZ09;
            }
        }

        #endregion

        #region Constructor 

        public ProcessedDocument(LinePairingEnv env, IDocument doc, LineItemsTable table)
            : base(env)
        {
            this.Document = doc;
            this.Table = table;
            // The list is created even when misc charges are skipped, so callers get an empty list
            // rather than null.
            this.MiscCharges = new List<MiscCharges>();
            this.InitTotalsForExport();
            if (!this.ThirdPartyFreight)
            {
                this.InitMiscCharges();
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Order of steps matters: ISR feeds WHTax and WHTax feeds Total. Tax is read before the
        /// zeroing steps, so it still includes ICMS, PST and HST, or the VAT-table sum.
        /// </summary>
        private void InitTotalsForExport()
        {
            this.ICMS = Document.ICMS.HasValue ? Document.ICMS.Value : 0;
            this.ISR = this.Document.ISRRetention.HasValue ? this.Document.ISRRetention.Value : 0;
            this.WHTax = Document.AmountWithholdingTax + this.ISR;
            this.Total = Document.AmountTotal + this.WHTax;
            this.PST = Document.PST;
            // Called with export set to true, so the document's ICMS counts toward Tax even when
            // the ICMS property is cleared below.
            this.Tax = this.GetSumTax(true);

            this.HST = this.Document.HST.HasValue ? this.Document.HST.Value : 0;

            // When taxes are moved into the VAT table, the separate ICMS, PST and HST fields are
            // cleared, while Tax already holds the VAT-table sum from GetSumTax.
            if (Env.Settings.GetBool("ExtractTaxIntoVATTable", "TAX", false))
            {
                this.ICMS = 0;
                this.PST = 0;
                this.HST = 0;
            }

            // Short pay removes tax from the payable amount: e.g. Total 107 and Tax 17 leave Total
            // 90 and Tax 0.
            if (Env.ShortPay)
            {
                // Has to come before Tax is set to 0, otherwise nothing would be subtracted.
                this.Total -= this.Tax;
                this.Tax = 0;
                this.PST = 0;
                this.ICMS = 0;
                this.HST = 0;
            }
        }

        /// <summary>
        /// Groups charges by category code in one dictionary fed by two sources, so a code found
        /// both in a header field and in table rows gives a single MiscCharges with the amounts
        /// summed.
        /// </summary>
        private void InitMiscCharges()
        {
            Dictionary<string, MiscCharges> map = new Dictionary<string, MiscCharges>();

            foreach (MiscChargesCategory mcc in this.Env.MiscChargesCategoryLookup.GetMiscChargesCategories())
            {
                // Categories without header field names contribute only through table rows in the
                // second loop.
                if (mcc.HeaderFieldNames != null && mcc.HeaderFieldNames.Count > 0)
                {
                    foreach (string fieldName in mcc.HeaderFieldNames)
                    {
                        float amount = Document.GetFieldValueAsAmount(fieldName);
                        // Zero header amounts are skipped, so a category whose fields are all zero
                        // gets no entry from this loop.
                        if (amount != 0)
                        {
                            MiscCharges mc = null;
                            if (!map.TryGetValue(mcc.Code, out mc))
                            {
                                mc = new MiscCharges(mcc.Code);
                                map[mcc.Code] = mc;
                            }
                            mc.Add(amount);
                        }
                    }
                }
            }

            foreach (LineItemsTableRow liRow in this.Table.Rows)
            {
                // Every row with a non-empty Category is counted, even one with a zero total,
                // keyed by the row's category text as given.
                if (liRow.Category != null && liRow.Category.Length > 0)
                {
                    MiscCharges mc = null;
                    if (!map.TryGetValue(liRow.Category, out mc))
                    {
                        mc = new MiscCharges(liRow.Category);
                        map[liRow.Category] = mc;
                    }
                    mc.Add(liRow.Total);
                }
            }

            // Flattens the map into the public list and accumulates the grand total;
            // MiscChargesTotal is added to, not reset, so this runs once per instance.
            foreach (MiscCharges mc in map.Values)
            {
                this.MiscChargesTotal += mc.Amount;
                this.MiscCharges.Add(mc);
            }
        }

        #endregion

        #region Methods

        /// <param name="export">Whether used in export or QA, ICMS is ignored in special cases</param>
        public float GetSumTax(bool export)
        {
            // Two exclusive sources: with ExtractTaxIntoVATTable, every VAT table row's TaxAmount
            // is summed; otherwise PST, HST, AmountTax and, only for export, ICMS are added. E.g.
            // PST 3, HST 0, AmountTax 10 and ICMS 4 give 17 for export and 13 otherwise.
            float tax = 0;

            if (Env.Settings.GetBool("ExtractTaxIntoVATTable", "TAX", false))
            {
                foreach (VATTableRow vattr in this.Document.VATTable)
                {
                    tax += vattr.TaxAmount;
                }
            }
            else
            {
                float taxICMS = export && this.Document.ICMS != null ? this.Document.ICMS.Value : 0;
                float taxPST = this.Document.PST;
                float taxHST = this.Document.HST != null ? this.Document.HST.Value : 0;
                float taxAll = this.Document.AmountTax;
                tax = taxPST + taxICMS + taxAll + taxHST;
            }
            return tax;
        }

        public bool TextContains(string str)
        {
            // Null or empty input returns false rather than matching every text; both sides go
            // through FormatTextToAZ09 so they are compared in the same form.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            return this.TextAZ09.Contains(FormatTextToAZ09(str));
        }

        public float GetUnitPrice(int rowNum)
        {
            // The row's stated unit price is kept unless it has a positive discount and the stated
            // price misses the row total by more than the row tolerance. In that case a percentage
            // discount is tried first, then an absolute one, and the first that fits is kept. E.g.
            // price 10, quantity 5, total 45, discount 10: 50 misses, 10 less 10% is 9, and 45
            // fits, so 9 is returned.
            LineItemsTableRow liRow = this.Table.Rows[rowNum];
            float unitPrice = liRow.UnitPrice;

            if (liRow.Discount > 0)
            {
                float discount = liRow.Discount;
                float quantity = liRow.Quantity;
                float total = liRow.Total;
                float priceUnit = liRow.PriceUnit;
                // A price unit of 0 is read as 1 so the per-unit division below stays defined.
                if (priceUnit == 0)
                {
                    priceUnit = 1;
                }
                
                double tableRowTolerance = this.Document.Tolerance.TableRowTolerance;
                if (Math.Abs(total - (unitPrice * quantity / priceUnit)) > tableRowTolerance)
                {
                    float val = unitPrice - (unitPrice * discount / 100.0f);
                    if (Math.Abs(total - (val * quantity / priceUnit)) <= tableRowTolerance)
                    {
                        unitPrice = val;
                    }
                    else
                    {
                        // Absolute reading of the discount: price 10 with discount 1 gives 9; if
                        // this also misses, the undiscounted price is returned.
                        val = unitPrice - discount;
                        if (Math.Abs(total - (val * quantity / priceUnit)) <= tableRowTolerance)
                        {
                            unitPrice = val;
                        }
                    }
                }
            }
            return unitPrice;
        }

        public float ConvertQuantityToUOM(float quantity, string sourceUOM, string material, string POUOM, float numerator = 1, float denominator = 1)
        {
            // Returns the quantity in the PO line's unit, or -1 when there is no material, no
            // invoice unit or no rule; -1 is the failure marker GetConvertedQuantity checks for.
            if (string.IsNullOrEmpty(material))
            {
                this.Env.Log("Unable to convert quantity - no material number available");
                return -1;
            }

            if (string.IsNullOrEmpty(sourceUOM))
            {
                this.Env.Log("Unable to convert quantity - no UOM from invoice line available for material " + material.Trim());
                return -1;
            }
            // Rules are keyed by material and ISO unit code, so the invoice unit is mapped to its
            // ISO code first.
            string isoCodeUOM = Env.ISOCodeLookup.GetISOCode(sourceUOM, "UOM");

            UOMConversionRule uomConversionRecord = null;
            try
            {
                uomConversionRecord = this.Env.UOMConversionRulesSet.GetUOMConversionRule(material, isoCodeUOM);
            }
            catch (Component.RepositoryLookupException rle)
            {
                // A repository lookup failure is only logged; the null record then takes the -1
                // path below.
                this.Env.Log(rle.Message);
            }
            if (uomConversionRecord == null)
            {
                this.Env.Log("No unit of measure (" + sourceUOM + ") conversion record found for material " + material.Trim());
                return -1;
            }

            // Scales into the rule's base unit: e.g. numerator 12, denominator 1 and quantity 3
            // give 36.
            float convertedQty = quantity * (uomConversionRecord.Numerator / uomConversionRecord.Denominator);
            // Without ConvertQuantityFromDB the base-unit quantity is returned as it is, with no
            // second step into the PO unit.
            if (!Env.Settings.GetBool("ConvertQuantityFromDB", "LPR", false))
            {
                this.Env.Log("Unit of measure (" + sourceUOM.Trim() + ") conversion record found for material " + material.Trim());
                return convertedQty;
            }

            string baseUOM = uomConversionRecord.BaseUOM;

            string isoCodePOUOM = Env.ISOCodeLookup.GetISOCode(POUOM, "UOM");
            // When the PO line's unit already is the base unit, no second rule is needed.
            if (baseUOM != isoCodePOUOM)
            {
                //Convert CONVERTED Qty to the UOM of the PO line.
                this.Env.Log("Now looking for conversion of base UOM (" + baseUOM + ") to PO line UOM (" + POUOM + ")...");

                uomConversionRecord = this.Env.UOMConversionRulesSet.GetUOMConversionRule(material, isoCodePOUOM);
                if (uomConversionRecord == null)
                {
                    this.Env.Log("No unit of measure (" + POUOM.Trim() + ") conversion record found for material " + material.Trim());
                    return -1;
                }
                else
                {
                    this.Env.Log("Unit of measure (" + POUOM.Trim() + ") conversion record found for material " + material.Trim());
                    // The inverse of the PO unit's rule takes the base quantity into PO units:
                    // e.g. 36 with a rule of numerator 6 and denominator 1 becomes 6.
                    convertedQty *= (uomConversionRecord.Denominator / uomConversionRecord.Numerator);
                }
            }
            return convertedQty;
        }

        public float GetConvertedQuantity(ERPLine POLine, float lineTotal, float quantity, float unitPrice, float priceUnit, string UOM)
        {
            // Walks an ordered list of tests, and the first that holds decides the quantity. Exact
            // quantity or total matches come first, then agreement of unit prices, then equal unit
            // codes. Last comes a rule-based conversion, which may leave -1.
            float convQty = -1;
            // Default tolerance; when PUOMTolerance parses as a number it is replaced by that
            // percentage of the PO price per price unit, e.g. price 50, price unit 10 and 2
            // percent give 0.1.
            float unitPriceTolerance = 0.011f;
            float percent = 0;
            
            if (float.TryParse(Env.Settings.Get("PUOMTolerance", "LPR"), out percent))
            {
                unitPriceTolerance = ((POLine.UnitPrice / POLine.PriceUnit) * percent / 100);
            }

            string isoCodeUOM = Env.ISOCodeLookup.GetISOCode(UOM, "UOM");
            // True only when the invoice unit maps to an ISO code equal to the PO line unit's
            // code; a missing code makes it false.
            bool invoiceUOMsameasPOUOM = (isoCodeUOM != null && isoCodeUOM == this.Env.ISOCodeLookup.GetISOCode(POLine.UOM, "UOM"));

            #region #1: Auto pairing no problem - POQuantity==quantity
            // This case also holds whenever UOMCheck is off, so with that setting the invoice
            // quantity is returned unchanged.
            if (Math.Abs(quantity - POLine.QuantityRemaining) <= 0.011 ||
                Math.Abs(quantity - POLine.POQuantity) <= 0.011 ||
                !Env.Settings.GetBool("UOMCheck", "LPR", false))
            {
                convQty = quantity;
            }
             
            #endregion
            #region #2: If PO quantity is 0, set the quantity as is.
            else if (POLine.POQuantity == 0)
            {
                convQty = quantity;
            }
            #endregion
            #region #3: Total == POTotal 
            else if (Math.Abs(lineTotal - POLine.POTotal) <= 0.011)
            {
                // Totals agree within 0.011, so the whole PO quantity is taken whatever the
                // invoice quantity or unit.
                convQty = POLine.POQuantity;
            }
            #endregion
            #region #4: Total == Total Remaining 
            else if (Math.Abs(lineTotal - POLine.TotalRemaining) <= 0.011)
            {
                convQty = POLine.QuantityRemaining;
            }
            #endregion
            #region #5.1: UnitPrice/PriceUnit == unitPricePer 
            else if (unitPrice > 0 &&
                Math.Abs((POLine.UnitPrice / POLine.PriceUnit) - (unitPrice / priceUnit)) <= unitPriceTolerance)
            {
                // Prices per price unit agree, so the invoice quantity is kept; with PUOMCheck on
                // and differing order and price units it is further scaled by ConD1/ConN1.
                convQty = quantity;

                if ((POLine.UOM != POLine.PUOM) && POLine.UOM != "" && POLine.PUOM != "")
                {
                    if (Env.Settings.GetBool("PUOMCheck", "LPR", false))
                        convQty = quantity * (POLine.ConD1 / POLine.ConN1);
                }
            }
            #endregion
            else
            {
                #region #5.2: UnitPrice/PriceUnit == unitPricePer 
                if (unitPrice > 0 &&
                    ((Math.Abs((POLine.UnitPrice / POLine.PriceUnit) - (unitPrice / POLine.PriceUnit)) <= unitPriceTolerance) ||
                    (Math.Abs((POLine.UnitPrice / priceUnit) - (unitPrice / priceUnit)) <= unitPriceTolerance)))
                {
                    // Prices agree only when both are divided by the same price unit, so the
                    // quantity is rescaled by the ratio of price units: e.g. quantity 100, PO
                    // price unit 1 and invoice price unit 100 give 1.
                    convQty = quantity * (POLine.PriceUnit / priceUnit);

                    if ((POLine.UOM != POLine.PUOM) && POLine.UOM != "" && POLine.PUOM != "")
                    {
                        if (!Env.Settings.GetBool("PUOMCheck", "LPR", false))
                            convQty = quantity * (POLine.PriceUnit / priceUnit) * (POLine.ConD1 / POLine.ConN1);
                    }
                }
                #endregion
                #region #6.1: UnitPrice == unitPrice && priceUnit = 1000 && POLine.PriceUnit == 1 
                else if (
                    (Math.Abs(POLine.UnitPrice - unitPrice) <= unitPriceTolerance) &&
                    (unitPrice > 0) && priceUnit == 1000 &&
                    (POLine.PriceUnit == 1) &&
                    (((POLine.UOM == "KG") && (POLine.PUOM == "TO")) ||
                     ((POLine.UOM == "EA") && (POLine.PUOM == "TH"))))
                {
                    // The invoice prices per 1000 while the PO line prices per single unit with a
                    // KG/TO or EA/TH order/price unit pair, so the quantity is kept.
                    convQty = quantity;
                }
                #endregion
                #region #6.2: UOM and PurUOM are the same
                else if (invoiceUOMsameasPOUOM)
                {
                    convQty = quantity;
                }
                #endregion
                #region #7: Need to convert quantity
                else
                {
                    // Falls back to the stored conversion rules from the invoice unit into the PO
                    // line's unit.
                    convQty = ConvertQuantityToUOM(quantity, isoCodeUOM, POLine.MaterialNo, POLine.UOM, POLine.ConN2, POLine.ConD2);
                    // When no rule exists and order and price units are equal, a factor of 1000 is
                    // tried for KG and TO by comparing unit prices.
                    if (convQty == -1 && POLine.UOM == POLine.PUOM)
                    {
                        switch (POLine.UOM)
                        {
                            case "KG":
                                if (Math.Abs((POLine.UnitPrice / POLine.PriceUnit) - ((unitPrice / priceUnit) / 1000)) <= unitPriceTolerance)
                                {
                                    // The PO price per unit is the invoice price per unit divided
                                    // by 1000, so each invoice unit is 1000 PO units: 2 at 500
                                    // against a PO price of 0.5 gives 2000.
                                    convQty = quantity * 1000;
                                }
                                break;
                            case "TO":
                                if (Math.Abs((POLine.UnitPrice / POLine.PriceUnit) - ((unitPrice / priceUnit) * 1000)) <= unitPriceTolerance)
                                {
                                    // Reverse case: the PO price is 1000 times the invoice price,
                                    // so the quantity is divided by 1000.
                                    convQty = quantity / 1000;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                #endregion

            }
            // Still -1 when the conversion fallback found nothing.
            return convQty;
        }

        #endregion
    }
}
