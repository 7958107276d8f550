/*
 * Base for the strategies that pick service PO or goods-receipt lines for a service invoice. Each
 * subclass implements Execute on a ServiceLinePairingCtx. It uses AddServiceData to turn a chosen
 * ERP line into LineData with a resolved tax code and accounting records. The tax code resolver
 * and line selector are shared helpers that default to new instances when none are passed.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    internal abstract class ServiceLineSelectionApproach : LinePairingBase
    {
        protected TaxCodeResolver taxCodeResolver;
        protected LineSelector lineSelector;

        #region Helpers: property shortcuts, methods, fields and constructor
        /// <summary>
        /// Read from settings on every access.
        /// </summary>
        public bool AlwaysUsePOTaxCode
        {
            get
            {
                return Env.Settings.GetBool("AlwaysUsePOTaxCode", "TAX", false);
            }
        }

        public ServiceLineSelectionApproach(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
            : base(env)
        {
            this.taxCodeResolver = taxCodeResolver != null ? taxCodeResolver : new TaxCodeResolver(env);
            this.lineSelector = lineSelector != null ? lineSelector : new LineSelector(env);
        }
        #endregion

        public abstract bool Execute(ServiceLinePairingCtx ctx);

        protected LineData AddServiceData(LinePairingCtx ctx, ERPLine line, float serviceValue, float total, float tax, bool isLimit)
        {
            #region Create the LineData
            LineData liData = new LineData();

            // POType "SERVICE" and 99999 as rate (none known) let the resolver derive the
            // percentage from total and tax.
            string taxCode = taxCodeResolver.GetLineTaxCode(line, ctx.Job.Table, ctx.Job.CompanyData, ctx.Job.TaxInfo, total, tax, "SERVICE", 99999, ctx.Job.VendorAddressLookup);

            liData.PONumber = line.PONumber;
            liData.POItem = line.POLine;
            liData.Description = line.Description;
            liData.TaxCode = taxCode;
            liData.TaxJurCode = line.TaxJurisdictionCode;
            liData.Item_Amount = serviceValue; //Calculated TotalAmount for service lines;
            // Zero unless a ServiceLine sets the remaining quantity below.
            liData.Quantity = 0;
            liData.ChargeCode = line.ChargeCode;
            liData.ChargeCodeID = line.ChargeCodeID;
            liData.LineType = line.ItemCategory;
            liData.Plant = line.Plant;
            liData.CompanyCode = line.CompanyCode;
            liData.POType = line.POType;
            liData.BusinessUnit = line.BusinessUnit;
            liData.DeliveryNote = line.DeliveryNoteNumber;
            ctx.Add(liData);
            #endregion

            // Limit lines are marked paired with only the PO data above: no sheet number,
            // accounting record or service quantity.
            if (isLimit)
            {
                liData.PairingResultType = "P";
                line.CopiedToLineData = true;
                return liData;
            }
            liData.SheetNo = line.RefDocNo;
            ServiceLine svcLine = line as ServiceLine;
            if (svcLine != null)
            {
                liData.SheetItem = line.ExternalSheetItemNumber;
                liData.Quantity = line.QuantityRemaining;
                liData.POUnit = line.UOM;
                liData.PO_PR_UOM = line.PUOM;
                // Remaining quantity in the price unit: 4 remaining with ConN1 3 and ConD1 1 gives
                // 12.
                liData.PO_PR_QNT = line.QuantityRemaining * (line.ConN1 / line.ConD1);
                liData.Serial = line.SerialNo;
                
                if (svcLine.ServiceAccount != null)
                {
                    // The single service account becomes one accounting record carrying this
                    // line's tax code and full amount.
                    AccountingData accData = new AccountingData(svcLine.ServiceAccount);

                    accData.Invoice_Doc_Item = liData.InvoiceDocItem;
                    accData.TaxCode = taxCode;
                    accData.TaxJurCode = line.TaxJurisdictionCode;
                    accData.Quantity = line.QuantityRemaining;
                    accData.POUnit = line.UOM;
                    accData.ItemAmount = liData.Item_Amount;
                    liData.Add(accData);
                }
            }
            else
            {
                // This fallback reaches only the accounting records created below; liData.TaxCode
                // was assigned earlier.
                if (taxCode == null && this.AlwaysUsePOTaxCode && line.TaxCode != null)
                {
                    Log("Assigning PO tax code " + line.TaxCode + " to sheet " + line.RefDocNo);
                    taxCode = line.TaxCode;
                }

                GRLine grLine = line as GRLine;
                if (grLine != null && grLine.ServiceAccounts != null)
                {
                    foreach (AccountingData accData in grLine.ServiceAccounts)
                    {
                        // Only accounts for this sheet are copied, and a zero delivered total
                        // skips them all, so the division below never divides by zero.
                        if (accData.SheetNo == grLine.RefDocNo && line.TotalDelivered > 0)
                        {
                            AccountingData newAccData = new AccountingData(accData);

                            newAccData.Invoice_Doc_Item = liData.InvoiceDocItem;
                            newAccData.TaxCode = taxCode;
                            newAccData.TaxJurCode = line.TaxJurisdictionCode;

                            // Splits the service value in proportion to delivered amounts: value
                            // 600 and an account of 200 out of 400 delivered give 300.
                            newAccData.ItemAmount = serviceValue * (accData.ItemAmount / line.TotalDelivered);
                            liData.Add(newAccData);
                        }
                    }
                }
            }
            // Marks the ERP line as consumed so it is not copied again.
            line.CopiedToLineData = true;
            liData.PairingResultType = "P";
            return liData;
        }
    }
}
