/*
 * Reads a purchase order from SAP through a configured RFC function and builds a PurchaseOrder
 * whose lines carry delivered, invoiced and remaining amounts for invoice matching.
 * GetPurchaseOrder connects, invokes the lookup and checks its RETURN table. GetLines then makes
 * one POLine per undeleted item, and ProcessGRIV walks the history rows to attach goods-receipt
 * lines, reading entry sheets for service items. Account assignments and KONV/EKBZ conditions are
 * added only when additional info is requested. The connection and misc charges categories set in
 * GetPurchaseOrder are kept in fields and reused by the private helpers, so those helpers depend
 * on that call running first.
 */
using ICAL.Framework.Logger;
using ICAL.Framework.SAP;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ICAL.Framework.Util.Mapping;
using SAP.Middleware.Connector;

namespace ICAL.Invoices.SAP
{
    /// <summary>
    /// The fields sapConn and miscCharges are overwritten by each GetPurchaseOrder call and read by
    /// the private helpers while that call runs, so they are per-call state held on the instance.
    /// </summary>
    public class SAPPurchaseOrderLookup : IPurchaseOrderLookup, ISAPComponent
    {
        private IProjectSettingStore settings;
        
        /// <summary>
        /// Asked for a connection at the start of every GetPurchaseOrder call.
        /// </summary>
        private SAPConnectionFactory sap;
        /// <summary>
        /// Connection from the latest GetPurchaseOrder call. ReadSAPEntrySheet and AddConditions
        /// issue their RFC calls through it, so they only work after GetPurchaseOrder has assigned
        /// it.
        /// </summary>
        private ISAPConnection sapConn;
        private ILogger logger;
        private TextMessageLookup errorMessageLookup;
        private POUtils poUtils;
        private IMiscChargesCategoryLookup miscChargesLookup;
        /// <summary>
        /// Loaded in GetPurchaseOrder just before GetLines. IsBookableCondition iterates it, so
        /// AddConditions relies on it being loaded first.
        /// </summary>
        private List<MiscChargesCategory> miscCharges;
        private ProjectData projectData;
        private VendorUtils vendorUtils;

        private UserExitRegistry userExits;
        private ICompanyDataLookup companyDataLookup;
        /// <summary>
        /// When true, GetPurchaseOrder offers the header to the RejectPOForLinePairing user exit
        /// and returns null if the exit rejects it. Defaults to true through the constructor.
        /// </summary>
        private bool isExporting;

        /// <summary>
        /// Stores the collaborators and builds the message lookup and the PO and vendor helpers
        /// from the same settings store. No SAP connection is opened here; that happens only in
        /// GetPurchaseOrder.
        /// </summary>
        public SAPPurchaseOrderLookup(
            IProjectSettingStore settings,
            UserExitRegistry userExits,
            ICompanyDataLookup companyDataLookup,
            SAPConnectionFactory sapConnectionFactory,
            ProjectData projectData,
            IMiscChargesCategoryLookup miscChargesLookup,
            ILogger logger,
            bool exporting = true,
            FieldNameMapping fieldNameMapping = null)
        {
            this.settings = settings;
            this.userExits = userExits;
            this.companyDataLookup = companyDataLookup;
            this.sap = sapConnectionFactory;
            
            this.logger = logger;
            // Error texts are fetched by number from this lookup and used both for log lines and
            // for exception messages.
            this.errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData);
            this.poUtils = new POUtils(settings);
            this.miscChargesLookup = miscChargesLookup;
            this.projectData = projectData;
            this.vendorUtils = new VendorUtils(settings);
            this.isExporting = exporting;
        }

        /// <summary>
        /// Returns null when the export user exit rejects the order. Returns a PurchaseOrder with
        /// only defaults and POTooLarge set when the abort exit reports too many lines. Otherwise
        /// returns a fully built order. Setting, connection, invoke and SAP RETURN errors surface
        /// as RepositoryLookupException, except the not-found code, which becomes
        /// PONotFoundException.
        /// </summary>
        public PurchaseOrder GetPurchaseOrder(InvoiceDocument doc, POKey key, bool loadAdditionalInfo = true)
        {
            PurchaseOrder po = new PurchaseOrder();

            // The RFC function name comes from settings. With no value the lookup cannot run, so
            // it logs and throws before any connection is requested.
            string poLookupFunction = this.settings.GetStringSetting("SAP", "POLOOKUP",null);
            if (String.IsNullOrEmpty(poLookupFunction))
            {
                logger.Error(errorMessageLookup.GetText(183));
                throw new RepositoryLookupException(errorMessageLookup.GetText(183));
            }

            // A connection failure is logged with the underlying message but rethrown carrying
            // only the generic connection text.
            try
            {
                sapConn = sap.GetSAPConnection();
            }
            catch (Exception e)
            {
                logger.Error(errorMessageLookup.GetText(MessageNumbers.CONNECTION_ERROR));
                logger.Error(e.Message);
                throw new RepositoryLookupException(errorMessageLookup.GetText(MessageNumbers.CONNECTION_ERROR));
            }
            // History and items are always requested. Account assignments are requested only when
            // additional info is wanted, so the lighter call does not ask SAP for that data.
            IRfcFunction poLookup = sapConn.GetRFCFunction(poLookupFunction);
            poLookup.SetValue("PURCHASEORDER", key.PONumber);
            poLookup.SetValue("HISTORY", "X");
            poLookup.SetValue("ITEMS", "X");
            if (loadAdditionalInfo)
            {
                poLookup.SetValue("ACCOUNT_ASSIGNMENT", "X");
            }

            // Invoke failures are logged and rethrown as RepositoryLookupException with the same
            // message text.
            try
            {
                poLookup.Invoke(sapConn.SAPDestination);
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                throw new RepositoryLookupException(e.Message);
            }
            // The first RETURN row of type E stops the lookup, and rows of any other type are
            // ignored. Code W5107 is reported as PO not found, with %PON in the message text
            // replaced by the PO number. Any other error code passes the SAP message through
            // unchanged.
            foreach (IRfcStructure item in poLookup.GetTable("RETURN"))
            {
                if (item.GetValue("TYPE").ToString() == "E")
                {
                    String message = item.GetValue("MESSAGE").ToString();
                    logger.Error(message);
                    if (item.GetValue("CODE").ToString() == "W5107")
                    {
                        
                        throw new PONotFoundException(errorMessageLookup.GetText(Constants.MessageID.PONumberNotFound).Replace("%PON", key.PONumber));
                    }
                    else
                    {
                        throw new RepositoryLookupException(message);
                    }
                }
            }
            
            // The header structure is read before the user exit so that the exit can inspect it.
            IRfcStructure poHeader = poLookup.GetStructure("PO_HEADER");

            // Rejection is only possible when exporting. The exit receives the document's workdoc,
            // the header and the key, and sets reject by reference.
            if (this.isExporting)
            {
                bool reject = false;
                userExits.RejectPOForLinePairing?.Invoke(doc.Workdoc,null,poHeader,key,ref reject,true);
                if (reject)
                {
                    logger.Info("Purchase order " + key.PONumber + " rejected via user exit");
                    return null;
                }
            }

            // These row counts are read here only to feed the AbortSAPReadPO exit; GetLines reads
            // the tables again from poLookup.
            IRfcTable poItems = poLookup.GetTable("PO_ITEMS");
            IRfcTable historyItems = poLookup.GetTable("PO_ITEM_HISTORY");

            // All three stay empty when additional info is not loaded. Every later check of
            // invoiceCurrency against poCurrency then succeeds, and the PO-currency amounts are
            // used.
            string invoiceCurrency = string.Empty;
            string poCurrency = string.Empty;
            string localCurrency = string.Empty;

            // The header rate is passed down as a float multiplier for conversions into the
            // company currency. A string copy is stored on the PO further below.
            float exRate = poHeader.GetFloat("EXCH_RATE");

            if (loadAdditionalInfo)
            {
                // The exit starts from the PO's current POTooLarge value and may set it from the
                // PO number and the item and history row counts.
                bool POtooLarge = po.POTooLarge;
                userExits.AbortSAPReadPO?.Invoke(key.PONumber, poItems.RowCount, historyItems.RowCount, ref POtooLarge);
                po.POTooLarge = POtooLarge;

                // This early return leaves PONumber, the header fields and the lines unset; the
                // caller gets only the POTooLarge flag.
                if (po.POTooLarge)
                {
                    return po; // Do not process PO as it contains too many lines, just return basic details
                }

                po.Zterm = poHeader.GetString("PMNTTRMS");
                // OrderVendor gets the vendor ID after AdjustVendorID, while VendorID below keeps
                // the raw header value.
                po.OrderVendor = vendorUtils.AdjustVendorID(poHeader.GetString("VENDOR"), true);

                // Here invoiceCurrency holds the PO header currency and poCurrency holds the
                // document's Currency field. GetLines takes them in the opposite parameter order,
                // so from GetLines onward invoiceCurrency means the document currency and
                // poCurrency means the header currency.
                invoiceCurrency = poHeader.GetString("CURRENCY");
                poCurrency = doc.GetFieldValue("Currency");

                string CoCode = doc.GetFieldValue("CompanyCode");
                // Without a company data lookup, or without a company currency, local currency
                // becomes XXX. A document currency then matches it only if it is literally XXX.
                CompanyData myCompany = companyDataLookup == null ? null : companyDataLookup.GetCompanyData(doc.GetFieldValue("CompanyCode"));
                localCurrency = myCompany != null && !String.IsNullOrEmpty(myCompany.Curr) ? myCompany.Curr : "XXX";
                
                // CurrenciesDiffer is set when the document currency is neither the header
                // currency nor the company currency. For example, header EUR, document USD and
                // company GBP set it. Processing continues, and amounts that need a currency match
                // keep their initial values.
                if (poCurrency != invoiceCurrency && poCurrency != localCurrency)
                {
                    logger.Error(errorMessageLookup.GetText(80));
                    po.CurrenciesDiffer = true;
                }
            }

            // Header fields are copied only after the early returns, so a rejected or too-large
            // order never reaches this point.
            po.PONumber = key.PONumber;
            po.CompanyCode = poHeader.GetString("CO_CODE");
            po.Curr = poHeader.GetString("CURRENCY");
            po.DocCond = poHeader.GetString("DOC_COND");
      
            po.DiffInv = poHeader.GetString("DIFF_INV");
            po.DocType = poHeader.GetString("DOC_TYPE");
            po.ReleaseFlag =  poHeader.GetString("SUBJ_TO_R");
            po.VendorID = poHeader.GetString("VENDOR");
            // An empty exchange rate string is stored as 1.
            po.ExRate = poHeader.GetString("EXCH_RATE");
            if (string.IsNullOrEmpty(po.ExRate))
            {
                po.ExRate = "1";
            }
            // Fields with no SAP source in this lookup are set explicitly to empty or false.
            po.SiteID = "";
            po.Status = "";
            po.BusinessUnit = "";
            po.ProfileID = settings.ClientData.ProfileID.ToString();   
            po.POPartition = "";
            po.MultiLineLimits = false;

            // Get Misc Charges Categories
            miscCharges = miscChargesLookup.GetMiscChargesCategories();

            // The misc charges loaded just above are needed by AddConditions, which GetLines
            // reaches and which filters condition types against them. The header's document
            // condition key selects the KONV rows.
            string conditionKey = poHeader.GetString("DOC_COND");
            GetLines(po, poLookup, doc, conditionKey, invoiceCurrency, poCurrency, localCurrency, exRate, po.OrderVendor, loadAdditionalInfo);

            return po;
        }
        
        /// <summary>
        /// Builds the lines in a fixed order. First it copies item data and history totals for each
        /// undeleted item and sets the limits flag. Then it attaches goods-receipt lines from the
        /// history rows, then account assignments and conditions when requested. Last, it drops
        /// fully invoiced lines if that is configured. Deleted items produce no line but set
        /// LineDeleted on the order.
        /// </summary>
        private void GetLines(PurchaseOrder PO, IRfcFunction poLookup, InvoiceDocument doc, string conditionKey, string poCurrency, string invoiceCurrency, string localCurrency, float exRate, string orderVendor, bool loadAdditionalInfo)
        {
            logger.Info("Processing PO data...");

            List<POLine> poLines = new List<POLine>();
            // PO_ITEM_HISTORY_TOTALS feeds the per-line totals, and PO_ITEM_HISTORY gives the
            // individual postings used for goods-receipt lines.
            IRfcTable poItems = poLookup.GetTable("PO_ITEMS");
            IRfcTable poHistory = poLookup.GetTable("PO_ITEM_HISTORY_TOTALS");
            IRfcTable historyDetails = poLookup.GetTable("PO_ITEM_HISTORY");
            IRfcTable poAccounts = poLookup.GetTable("PO_ITEM_ACCOUNT_ASSIGNMENT");

            // Check if it's a multi-line limit PO. This must be ignored during invoice processing if it is
            int multiLineLimits = 0;
            POLine poLine;
            // Conditions are read only when the header has a condition key and the MSC
            // ReadSAPPOConditions setting is on. The decision is made once for all lines.
            bool readConditions = !String.IsNullOrEmpty(conditionKey) && settings.GetBooleanSetting("MSC", "ReadSAPPOConditions", false);

            foreach (IRfcStructure item in poItems)
            {
                
                // An empty DELETE_IND keeps the item. CopySAPHistoryData must follow
                // CopySAPPOLineData because its non-valuated fallback uses the unit price and
                // price unit set there.
                if (String.IsNullOrEmpty(item.GetString("DELETE_IND")))
                {
                    poLine = CopySAPPOLineData(item, invoiceCurrency, poCurrency, localCurrency, exRate, orderVendor);
                    CopySAPHistoryData(poLine, poHistory, invoiceCurrency, poCurrency, localCurrency);

                    poLine.ProfileID = this.settings.ClientData.ProfileID.ToString();

                    poLines.Add(poLine);

                    // Counts limits lines among the kept lines only; deleted items never reach
                    // this count.
                    if ((poLine as ERPLine).IsLimitsPOLine())
                    {
                        multiLineLimits++;
                    }
                }
                else
                {
                    PO.LineDeleted = true;
                }
            }
            // The order counts as multi-line limits only if every kept line is a limits line and
            // there are at least two. Three limits lines out of three set it; one out of one, or
            // two out of three, do not.
            if (multiLineLimits == poLines.Count && multiLineLimits > 1)
            {
                PO.MultiLineLimits = true;
            }
            PO.POLines = poLines;

            // ProcessGRIV finds lines by item number in poLines, so the list must be complete
            // first. It walks the raw items again, including deleted ones, which it skips.
            ProcessGRIV(poLines, poItems, historyDetails, invoiceCurrency, poCurrency, localCurrency, exRate);
            logger.Info("Finished processing PO data...");

            if (loadAdditionalInfo)
            {
                foreach (POLine line in poLines)
                {
                    AddAccountAssignments(line, poAccounts, doc);

                    if (readConditions)
                    {
                        AddConditions(line, conditionKey, poCurrency, invoiceCurrency, localCurrency, exRate);
                    }
                }
            }

            // Runs last, after every line has its totals, goods-receipt lines, assignments and
            // conditions.
            if (settings.GetBooleanSetting("LPR", "IgnoreCompletedPOLines", false) == true)
            {
                POLookupUtils.RemoveFullyInvoicedLines(PO);
            }
        }
        
        /// <summary>
        /// Walks the items in order with one history cursor shared across them. historyMarker is
        /// passed by reference and moved past each item's history rows, which relies on the history
        /// table being grouped by PO_ITEM in ascending string order that matches the item order.
        /// Only undeleted items with GR_BASEDIV set are processed.
        /// </summary>
        private void ProcessGRIV(List<POLine> poLines, IRfcTable poItems, IRfcTable historyItems, string invoiceCurrency, string poCurrency, string localCurrency, float exRate)
        {
            string currentPOItem;
            bool itemIsDeleted, itemIsReceipted;
            int historyMarker = 0;
            int historyCount = historyItems.RowCount;
            POLine cPOLine;
            
            foreach (IRfcStructure item in poItems)
            {
                currentPOItem = item.GetString("PO_ITEM");

                // The line is found by item number. Deleted items have no line and get null here,
                // but they are skipped below.
                cPOLine = poLines.Find(line => (line as ERPLine).POLine == currentPOItem);
                itemIsDeleted = !String.IsNullOrEmpty(item.GetString("DELETE_IND"));
                // Any non-empty GR_BASEDIV counts as receipted here, while CopySAPPOLineData sets
                // GRIVEnabled only for the exact value X.
                itemIsReceipted = !String.IsNullOrEmpty(item.GetString("GR_BASEDIV"));

                // Only process service lines with the GR / IV indicator set
                if (!itemIsDeleted & itemIsReceipted && item.GetString("ITEM_CAT") == "9")
                {
                    ProcessGRIVServiceLine(cPOLine, historyItems, invoiceCurrency, poCurrency, localCurrency, exRate, ref historyMarker, currentPOItem, poLines);
                }   // Only process non-service lines with the GR / IV indicator set
                else if (!itemIsDeleted & itemIsReceipted)
                {
                    ProcessGRIVNonServiceLine(cPOLine, historyItems, invoiceCurrency, poCurrency, localCurrency, ref historyMarker, currentPOItem);
                }
            }
        }

        /// <summary>
        /// Scans history rows from the shared cursor until a row's PO_ITEM sorts after this item.
        /// It creates one GRLine for each S row with PROCESS_ID 1 and a reference document, then
        /// reduces that line by the matching non-S rows with the same reference. grIvIndex records
        /// this item's first history row, so later scans can start there instead of at row zero.
        /// </summary>
        private void ProcessGRIVNonServiceLine(POLine poLine, IRfcTable historyItems, string invoiceCurrency, string poCurrency, string localCurrency, ref int historyMarker, string currentPOItem)
        {
            bool gotGR = false;
            int grIvIndex = -1;
            int historyCount = historyItems.RowCount;
            string CurrentPOItem;
            for (int i = historyMarker; i < historyCount; i++)
            {
                CurrentPOItem = historyItems[i].GetString("PO_ITEM");
                // The scan stops at the first row of a later item, and rows for earlier or equal
                // items move the cursor past them. For example, items 00010 and 00020 with history
                // rows 00010, 00010, 00020 and no receipts leave the marker at 2 after item 00010.
                if (CurrentPOItem.CompareTo(currentPOItem) > 0)
                {
                    break;
                }
                else
                {
                    historyMarker = i + 1;
                }
                // grIvIndex becomes the start of the reversal scan and the GR line's
                // HistoryStartPos. It stays -1 while no row of this item has been seen.
                if (grIvIndex == -1 && CurrentPOItem == currentPOItem)
                {
                    grIvIndex = i;
                }

                // If we have a goods receipt for this item that hasn't been reversed, add a goods receipt line
                if (CurrentPOItem == currentPOItem && historyItems[i].GetString("PROCESS_ID") == "1" && !String.IsNullOrEmpty(historyItems[i].GetString("REF_DOC")) && historyItems[i].GetString("DB_CR_IND") == "S")
                {
                    gotGR = true;
                    // Quantity and value start from the receipt row and are then reduced by its
                    // reversals. Delivered and remaining start equal because this method subtracts
                    // no invoices.
                    GRLine grLine = new GRLine(poLine);
                    grLine.HistoryStartPos = grIvIndex;

                    grLine.RefDocNo = historyItems[i].GetString("REF_DOC");
                    grLine.RefDocYear = historyItems[i].GetString("REF_DOC_YR");
                    grLine.RefDocItem = historyItems[i].GetString("REF_DOC_IT");
                    grLine.DeliveryNoteNumber = historyItems[i].GetString("REF_DOC_NO");
                    grLine.QuantityRemaining = historyItems[i].GetFloat("QUANTITY");
                    grLine.QuantityDelivered = grLine.QuantityRemaining;

                    // The value comes from VAL_FORCUR when the document currency equals the header
                    // currency, and from VAL_LOCCUR when it equals the company currency. Otherwise
                    // the totals keep their initial values.
                    if (invoiceCurrency == poCurrency)
                    {
                        grLine.TotalRemaining = historyItems[i].GetFloat("VAL_FORCUR");
                        grLine.TotalDelivered = grLine.TotalRemaining;
                    }
                    else if (invoiceCurrency == localCurrency)
                    {
                        grLine.TotalRemaining = historyItems[i].GetFloat("VAL_LOCCUR");
                        grLine.TotalDelivered = grLine.TotalRemaining;

                    }
                    // For a non-valuated receipt outside item categories 1 and 9 with no posted
                    // value, the value is rebuilt from quantity. For example, 10 units at unit
                    // price 50, conversion 1/1 and price unit 100 give 10 × 50 × 1 / 100 = 5.
                    if (grLine.GRNonValuated == "X" && grLine.ItemCategory != "1" && grLine.ItemCategory != "9" && grLine.TotalDelivered == 0)
                    {
                        if (invoiceCurrency == poCurrency || invoiceCurrency == localCurrency)
                        {
                            grLine.TotalDelivered = historyItems[i].GetFloat("QUANTITY") * grLine.UnitPrice * (grLine.ConN1 / grLine.ConD1) / grLine.PriceUnit;
                            grLine.TotalRemaining = grLine.TotalDelivered;
                        }
                    }
                
                    // Reduce the total remaining and delivered by the cumulative amount of the reversals for this GR Line
                    float totalValue = 0;
                    // Looks for reversal rows from this item's first history row onward. A match
                    // has the same reference document, item, year and PO item, PROCESS_ID 1, and a
                    // direction other than S. Each match subtracts its quantity and value; a
                    // receipt of 10 with one reversal of 4 leaves 6 delivered and 6 remaining.
                    for (int j = grIvIndex; j < historyCount; j++)
                    {
                        if (historyItems[j].GetString("REF_DOC") == grLine.RefDocNo && historyItems[j].GetString("REF_DOC_IT") == grLine.RefDocItem && historyItems[j].GetString("REF_DOC_YR") == grLine.RefDocYear && historyItems[j].GetString("PO_ITEM") == grLine.POLine && historyItems[j].GetString("PROCESS_ID") == "1" && historyItems[j].GetString("DB_CR_IND") != "S")
                        {
                            grLine.QuantityRemaining -= historyItems[j].GetFloat("QUANTITY");
                            grLine.QuantityDelivered -= historyItems[j].GetFloat("QUANTITY");

                            // totalValue is reset for each reversal, so a currency mismatch
                            // subtracts zero rather than the previous row's value.
                            totalValue = 0;
                            if (invoiceCurrency == poCurrency)
                            {
                                totalValue = historyItems[j].GetFloat("VAL_FORCUR");
                            }
                            else if (invoiceCurrency == localCurrency)
                            {
                                totalValue = historyItems[j].GetFloat("VAL_LOCCUR");
                            }
                            // The same quantity-based fallback as for the receipt is applied to
                            // each reversal that has no posted value.
                            if (grLine.GRNonValuated == "X" && grLine.ItemCategory != "1" && grLine.ItemCategory != "9" && totalValue == 0)
                            {
                                if (invoiceCurrency == poCurrency || invoiceCurrency == localCurrency)
                                {
                                    totalValue = historyItems[j].GetFloat("QUANTITY") * grLine.UnitPrice * (grLine.ConN1 / grLine.ConD1) / grLine.PriceUnit;
                                }
                            }

                            grLine.TotalRemaining -= totalValue;
                            grLine.TotalDelivered -= totalValue;
                        }
                        else if (gotGR && historyItems[j].GetString("PO_ITEM") != grLine.POLine)
                        {
                            // Handles the case where all PO lines have a number lower than the total line amount from the history
                            historyMarker = i;
                            // Once a receipt has been seen, the first row of a different item ends
                            // the reversal scan and sets the shared cursor to the outer row i. The
                            // outer loop then continues from i + 1 and advances the marker again.
                            break;
                        }
                    }
                    // Add the line to the POLine
                    poLine.AddGRLine(grLine);
                }
            }
        }
        
        /// <summary>
        /// Service-item counterpart of the non-service path. Each S history row with PROCESS_ID 9
        /// for this item starts a candidate GRLine. The candidate is kept only if its reference
        /// document has more S than H rows on item 0001 with PROCESS_ID 1. A kept candidate is
        /// reduced by invoice history, and when value remains its entry sheet is read and its
        /// service lines attached.
        /// </summary>
        private void ProcessGRIVServiceLine(POLine poLine, IRfcTable historyItems, string invoiceCurrency, string poCurrency, string localCurrency, float exRate, ref int historyMarker, string currentPOItem, List<POLine> poLines)
        {
            bool gotGR = false;
            int grIvIndex = -1;
            int historyCount = historyItems.RowCount;
            string currentHistoryPOItem;
            for (int i = historyMarker; i < historyCount; i++)
            {
                
                currentHistoryPOItem = historyItems[i].GetString("PO_ITEM");
                // Same cursor rule as the non-service path: a later item stops the scan, and
                // earlier or equal items advance historyMarker.
                if (currentHistoryPOItem.CompareTo(currentPOItem) > 0)
                {
                    break;
                }
                else
                {
                    historyMarker = i + 1;
                }
                if (grIvIndex == -1 && currentHistoryPOItem == currentPOItem)
                {
                    grIvIndex = i;
                }

                // If we have a goods receipt for this item that hasn't been reversed, add a goods receipt line
                if (currentHistoryPOItem == currentPOItem && historyItems[i].GetString("PROCESS_ID") == "9" && historyItems[i].GetString("DB_CR_IND") == "S")
                {
                    gotGR = true;
                    // Unlike the non-service path, the candidate row needs no reference document
                    // to start a GRLine.
                    GRLine grLine = new GRLine(poLine);
                    
                    grLine.HistoryStartPos = grIvIndex;

                    if (invoiceCurrency == poCurrency)
                    {
                        grLine.TotalRemaining = historyItems[i].GetFloat("VAL_FORCUR");
                        grLine.TotalDelivered = grLine.TotalRemaining;
                    }
                    else if (invoiceCurrency == localCurrency)
                    {
                        grLine.TotalRemaining = historyItems[i].GetFloat("VAL_LOCCUR");
                        grLine.TotalDelivered = grLine.TotalRemaining;
                    }

                    // Quantity and reference data come from the same row. The delivery note number
                    // may be filled later from a PROCESS_ID 1 row if this one is empty.
                    grLine.QuantityRemaining = historyItems[i].GetFloat("QUANTITY");
                    grLine.QuantityDelivered = grLine.QuantityRemaining;


                    grLine.RefDocNo = historyItems[i].GetString("REF_DOC");
                    grLine.RefDocYear = historyItems[i].GetString("REF_DOC_YR");
                    grLine.RefDocItem = historyItems[i].GetString("REF_DOC_IT");
                    grLine.DeliveryNoteNumber = historyItems[i].GetString("REF_DOC_NO");

                    // processID1 and processID2 count the S and H rows for this receipt's
                    // reference document. Only a positive net count keeps the line.
                    int processID1 = 0;
                    int processID2 = 0;
                    string entryDateTime;
                    string latestEntryDateTime = "";
                    string debitCreditIndicator;
                    string thisDeliveryNote = "";

                    // Scans from the item's first history row for PROCESS_ID 1 rows with the same
                    // item, reference document and year. The first non-matching row that belongs
                    // to another item ends the scan.
                    int latestDeliveryNoteIndex = -1;
                    for (int j = grIvIndex; j < historyCount; j++)
                    {
                        if (historyItems[j].GetString("PO_ITEM") == grLine.POLine && historyItems[j].GetString("PROCESS_ID") == "1" && historyItems[j].GetString("REF_DOC") == grLine.RefDocNo && historyItems[j].GetString("REF_DOC_YR") == grLine.RefDocYear)
                        {
                            // Only rows whose MATDOC_ITM is 0001 enter the counts. Rows on other
                            // material document items are ignored here but can still set
                            // SRIVEnabled and the latest entry below.
                            if (historyItems[j].GetString("MATDOC_ITM") == "0001")
                            {
                                debitCreditIndicator = historyItems[j].GetString("DB_CR_IND");

                                if (debitCreditIndicator == "S")
                                {
                                    if (String.IsNullOrEmpty(grLine.DeliveryNoteNumber))
                                    {
                                        grLine.DeliveryNoteNumber = historyItems[j].GetString("REF_DOC_NO");
                                    }

                                    processID1++;
                                }
                                else if (debitCreditIndicator == "H")
                                {
                                    processID2 += 1;
                                }
                            }
                            // A reference item other than 0000 marks both the receipt and its PO
                            // line as SRIV enabled. The PO line is found in the full list by PO
                            // number and item, and only the first match is flagged.
                            if (historyItems[j].GetString("REF_DOC_IT") != "0000")
                            {
                                grLine.SRIVEnabled = true;

                                for (int k = 0; k < poLines.Count; k++)
                                {
                                    if (poLines[k].PONumber == grLine.PONumber && poLines[k].POLine == grLine.POLine)
                                    {
                                        poLines[k].SRIVEnabled = true;
                                        break;
                                    }
                                }
                            }

                            // Entry timestamps compare as yyyyMMddHHmmss strings. A malformed date
                            // or time gives an empty string, which never compares greater than the
                            // current latest value, so such rows cannot become the latest.
                            entryDateTime = FormatEntryDateTime(historyItems[j]);
                            if (entryDateTime.CompareTo(latestEntryDateTime) > 0)
                            {
                                latestEntryDateTime = entryDateTime;
                                latestDeliveryNoteIndex = j;
                            }
                        }
                        else if (historyItems[j].GetString("PO_ITEM") != currentPOItem)
                        {
                            break;
                        }
                    }
                    if (latestDeliveryNoteIndex != -1)
                    {
                        thisDeliveryNote = historyItems[latestDeliveryNoteIndex].GetString("MAT_DOC");
                    }
                    else
                    {
                        thisDeliveryNote = String.Empty;
                    }

                    // A receipt with no S rows, or with at least as many H rows as S rows, is
                    // dropped. One S and one H give 1 <= 1, so the GRLine is discarded; two S and
                    // one H keep it.
                    if (processID1 <= processID2 || processID1 == 0)
                    {
                        grLine = null;
                    }
                    else
                    {
                        // With SRIV enabled, the reference item is set to XXXX, which
                        // AdjustGRForIndividualReceipts treats as matching every item of the
                        // reference document. It is then set to 0000 on the line. This first pass
                        // runs with the net flag off, using VAL_FORCUR or VAL_LOCCUR.
                        if (grLine.SRIVEnabled)
                        {
                            grLine.RefDocItem = "XXXX";
                            AdjustGRForIndividualReceipts(grLine, historyItems, invoiceCurrency, poCurrency, localCurrency, false);
                            grLine.RefDocItem = "0000";
                        }
                        else
                        {
                            AdjustGRForIndividualReceipts(grLine, historyItems, invoiceCurrency, poCurrency, localCurrency, false);
                        }

                        // Only a receipt with value still remaining after the first pass reads its
                        // entry sheet, which may replace its totals. A fully invoiced receipt is
                        // kept with its reduced totals and no service lines.
                        if (grLine.TotalRemaining > 0)
                        {
                            ReadSAPEntrySheet(grLine, invoiceCurrency, poCurrency, localCurrency, exRate);
                            // Service lines from the entry sheet are discarded unless the receipt
                            // is SRIV enabled, so the per-line adjustment below only does work in
                            // that case.
                            if (!grLine.SRIVEnabled)
                            {
                                grLine.ServiceLines.Clear();
                            }
                            // Each service line of this reference document is adjusted with its
                            // own reference item, numbered from 0001 in ReadSAPEntrySheet, and
                            // with the net flag on, so IVVAL_FOR or IVVAL_LOC is used.
                            foreach (ServiceLine servLine in grLine.ServiceLines)
                            {
                                if (servLine.RefDocNo == grLine.RefDocNo)
                                {
                                    AdjustGRForIndividualReceipts(servLine, historyItems, invoiceCurrency, poCurrency, localCurrency, true);
                                }
                            }
                            // The receipt itself is adjusted a second time with the net flag on,
                            // with the same XXXX handling as the first pass.
                            if (grLine.SRIVEnabled)
                            {
                                grLine.RefDocItem = "XXXX";
                                AdjustGRForIndividualReceipts(grLine, historyItems, invoiceCurrency, poCurrency, localCurrency, true);
                                grLine.RefDocItem = "0000";
                            }
                            else
                            {
                                AdjustGRForIndividualReceipts(grLine, historyItems, invoiceCurrency, poCurrency, localCurrency, true);
                            }            
                        }
                    }
                    // A receipt set to null by the count check above is not added.
                    if (grLine != null)
                    {
                        poLine.AddGRLine(grLine);
                    }
                }
                else if (gotGR && historyItems[i].GetString("PO_ITEM") != currentPOItem)
                {
                    // Handles the case where all PO lines have a number lower than the total line amount from the history
                    historyMarker = i;
                    // Reached only for a row of an earlier-sorting item, since a later item
                    // already stopped the loop above. It sets the cursor to that row and ends the
                    // scan.
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces a service receipt's totals with the entry sheet's gross value. It builds one
        /// ServiceLine per service row of the sheet's sub-package, splitting rows with multiple
        /// account assignment into one line per assignment row. Does nothing unless the SAP
        /// ReadEntrySheet setting is on and the receipt has a reference document. A missing
        /// function name throws, and invoke exceptions are not caught here.
        /// </summary>
        private void ReadSAPEntrySheet(GRLine grLine, string invoiceCurrency, string poCurrency, string localCurrency, float exRate)
        {
            if (!settings.GetBooleanSetting("SAP", "ReadEntrySheet", false) || grLine.RefDocNo == "")
            {
                return;
            }
            
            string entrySheetLookupFunction = settings.GetStringSetting("SAP", "EntrySheetLookup", null);
            
            if (String.IsNullOrEmpty(entrySheetLookupFunction))
            {
                logger.Error(errorMessageLookup.GetText(91));
                throw new RepositoryLookupException(errorMessageLookup.GetText(91));
            }

            IRfcFunction entrySheetLookup = sapConn.GetRFCFunction(entrySheetLookupFunction);

            entrySheetLookup.SetValue("ENTRYSHEET", grLine.RefDocNo);

            entrySheetLookup.Invoke(sapConn.SAPDestination);

            // Any RETURN row of type E aborts with its message; error codes are not inspected
            // here.
            foreach (IRfcStructure item in entrySheetLookup.GetTable("RETURN"))
            {
                if (item.GetValue("TYPE").ToString() == "E")
                {
                    logger.Error(item.GetValue("MESSAGE").ToString());
                    throw new RepositoryLookupException(item.GetValue("MESSAGE").ToString());
                }
            }

            IRfcStructure entrySheetHeader = entrySheetLookup.GetStructure("ENTRYSHEET_HEADER");
            // If the document currency equals the sheet currency, the gross value is taken as is.
            // If it equals the company currency, it is multiplied by the header rate, so 200 at
            // rate 1.1 gives 220. Otherwise the totals set from history remain.
            if (invoiceCurrency == entrySheetHeader.GetString("CURRENCY"))
            {
                grLine.TotalDelivered = entrySheetHeader.GetFloat("GROSS_VAL");
                grLine.TotalRemaining = grLine.TotalDelivered;
            }
            else if (invoiceCurrency == localCurrency)
            {
                grLine.TotalDelivered = entrySheetHeader.GetFloat("GROSS_VAL") * exRate;
                grLine.TotalRemaining = grLine.TotalDelivered;
            }

            // Finds the first services row in the sheet's own package and takes its SUBPCKG_NO as
            // the package whose rows become service lines. If no such row exists,
            // subPackageNumberID stays null.
            string packageNumberID = entrySheetHeader.GetString("PCKG_NO");
            string subPackageNumberID = null;

            foreach (IRfcStructure item in entrySheetLookup.GetTable("ENTRYSHEET_SERVICES"))
            {
                if (item.GetString("PCKG_NO") == packageNumberID)
                {
                    subPackageNumberID = item.GetString("SUBPCKG_NO");
                    break;
                }
            }
            // i numbers the service lines in creation order and becomes their four-digit reference
            // item: the first line gets 0001 and the twelfth gets 0012.
            int i = 0;
            foreach (IRfcStructure item in entrySheetLookup.GetTable("ENTRYSHEET_SERVICES"))
            {
                if (item.GetString("PCKG_NO") != subPackageNumberID)
                {
                    continue;
                }
                // The line is attached to the receipt before its fields are set. Its totals start
                // at zero, so a currency mismatch leaves them at zero.
                ServiceLine servLine = new ServiceLine(grLine);
                grLine.AddServiceLine(servLine);

                servLine.QuantityInvoiced = 0;
                servLine.TotalInvoiced = 0;
                servLine.TotalDelivered = 0;
                servLine.TotalRemaining = 0;

                servLine.Description = item.GetString("SHORT_TEXT");
                servLine.ExternalSheetItemNumber = item.GetString("EXT_LINE");
                servLine.QuantityDelivered = item.GetFloat("QUANTITY");
                servLine.UOM = item.GetString("BASE_UOM");
                servLine.MultiAccountAssignment = DetermineAccountAssignment(item);
                servLine.PUOM = servLine.UOM;
                servLine.QuantityRemaining = servLine.QuantityDelivered;
                if (invoiceCurrency == entrySheetHeader.GetString("CURRENCY"))
                {
                    servLine.TotalDelivered = item.GetFloat("NET_VALUE");
                    servLine.TotalRemaining = servLine.TotalDelivered;
                }
                else if (invoiceCurrency == localCurrency)
                {
                    servLine.TotalDelivered = item.GetFloat("NET_VALUE") * exRate;
                    servLine.TotalRemaining = servLine.TotalDelivered;
                }

                i++;
                // The counter advances for every service row, but the reference item is written
                // only when the external line number is numeric.
                if (StringUtils.IsNumeric(servLine.ExternalSheetItemNumber))
                {
                    servLine.RefDocItem = i.ToString().PadLeft(4, '0');
                }

                // Tax code and jurisdiction are overwritten only when the sheet row has a value;
                // otherwise the line keeps the values it already holds.
                if (item.GetString("TAX_CODE") != "")
                {
                    servLine.TaxCode = item.GetString("TAX_CODE");
                }

                if (item.GetString("TAXJURCODE") != "")
                {
                    servLine.TaxJurisdictionCode = item.GetString("TAXJURCODE");
                }

                // extCount counts assignment rows for this service row. The first row updates the
                // current line, and each further row creates a new line with the next reference
                // item. Three assignment rows yield three lines, numbered i, i+1 and i+2.
                int extCount = 0;
                string lineID = item.GetString("LINE_NO");

                foreach (IRfcStructure accValues in entrySheetLookup.GetTable("ENTRYSHEET_SRV_ACCASS_VALUES"))
                {
                    if (accValues.GetString("PCKG_NO") == subPackageNumberID)
                    {
                        if (accValues.GetString("LINE_NO") == lineID)
                        {
                            // Without multiple account assignment, the service row's quantity and
                            // value are kept, and only the serial number is taken from the last
                            // matching assignment row.
                            if (servLine.MultiAccountAssignment != MultipleAccountAssignment.None)
                            {
                                extCount++;
                                if (extCount > 1)
                                {
                                    // The new line is created from the previous one and numbered
                                    // with the next counter value. i advances so that later
                                    // service rows continue after it.
                                    servLine = new ServiceLine(servLine);
                                    grLine.AddServiceLine(servLine);
                                    i += 1;

                                    servLine.RefDocItem = i.ToString().PadLeft(4, '0');
                                }
                                servLine.QuantityDelivered = accValues.GetFloat("QUANTITY");
                                servLine.QuantityRemaining = servLine.QuantityDelivered;

                                if (invoiceCurrency == entrySheetHeader.GetString("CURRENCY"))
                                {
                                    servLine.TotalDelivered = accValues.GetFloat("NET_VALUE");
                                    servLine.TotalRemaining = servLine.TotalDelivered;
                                }
                                else if (invoiceCurrency == localCurrency)
                                {
                                    servLine.TotalDelivered = accValues.GetFloat("NET_VALUE") * exRate;
                                    servLine.TotalRemaining = servLine.TotalDelivered;
                                }
                            }
                            servLine.SerialNo = accValues.GetString("SERIAL_NO");
                        }
                    }
                }
            }

            // Sheet-level account assignments are collected only when there is more than one. With
            // a single assignment, no ServiceAccounts are added here and the service lines get no
            // ServiceAccount.
            if (entrySheetLookup.GetTable("ENTRYSHEET_ACCOUNT_ASSIGNMENT").RowCount > 1)
            {
                foreach (IRfcStructure roll in entrySheetLookup.GetTable("ENTRYSHEET_ACCOUNT_ASSIGNMENT"))
                {
                    AccountingData entrySheetAccount = new AccountingData();

                    entrySheetAccount.SheetNo = grLine.RefDocNo;
                    entrySheetAccount.GLAccount = roll.GetString("GL_ACCOUNT");
                    entrySheetAccount.Serial_No = roll.GetString("SERIAL_NO");
                    entrySheetAccount.CostCenter = roll.GetString("COSTCENTER");
                    entrySheetAccount.SDDoc = roll.GetString("SD_DOC");
                    entrySheetAccount.SDocItem = roll.GetString("ITM_NUMBER");
                    entrySheetAccount.OrderID = roll.GetString("ORDER");
                    entrySheetAccount.AssetNo = roll.GetString("ASSET_NO");
                    entrySheetAccount.SubNumber = roll.GetString("SUB_NUMBER");
                    entrySheetAccount.Profit_Ctr = roll.GetString("PROFIT_CTR");
                    entrySheetAccount.WBSElem = roll.GetString("WBS_ELEM");
                    entrySheetAccount.ProfitSegmNo = roll.GetString("PROF_SEG");
                    entrySheetAccount.CmmtItem = roll.GetString("CMMT_ITEM");
                    entrySheetAccount.FundsCtr = roll.GetString("FUNDS_CTR");
                    entrySheetAccount.BusArea = roll.GetString("BUS_AREA");
                    entrySheetAccount.CostObject = roll.GetString("COST_OBJ");
                    entrySheetAccount.FuncArea = roll.GetString("FUNC_AREA");
                    entrySheetAccount.Network = roll.GetString("Network");
                    entrySheetAccount.Activity = roll.GetString("Activity");
                    entrySheetAccount.RLEstKey = roll.GetString("RL_EST_KEY");
                    entrySheetAccount.CoArea = roll.GetString("CO_AREA");
                    entrySheetAccount.ItemAmount = roll.GetFloat("ACCASS_VAL");
                    
                    grLine.AddServiceAccount(entrySheetAccount);
                }

                // Each service line takes the first sheet account whose serial number and sheet
                // number match its own. Lines without a match keep their previous ServiceAccount.
                foreach (ServiceLine srvLine in grLine.ServiceLines)
                {
                    foreach (AccountingData sheetAccount in grLine.ServiceAccounts)
                    {
                        if (sheetAccount.Serial_No == srvLine.SerialNo && sheetAccount.SheetNo == srvLine.RefDocNo)
                        {
                            srvLine.ServiceAccount = sheetAccount;
                            break;
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Reduces a receipt's or service line's remaining quantity and value by the invoice
        /// history of its reference document. It starts at the line's first history row, or at row
        /// 0 when that is unknown. PROCESS_ID 2 rows move quantity and value between remaining and
        /// invoiced, while PROCESS_ID 3 rows move value only. S rows add to invoiced and other rows
        /// reverse it. The net flag chooses IVVAL_FOR or IVVAL_LOC instead of VAL_FORCUR or
        /// VAL_LOCCUR.
        /// </summary>
        private void AdjustGRForIndividualReceipts(ERPLine grLine, IRfcTable historyItems, string invoiceCurrency, string poCurrency, string localCurrency, bool net)
        {
                int historyStart = grLine.HistoryStartPos;
                if (historyStart == -1)
                {
                    historyStart = 0;
                }
                for (int i = historyStart; i < historyItems.RowCount; i++)
                {
                    float totalValue;
                    IRfcStructure item = historyItems[i];
                    if (item.GetString("REF_DOC") == grLine.RefDocNo && item.GetString("REF_DOC_YR") == grLine.RefDocYear)
                    {
                        // A reference item of XXXX matches every item of the reference document.
                        if (item.GetString("REF_DOC_IT") == grLine.RefDocItem || grLine.RefDocItem == "XXXX")
                        {
                            if (item.GetString("PO_ITEM") == grLine.POLine)
                            {
                                totalValue = 0;
                                if (!net)
                                {
                                    if (invoiceCurrency == poCurrency)
                                    {
                                        totalValue = item.GetFloat("VAL_FORCUR");
                                    }
                                    else if (invoiceCurrency == localCurrency)
                                    {
                                        totalValue = item.GetFloat("VAL_LOCCUR");
                                    }
                                }
                                else
                                {
                                    if (invoiceCurrency == poCurrency)
                                    {
                                        totalValue = item.GetFloat("IVVAL_FOR");
                                    }
                                    else if (invoiceCurrency == localCurrency)
                                    {
                                        totalValue = item.GetFloat("IVVAL_LOC");
                                    }
                                }

                                // Remaining 10 units and 500 with an S row of 4 units and 200
                                // becomes 6 and 300 remaining, 4 and 200 invoiced. A later non-S
                                // row of the same size restores the original figures.
                                if (item.GetString("PROCESS_ID") == "2")
                                {
                                    if (item.GetString("DB_CR_IND") == "S")
                                    {
                                        grLine.QuantityRemaining -= item.GetFloat("QUANTITY");
                                        grLine.QuantityInvoiced += item.GetFloat("QUANTITY");
                                        grLine.TotalRemaining -= totalValue;
                                        grLine.TotalInvoiced += totalValue;
                                    }
                                    else
                                    {
                                        grLine.QuantityRemaining += item.GetFloat("QUANTITY");
                                        grLine.QuantityInvoiced -= item.GetFloat("QUANTITY");
                                        grLine.TotalRemaining += totalValue;
                                        grLine.TotalInvoiced -= totalValue;
                                    }
                                }

                                else if (item.GetString("PROCESS_ID") == "3")
                                {
                                    if (item.GetString("DB_CR_IND") == "S")
                                    {
                                        grLine.TotalRemaining -= totalValue;
                                        grLine.TotalInvoiced += totalValue;
                                    }
                                    else
                                    {
                                        grLine.TotalRemaining += totalValue;
                                        grLine.TotalInvoiced -= totalValue;
                                    }
                                }
                            }
                        }
                    }
                    // The item check runs after the row is processed, so the scan ends at the
                    // first row of another item. That includes the start row itself when it
                    // belongs to a different item.
                    if (item.GetString("PO_ITEM") != grLine.POLine)
                    {
                        break;
                    }
                }
                // Remainders below 0.001, including negatives from over-invoicing, are snapped to
                // zero.
                if (grLine.TotalRemaining < 0.001f)
                {
                    grLine.TotalRemaining = 0;
                }
                if (grLine.QuantityRemaining < 0.001f)
                {
                    grLine.QuantityRemaining = 0;
                }
        }

        /// <summary>
        /// Joins the ENTRY_DATE parts split on '-' and the ENTRY_TIME parts split on ':'. A
        /// yyyy-MM-dd date and HH:mm:ss time become yyyyMMddHHmmss, which orders chronologically as
        /// a string. Any other shape yields an empty string.
        /// </summary>
        private string FormatEntryDateTime(IRfcStructure item)
        {
            string[] date = item.GetString("ENTRY_DATE").Split('-');
            if (date.Length != 3)
            {
                return String.Empty;
            }

            string[] time = item.GetString("ENTRY_TIME").Split(':');
            if (time.Length != 3)
            {
                return String.Empty;
            }

            return date[0] + date[1] + date[2] + time[0] + time[1] + time[2];
        }
        
        /// <summary>
        /// Reads the PO's pricing conditions from KONV through the generic table-read function and
        /// keeps those for this line that pass the bookable filter. It then reads EKBZ history for
        /// the whole PO and accumulates delivered, invoiced and remaining amounts per condition.
        /// Both queries run once for each PO line. Both return fixed-width rows that are sliced
        /// using the offsets reported in the FIELDS table.
        /// </summary>
        private void AddConditions(POLine poLine, string conditionKey, string poCurrency, string invoiceCurrency, string localCurrency, float exRate)
         {
            // When the condition key itself appears in the ValidFiscalMarkupConditions list, the
            // misc-charge filter below is bypassed and every condition of the line is kept.
            bool validFiscalMarkupConditions = StringUtils.IsValueInList(settings.GetStringSetting("SAP", "ValidFiscalMarkupConditions", null), conditionKey);

            //Get Conditions
            string rfcQueryTable = this.settings.GetStringSetting("SAP", "RFCReadTableFunction", "RFC_READ_TABLE");
            // The function name defaults to RFC_READ_TABLE and is trimmed and upper-cased before
            // lookup.
            IRfcFunction conditionsQuery = sapConn.GetRFCFunction(rfcQueryTable.Trim().ToUpper());
            
            conditionsQuery.SetValue("QUERY_TABLE", "KONV");
            
            IRfcTable options = conditionsQuery.GetTable("OPTIONS");
            options.Insert();
            // Single quotes in the key are doubled so the value stays one literal inside the WHERE
            // text. A null key becomes an empty literal.
            options[0].SetValue("TEXT", "KNUMV = '" + (conditionKey ?? string.Empty).Replace("'", "''") + "'");

            // Field order matters: queryFields[k] is the FIELDS row for the k-th name, and after
            // Invoke its OFFSET and LENGTH locate that column in each WA row.
            IRfcTable queryFields = AddFields(conditionsQuery, new string[] { "KPOSN", "KSCHL", "STUNR", "ZAEHK", "LIFNR", "KWERT" });

            conditionsQuery.Invoke(sapConn.SAPDestination);

            ConditionData cData;
            string lineNumber;
            string conditionType;

            foreach (IRfcStructure item in conditionsQuery.GetTable("DATA"))
            {
                string result = item.GetString("WA");

                // KPOSN is cut to its last five characters so it compares with the five-character
                // PO item; for example, 000010 becomes 00010.
                lineNumber = StringUtils.Right(GetFieldValue(queryFields[0], result), 5);
                if (poLine.POLine != lineNumber)
                {
                    continue;
                }
                conditionType = GetFieldValue(queryFields[1], result);

                // Conditions whose type no misc charges category lists are skipped unless the
                // fiscal markup bypass applies.
                if (!validFiscalMarkupConditions && !IsBookableCondition(conditionType))
                {
                    continue;
                }
                cData = new ConditionData();
                cData.PONumber = poLine.POKey.PONumber;
                cData.POLine = lineNumber;
                cData.ConditionType = conditionType;
                cData.ConditionStepNo = GetFieldValue(queryFields[2], result);
                cData.ConditionCount = GetFieldValue(queryFields[3], result);
                cData.Vendor = GetFieldValue(queryFields[4], result);
                // KWERT is parsed under the invariant culture with thousands separators and a
                // trailing sign allowed, so 1,234.50- reads as -1234.5. When only the company
                // currency matches the document, the value is scaled by the header rate.
                cData.POTotal = float.Parse(GetFieldValue(queryFields[5], result), NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowTrailingSign, CultureInfo.InvariantCulture);
                if (invoiceCurrency != poCurrency && invoiceCurrency == localCurrency)
                {
                    cData.POTotal = cData.POTotal * exRate;
                }
                poLine.AddCondition(cData);
            }

            // If we don't have any "valid" conditions, don't need to continue
            if (poLine.Conditions == null || poLine.Conditions.Count == 0)
            {
                return;
            }

            //Get POHistory for Conditions
            IRfcFunction historyQuery = sapConn.GetRFCFunction(rfcQueryTable.Trim().ToUpper());
            // A separate function object is used for the history read, so the KONV options and
            // fields do not carry over. EKBZ is filtered by PO number only, so rows for every line
            // arrive and are matched below.
            historyQuery.SetValue("QUERY_TABLE", "EKBZ");

            options = historyQuery.GetTable("OPTIONS");
            options.Insert();
            options[0].SetValue("TEXT", "EBELN = '" + (poLine.POKey.PONumber ?? string.Empty).Replace("'", "''") + "'");

            // By position, VGABE, SHKZG, MENGE, DMBTR and WRBTR become the reference type,
            // debit/credit flag, quantity, local total and PO total.
            queryFields = AddFields(historyQuery, new string[] { "EBELP", "STUNR", "ZAEHK", "VGABE", "SHKZG", "MENGE", "DMBTR", "WRBTR"});
            
            historyQuery.Invoke(sapConn.SAPDestination);

            foreach (IRfcStructure item in historyQuery.GetTable("DATA"))
            {
                string myPONumber;
                string myPOLine;
                string myConditionStepNo;
                string myConditionCount;
                string myConditionRef;
                string myDebitCredit;
                string resultLine;
                float myQuantity;
                float myLocalTotal;
                float myPOTotal;

                resultLine = item.GetString("WA");

                myPONumber = poLine.POKey.PONumber;
                myPOLine = StringUtils.Right(GetFieldValue(queryFields[0], resultLine), 5);
                myConditionStepNo = GetFieldValue(queryFields[1], resultLine);
                myConditionCount = GetFieldValue(queryFields[2], resultLine);
                myConditionRef = GetFieldValue(queryFields[3], resultLine);
                myDebitCredit = GetFieldValue(queryFields[4], resultLine);
                // These amounts are parsed under the invariant culture with the default number
                // styles, unlike KWERT above.
                myQuantity = float.Parse(GetFieldValue(queryFields[5], resultLine), CultureInfo.InvariantCulture);
                myLocalTotal = float.Parse(GetFieldValue(queryFields[6], resultLine), CultureInfo.InvariantCulture);
                myPOTotal = float.Parse(GetFieldValue(queryFields[7], resultLine), CultureInfo.InvariantCulture);

                // A history row is applied to every stored condition with the same PO number,
                // line, step number and counter.
                foreach (ConditionData ourPOCondition in poLine.Conditions)
                {
                    if (ourPOCondition.PONumber != myPONumber)
                    {
                        continue;
                    }
                    if (ourPOCondition.POLine != myPOLine)
                    {
                        continue;
                    }
                    if (ourPOCondition.ConditionStepNo != myConditionStepNo)
                    {
                        continue;
                    }
                    if (ourPOCondition.ConditionCount != myConditionCount)
                    {
                        continue;
                    }
                    // VGABE 1 rows book against delivered totals: H rows add quantity and value
                    // back, and other rows subtract them. VGABE 2 rows move quantity and value
                    // into invoiced for S and out again otherwise. VGABE 3 changes invoiced value
                    // only. Any other value changes no sums but still runs the recomputation
                    // below.
                    switch (myConditionRef)
                    {
                        //Quantity Bookings
                        case "1": if (myDebitCredit == "H") 
                        {
                            ourPOCondition.QuantityRemaining += myQuantity;
                            ourPOCondition.TotalDeliveredLocalCurrency += myLocalTotal;
                            ourPOCondition.TotalDelivered += myPOTotal;
                        } 
                        else 
                        {
                            ourPOCondition.QuantityRemaining -= myQuantity;
                            ourPOCondition.TotalDeliveredLocalCurrency -= myLocalTotal;
                            ourPOCondition.TotalDelivered -= myPOTotal;
                        } 
                        break;
                        case "2": if (myDebitCredit == "S") 
                        {
                            ourPOCondition.QuantityRemaining -= myQuantity; 
                            ourPOCondition.TotalInvoicedLocalCurrency += myLocalTotal;
                            ourPOCondition.TotalInvoiced += myPOTotal;
                        } 
                        else 
                        {
                            ourPOCondition.QuantityRemaining += myQuantity; 
                            ourPOCondition.TotalInvoicedLocalCurrency -= myLocalTotal;
                            ourPOCondition.TotalInvoiced -= myPOTotal;
                        } 
                        break;
                        //Monetrary Bookings
                        case "3": if (myDebitCredit == "S")
                        {
                            ourPOCondition.TotalInvoicedLocalCurrency += myLocalTotal;
                            ourPOCondition.TotalInvoiced += myPOTotal;
                        }
                        else
                        {
                            ourPOCondition.TotalInvoicedLocalCurrency -= myLocalTotal;
                            ourPOCondition.TotalInvoiced -= myPOTotal;
                        }
                        break;
                    }

                    // Quantity is floored at zero after every row. TotalRemaining is recomputed
                    // from the running delivered and invoiced sums in the currency that matches
                    // the document, so delivered 100 and invoiced 30 give 70. If neither currency
                    // matches, it is not recomputed.
                    if (ourPOCondition.QuantityRemaining < 0)
                    {
                        ourPOCondition.QuantityRemaining = 0;
                    }

                    if (invoiceCurrency == poCurrency)
                    {
                        ourPOCondition.TotalRemaining = ourPOCondition.TotalDelivered - ourPOCondition.TotalInvoiced;
                    }
                    else if (invoiceCurrency == localCurrency)
                    {
                        ourPOCondition.TotalRemaining = ourPOCondition.TotalDeliveredLocalCurrency - ourPOCondition.TotalInvoicedLocalCurrency;
                    }

                    if (ourPOCondition.TotalRemaining < 0)
                    {
                        ourPOCondition.TotalRemaining = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Slices one column out of a WA row. When the row is shorter than offset plus length, the
        /// rest of the row from the offset is returned; offset 35 and length 10 on a 40-character
        /// row give the last 5 characters.
        /// </summary>
        private string GetFieldValue(IRfcStructure field, string result)
        {
            int offset = field.GetInt("OFFSET");
            int length = field.GetInt("LENGTH");

            if (offset + length > result.Length)
            {
                return result.Substring(offset);
            }

            return result.Substring(offset, length);
        }
        /// <summary>
        /// True when any misc charges category lists the condition type among its valid conditions,
        /// and false when miscCharges is empty.
        /// </summary>
        private bool IsBookableCondition(string conditionType)
        {
            foreach (MiscChargesCategory miscCharge in miscCharges)
            {
                if (miscCharge.ValidConditions.Contains(conditionType))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Creates one FIELDS row per name and fills them in the same order, returning the table so
        /// that callers can index columns by position.
        /// </summary>
        private IRfcTable AddFields(IRfcFunction readTable, string[] fieldNames)
        {
            IRfcTable fields = readTable.GetTable("FIELDS");
            int i;
            for (i = 0; i < fieldNames.Length; i++)
            {
                fields.Insert();
            }
            i = 0;
            foreach (string fieldName in fieldNames)
            {
                fields[i].SetValue("FIELDNAME", fieldName);
                i++;
            }
            return fields;
        }
        /// <summary>
        /// Copies every account assignment row whose PO_ITEM equals the line's item into a new
        /// AccountingData and adds it to the line. The whole table is scanned once for each line.
        /// </summary>
        private void AddAccountAssignments(POLine poLine, IRfcTable poAccounts, InvoiceDocument doc)
        {
            AccountingData poAccount;

            foreach (IRfcStructure item in poAccounts)
            {
                if (poLine.POLine == item.GetString("PO_ITEM"))
                {
                    poAccount = new AccountingData();
                    poAccount.PONumber = (poLine as ERPLine).PONumber;
                    poAccount.POItem = item.GetString("PO_ITEM");
                    poAccount.Serial_No = item.GetString("SERIAL_NO");
                    poAccount.GLAccount = item.GetString("G_L_ACCT");
                    poAccount.CostCenter = item.GetString("COST_CTR");
                    poAccount.Profit_Ctr = item.GetString("PROFIT_CTR");
                    poAccount.WBSElem = item.GetString("WBS_ELEM_E");
                    poAccount.Network = item.GetString("NETWORK");
                    poAccount.Activity = item.GetString("ACTIVITY");
                    poAccount.OrderID = item.GetString("ORDER_NO");
                    poAccount.SDDoc = item.GetString("SD_DOC");
                    poAccount.SDocItem = item.GetString("SDOC_ITEM");
                    poAccount.BusArea = item.GetString("BUS_AREA");
                    poAccount.Quantity = item.GetFloat("QUANTITY");
                    poAccount.Percent = item.GetFloat("DISTR_PERC");

                    // The exit receives the entry and the raw row before the entry is attached, so
                    // changes it makes to poAccount are what the line stores.
                    userExits.ReadSAPAccountAssignment?.Invoke(doc.Workdoc, poAccount, item);

                    poLine.AddPOAccount(poAccount);
                }
            }
        }

        /// <summary>
        /// Sets a line's delivered, invoiced and remaining figures from the history totals row for
        /// its item with SERIAL_NO 00. If several rows match, the last one wins; with none, the
        /// line keeps its current values.
        /// </summary>
        private void CopySAPHistoryData(ERPLine poLine, IRfcTable poHistory, string invoiceCurrency, string poCurrency, string localCurrency)
        {
            foreach (IRfcStructure item in poHistory)
            {
                if (item.GetString("PO_ITEM") == poLine.POLine && item.GetString("SERIAL_NO") == "00")
                {
                    float quantityDelivered = item.GetFloat("DELIV_QTY");
                    float quantityInvoiced = item.GetFloat("IV_QTY");
                    float totalDelivered = 0;
                    float totalInvoiced;

                    // Foreign-currency totals are used when the document currency equals the
                    // header currency. Every other case uses the local-currency totals, including
                    // a document currency that matches neither.
                    if (invoiceCurrency == poCurrency)
                    {
                        totalDelivered = item.GetFloat("VAL_GR_FOR");
                        totalInvoiced = item.GetFloat("VAL_IV_FOR");
                    }
                    else
                    {
                        totalDelivered = item.GetFloat("VAL_GR_LOC");
                        totalInvoiced = item.GetFloat("VAL_IV_LOC");
                    }
                    // A non-valuated line outside categories 1 and 9 with zero delivered value
                    // gets PO_PR_QNT × UnitPrice / PriceUnit, for example 20 × 15 / 10 = 30.
                    // Unlike the history-row fallback, no conversion factors are applied.
                    if (poLine.GRNonValuated == "X" && poLine.ItemCategory != "1" && poLine.ItemCategory != "9" && totalDelivered == 0)
                    {
                        if (invoiceCurrency == poCurrency || invoiceCurrency == localCurrency)
                        {
                            totalDelivered = item.GetFloat("PO_PR_QNT") * poLine.UnitPrice / poLine.PriceUnit;
                        }
                    }

                    // Differences below 0.001 become zero, so over-invoicing never shows a
                    // negative remainder. Delivered 8 and invoiced 10 give 0; delivered 10 and
                    // invoiced 7.5 give 2.5.
                    poLine.QuantityRemaining = quantityDelivered - quantityInvoiced < 0.001f ? 0 : quantityDelivered - quantityInvoiced;
                    poLine.TotalRemaining = totalDelivered - totalInvoiced < 0.001f ? 0 : totalDelivered - totalInvoiced;
                    poLine.QuantityInvoiced = quantityInvoiced;
                    poLine.QuantityDelivered = quantityDelivered;
                    poLine.TotalDelivered = totalDelivered;
                    poLine.TotalInvoiced = totalInvoiced;
                }
            }
        }

        /// <summary>
        /// Maps one PO_ITEMS row onto a new POLine. Zero price unit and conversion factors become
        /// 1, so the later divisions by them never divide by zero. The line is priced in the header
        /// currency, or in the company currency converted by the header rate.
        /// </summary>
        private POLine CopySAPPOLineData(IRfcStructure poItem, string invoiceCurrency, string poCurrency, string localCurrency, float exRate, string orderVendor)
        {
            POLine poLine = new POLine();

            poLine.PONumber = poItem.GetString("PO_NUMBER");
            poLine.POLine = poItem.GetString("PO_ITEM");
            poLine.AccountAssignmentCategory = poItem.GetString("ACCTASSCAT");
            poLine.ItemCategory = poItem.GetString("ITEM_CAT");
            poLine.POQuantity = poItem.GetFloat("QUANTITY");
            poLine.UOM = poItem.GetString("UNIT");
            poLine.TaxCode = poItem.GetString("TAX_CODE");
            poLine.TaxJurisdictionCode = poItem.GetString("TAX_JUR_CD");
            poLine.PriceUnit = poItem.GetFloat("PRICE_UNIT");
            if (poLine.PriceUnit == 0)
            {
                poLine.PriceUnit = 1;
            }
            poLine.PUOM = poItem.GetString("ORDERPR_UN");
            poLine.GRIndicator = poItem.GetString("GR_IND");
            poLine.GRNonValuated = poItem.GetString("GR_NON_VAL");
            poLine.GRIVEnabled = (poItem.GetString("GR_BASEDIV") == "X");
            poLine.Plant = poItem.GetString("PLANT");
            poLine.Description = poItem.GetString("SHORT_TEXT").Trim();
            poLine.MaterialNo = poItem.GetString("MATERIAL");
            
            // MaterialNo is set to null when the raw MATERIAL value is null, overriding the string
            // read just above.
            if (poItem.GetValue("MATERIAL") == null)
            {
                poLine.MaterialNo = null;
            }
            poLine.MaterialGroup = poItem.GetString("MAT_GRP");
            poLine.ConN1 = poItem.GetFloat("CONV_NUM1");
            if (poLine.ConN1 == 0)
            {
                poLine.ConN1 = 1;
            }
            poLine.ConD1 = poItem.GetFloat("CONV_DEN1");
            if (poLine.ConD1 == 0)
            {
                poLine.ConD1 = 1;
            }
            poLine.ConN2 = poItem.GetFloat("CONV_NUM2");
            if (poLine.ConN2 == 0)
            {
                poLine.ConN2 = 1;
            }
            poLine.ConD2 = poItem.GetFloat("CONV_DEN2");
            if (poLine.ConD2 == 0)
            {
                poLine.ConD2 = 1;
            }
            poLine.ShippingInstruction = poItem.GetString("SHIPPING");
            poLine.MultiAccountAssignment = DetermineAccountAssignment(poItem);
            poLine.VendorMaterialNo = poItem.GetString("VEND_MAT");
            poLine.CompanyCode = string.Empty;

            poLine.OrderVendor = orderVendor;
            poLine.BusinessUnit = string.Empty;
            poLine.POType = string.Empty;

            poLine.POPartition = null;
            // BuildPOKey receives the line after PONumber, POLine and POPartition are in place.
            poLine.POKey = poUtils.BuildPOKey(poLine);
            poLine.ERSIndicator = poItem.GetString("ERS").Trim();

            poLine.DeletionIndicator = (poItem.GetString("DELETE_IND") != string.Empty);

            // When the document currency matches neither currency, UnitPrice and POTotal stay
            // unset, which also affects the quantity-based value fallbacks that use UnitPrice. For
            // local currency, NET_PRICE 12.5 at rate 2 gives 25.
            if (invoiceCurrency == poCurrency)
            {
                poLine.UnitPrice = poItem.GetFloat("NET_PRICE");
                poLine.POTotal = poItem.GetFloat("NET_VALUE");
            }
            else if (invoiceCurrency == localCurrency)
            {
                poLine.UnitPrice = poItem.GetFloat("NET_PRICE") * exRate;
                poLine.POTotal = poItem.GetFloat("NET_VALUE") * exRate;
            }

            return poLine;
        }

        /// <summary>
        /// Reads the DISTRIB character and lets POLookupUtils map its string form to a
        /// MultipleAccountAssignment value.
        /// </summary>
        private MultipleAccountAssignment DetermineAccountAssignment(IRfcStructure item)
        {
            return POLookupUtils.DetermineAccountAssignment(item.GetChar("DISTRIB").ToString());
        }
    }
}
