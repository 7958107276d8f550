/*
 * Pairs the line items read from an invoice with the purchase order, goods receipt and service
 * lines of the orders it references, by way of a LinePairingService, and then derives per-tax-code
 * tax data from the paired result. Execute runs ExecuteLinePairing, which checks field settings,
 * document flags, invoice type and the LPR DoLinePairing setting. It then reads the orders, builds
 * a LinePairingJob and stores the result on the document, or records a reason code and error text
 * when pairing cannot run. Every order, receipt, service and condition line not yet marked as
 * copied is then appended to the document's line data. The service is built from the project
 * context and rebuilt on each settings load. Its user exits route back through this class into the
 * project's user exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Invoices.LinePairing;
using ICAL.Invoices.Data;
using System.Timers;
using ICAL.Invoices.Component;
using ICAL.Invoices.LinePairing.Data;
using System.Xml.Serialization;
using ICAL.Invoices.Util;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.Export.LinePairingAdapter;
using ICAL.Framework.Settings;
using ICAL.Invoices.LinePairing.Processing.Material;

namespace ICAL.Invoices.Export
{
    /**************************************
    *
    * <summary>
    * Export task that provides the line pairing functionality.
    * The <see cref="Execute"/> method pairs the invoice line items with the
    * purchase order lines and calculates the tax data.
    * </summary>
    *
    ***************************************/
    public class LinePairing : DocumentExportTask, IDisposable
    {
        /// <summary>
        /// Error text lookup for the "ERR" messages; the numbered texts it returns are also
        /// compared against doc.Error to choose a reason code when pairing is skipped.
        /// </summary>
        private TextMessageLookup errorMessageLookup;
        /// <summary>
        /// Environment handed to the pairing service; replaced as a whole by SetupEnvironment each
        /// time settings load.
        /// </summary>
        private LinePairingEnv env;
        /// <summary>
        /// Pairing service built over env; a new one is created together with each new env, so the
        /// two always belong together.
        /// </summary>
        private LinePairingService lpService;

        /// <summary>
        /// Exposes the current environment, which is the one most recently built by
        /// SetupEnvironment.
        /// </summary>
        internal LinePairingEnv Env
        {
            get { return env; }
        }

        /// <summary>
        /// Initiates an instance of the <see cref="LinePairing"/> class
        /// </summary>
        /// <param name="ctx"></param>
        public LinePairing(ProjectContext ctx) : base(ctx)
        {
            // The environment is built once here, and the subscription rebuilds it whenever
            // settings are reloaded; Dispose removes that subscription.
            SetupEnvironment();
            this.ctx.Settings.SettingsLoaded += SetupEnvironment;
        }

        /// <summary>
        /// Destructs an instance of the <see cref="LinePairing"/> class
        /// </summary>
        ~LinePairing()
        {
            // Called from the finalizer with false, so nothing is unsubscribed here; the event
            // handler is removed only through an explicit Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Disposes an instance of the <see cref="LinePairing"/> class
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes from settings reloads and then suppresses finalization, since no
            // cleanup is left for the finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources occupied by this instance
        /// </summary>
        /// <param name="disposing">Indicates whether the instance should dispose managed resources</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed cleanup exists: without this removal, the settings object keeps a
            // reference to this task through the SetupEnvironment handler.
            if (disposing)
                ctx.Settings.SettingsLoaded -= SetupEnvironment;
        }

        /// <summary>
        /// Rebuilds the error lookup, the environment and the service from the current context, so
        /// lookups and settings wrappers always reflect the latest load. The four user exit
        /// delegates point back to methods of this class. Those methods forward to ctx.UserExits
        /// only when the project defines the matching exit.
        /// </summary>
        private void SetupEnvironment()
        {
            // Recreated on every settings load so its texts follow the loaded settings and project
            // data.
            errorMessageLookup = new TextMessageLookup(ctx.Settings, "ERR", ctx.ProjectData, true);
            env = new LinePairingEnv();
            env.CountryDataLookup = ctx.CountryDataLookup;
            env.ISOCodeLookup = ctx.ISOCodeLookup;
            env.MiscChargesCategoryLookup = ctx.MiscChargesCategoryLookup;
            env.PlantDataLookup = ctx.PlantDataLookup;
            // The service reads settings through this adapter over ctx.Settings rather than
            // through ctx.Settings itself.
            env.Settings = new LinePairingAdapter.LPSettings(ctx.Settings);
            env.TaxJurisdictionCodeLookup = ctx.TaxJurisdictionCodeLookup;
            env.UOMConversionRulesSet = ctx.UOMConversionRuleSet;
            env.Logger = ctx.Log;
            env.UserExitSetReferenceForEntrySheet = this.SetReferenceForEntrySheet;
            env.UserExitSetEntrySheetNumber = this.SetEntrySheetNumber;
            env.UserExitPreMaterialLinePairing = this.PreMaterialLinePairing;
            env.UserExitSAPConditions = this.SAPConditions;
            // Created last, after every env property is set, so the service is never handed a
            // partly filled environment.
            this.lpService = new LinePairingService(env);
        }

        /// <summary>
        /// Turns any exception from pairing into the document's export error. It then fails the
        /// export whenever doc.ExportError is non-empty after the call. That includes errors that
        /// ExecuteLinePairing records and returns on without throwing, so every such case is logged
        /// and rethrown as an ExportException.
        /// </summary>
        public override void Execute(ExportDocument doc, string path)
        {
            try
            {
                ExecuteLinePairing(doc);
            }
            catch(Exception ex)
            {
                // Only the message is kept; the exception object and its stack are not carried
                // into the ExportException thrown below.
                doc.ExportError = ex.Message;
            }

            if (!string.IsNullOrEmpty(doc.ExportError))
            {
                Log.Error(doc.ExportError);
                throw new ExportException(doc.ExportError);
            }
        }

        #region ExecuteLinePairing

        /// <summary>
        /// Pairs the invoice line items with the purchase order lines
        /// </summary>
        /// <param name="doc"></param>
        public void ExecuteLinePairing(ExportDocument doc)
        {
            // Set from the order list below; these three flags and the empty order list decide
            // between running the pairing and choosing a failure reason code.
            bool tooLargePO = false;
            bool isNRecognizedPOs = false;
            bool differentCurrency = false;
            // Rule ID of the document's invalid reason, or null; certain rule IDs below skip
            // pairing or skip the vendor address.
            string reason = doc.InvalidReason != null ? doc.InvalidReason.RuleID : null;
            LinePairingJob job = null;
            // Stays empty unless orders are read, in which case the trailing copy loops have
            // nothing to copy.
            List<POLine> materialLineDataList = new List<POLine>();

            // Pairing is attempted only when the PONumber field is active, the document is neither
            // invalid nor flagged as an unreleased PO, its InvoiceType field is "PO" and LPR
            // DoLinePairing is on. Otherwise job stays null and the list stays empty, so the
            // method adds no line data at all.
            if (ctx.FieldSettingsLookup.GetFieldSettings("PONumber").Active && !doc.Flags.Invalid && !doc.Flags.PONotReleased && doc.GetFieldValue("InvoiceType") == "PO" && Settings.GetBooleanSetting("LPR", "DoLinePairing", false))
            {
                // Documents without line items, credits and documents whose invalid reason is
                // SETPOTOVALID are left untouched.
                if (!doc.Flags.NoLineItems && !doc.Flags.Credit && reason != "SETPOTOVALID")
                {
                    VendorAddress vendorAdress = null;

                    // For the two vendor-related rule IDs the vendor address stays null, and null
                    // is what ReadPO and the PreLinePairing user exit receive.
                    if (reason != "SETVENDORTOVALID" && reason != "SETVENDORANDPOTOVALID")
                    {
                        string vendorKey = doc.VendorKey; // cache 
                        vendorAdress = doc.VendorAddress;
                    }

                    List<PurchaseOrder> orderList = null;

                    try
                    {
                        // A storage flag of "X" marks the PO number as not unique. The orders are
                        // then not read, orderList stays null, and the else branch below reports
                        // PONumberNotUniqueInDatabase.
                        if (doc.Workdoc.GetStorageFieldValue("tmpDuplicatePO") != "X")
                        {
                            orderList = ReadPO(doc, vendorAdress);
                        }
                    }
                    catch (RepositoryLookupException ex)
                    {
                        // A failed repository lookup records the message and returns before
                        // anything is copied; Execute then turns this into an ExportException.
                        doc.ExportError = ex.Message;
                        return;
                    }

                    // Any one order over the size limit blocks pairing for the whole document.
                    tooLargePO = orderList != null && orderList.Any(po => po.POTooLarge);
                    // True only when every order is marked deleted and has no lines. All is true
                    // on an empty list, so an empty orderList also sets this flag.
                    isNRecognizedPOs = orderList != null && orderList.All(po => po.LineDeleted && (po.POLines == null || po.POLines.Count == 0));
                    
                    differentCurrency = orderList != null && orderList.Any(po => po.CurrenciesDiffer);
                    // Setting text 80 here is what lets the failure branch below recognise the
                    // currency case by comparing doc.Error with the same text.
                    if (differentCurrency)
                    {
                        doc.Error = errorMessageLookup.GetText(80);
                    }

                    string companyCode = doc.GetFieldValue("CompanyCode");
                    CompanyData companyData = null;

                    try
                    {
                        companyData = ctx.CompanyDataLookup.GetCompanyData(companyCode);
                    }
                    catch (RepositoryLookupException ex)
                    {
                        doc.ExportError = ex.Message;
                        return;
                    }

                    // Without a LineItems field, ConvertLineItems receives null and returns an
                    // empty table.
                    ITable fieldTable = doc.FieldExists("LineItems") ? doc.GetField("LineItems").Table : null;

                    LineItemsTable lineItems = ConvertLineItems(fieldTable);

                    // The orders are stored, and their lines are taken for the copy loops, even
                    // when pairing is blocked below. In that case every line not yet copied still
                    // ends up in doc.LineData.
                    if (orderList != null && orderList.Count > 0)
                    {
                        doc.PurchaseOrders = orderList;
                        materialLineDataList = doc.POLines;
                    }

                    // Pairing needs at least one order and none of the three blocking conditions;
                    // any other outcome falls to the reason-code branch.
                    if (orderList != null && orderList.Count > 0 && !tooLargePO && !differentCurrency && !isNRecognizedPOs)
                    {
                        List<TaxInfo> taxList = null;

                        try
                        {
                            // The tax table is keyed by the company's country, or by null when no
                            // company data was found.
                            taxList = ctx.TaxInfoLookup.GetTaxTable(companyData != null ? companyData.Country : null, doc.Workdoc, Settings.ClientData);

                            if (ctx.UserExits.PreLinePairing != null)
                            {
                                // The exit may change the orders, so the PO lines are read again
                                // afterwards to build the job from what the exit left.
                                ctx.UserExits.PreLinePairing(doc.Workdoc, ctx.Settings.ClientData, vendorAdress, doc.PurchaseOrders, taxList);

                                materialLineDataList = doc.POLines;
                            }

                            job = new LinePairingJob(new LPDocument(doc), lineItems, materialLineDataList); 

                            job.CompanyData = companyData;
                            // The job carries null rather than an empty array when the tax lookup
                            // returned null.
                            job.TaxInfo = taxList != null ? taxList.ToArray() : null;

                            if (orderList != null && orderList.Count > 0)
                            {
                                // The order vendor is taken from the first order only.
                                job.OrderVendor = orderList[0].OrderVendor;
                            }

                            job.VendorAddressLookup = new LPVendorAddressLookup(doc.VendorAddressField);
                            // This lookup shares the catch above: a repository failure here also
                            // records an export error and returns before pairing.
                            job.MiscAccountsData = ctx.MiscAccountDataLookup.GetMiscAccData();
                        }
                        catch (RepositoryLookupException ex)
                        {
                            doc.ExportError = ex.Message;
                            return;
                        }

                        env.Log("");
                        env.Log(doc.Workdoc.FileName);
                        env.Log("Entering line pairing routine..." + DateTime.Now);
                        env.Log("Company Code = " + doc.GetFieldValue("CompanyCode"));
                        env.Log("Invoice Number = " + doc.GetFieldValue("InvoiceNumber"));
                        env.Log("PO Type: " + doc.GetFieldValue("POType"));
                        env.Log("");

                        // The result is stored on the document before any check, so later steps
                        // and the tax calculation read it from doc.LinePairingResult.
                        doc.LinePairingResult = lpService.PairLines(job);
                        // Marked whenever the pairing service was called, whatever its result.
                        doc.Workdoc.SetStorageFieldValue("MiscChargesProcessed", "X");

                        if (doc.LinePairingResult != null)
                        {
                            // Kept on the document because the tax validation adds tax on this
                            // cost as a second accepted total.
                            doc.UnplannedDeliveryCost = doc.LinePairingResult.UnplannedDelCost;
                        }

                        // An export error set during pairing ends the method here, so tax is not
                        // calculated and no remaining lines are copied.
                        if (!string.IsNullOrEmpty(doc.ExportError))
                            return;

                        // Tax is calculated only after a successful pairing with no error text on
                        // the document.
                        if (string.IsNullOrEmpty(doc.Error) && doc.LinePairingResult.ReasonCode == ICAL.Invoices.LinePairing.ReasonCode.LinePairingSuccessful)
                        {
                            // Uses the same company data and tax array that went into the job.
                            doc.TaxData = CalculateTax(doc, job.CompanyData, job.TaxInfo);
                        }
                    }
                    else
                    {
                        // Created so a reason code can be stored even though the service never
                        // ran.
                        if (doc.LinePairingResult == null)
                        {
                            doc.LinePairingResult = new LinePairingResult();
                        }

                        // The branches are checked in this order, and the first match sets the
                        // reason code. A duplicate PO therefore wins over every other cause.
                        if (doc.Workdoc.GetStorageFieldValue("tmpDuplicatePO") == "X")
                        {
                            // With logging off, only the reason code is set; doc.Error stays as it
                            // was.
                            if (Settings.GetBooleanSetting("LPR", "ActivateLog", false))
                            {
                                // An existing error text is kept in place of the uniqueness
                                // message.
                                if (string.IsNullOrEmpty(doc.Error))
                                    doc.Error = "Line pairing cannot be performed: PO number not unique in database - " + doc.GetFieldValue("PONumber");
                                LogError(doc.Workdoc.FileName, true, doc.Error);
                            }

                            doc.LinePairingResult.ReasonCode = ICAL.Invoices.LinePairing.ReasonCode.PONumberNotUniqueInDatabase;
                        }
                        else if (tooLargePO)
                        {
                            LogError(doc.Workdoc.FileName, true, "Line pairing cannot be performed: PO is too large");
                            doc.LinePairingResult.ReasonCode = ICAL.Invoices.LinePairing.ReasonCode.POTooLarge;
                            doc.Error = errorMessageLookup.GetText(194); // Line pairing won't be performed. PO is too large.
                        }
                        else if (!string.IsNullOrEmpty(doc.Error) && doc.Error == errorMessageLookup.GetText(200)) // Line pairing failure. No currency found on purchase order.
                        {
                            LogError(doc.Workdoc.FileName, true, "Line pairing cannot be performed: missing PO currency");
                            doc.LinePairingResult.ReasonCode = ICAL.Invoices.LinePairing.ReasonCode.MissingPOCurrency;
                        }
                        else if (!string.IsNullOrEmpty(doc.Error) && doc.Error == errorMessageLookup.GetText(80)) // Invoice currency not equal to PO currency or local currency
                        {
                            // Picks the first order whose currency differs and falls back to the
                            // first order's currency, or to an empty string, purely for the log
                            // line.
                            var order = orderList?.FirstOrDefault(po => po.CurrenciesDiffer);
                            var curr = order != null ? order.Curr : (orderList != null && orderList.Count > 0 ? orderList[0].Curr : "");

                            LogError(doc.Workdoc.FileName, true,
                                "Line pairing cannot be performed: invoice currency not equal to PO currency or local currency",
                                "Inv = " + ((ITextContainer)doc.Workdoc.GetField("Currency")).Text + "; PO = " + curr + "; Local = " + (companyData != null ? companyData.Curr : ""));

                            doc.LinePairingResult.ReasonCode = ICAL.Invoices.LinePairing.ReasonCode.UnableToResolveCurrencies;
                        }
                        else if (!string.IsNullOrEmpty(doc.Error) && doc.Error == errorMessageLookup.GetText(201)) // Exchange rate for PO currency does not exist.
                        {
                            LogError(doc.Workdoc.FileName, true, "Line pairing cannot be performed: missing exchange rate on purchase order");
                            doc.LinePairingResult.ReasonCode = ICAL.Invoices.LinePairing.ReasonCode.MissingExchangeRate;
                        }
                        else if (isNRecognizedPOs)
                        {
                            LogError(doc.Workdoc.FileName, true, "Line pairing cannot be performed: all PO line items are either fully invoiced or marked for deletion.");
                            doc.LinePairingResult.ReasonCode = ICAL.Invoices.LinePairing.ReasonCode.AllPOLinesUsedOrDeleted;
                            doc.Error = errorMessageLookup.GetText(99);
                        }
                        else
                        {
                            LogError(doc.Workdoc.FileName, true, "Line pairing cannot be performed: No PO lines available.");
                            doc.LinePairingResult.ReasonCode = ICAL.Invoices.LinePairing.ReasonCode.NoAvailablePOLines;      
                            doc.Error = errorMessageLookup.GetText(98);
                        }
                    }
                }
            }

            // Appends, as separate line data, every PO, goods receipt or service line that is not
            // yet marked as copied. CopyLineData marks each line it copies, so a line never
            // appears twice. Lines already marked copied, presumably consumed by pairing, are left
            // out.
            foreach (POLine poInfo in materialLineDataList)
            {
                // Category "9" lines with neither GR nor SR enabled are copied as the PO line
                // itself. GR-only lines copy each matching receipt. GR and SR lines copy each
                // service line of every receipt. SR without GR copies nothing.
                if (poInfo.ItemCategory == "9")
                {
                    if (!poInfo.GRIVEnabled && !poInfo.SRIVEnabled && !poInfo.CopiedToLineData)
                    {
                        LineData lineData = CopyLineData(poInfo);
                        doc.LineData.Add(lineData);
                    }
                    else
                    {
                        if (poInfo.GRIVEnabled && !poInfo.SRIVEnabled)
                        {
                            foreach (ERPLine grLine in poInfo.GRLines)
                            {
                                // IsSamePOLine keeps only receipts that match this PO line;
                                // receipts that fail it are skipped.
                                if (!grLine.CopiedToLineData && poInfo.IsSamePOLine(grLine))
                                {
                                    LineData lineData = CopyLineData(grLine);
                                    doc.LineData.Add(lineData);
                                }
                            }
                        }
                        else if (poInfo.GRIVEnabled && poInfo.SRIVEnabled)
                        {
                            foreach (GRLine grLine in poInfo.GRLines)
                            {
                                // Here every service line of every receipt is copied, with no
                                // IsSamePOLine check.
                                foreach (ServiceLine serviceLine in grLine.ServiceLines)
                                {
                                    if (!serviceLine.CopiedToLineData)
                                    {
                                        LineData lineData = CopyLineData(serviceLine);
                                        doc.LineData.Add(lineData);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (poInfo.ItemCategory != "9")
                {
                    // For other categories with GR enabled, receipts are copied only when they
                    // match this PO line and carry a reference document number. Without GR, the PO
                    // line itself is copied once.
                    if (poInfo.GRIVEnabled)
                    {
                        foreach (ERPLine grLine in poInfo.GRLines)
                        {
                            if (!grLine.CopiedToLineData && poInfo.IsSamePOLine(grLine) && !string.IsNullOrEmpty(grLine.RefDocNo))
                            {
                                LineData lineData = CopyLineData(grLine);
                                doc.LineData.Add(lineData);
                            }
                        }
                    }
                    else if (!poInfo.GRIVEnabled && !poInfo.CopiedToLineData)
                    {
                        LineData lineData = CopyLineData(poInfo);
                        doc.LineData.Add(lineData);
                    }
                }
            }

            // Condition lines exist only when the job was built and run; each one not already
            // marked copied is added with tax data from its PO line.
            if (job != null && job.CondData != null)
            {
                foreach (ConditionData condition in job.CondData)
                {
                    if (!condition.CopiedToLineData)
                    {
                        LineData lineData = CopyConditionData(condition, materialLineDataList);
                        doc.LineData.Add(lineData);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an available ("A") line from a pricing condition. The description is the type of
        /// the first misc charges category whose valid conditions include the condition type, or
        /// empty. Unit and tax fields come from the first PO line with the same number and item,
        /// and stay unset when none matches. The condition itself is not marked as copied here.
        /// </summary>
        private LineData CopyConditionData(ConditionData condition, List<POLine> poLines)
        {
            LineData lineData = new LineData();
            MiscChargesCategory category = env.MiscChargesCategoryLookup.GetMiscChargesCategories().Find(cat => cat.ValidConditions.Contains(condition.ConditionType));
            lineData.Description = category != null ? category.Type : "";
            lineData.CondType = condition.ConditionType;
            lineData.PairingResultType = "A";
            lineData.PONumber = condition.PONumber;
            lineData.POItem = condition.POLine;
            lineData.Quantity = condition.QuantityRemaining;
            lineData.Item_Amount = condition.TotalRemaining;
            lineData.CondCount = condition.ConditionCount;
            lineData.CondStNo = condition.ConditionStepNo;
            lineData.FreightVen = condition.Vendor;

            foreach (POLine poLine in poLines)
            {
                if (poLine.PONumber == condition.PONumber && poLine.POLine == condition.POLine)
                {
                    lineData.POUnit = poLine.UOM;
                    lineData.TaxCode = poLine.TaxCode;
                    lineData.TaxJurCode = poLine.TaxJurisdictionCode;
                    break;
                }
            }

            return lineData;
        }

        /// <summary>
        /// Maps an order, receipt or service line to an available ("A") line and marks the source
        /// as copied. Quantity and unit fields are filled for every category except "1", and for
        /// "9" only when SR is enabled. A null source returns null, which callers add as is.
        /// </summary>
        private LineData CopyLineData(ERPLine matchLine)
        {
            LineData lineData = new LineData();

            if (matchLine == null)
                return null;

            lineData.PONumber = matchLine.PONumber;
            lineData.POItem = matchLine.POLine;
            lineData.MaterialNo = matchLine.MaterialNo;
            lineData.MaterialGroup = matchLine.MaterialGroup;
            lineData.TaxCode = matchLine.TaxCode;
            lineData.TaxJurCode = matchLine.TaxJurisdictionCode;

            if (matchLine.ItemCategory != "1" && (matchLine.ItemCategory != "9" || matchLine.SRIVEnabled))
            {
                lineData.Quantity = matchLine.QuantityRemaining;
                lineData.UnitPrice = matchLine.UnitPrice;
                lineData.POUnit = matchLine.UOM;
                lineData.PO_PR_UOM = matchLine.PUOM;
                // Converts the remaining quantity into the order price unit by the line's
                // conversion factor, e.g. 10 remaining with ConN1 = 12 and ConD1 = 1 gives 120.
                lineData.PO_PR_QNT = matchLine.QuantityRemaining * (matchLine.ConN1 / matchLine.ConD1);

            }
            lineData.Item_Amount = matchLine.TotalRemaining;
            lineData.Description = matchLine.Description;
            lineData.ChargeCode = matchLine.ChargeCode;
            lineData.ChargeCodeID = matchLine.ChargeCodeID;
            lineData.LineType = matchLine.ItemCategory;
            lineData.Plant = matchLine.Plant;
            lineData.CompanyCode = matchLine.CompanyCode;
            lineData.POType = matchLine.POType;
            lineData.BusinessUnit = matchLine.BusinessUnit;
            lineData.DeliveryNote = matchLine.DeliveryNoteNumber;


            // Goods receipt references go to RefDoc fields for non-"9" lines. For "9" lines the
            // same number is stored as the sheet number, with sheet item and serial only when SR
            // is enabled.
            if (matchLine.ItemCategory != "9" && matchLine.GRIVEnabled)
            {
                lineData.RefDoc = matchLine.RefDocNo;
                lineData.RefDocYear = matchLine.RefDocYear;
                lineData.RefDocIt = matchLine.RefDocItem;
            }
            else if (matchLine.ItemCategory == "9" && matchLine.GRIVEnabled)
            {
                lineData.SheetNo = matchLine.RefDocNo;
                if (matchLine.SRIVEnabled)
                {
                    lineData.SheetItem = matchLine.ExternalSheetItemNumber;
                    lineData.Serial = matchLine.SerialNo;
                }
            }

            /// tag as copied to prevent duplication
            matchLine.CopiedToLineData = true;
            // A line pairing did not use is available ("A"), as CopyConditionData marks its lines.
            lineData.PairingResultType = "A";
            return lineData;
        }

        /// <summary>
        /// Parses with NumberStyles.Any in the invariant culture, so "1,234.5" gives 1234.5. A
        /// comma is read as a group separator, so "12,5" gives 125. Null or unparsable text returns
        /// false and leaves value at 0.
        /// </summary>
        static bool TryParse(string str, out float value)
        {
            return float.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        #endregion

        #region Tax Calculation
        /// <summary>
        /// Standalone entry that recomputes tax from the document's existing pairing result. Lookup
        /// exceptions are not caught here. A null tax table becomes an empty array, which sends
        /// every line to the jurisdiction-code branch of the calculation.
        /// </summary>
        public void CalculateTax(ExportDocument doc)
        {
            string companyCode = doc.GetFieldValue("CompanyCode");
            CompanyData companyData = ctx.CompanyDataLookup.GetCompanyData(companyCode);
            List<TaxInfo> taxInfoLookup = ctx.TaxInfoLookup.GetTaxTable(companyData != null ? companyData.Country : null, doc.Workdoc, Settings.ClientData);

            doc.TaxData = CalculateTax(doc, companyData, taxInfoLookup != null ? taxInfoLookup.ToArray() : new TaxInfo[0]);
        }

        /// <summary>
        /// Returns one tax entry per tax code, each the sum of amount × rate / 100 over the billed
        /// lines and GL lines carrying that code. The method also sets doc.Error, doc.CalculateTax
        /// and doc.ShortPay along the way. Every error path returns an empty list, except the
        /// failed amount check, which returns the computed entries. The finally block runs on every
        /// exit.
        /// </summary>
        private List<TaxData> CalculateTax(ExportDocument doc, CompanyData companyData, TaxInfo[] taxInfos)
        {
            try
            {
                List<TaxData> taxData = new List<TaxData>();

                // No line data, or tax determination switched off in the TAX settings, gives an
                // empty list with no error.
                if (doc.LinePairingResult.LineData.Count == 0)
                    return taxData;

                if (!Settings.GetBooleanSetting("TAX", "ActivateTaxDetermination", false))
                    return taxData;

                Log.Info("");
                Log.Info("Preparing tax data...");
                // A country is required because both the tax table and the jurisdiction codes are
                // matched on it.
                if (companyData == null || string.IsNullOrEmpty(companyData.Country))
                {
                    doc.Error = errorMessageLookup.GetText(152) + doc.GetFieldValue("CompanyCode") + " for tax calculation";  // Tax calculation failed. No country code for specified company code 
                    Log.Error(doc.Error);
                    return taxData;
                }

                // Runs across all lines: totTaxRate keeps the first positive rate found, and
                // nonTotalAmount sums the computed tax. The short-pay count and the pay-as-billed
                // flag come from jurisdiction codes.
                double reqRatePctg;
                double totTaxRate = 0;
                double nonTotalAmount = 0;
                double taxFromInv = doc.Tax;
                int shortPayIfTaxCount = 0;
                bool payAsBilled = false;
                string payAsBilledTaxCode = string.Empty;
                double unPlanDelTax = 0;

                // Available PO lines ("A") were never billed, so the tax counts none of them.
                List<LineData> billedLines = doc.LinePairingResult.LineData.Where(l => l.PairingResultType != "A").ToList();
                foreach (LineData lineData in billedLines)
                {
                    // One line without a tax code discards everything computed so far.
                    if (string.IsNullOrEmpty(lineData.TaxCode))
                    {
                        doc.Error = errorMessageLookup.GetText(53) + " " + lineData.InvoiceDocItem; // No tax code for specified country code 
                        Log.Error(doc.Error); // No tax code for specified country code 
                        return new List<TaxData>();
                    }

                    if (taxInfos != null && taxInfos.Length > 0)
                    {
                        // 99999 means no usable rate was found for this line; any matching entry
                        // with a real percentage replaces it.
                        reqRatePctg = 99999;

                        foreach (TaxInfo taxInfo in taxInfos)
                        {
                            if (taxInfo.Country == companyData.Country && taxInfo.TaxCode == lineData.TaxCode)
                            {
                                // A matching entry whose ship-from differs from the company
                                // country ends the whole calculation. It returns a single entry
                                // carrying the invoice's own tax amount and turns off later tax
                                // calculation.
                                if (taxInfo.ShipFrom != companyData.Country)
                                {
                                    TaxData zTax = new TaxData();
                                    zTax.TaxAmount = taxFromInv;
                                    zTax.TaxCode = lineData.TaxCode;
                                    taxData.Add(zTax);
                                    doc.CalculateTax = false;
                                    return taxData;
                                }

                                // Entries with percentage 999 are passed over, and the search
                                // continues with the next matching entry.
                                if (taxInfo.Percentage != 999)
                                {
                                    reqRatePctg = taxInfo.Percentage;
                                    // E.g. with line rates 0, 19 and 7, totTaxRate becomes 19 and
                                    // is later applied to the unplanned delivery cost.
                                    if (reqRatePctg > 0 && totTaxRate == 0)
                                    {
                                        totTaxRate = reqRatePctg;
                                    }
                                    break;
                                }
                            }
                        }

                        if (reqRatePctg == 99999) // required tax percentage not found in taxinfolookup
                        {
                            doc.Error = errorMessageLookup.GetText(55) + " " + lineData.TaxCode + " " + companyData.Country; // Tax Code not found in TAXINFOLOOKUP: 
                            Log.Error(doc.Error);
                            return new List<TaxData>();
                        }

                        // E.g. an amount of 100 at 19 percent adds 19 to the computed total and to
                        // the entry for that tax code.
                        nonTotalAmount = nonTotalAmount + lineData.Item_Amount * (reqRatePctg / 100);
                        InsertTaxEntry(taxData, doc, lineData.TaxCode, lineData.Item_Amount, reqRatePctg);
                    }
                    else
                    {
                        // Without a tax table, lines are checked against the jurisdiction codes
                        // instead, and no tax entry is added for them here.
                        bool countryFoundFlag = false;
                        foreach (TaxJurisdictionCode taxJucode in ctx.TaxJurisdictionCodeLookup.GetTaxJurisdictionCodes())
                        {
                            // A code matches when its tax code equals the line's and its Country
                            // contains the company country; each match counts once toward short
                            // pay.
                            if ((!string.IsNullOrEmpty(companyData.Country) && !string.IsNullOrEmpty(lineData.TaxCode)) && lineData.TaxCode == taxJucode.TaxCode && taxJucode.Country.Contains(companyData.Country))
                            {
                                doc.CalculateTax = true;
                                countryFoundFlag = true;
                                if (taxJucode.ShortPayIfTax)
                                {
                                    shortPayIfTaxCount++;
                                }
                                if (taxJucode.PayTaxAsBilled)
                                {
                                    payAsBilled = true;
                                    payAsBilledTaxCode = lineData.TaxCode;
                                    // A pay-as-billed match stops the code search, and the check
                                    // below then stops the line loop too.
                                    break;
                                }
                            }
                        }

                        if (payAsBilled)
                        {
                            break;
                        }
                        if (!countryFoundFlag)
                        {
                            // For these four countries a missing jurisdiction code is only logged
                            // at info level; the line still gets no tax entry.
                            if (companyData.Country == "US" || companyData.Country == "CA" || companyData.Country == "BR" || companyData.Country == "IN")
                            {
                                Log.Info(errorMessageLookup.GetText(153) + " " + lineData.TaxCode + " " + companyData.Country);  // No tax info in TAXJURISDICTIONCODELOOKUP 
                            }
                        }
                    }
                }

                // GL lines need a tax code even without a tax table, but only with a tax table do
                // they add to the computed amount and entries.
                foreach (AccountingData accnt in doc.LinePairingResult.GLData)
                {
                    if (string.IsNullOrEmpty(accnt.TaxCode))
                    {
                        doc.Error = errorMessageLookup.GetText(154) + " " + accnt.Invoice_Doc_Item;   // No tax code for specified taxable line item 
                        Log.Error(doc.Error);
                        return new List<TaxData>();
                    }

                    if (taxInfos != null && taxInfos.Length > 0)
                    {
                        reqRatePctg = 99999;
                        // A "**" tax code counts at a rate of 0; the finally block later clears it
                        // on the GL line.
                        if (accnt.TaxCode == "**")
                        {
                            reqRatePctg = 0;
                        }
                        else
                        {
                            foreach (TaxInfo taxInfo in taxInfos)
                            {
                                if (taxInfo.Country == companyData.Country && taxInfo.TaxCode == accnt.TaxCode)
                                {
                                    if (taxInfo.ShipFrom != companyData.Country)
                                    {
                                        TaxData zTax = new TaxData();
                                        zTax.TaxAmount = taxFromInv;
                                        zTax.TaxCode = accnt.TaxCode;
                                        taxData.Add(zTax);
                                        doc.CalculateTax = false;
                                        return taxData;
                                    }
                                    else
                                    {
                                        if (taxInfo.Percentage != 999)
                                        {
                                            reqRatePctg = taxInfo.Percentage;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (reqRatePctg == 99999) // required tax percentage not found in taxinfolookup
                        {
                            doc.Error = errorMessageLookup.GetText(55) + " " + accnt.TaxCode + companyData.Country; // Tax Code not found in TAXINFOLOOKUP: 
                            Log.Error(doc.Error);
                            return new List<TaxData>();
                        }

                        nonTotalAmount = nonTotalAmount + accnt.ItemAmount * (reqRatePctg / 100);
                        InsertTaxEntry(taxData, doc, accnt.TaxCode, accnt.ItemAmount, reqRatePctg);
                    }
                }

                // Pay-as-billed replaces every computed entry with one entry that carries the
                // invoice's tax amount under the matching tax code.
                if (payAsBilled)
                {
                    TaxData zTax = new TaxData();
                    zTax.TaxAmount = taxFromInv;
                    zTax.TaxCode = payAsBilledTaxCode;
                    taxData.Clear();
                    taxData.Add(zTax);
                    doc.CalculateTax = false;
                    Log.Info("Pay tax as billed...");
                }

                // The short-pay matches are counted per matching jurisdiction code, not per line.
                // Short pay is set only when that count equals the number of lines counted above and
                // the invoice carries tax.
                if (shortPayIfTaxCount == billedLines.Count && taxFromInv > 0)
                {
                    doc.ShortPay = true;
                    Log.Info("Short pay tax...");
                }

                // Tax tolerance taken from the document's tolerance settings.
                double tolerance = doc.Tolerance.TaxTolerance;

                // Validation runs only with a tax table and the TAX ValidateTaxAmount setting on.
                if (taxInfos != null && taxInfos.Length > 0 && Settings.GetBooleanSetting("TAX", "ValidateTaxAmount", false))
                {
                    if (doc.UnplannedDeliveryCost != 0)
                    {
                        // E.g. an unplanned delivery cost of 10 with totTaxRate 19 gives 1.90.
                        unPlanDelTax = doc.UnplannedDeliveryCost * (totTaxRate / 100); // UnPlannedDelCost * taxRatePctg
                    }

                    // The tax check fails when both the computed tax alone and the computed tax
                    // plus the tax on the unplanned delivery cost differ from the billed tax by
                    // more than the tax tolerance.
                    if (Math.Abs(taxFromInv - nonTotalAmount) > tolerance && Math.Abs(taxFromInv - (nonTotalAmount + unPlanDelTax)) > tolerance)
                    {
                        doc.Error = errorMessageLookup.GetText(54); // Tax amount doesn't match with billed tax amount.
                        return taxData;
                    }
                    else
                    {
                        doc.CalculateTax = false; // if ValidateTaxAmount is enabled it is unnecesarry to calculate tax again.
                    }
                }

                return taxData;
            }
            finally
            {
                // Runs on every exit, including early returns: "**" codes are cleared together
                // with their jurisdiction codes, so the placeholder never stays on the GL data.
                foreach (AccountingData accnt in doc.LinePairingResult.GLData)
                {
                    if (accnt.TaxCode == "**")
                    {
                        accnt.TaxCode = string.Empty;
                        accnt.TaxJurCode = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Adds amount × percentage / 100 to the entry with the same tax code, or starts a new
        /// entry. E.g. 100 at 19 and then 50 at 19 give one entry of 28.5. Only starting a new
        /// entry turns off doc.CalculateTax.
        /// </summary>
        private void InsertTaxEntry(List<TaxData> tax, ExportDocument doc, string taxCode, double itemAmount, double percentage)
        {
            bool found = false;
            foreach (TaxData t in tax)
            {
                if (t.TaxCode == taxCode)
                {
                    found = true;
                    t.TaxAmount += itemAmount * ((double)percentage / 100);
                    break;
                }
            }

            if (!found)
            {
                TaxData zTax = new TaxData();
                zTax.TaxAmount = itemAmount * ((double)percentage / 100);
                zTax.TaxCode = taxCode;
                tax.Add(zTax);
                doc.CalculateTax = false;
            }
        }

        #endregion Tax Calculation

        /// <summary>
        /// Converts the recognised line item table into the pairing service's row type, one row per
        /// table row, with page and position kept. Columns are matched by name, and unknown columns
        /// are ignored. Numeric cells that fail to parse leave the row's field at its default.
        /// </summary>
        private LineItemsTable ConvertLineItems(ITable fieldTable)
        {
            LineItemsTable li = new LineItemsTable();

            float fVal;

            if (fieldTable != null)
            {
                for (int i = 0; i < fieldTable.RowCount; i++)
                {
                    LineItemsTableRow row = new LineItemsTableRow();
                    row.PageNo = fieldTable.GetRowLocation(i).PageIndex;
                    var location = fieldTable.GetRowLocation(i);
                    row.Location = new ICAL.Invoices.LinePairing.Data.Location(location.Top, location.Left, location.Bottom, location.Right);

                    for (int j = 0; j < fieldTable.ColumnCount; j++)
                    {
                        if (fieldTable.GetColumnName(j) == LineItemColumnNames.Category)
                        {
                            row.Category = fieldTable.GetCellText(LineItemColumnNames.Category, i);

                            // An empty category is stored as null.
                            if (row.Category == "")
                                row.Category = null;
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.Description)
                        {
                            row.Description = fieldTable.GetCellText(LineItemColumnNames.Description, i);
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.Discount)
                        {
                            string s = fieldTable.GetCellText(LineItemColumnNames.Discount, i);

                            // A percent sign is stripped before parsing, so "15%" gives 15; the
                            // same is done for the VAT rate.
                            if (s != null && TryParse(s.Replace("%", ""), out fVal))
                                row.Discount = fVal;
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.Line)
                        {
                            row.Line = fieldTable.GetCellText(LineItemColumnNames.Line, i);
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.MaterialNo)
                        {
                            row.MaterialNo = fieldTable.GetCellText(LineItemColumnNames.MaterialNo, i);
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.PO)
                        {
                            row.PO = fieldTable.GetCellText(LineItemColumnNames.PO, i);
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.PriceUnit)
                        {
                            string s = fieldTable.GetCellText(LineItemColumnNames.PriceUnit, i);

                            if (TryParse(s, out fVal))
                                row.PriceUnit = fVal;
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.Quantity)
                        {
                            string s = fieldTable.GetCellText(LineItemColumnNames.Quantity, i);

                            if (TryParse(s, out fVal))
                                row.Quantity = fVal;
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.Total)
                        {
                            string s = fieldTable.GetCellText(LineItemColumnNames.Total, i);

                            if (TryParse(s, out fVal))
                                row.Total = fVal;
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.UOM)
                        {
                            row.UnitOfMeasurement = fieldTable.GetCellText(LineItemColumnNames.UOM, i);
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.UnitPrice)
                        {
                            string s = fieldTable.GetCellText(LineItemColumnNames.UnitPrice, i);

                            if (TryParse(s, out fVal))
                                row.UnitPrice = fVal;
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.VATAmount)
                        {
                            string s = fieldTable.GetCellText(LineItemColumnNames.VATAmount, i);

                            if (TryParse(s, out fVal))
                                row.VATAmount = fVal;
                        }
                        else if (fieldTable.GetColumnName(j) == LineItemColumnNames.VATRate)
                        {
                            string s = fieldTable.GetCellText(LineItemColumnNames.VATRate, i);

                            if (s != null && TryParse(s.Replace("%", ""), out fVal))
                                row.VATRate = fVal;
                        }
                    }

                    li.Rows.Add(row);
                }
            }

            return li;
        }


        /// <summary>
        /// Writes each message as info only when LPR ActivateLog is on, preceded by a blank line,
        /// the file name and, when asked, the entering line with the current time.
        /// </summary>
        private void LogError(string fileName, bool logEnteringLinePairing, params string[] errorMessages)
        {
            if (Settings.GetBooleanSetting("LPR", "ActivateLog", false))
            {
                Log.Info("");
                Log.Info(fileName);

                if (logEnteringLinePairing)
                    Log.Info("Entering line pairing routine..." + DateTime.Now);

                foreach (string errorMessage in errorMessages)
                    Log.Info(errorMessage);
            }
        }

        #region LinePairing Userexits

        /// <summary>
        /// Bridge for the SAPConditions exit. The typed lists are copied into interface lists, the
        /// project exit runs, and the lists are refilled from what it returns, so additions,
        /// removals and reordering carry back. An item of another type comes back as null. Without
        /// a project exit, or for a document that is not an LPDocument, the lists stay untouched.
        /// </summary>
        public void SAPConditions(IDocument doc, List<LineData> lineData, List<ConditionData> filteredConditionData, MiscCharges miscCharge, ref int materialLineCount, ref bool condAllotted, ref string description)
        {
            if (ctx.UserExits.SAPConditions == null)
                return;

            IWorkdoc workdoc = ConvertToWorkdoc(doc);

            if (workdoc == null)
                return;

            // convert to lignedata, condition data
            List<ILineData> ilineData = new List<ILineData>();
            lineData.ForEach(l => ilineData.Add(l));
            List<IConditionData> icondData = new List<IConditionData>();
            filteredConditionData.ForEach(c => icondData.Add(c));

            ctx.UserExits.SAPConditions(workdoc, ilineData, icondData, miscCharge, ref materialLineCount, ref condAllotted, ref description);

            lineData.Clear();
            ilineData.ForEach(l => lineData.Add(l as LineData));

            filteredConditionData.Clear();
            icondData.ForEach(c => filteredConditionData.Add(c as ConditionData));
        }

        /// <summary>
        /// Forwards to the project exit with the workdoc, so the reference it sets comes back
        /// through the ref parameter; otherwise reference is left unchanged.
        /// </summary>
        public void SetReferenceForEntrySheet(IDocument doc, ref string reference, float serviceValue)
        {
            if (ctx.UserExits.SetReferenceForEntrySheet == null)
                return;
            IWorkdoc workdoc = ConvertToWorkdoc(doc);

            if (workdoc == null)
                return;

            ctx.UserExits.SetReferenceForEntrySheet(workdoc, ref reference, serviceValue);
        }

        /// <summary>
        /// Same forwarding for the entry sheet number; without an exit or a workdoc the number is
        /// left unchanged.
        /// </summary>
        public void SetEntrySheetNumber(IDocument doc, ref string entrySheetNo)
        {
            if (ctx.UserExits.SetEntrySheetNumber == null)
                return;
            IWorkdoc workdoc = ConvertToWorkdoc(doc);

            if (workdoc == null)
                return;

            ctx.UserExits.SetEntrySheetNumber(workdoc, ref entrySheetNo);
        }

        /// <summary>
        /// The project exit works in double, so totals are widened before the call and narrowed
        /// back to float after it, which can lose precision.
        /// </summary>
        public void PreMaterialLinePairing(IDocument doc, List<POLine> poLines, ref float poTotal, ref float grTotal)
        {
            if (ctx.UserExits.PreMaterialLinePairing == null)
                return;
            IWorkdoc workdoc = ConvertToWorkdoc(doc);

            if (workdoc == null)
                return;
            double lPoTotal = poTotal;
            double lGrTotal = grTotal;
            ctx.UserExits.PreMaterialLinePairing(workdoc, poLines, ref lPoTotal, ref lGrTotal);
            poTotal = (float)lPoTotal;
            grTotal = (float)lGrTotal;
        }

        /// <summary>
        /// Only documents created as LPDocument lead back to a workdoc; any other IDocument gives
        /// null, and the exits then do nothing.
        /// </summary>
        private IWorkdoc ConvertToWorkdoc(IDocument doc)
        {
            LPDocument iDoc = doc as LPDocument;
            if (iDoc == null)
                return null;

            return iDoc.InvoiceDocument.Workdoc;
        }

        #endregion

        #region Update Account Assignments and PO/PR Quantities

        /// <summary>
        /// Should be called after all modifications have been made to the line data, especially by user exits.
        /// </summary>
        /// <param name="doc"></param>
        /// <exception cref="ArgumentException">When provided document contains an incomaptible order and line data.</exception>
        public void UpdateAccountAssignments(ExportDocument doc)
        {
            // No pairing result means there is nothing to reassign; a result without a PO, though,
            // is an error.
            if (doc.LinePairingResult == null)
                return;

            if (doc.PO == null)
                throw new ArgumentException("Document must contain purchase order");

            // Accounts are gathered across all PO lines so that paired lines split from one PO
            // line can still find their assignments.
            List<AccountingData> accounts = new List<AccountingData>();
            List<AccountingData> serviceAccounts = new List<AccountingData>();
            List<POLine> poLines = doc.POLines;

            // keep track of all account assignments in case items were split
            foreach (POLine line in poLines)
            {
                accounts.AddRange(line.POAccounts);

                if (line.GRLines != null && line.GRLines != null)
                    foreach (GRLine grLine in line.GRLines)
                    {
                        if (grLine.ServiceAccounts != null)
                            foreach (AccountingData serviceAccount in grLine.ServiceAccounts)
                                serviceAccounts.Add(serviceAccount);

                        // A service line's account is added only when no account with the same
                        // sheet number and serial is already listed, including those taken from
                        // the receipt itself.
                        if (grLine.ServiceLines != null)
                            foreach (ServiceLine serviceLine in grLine.ServiceLines)
                                if (serviceLine.ServiceAccount != null &&
                                    serviceAccounts.Find(a => a.SheetNo == serviceLine.ServiceAccount.SheetNo &&
                                                              a.Serial_No == serviceLine.ServiceAccount.Serial_No) == null)
                                    serviceAccounts.Add(serviceLine.ServiceAccount);
                    }
            }

            foreach (LineData lineData in doc.LinePairingResult.LineData)
            {
                // Only paired lines ("P") are reassigned. Their accounts are cleared first, so
                // lines that are neither material ("0") nor sheet-based end up with none.
                if (lineData.PairingResultType != "P")
                    continue;

                lineData.Accounts = null;

                if (lineData.LineType == "0")
                {
                    MaterialLineSelector.SetAccountAssignment(poLines, accounts, lineData, Log);
                }
                else if (!string.IsNullOrEmpty(lineData.SheetItem) || !string.IsNullOrEmpty(lineData.SheetNo))
                {
                    UpdateServiceLineAccountAssignment(poLines, serviceAccounts, lineData);
                }
            }
        }

        /// <summary>
        /// Both lookups throw ArgumentException when the line has no matching PO line or receipt.
        /// Every service account with the same sheet number is cloned onto the line. With a sheet
        /// item, only the one with the same serial is cloned, carrying the line's quantity and
        /// amount.
        /// </summary>
        private void UpdateServiceLineAccountAssignment(List<POLine> poLines, List<AccountingData> serviceAccounts, LineData lineData)
        {
            POLine poLine = FindPOLine(poLines, lineData);
            GRLine grLine = FindGRLineBySheetNo(poLine, lineData);

            if (!string.IsNullOrEmpty(lineData.SheetItem))
            {
                foreach (AccountingData serviceAccount in serviceAccounts)
                    if (serviceAccount.SheetNo == lineData.SheetNo && serviceAccount.Serial_No == lineData.Serial)
                    {
                        AccountingData newAccount = new AccountingData(serviceAccount);
                        newAccount.Invoice_Doc_Item = lineData.InvoiceDocItem;
                        newAccount.TaxCode = lineData.TaxCode;
                        newAccount.TaxJurCode = lineData.TaxJurCode;
                        newAccount.Quantity = lineData.Quantity;
                        newAccount.POUnit = lineData.POUnit;
                        newAccount.ItemAmount = lineData.Item_Amount;
                        lineData.Add(newAccount);
                    }
            }
            else
                foreach (AccountingData serviceAccount in serviceAccounts)
                    if (serviceAccount.SheetNo == lineData.SheetNo && grLine.TotalDelivered > 0)
                    {
                        AccountingData newAccount = new AccountingData(serviceAccount);
                        newAccount.Invoice_Doc_Item = lineData.InvoiceDocItem;
                        newAccount.TaxCode = lineData.TaxCode;
                        newAccount.TaxJurCode = lineData.TaxJurCode;
                        newAccount.ItemAmount = lineData.Item_Amount * (newAccount.ItemAmount / grLine.TotalDelivered);
                        lineData.Add(newAccount);
                    }
        }

        /// <summary>
        /// Should be called after all modifications have been made to the line data, especially by user exits.
        /// </summary>
        /// <param name="doc"></param>
        /// <exception cref="ArgumentException">When provided document contains an incomaptible order and line data.</exception>
        public void UpdatePOPRQuantities(ExportDocument doc)
        {
            if (doc.LinePairingResult == null)
                return;

            if (doc.PO == null)
                throw new ArgumentException("Document must contain purchase order");

            foreach (LineData lineData in doc.LinePairingResult.LineData)
            {
                if (lineData.PairingResultType != "P")
                    continue;

                // Looked up for every paired line, so a paired line without a matching PO line
                // that has receipts throws even when neither branch below applies.
                POLine poLine = FindPOLine(doc.POLines, lineData);

                if (lineData.LineType == "0")
                {
                    // Same conversion as when copying, using the paired quantity and the PO line's
                    // factor.
                    lineData.PO_PR_QNT = lineData.Quantity * (poLine.ConN1 / poLine.ConD1);
                }
                else if (!string.IsNullOrEmpty(lineData.SheetItem) && !string.IsNullOrEmpty(lineData.SheetNo))
                {
                    GRLine grLine = FindGRLineBySheetNo(poLine, lineData);

                    ServiceLine serviceLine = grLine.ServiceLines != null ? grLine.ServiceLines.FirstOrDefault(l => l.SerialNo == lineData.Serial) : null;

                    if (serviceLine == null)
                        throw new ArgumentException("Line data does not corrospond to service lines");

                    lineData.PO_PR_QNT = lineData.Quantity * (serviceLine.ConN1 / serviceLine.ConD1);
                }
            }
        }

        /// <summary>
        /// Matches on PO number and item. A PO line with no receipt list is rejected too, so the
        /// sheet lookup that follows can rely on one.
        /// </summary>
        private POLine FindPOLine(List<POLine> poLines, LineData lineData)
        {
            POLine poLine = poLines.Find(l => l.PONumber == lineData.PONumber && l.POLine == lineData.POItem);

            if (poLine == null || poLine.GRLines == null)
                throw new ArgumentException("Line data does not correspond to PO lines");

            return poLine;
        }

        /// <summary>
        /// Matches the receipt whose reference document number equals the line's sheet number, and
        /// throws when there is none.
        /// </summary>
        private GRLine FindGRLineBySheetNo(POLine poLine, LineData lineData)
        {
            GRLine grLine = poLine.GRLines != null ? poLine.GRLines.Find(l => l.RefDocNo == lineData.SheetNo) : null;

            if (grLine == null)
                throw new ArgumentException("Line data does not corrospond to GR lines");

            return grLine;
        }

        #endregion
    }
}
