using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Environment.LineIdentification;
using System.Text.RegularExpressions;
using ICAL.Framework.Util;


namespace ICAL.Invoices.LinePairing.Processing
{
    /// <summary>
    /// very basic support for line pairing.
    /// mainly environment stuff.
    /// </summary>
    internal abstract class LinePairingBase
    {
        public LinePairingEnv Env { get; set; }

        public ISettings Settings
        {
            get { return this.Env.Settings; }
        }

        #region Construction
        public LinePairingBase() :
            this(new LinePairingEnv())
        {
        }

        public LinePairingBase(LinePairingEnv env)
        {
            this.Env = env;
        }
        #endregion

        public void Log(string msg)
        {
            this.Env.Log(msg);
        }

        /// <summary>
        /// Keeps only letters and digits, e.g. "AB-12/3" becomes "AB123"; null gives null and an
        /// input with no letters or digits gives an empty string.
        /// </summary>
        public static string FormatTextToAZ09(string unformattedText)
        {
            if (unformattedText == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            for (int charPos = 0; charPos < unformattedText.Length; ++charPos)
            {
                char c = unformattedText[charPos];
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        public POKey GetPOKey(string inputPO, IDocument doc)
        {
            //Clean up the PO first
            String po = inputPO != null ? inputPO.Trim().Replace(",", "") : "";

            // Case Insensitive
            if (!Settings.GetBool("KeepCaseSensitive", "PON", false)) //default is false to keep tons of other clients unaffected   
            {
                // Upper-casing is the default so keys match regardless of case on the invoice;
                // KeepCaseSensitive turns it off.
                po = po.ToUpper();
            }

            //PO will not be split into separate parts
            POKey key = new POKey();

            //See if PO string is empty after trimming it
            if (string.IsNullOrEmpty(po))
            {
                // Callers must handle null: a blank or all-comma PO gives no key at all.
                return null;
            }

            //Get settings
            bool jdePOSettingEnabled = Settings.GetBool("JDEPO", "PON", false);
            bool peoplesoftPOSettingEnabled = Settings.GetBool("PeoplesoftPO", "PON", false);
            bool poKeyIncludesCompanyCode = Settings.GetBool("POKeyIncludesCompanyCode", "PON", false);


            //**JDE: Handle PO remove leading 0P and trailing OP junk**
            //PO could be empty or the same length as 0P
            if (jdePOSettingEnabled && po.Length > 2)
            {
                if (po.EndsWith("0P"))
                {
                    // A trailing or leading "0P" is rewritten as a trailing "OP", e.g. "123450P"
                    // and "0P12345" both become "12345OP", so the type search below finds it at
                    // the end.
                    po = po.Substring(0, po.Length - 2) + "OP";
                }
                else if (po.StartsWith("0P"))
                {
                    po = po.Substring(2) + "OP";
                }
            }

            // These header defaults may be overridden below by a type found in the PO text itself.
            key.POExtension = (peoplesoftPOSettingEnabled || poKeyIncludesCompanyCode) ? doc.POExtension : null;
            key.CompanyCode = (jdePOSettingEnabled || poKeyIncludesCompanyCode) ? doc.CompanyCode : null;

            //**JDE: find PO prefix *starts or ends with OP** 
            if (jdePOSettingEnabled)
            {
                List<string> jdePoTypeList = Settings.GetList("JDEPOTypes", "PON", ',', true);
                // The suffix is checked before the prefix, so a PO that matches both keeps its
                // suffix as the extension.
                if (po.Length > 2 && jdePoTypeList.IndexOf(po.Substring(po.Length - 2)) > -1) // contains OP
                {
                    key.POExtension = po.Substring(po.Length - 2);
                    // Trim removes any space left between the number and the stripped type.
                    po = po.Substring(0, po.Length - 2).Trim(); //strip postfix
                }
                else if (po.Length > 2 && jdePoTypeList.IndexOf(po.Substring(0, 2)) > -1)
                {
                    key.POExtension = po.Substring(0, 2); // much safer and explicit than just assuming 0P prefix
                    po = po.Substring(2).Trim(); // strip prefx
                }
            }
            else if (peoplesoftPOSettingEnabled)
            {
                //**Find appropriate PeopleSoft PO prefix in PO. PO Type from header is overriden **
                List<string> psFabArr = Settings.GetList("PeopleSoftBusinessUnits", "PON", ',', true);
                // The first business unit in list order that matches as a prefix or suffix wins;
                // the length tests stop an empty unit, or one as long as the whole PO, from
                // matching.
                foreach (string psFab in psFabArr)
                {
                    if (po.Length > psFab.Length && psFab.Length > 0)
                    {
                        if (po.StartsWith(psFab, StringComparison.InvariantCultureIgnoreCase))
                        {
                            key.POExtension = po.Substring(0, psFab.Length);
                            po = po.Substring(psFab.Length);
                            break;
                        }
                        else if (po.EndsWith(psFab, StringComparison.InvariantCultureIgnoreCase))
                        {
                            key.POExtension = po.Substring(po.Length - psFab.Length);
                            po = po.Substring(0, po.Length - psFab.Length);
                            break;
                        }
                    }
                }
                // After the unit is stripped, separators are removed from the rest, e.g. "12-34"
                // becomes "1234".
                po = StringUtils.FormatTextToAZ09(po);
            }

            // Set LengthForLeadingZeros
            int lengthForLeadingZeros = Settings.GetInt("LengthForLeadingZeros", "PON", -1);

            //Pad the PO number if it is numeric itself and contains leading zeros
            int poInt = 0;
            // Padding applies only when the whole PO parses as an Int32 and a length is set, e.g.
            // "123" with length 6 becomes "000123"; numbers beyond Int32 or with letters stay as
            // they are.
            if (Int32.TryParse(po, out poInt) && lengthForLeadingZeros > -1)
            {
                //PO contains leading zeros and LengthForLeadingZeros is defined
                po = poInt.ToString("D" + lengthForLeadingZeros);
            }

            key.PONumber = po;

            //Return key
            return key;
        }

        /// <summary>
        /// construct a POKey directly from an ERP POLine - 
        /// used to re-key a paired POLine for new LineData
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>        
        public POKey GetPOKey(ERPLine line)
        {
            bool jdePOSettingEnabled = Settings.GetBool("JDEPO", "PON", false);
            bool peoplesoftPOSettingEnabled = Settings.GetBool("PeoplesoftPO", "PON", false);
            bool poKeyIncludesCompanyCode = Settings.GetBool("POKeyIncludesCompanyCode", "PON", false);

            POKey key = new POKey();
            key.PONumber = line.PONumber;
            key.POPartition = line.POPartition;
            // JDE takes precedence over the company code and PeopleSoft settings when more than
            // one is switched on.
            if (jdePOSettingEnabled)
            {
                key.POExtension = line.POType;
                key.CompanyCode = line.CompanyCode;
            }
            else if (poKeyIncludesCompanyCode)
            {
                key.CompanyCode = line.CompanyCode;
            }
            else if (peoplesoftPOSettingEnabled)
            {
                key.POExtension = line.BusinessUnit;
            }

            return key;
        }

        /// <summary>
        /// This method may optionally be used to freeze a PO Line from processing. It applies commonly
        /// required rules for such exclusions.
        /// </summary>
        /// <param name="poLine"></param>
        /// <param name="lineDataEntry"></param>
        /// <param name="lineData"></param>
        internal void ClosePOLine(ERPLine poLine, LineData lineDataEntry, List<LineData> lineData)
        {
            // If "Multiple pairing to single PO line" is enabled, we need to get back this closed
            // line but with updated values + double check for existing lines with same PO #/Line #
            // so to update the original entry if it were found
            if (Settings.GetBool("MultiPairingToSinglePOLine", "LPR", false))
            {
                // Another line in the invoice has been paired to this PO Line, hence we need
                // update the opened slot with this new quantity + total however we must check
                // if there's an existing line paired with the PO # + PO Line # and update it
                poLine.QuantityInvoiced += lineDataEntry.Quantity;
                poLine.TotalInvoiced += lineDataEntry.Item_Amount;
                poLine.TotalRemaining -= lineDataEntry.Item_Amount;
                poLine.QuantityRemaining -= lineDataEntry.Quantity;

                // Values under 0.01 are clamped to zero, so rounding leftovers do not leave a line
                // looking partly open.
                if (poLine.TotalRemaining < 0.01)
                {
                    poLine.TotalRemaining = 0;
                }

                if (poLine.QuantityRemaining < 0.01)
                {
                    poLine.QuantityRemaining = 0;
                }

                if (!poLine.GRIVEnabled)
                {
                    // If GR is not activated we must check for other line data entries with same PO/Line numbers
                    foreach (LineData ld in lineData)
                    {
                        // Without GR verification, a second pairing to the same PO number and item
                        // is merged into the earlier entry, and the new entry is removed from the
                        // list.
                        if (!object.ReferenceEquals(ld, lineDataEntry) && ld.PONumber == lineDataEntry.PONumber && ld.POItem == lineDataEntry.POItem)
                        {
                            ld.Quantity += lineDataEntry.Quantity;
                            ld.Item_Amount += lineDataEntry.Item_Amount;
                            ld.PO_PR_QNT += lineDataEntry.PO_PR_QNT;

                            // Removing from the list being iterated is only possible because the
                            // loop breaks right after it.
                            lineData.Remove(lineDataEntry);

                            // for(MultiPairing)POLine with same POLineNo exists
                            break;
                        }
                    }
                }
            }
            else
            {
                // Behaviour kept just in case there's a customer that shouldn't allow multiple pairing
                // to single PO Line value was false
                poLine.Match = true;
                poLine.CopiedToLineData = true;
            }
        }

        /// <summary>
        /// Create the line identification pool
        /// where we consider valid PO lines via business rules
        /// and selectively "lock" these lines for pairing for 
        /// any one single invoice line in the price variance algorithm
        /// </summary>
        /// <param name="poLines"></param>
        /// <returns></returns>
        internal ILineIdentificationEngine BuildLineIdentificationPool(IEnumerable<POLine> poLines)
        {
            // Returns null when no engine factory is configured, so callers must allow for a
            // missing pool.
            if (Env.LineIdentificationEngineFactory != null)
            {
                ILineIdentificationEngine lpe = Env.LineIdentificationEngineFactory.NewEngine();

                foreach (POLine poline in poLines)
                {
                    lpe.Add(poline);
                }

                return lpe;
            }

            return null;
        }

        /// <summary>
        /// Add the unpaired table rows to the LineData
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ICMS"></param>
        /// <param name="isSingleLine"></param>
        /// <param name="isService"></param>
        internal void UpdateLineDataWithUnpaired(LinePairingCtx ctx, float ICMS, bool isSingleLine, bool isService)
        {
            for (int i = 0; i < ctx.Job.Table.Count; i++)
            {
                LineItemsTableRow tr = ctx.Job.Table.Rows[i];

                // Only rows without a category, not already matched or copied, and with a non-zero
                // total become unpaired entries.
                if (tr.Category == null && tr.Match == false &&
                    tr.CopiedToLineData == false && tr.Total != 0)
                {
                    LineData ld = new LineData();
                    ld.Quantity = tr.Quantity;
                    ld.POUnit = tr.UnitOfMeasurement;
                    ld.Item_Amount = tr.Total;
                    ld.Description = (tr.Description != null) ? tr.Description.Trim().ToUpper() : null;
                    ld.UnitPrice = ctx.ProcessedDocument.GetUnitPrice(i);
                    ld.MaterialNo = (tr.MaterialNo != null) ? tr.MaterialNo.Trim().ToUpper() : null;

                    if (tr.VATRate.HasValue)
                    {
                        ld.TaxRate = tr.VATRate.ToString();
                    }

                    // Records the 1-based table row the entry came from, e.g. row index 0 gives
                    // "1".
                    ld.DistillerLine = (i + 1).ToString();

                    float total = tr.Total; // account for ICMS or VAT here...
                    float vatAmount = 0;

                    // The ICMS adjustment runs only for a positive ICMS amount; otherwise the row
                    // total is used unchanged.
                    if (ICMS > 0) // album BRA only
                    {
                        if (isSingleLine) // covers Factura and Recibo
                        {
                            total -= ICMS; // ICMS is already included in NF total - and so should not be counted twice
                        }
                        else // then we should be talking NF-E
                        {
                            if (tr.VATAmount.HasValue)
                            {
                                vatAmount = (float)tr.VATAmount.Value;
                                total -= vatAmount;
                            }
                            else // do manual calculation...
                            {
                                float toAdd = (tr.VATRate.HasValue) ? 1 + ((float)tr.VATRate.Value / 100) : 1;
                                if (toAdd != 0)
                                {
                                    // Removes VAT from a gross total, e.g. 110 at 10% becomes 110
                                    // - (110 - 100) = 100; with no rate the divisor is 1 and
                                    // nothing changes.
                                    total -= total - (total/toAdd);
                                }
                            }

                        }
                        // With a zero quantity the whole net total is used as the unit price
                        // instead of dividing by zero.
                        ld.UnitPrice = (ld.Quantity != 0) ? (total / ld.Quantity) : total;
                    }

                    ld.Item_Amount = total;

                    if (isService)
                    {
                        //For unpaired lines coming out of line pairing
                        // No quantity, 0 price and no UOM for unpaired
                        ld.Quantity = 0;
                        ld.UnitPrice = 0;
                        ld.POUnit = null;
                    }

                    ld.PairingResultType = "U"; // Unpaired

                    // Adding through the context assigns the next InvoiceDocItem number.
                    ctx.Add(ld);
                }
            }
        }

        /// <summary>
        /// Debug the PO and GR lines
        /// </summary>
        /// <param name="job"></param>
        public void LogPOGR(LinePairingJob job)
        {
            Log("PO Details:");
            Log("PO:Line:LineType:GRIV:SRIV:Material:Description:Qty Ord:QUOM:Unit Price:PUOM:Price Unit:Total:Qty Rem:Total Rem:Qty Del:Total Del:Qty Inv:Total Inv");
            foreach (ERPLine p in job.POLines)
            {
                Log(p.PONumber + ":" + p.POLine + ":" + p.ItemCategory + ":" + p.GRIVEnabled + ":" + p.SRIVEnabled +
                    ":" + p.MaterialNo + ":" + p.Description + ":" + p.POQuantity + ":" + p.UOM +
                    ":" + p.UnitPrice + ":" + p.PUOM + ":" + p.PriceUnit + ":" + p.POTotal +
                    ":" + p.QuantityRemaining + ":" + p.TotalRemaining + ":" + p.QuantityDelivered +
                    ":" + p.TotalDelivered + ":" + p.QuantityInvoiced + ":" + p.TotalInvoiced);
            }
            // Reading GRLines here builds the GR cache if it was empty.
            if ((job.GRLines != null) && (job.GRLines.Count > 0))
            {
                Log("");
                Log("GR Details:");
                Log("PO:Line:GR Doc:Del #:Qty Rem:Total Rem:Qty Del:Total Del:Qty Inv:Total Inv");
                foreach (GRLine gr in job.GRLines)
                {
                    Log(gr.PONumber + ":" + gr.POLine + ":" + gr.RefDocNo + ":" + gr.DeliveryNoteNumber + ":" +
                        gr.QuantityRemaining + ":" + gr.TotalRemaining + ":" + gr.QuantityDelivered + ":" +
                        gr.TotalDelivered + ":" + gr.QuantityInvoiced + ":" + gr.TotalInvoiced);
                }
            }

            List<ServiceLine> serviceLines = job.GetServiceLines();
            if (serviceLines != null && serviceLines.Count > 0)
            {
                Log("");
                Log("Service Details:");
                Log("Sheet #:Item #:Description:Qty Rem:QUOM:Total Rem:Qty Del:Total Del:Qty Inv:Total Inv");
                foreach (ERPLine s in serviceLines)
                {
                    Log(s.RefDocNo + ":" + s.ExternalSheetItemNumber + ":" + s.Description +
                        ":" + s.QuantityRemaining + ":" + s.UOM + ":" + s.TotalRemaining +
                        ":" + s.QuantityDelivered + ":" + s.TotalDelivered + ":" + s.QuantityInvoiced +
                        ":" + s.TotalInvoiced);
                }
            }
        }


    }
}
