using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

using ICAL.ComponentAccess;

using ICAL.Invoices.Data;
using ICAL.Invoices.Export.LinePairingAdapter;
using ICAL.Invoices.LinePairing;
using ICAL.Invoices.LinePairing.Processing;
using ICAL.Framework.Util;
using LPEnv = ICAL.Invoices.LinePairing.Environment;
using System.Linq;


namespace ICAL.Invoices.Export
{
    /// <summary>
    /// This class holds all information regarding an invoice document for export.
    /// </summary>
    public class ExportDocument : InvoiceDocument
    {
        #region Field declarations
        private string porSubscriberNo;
        private bool shortPay;

        private LinePairingResult linePairingResult;
        private double netAmount;
        private string sapDocType;
        private double? exchangeRate;
        private VendorAddress vendorAddress;
        #endregion

        #region Property declarations
        //Values from staging tool
        public string ArchiveDocID { get; set; }

        /// <summary>
        /// The key built for export, e.g. combination of Invoice # and Vendor No, commonly used for duplicate detection.
        /// This is usually only provided by an integration (e.g. BPM).
        /// </summary>
        public string DocKey { get; set; }

        public string Block { get; set; }

        public string ExportError { get; set; }

        public string Error { get; set; }

        public double UnplannedDeliveryCost { get; set; }

        /// <summary>
        /// Returns the invoice document's PO Subscriber Number, which is usually the Bill-To
        /// company code. If that one is not available, the Ship-To company code is returned 
        /// instead.
        /// </summary>
        /// <returns></returns>
        public string PORSubNo
        {
            get
            {
                // Cached once resolved; a null result is resolved again on the next read.
                if ( porSubscriberNo == null )
                {
                    porSubscriberNo = ResolvePORSubscriberNo();
                }
                return porSubscriberNo;
            }
            set { porSubscriberNo = value; }
        }

        /// <summary>
        /// Whether spenal tax tables have to be calculated for this document
        /// </summary>
        public bool CalculateTax { get; set; }


        /// <summary>
        /// Whether amounts only refer to departments managed by the current entry point. This will 
        /// apply to AP invoice only.
        /// </summary>
        public bool ShortPay
        {
            get { return shortPay; }
            set 
            { 
                if (value != shortPay)
                {
                    shortPay = value;

                    // Totals depend on ShortPay, so they are recomputed only when the value
                    // actually changes.
                    InitTotalsForExport();
                }
            }
        }

        /// <summary>
        /// Whether line pairing is enforced for this document, i.e. whether flags require line-items entry.
        /// </summary>
        public bool LinesRequired
        {
            // Lines are required only for documents with none of these flags: not FI, credit,
            // invalid, unreleased PO or no-line-items.
            get { return !Flags.FI && !Flags.Credit && !Flags.Invalid && !Flags.PONotReleased && !Flags.NoLineItems; }
        }

        /// <summary>
        /// Deeplink to export document, if applicable
        /// </summary>
        public string DocLink { get; set; }

        /// <summary>
        /// Short alias to PurchaseOrders[0]
        /// </summary>
        public PurchaseOrder PO
        {
            get
            {
                return PurchaseOrders == null || PurchaseOrders.Count <= 0 ? null : PurchaseOrders[0];
            }
            // Setting PO replaces the whole list with a single entry, and a null value is stored
            // as that entry.
            set
            {
                PurchaseOrders = new List<PurchaseOrder>();
                PurchaseOrders.Add(value);
            }
        }

        public List<PurchaseOrder> PurchaseOrders { get; set; }
        /// <summary>
        /// Builds a fresh list on each access, so adding to it does not change any purchase order.
        /// </summary>
        public List<POLine> POLines
        {
            get {
                var poLines = new List<POLine>();
                if (PurchaseOrders != null)
                    foreach (var po in PurchaseOrders)
                        if (po.POLines != null) poLines.AddRange(po.POLines);
                return poLines;
            }
        }


        public List<TaxData> TaxData { get; set; }

        public LinePairingResult LinePairingResult
        {
            get { return linePairingResult; }
            set 
            {
                linePairingResult = value;
                // A null result clears only the reference; LineData, Block and GLData keep their
                // previous values.
                if (linePairingResult != null)
                {
                    LineData = linePairingResult.LineData;
                    Block = linePairingResult.Block;
                    GLData = linePairingResult.GLData;
                }
            }
        }
        public List<LineData> LineData { get; set; }
        public List<AccountingData> GLData { get; set; }

        

        /// <summary>
        /// ICMS amount
        /// </summary>
        public double ICMS { get; private set; }

        /// <summary>
        /// withholding tax (ISR + WithholdingTax)
        /// </summary>
        public double WHTax { get; private set; }

        /// <summary>
        /// Total amount including tax
        /// </summary>
        public double Total { get; private set; }

        /// <summary>
        /// Tax amount (optionally excluding ICMS)
        /// </summary>
        public double Tax { get; private set; }

        /// <summary>
        /// Total amount excluding tax
        /// </summary>
        public double NetAmount 
        { 
            get { return netAmount; }
        }

        /// <summary>
        /// ISR retention amount
        /// </summary>
        public double ISR { get; private set; }

        /// <summary>
        /// PST tax amount
        /// </summary>
        public double PST { get; private set; }
        
        /// <summary>
        /// HST tax amount
        /// </summary>
        public double HST { get; private set; }

        public XmlDocument XmlDoc { get; set; }

        /// <summary>
        /// True iff the document has a a payee different than the
        /// vendor default payee.
        /// </summary>
        public bool HasAlternativePayee
        {
            get { return GetFieldValue("AlternatePayee") != null; }
        }

        public string SAPDocType
        {
            get
            {
                // Cached after first use. Any document type other than INVOICE is treated as a
                // credit, and only invoice type PO selects the MM doc types.
                if ( sapDocType == null )
                {

                    string docType = GetFieldValue("DocumentType");
                    if ( docType != null )
                        docType = docType.ToUpper();
                    else
                        docType = "";

                    string invoiceType = GetFieldValue("InvoiceType");
                    if ( invoiceType != null )
                        invoiceType = invoiceType.ToUpper();
                    else
                        invoiceType = "";

                    if ( docType == "INVOICE" )
                    {
                        if ( invoiceType == "PO" )
                            sapDocType = Settings.GetStringSetting("SAP", "MMInvoiceDocType");
                        else
                            sapDocType = Settings.GetStringSetting("SAP", "FIInvoiceDocType");
                    }
                    else
                    {
                        if ( invoiceType == "PO" )
                            sapDocType = Settings.GetStringSetting("SAP", "MMCreditDocType");
                        else
                            sapDocType = Settings.GetStringSetting("SAP", "FICreditDocType");
                    }

                }
                return sapDocType;
            }
        }

        public bool IsInvoice { get; protected set; }

        /// <summary>
        /// Returns the exchange rate of the document if the ExchangeRate field is present, 
        /// or the vat amount (LocalVATAmount) field is present.
        /// </summary>
        public double? ExchangeRate
        {
            get 
            {
                // A null result is not cached, so the calculation repeats on each read until a
                // rate is found.
                if ( !exchangeRate.HasValue )
                {
                    exchangeRate = CalculateExhangeRate();
                }
                return exchangeRate;
            }
        }
        #endregion

        #region Constructors
        public ExportDocument(ProjectContext ctx, IWorkdoc doc)
            : base(ctx, doc)
        {
            InitTotalsForExport();
            this.IsInvoice = this.Workdoc.DocClassName != "VOID" && base.BaseClass == DocumentClassNames.INVOICES; //For void documents don't mark as invoice
        }
        #endregion

        #region Initialization
      
        /// <summary>
        /// Derives the header totals from extracted fields. The order matters: Total adds WHTax
        /// back, and ShortPay subtracts Tax only after Tax is computed.
        /// </summary>
        private void InitTotalsForExport()
        {
            //ICMS
            ICMS = GetFieldValueAsAmount("ICMS");

            //Withholding tax (Group ISR und Retention to the same field)
            ISR = GetFieldValueAsAmount("ISRRetention");
            // Withholding tax includes the ISR retention, and both are added to AmountTotal so
            // that Total is gross before withholding.
            WHTax = GetFieldValueAsAmount("AmountWithholdingTax") + ISR;

            //Total 
            Total = GetFieldValueAsAmount("AmountTotal") + WHTax;
            
            // PST tax
            PST = GetFieldValueAsAmount("PST");
            
            // HST tax
            HST = GetFieldValueAsAmount("HST");

            //Tax
            Tax = this.SumTax(true);

            //Net amount
            netAmount = this.SumNet();

            // With tax extracted into the VAT table, ICMS, PST and HST are carried there and are
            // zeroed here so they are not booked twice.
            if ( Settings.GetBooleanSetting("TAX", "ExtractTaxIntoVATTable", false) )
            {
                //If ICMS was booked separately we have to reset the values
                ICMS = 0;
                PST = 0;
                HST = 0;
            }

            // Short pay keeps only the net part, e.g. Total 119 and Tax 19 give Total 100 and Tax
            // 0.
            if ( ShortPay )
            {
                //If Shortpay amounts only refer to departments managed by the current entry point - this applies to AP invoice only
                Total -= Tax; 
                Tax = 0; 

                PST = ICMS = HST = 0; //Not available for shortpay
            }
        }

        private double SumNet()
        {
            double netSum = 0;
            if ( Settings.GetBooleanSetting("TAX", "ExtractTaxIntoVATTable", false) )
            {
                //In this case we take the taxable amounts from the VAT table, because those are more reliable
                var vatTable = VATTable;
                // Taxable amounts are summed across VAT table rows, each converted with the
                // document's amount settings.
                for ( int i = 0; i < vatTable.RowCount; i++ )
                {
                    netSum += AmountUtils.Convert(vatTable.GetTaxableAmount(i), Workdoc.Id);  
                }
            }
            else
            {
                netSum = GetFieldValueAsAmount("AmountSubtotal");
            }
            return netSum;
        }

        
        private string ResolvePORSubscriberNo()
        {
            string porSubNo = this.GetFieldValue("PORSubscriberNo");

            var ruleId = this.InvalidReason == null ? null : this.InvalidReason.RuleID;
            // The vendor address PO subscriber number overrides the field, except when the invalid
            // reason rule is one of the two listed rule IDs.
            if ( ruleId != "SETAMOUNTSTOVALID" && ruleId != "SETVENDORANDPOTOVALID" && !string.IsNullOrEmpty(this.VendorKey) )
            {
                VendorAddress va = VendorAddressField.GetAddress(this.VendorKey);
                if ( va != null && !string.IsNullOrEmpty(va.PORSubNo) )
                {
                    porSubNo = va.PORSubNo;
                }
            }
            return porSubNo;
        }

        public VendorAddress VendorAddress
        {
            get
            {
                if ( vendorAddress == null && VendorKey != null && VendorAddressField != null )
                {
                    vendorAddress = VendorAddressField.GetAddress(VendorKey);
                }
                return vendorAddress;
            }
        }
        #endregion

        public string PostInvoiceIndicator
        {
            get
            {
                string docType = GetFieldValue("DocumentType");
                // Only the exact, case-sensitive value INVOICE yields "X".
                return docType == null || docType != "INVOICE" ? string.Empty : "X";
            }
        }



        /// <summary>
        /// Check if a certain export should be performed with this instance.
        /// Returns false by default if that export was previously performed. Pass in true to <code>ctx.ProjectData.IsVerifier</code> to change this behaviour.
        /// </summary>
        /// <param name="exportType">EOC, NAV, Archive, ...</param>
        /// <returns>Returns true if export should be performed, false otherwise</returns>
        public bool CheckExport(string exportType)
        {
            // Verifier runs and the RedoAllExports setting bypass the status check, so exports can
            // repeat.
            if ( ctx.ProjectData.IsVerifier || Settings.GetBooleanSetting("EXP", "RedoAllExports", false) )
                return true;

            string val = Workdoc.GetStorageFieldValue("tmpExportStatus");
            // Status is a plain concatenation checked with Contains, so a type name that is part
            // of another type or of a concatenation also counts as done.
            if ( val != null && val.Contains(exportType) )
                return false;
            else
                return true;
        }

        /// <summary>
        /// Updates the <code>"tmpExportStatus"</code> storage field.
        /// This is mainly used by <code>ExportDocument.CheckExport</code>
        /// <param name="exportType">EOC, NAV, Archive, ...</param>
        /// </summary>
        public virtual void UpdateExportStatus(string exportType)
        {
            var val = Workdoc.GetStorageFieldValue("tmpExportStatus");
            // Types are appended without a separator, and a repeated call appends the same type
            // again.
            val = val != null ? val + exportType : exportType;
            Workdoc.SetStorageFieldValue("tmpExportStatus", val);
        }

        public void UpdateLineDataForExport()
        {
            var tolerance = this.Tolerance;
            bool doLinePairing = Settings.GetBooleanSetting("LPR", "DoLinePairing", false); 
            bool convertLineItems = false;

            //Inits for line pairing
            LinePairing lpInstance = new LinePairing(ctx);
            LPEnv.LinePairingEnv env = lpInstance.Env;
            string companyCode = GetFieldValue("CompanyCode");
            CompanyData companyData = null;
            try
            {
                companyData = ctx.CompanyDataLookup.GetCompanyData(companyCode);
            }
            catch { }

            //Insert line items from entry
            var lt = this.FieldExists("LineItems") ? this.GetField("LineItems").Table : null;
            var ltNew = ConvertLineItems(lt);
            ICAL.Invoices.LinePairing.LinePairingJob job;

            //Prepare line pairing job
            if ( this.PO == null )
                job = new LinePairingJob(new LPDocument(this), ltNew);
            else
                job = new LinePairingJob(new LPDocument(this), ltNew, this.PO.POLines);

            job.CompanyData = companyData;

            // job.CompanyData is null when the company lookup threw or found nothing, and the
            // country is then passed as null.
            var itemOne = ctx.TaxInfoLookup.GetTaxTable(job.CompanyData != null ? job.CompanyData.Country : null, this.Workdoc, Settings.ClientData);
            job.TaxInfo = itemOne != null ? itemOne.ToArray() : null;

            if ( PO != null )
                job.OrderVendor = PO.OrderVendor;
            job.VendorAddressLookup = new LPVendorAddressLookup( this.VendorAddressField);
            job.MiscAccountsData = ctx.MiscAccountDataLookup.GetMiscAccData();

            LinePairingCtx lp_ctx = new LinePairingCtx(env, job);
            LineData ld;

            //Number of absolutely matched lines
            int linesAbsolutelyMatched = 0;
            if ( LinePairingResult != null )
            {
                foreach ( var line in LinePairingResult.LineData )
                {
                    if ( line.PairingResultType == "A" )
                        linesAbsolutelyMatched++;
                }
            }

            //Only run if there are no lines yet or all existing lines are absolutely matched
            if ( LinePairingResult == null )
                LineData = new List<LineData>();
            // Lines are rebuilt only when none exist or every existing line is absolutely matched
            // ("A"). Any other pairing result keeps LineData as it is.
            if ( LineData.Count == 0 || linesAbsolutelyMatched == LineData.Count )
            {
                if ( !Flags.Service && !Flags.ThirdPartyFreight && !Flags.MIRA )
                {
                    convertLineItems = true;

                    //Parse tolines
                    int numberOfValidLines = 0;
                    if ( lt != null )
                    {
                        for ( int i = 0; i < lt.RowCount; i++ )
                        {
                            float fTmp;
                            if ( TryParse(GetCellTextOrNull(lt, LineItemColumnNames.Total, i), out fTmp) && fTmp != 0 )
                            {
                                if ( GetCellTextOrNull(lt, LineItemColumnNames.Category, i) != null )
                                    ++numberOfValidLines;
                              
                            }
                        }

                        for ( int r = 0; r < lt.RowCount; r++ )
                        {
                            // Without line pairing every row is taken; with it, rows whose Total
                            // parses to 0 (or is missing) are skipped.
                            if ( !doLinePairing || (doLinePairing && ParseValue(GetCellTextOrNull(lt, LineItemColumnNames.Total, r)) != 0 || !doLinePairing) )
                            {
                                ld = new LineData();
                                // Item numbers are 1-based and continue from whatever LineData
                                // already holds, so they stay consecutive after absolutely matched
                                // lines.
                                ld.InvoiceDocItem = LineData.Count + 1;

                                //Get quantity and description
                                ld.Quantity = ParseValue(GetCellTextOrNull(lt, LineItemColumnNames.Quantity, r));
                                ld.Description = GetCellTextOrNull(lt, LineItemColumnNames.Description, r);
                                ld.UnitPrice = lp_ctx.ProcessedDocument.GetUnitPrice(r);
                                ld.POUnit = GetCellTextOrNull(lt, LineItemColumnNames.UOM, r);
                                ld.MaterialNo = GetCellTextOrNull(lt, LineItemColumnNames.MaterialNo, r);
                                // Keeps the 1-based source row number, which differs from
                                // InvoiceDocItem once zero rows are skipped.
                                ld.DistillerLine = (r + 1).ToString();

                                string taxRate = GetCellTextOrNull(lt, LineItemColumnNames.VATRate, r);
                                if ( StringUtils.IsNumeric(taxRate) )
                                {
                                    ld.TaxRate = taxRate;
                                }

                                string category = GetCellTextOrNull(lt, LineItemColumnNames.Category, r);
                                if ( !string.IsNullOrEmpty(category) )
                                {
                                    ld.MiscCharge = "X";
                                    ld.Category = category;

                                    MiscChargesCategory type = string.IsNullOrEmpty(category) 
                                        ? null
                                        : ctx.MiscChargesCategoryLookup.GetMiscChargesCategories().Find(c => c.Code == category);
                                    if ( type != null )
                                        ld.LineType = type.LineType;
                                }

                                float amount = ParseValue(GetCellTextOrNull(lt, LineItemColumnNames.Total, r));
                                // ICMS is taken out of the line amount so the line is net of it.
                                // With one valid line the whole header ICMS is subtracted;
                                // otherwise the row's own VAT amount is used, and failing that the
                                // amount is backed out of the rate.
                                if ( ICMS > 0 )
                                {
                                    if ( numberOfValidLines == 1 )
                                        amount -= (float)ICMS;
                                    else
                                    {
                                        float val = (float)AmountUtils.Parse(GetCellTextOrNull(lt, LineItemColumnNames.VATAmount, r), Workdoc.Id).ValueOrZero;
                                        if ( val != 0 )
                                            amount -= val;
                                        else
                                        {
                                            // Backs the tax out of a gross amount, e.g. 110 at
                                            // rate 10 gives factor 1.1, so amount becomes 100. A
                                            // rate of -100 gives factor 0 and the subtraction is
                                            // skipped.
                                            float taxRateFactored = 1 + ParseValue(GetCellTextOrNull(lt, LineItemColumnNames.VATRate, r)) / 100;
                                            if ( taxRateFactored != 0 )
                                                amount -= amount - amount / taxRateFactored;
                                        }
                                    }
                                    // Unit price is recomputed from the reduced amount; a quantity
                                    // of 0 takes the amount itself.
                                    ld.UnitPrice = ld.Quantity != 1 && ld.Quantity != 0 ? amount / ld.Quantity : amount;
                                }

                                ld.Item_Amount = amount;
                                ld.PairingResultType = "U";
                                LineData.Add(ld);
                            }
                        }
                    }
                }
                else
                {
                    //For service, third party freight and MIRA documents, put the amounts onto one line.
                    //Subtract tax from total amount as ICAL calculates that later on automatically
                    float amount = (float)(this.Total - this.Tax);
                    ld = new LineData();
                    ld.InvoiceDocItem = 1;
                    ld.Quantity = 1;
                    ld.Item_Amount = amount;
                    if ( Flags.Service )
                        ld.Description = "SERVICE";
                    else if ( Flags.ThirdPartyFreight)
                        ld.Description = "THIRD PARTY FREIGHT";
                    else if ( Flags.MIRA )
                        ld.Description = "MIRA";
                 

                    ld.UnitPrice = amount;
                    ld.PairingResultType = "U";
                    LineData.Add(ld);
                }

                if ( doLinePairing )
                {
                    //Insert misc charges as line items
                    if ( GetFieldValue("InvoiceType") == "NON-PO" || convertLineItems || (Flags.Service && ctx.Settings.GetBooleanSetting("MSC", "HandleMiscChargesForServices", false)
                                || (Flags.MIRA && ctx.Settings.GetBooleanSetting("MSC", "ExcludeFreightFromMIRAProcess", false))) )
                    {
                        //for non-PO Invoices line pairing was not yet performed (because we don't know if lines were really modified), so
                        //we have to perform this here.

                        if ( Flags.Service || Flags.MIRA )
                        //* Remove Misc Charges from Line (Service, MIRA process) - Miscellaneous Charges are booked in the misc charge repository instead
                        {
                            // Header misc charges are taken out of the single line only; with
                            // several lines the amounts stay as extracted.
                            if ( LineData.Count == 1 )
                            {
                                double miscCharges = SumMiscHeaderCharges;
                                LineData[0].Item_Amount -= (float)miscCharges;
                                LineData[0].UnitPrice = LineData[0].Item_Amount;
                            }
                        }

                        // Marks the document so misc charges are known to have been turned into
                        // lines or bookings here.
                        Workdoc.SetStorageFieldValue("MiscChargesProcessed", "X");

                        foreach ( var misc in lp_ctx.ProcessedDocument.MiscCharges )
                        {
                            float amount = misc.Amount;
                            string catCode = misc.Code;

                            // A category already on a line (from the Category column) is not
                            // booked a second time.
                            if ( !LineData.Any(l => l.Category == catCode) )
                            {
                                env.Log("");
                                env.Log("Evaluating misc charge category " + catCode + ":" + misc.Amount + "...");

                                MiscChargesCategory type = ctx.MiscChargesCategoryLookup.GetMiscChargesCategories().Find(c => c.Code == catCode);
                                if ( type != null && !string.IsNullOrEmpty(type.LineType) )
                                {
                                    //LineType determined
                                    env.Log("Processing as line type " + type.LineType);

                                    ld = new LineData();
                                    ld.InvoiceDocItem = LineData.Count + 1;
                                    ld.Quantity = 1;
                                    ld.Item_Amount = amount;
                                    ld.Description = type.Type;
                                    ld.Category = type.Code;
                                    ld.UnitPrice = amount;
                                    ld.LineType = type.LineType;
                                    ld.MiscCharge = "X";
                                    ld.PairingResultType = "P";	
                                    LineData.Add(ld);
                                }
                                else if ( type != null && (type.AlwaysBookToUnplanned || (Flags.FI && type.BookToUnplannedIfNoPlanned)) )
                                {
                                    //Unplanned delivery cost configured in settings
                                    env.Log("Processing as unplanned");
                                    UnplannedDeliveryCost += amount;
                                }
                                else if ( type != null &&
                                    (type.AlwaysBookToGLAccount && (!type.AlwaysBookToPlanned || Flags.FI) || Flags.FI && type.BookToGLAccountIfNoPlanned ))
                                {
                                    //GL booking configured in settings
                                    env.Log("Creating GL entry...");
                                    // Book to G/L account
                                    MiscChargeHandler mcHandler = new MiscChargeHandler(env);
                                    mcHandler.BookToGL(
                                        lp_ctx,
                                        lp_ctx.ProcessedDocument.Document.DocumentType,
                                        lp_ctx.ProcessedDocument.Document.CompanyCode,
                                        type.Code, amount, type
                                        );
                                }
                                else
                                {
                                    if ( type != null && type.AlwaysBookToPlanned && GetFieldValue("InvoiceType") == "PO" )
                                    {
                                        //Transfer to planned is always triggered at this point, as line pairing has already
                                        //run in this method.
                                        env.Log("Cannot post to conditions as line pairing was not successful");
                                    }
                                    else
                                    {
                                        env.Log("No action configured");
                                    }

                                    //Eventually insert as unpaired line, if not yet inserted
                                    MiscChargeHandler mcHandler2 = new MiscChargeHandler(env);
                                    string typeText = type == null ? string.Empty : type.Type;
                                    // Charges that no rule handled are still kept as unpaired
                                    // lines so the amount is not lost; an unknown category gets an
                                    // empty type text.
                                    mcHandler2.InsertUnpairedMiscCharge(LineData, amount, typeText, catCode);
                                }
                            }
                        }
                        // Existing GL data takes precedence; pairing GL data is used only when
                        // none is present.
                        if ( (GLData == null || GLData.Count == 0) && lp_ctx.Result.GLData.Count > 0 )
                        {
                            //Eventually insert GLData from Line Pairing
                            GLData = lp_ctx.Result.GLData;
                        }
                    }
                }
            }

            //Calculate line tax rates

            //Locate appropriate tax rate
            float taxPercentage = 0;
            List<TaxInfo> companyCodeTaxInfo = null;
            // A global rate is derived only when the total exceeds the tax, which keeps the
            // divisor below positive.
            if ( Total > Tax )
            {
                companyCode = GetFieldValue("CompanyCode");
                if ( !string.IsNullOrEmpty(companyCode) )
                {
                    CompanyData cd = default(CompanyData);
                    try
                    {
                        // This compares a company code with a country, so job.CompanyData is only
                        // reused when the two strings happen to be equal.
                        cd = companyCode == job.CompanyData.Country ? job.CompanyData : ctx.CompanyDataLookup.GetCompanyData(companyCode);
                    }
                    catch { }

                    string country = cd != null ? cd.Country : null;
                    companyCodeTaxInfo = this.ctx.TaxInfoLookup.GetTaxTable(country, Workdoc, Settings.ClientData);
                }

                if ( companyCodeTaxInfo != null && companyCodeTaxInfo.Count > 0 )
                {
                    // Effective rate from header amounts, e.g. Total 119 and Tax 19 give 19 / 100
                    // * 100 = 19. It is snapped to the nearest table rate within tolerance, or set
                    // to 0 if none matches.
                    taxPercentage = (float)(this.Tax / (this.Total - this.Tax)) * 100;
                    bool taxRateFound = false;
                    foreach ( var ti in companyCodeTaxInfo )
                    {
                        if ( Math.Abs(taxPercentage - ti.Percentage) <= tolerance.TaxTolerance )
                        {
                            taxPercentage = ti.Percentage;
                            taxRateFound = true;
                            break;
                        }
                    }
                    if ( !taxRateFound )
                    {
                        taxPercentage = 0;
                    }
                }
            }

            float tmp = 0;
            foreach ( LineData l in LineData )
            {
                tmp = 0;
                // The order matters: an unparseable rate becomes "0"; otherwise a found global
                // rate overrides every line. Without one, rates outside 0..100 or not in the tax
                // table are cleared.
                if ( !TryParse(l.TaxRate, out tmp) ) //If it's not a valid number, use 0, or else zero filtering might be buggy
                    l.TaxRate = "0";
                else if ( taxPercentage > 0 ) //If invoice percentage found and configured use the global value instead of the value from the VAT table, 
                    l.TaxRate = taxPercentage.ToString().Replace(",", ".");
                else if ( !StringUtils.IsNumeric(l.TaxRate) )
                    l.TaxRate = string.Empty;
                else if ( tmp > 100 || tmp < 0 )
                    l.TaxRate = string.Empty;
                else if ( companyCodeTaxInfo != null && companyCodeTaxInfo.Count > 0 )
                {
                    bool taxRateFound = false;
                    foreach ( var ti in companyCodeTaxInfo )
                    {
                        if ( Math.Abs(tmp - ti.Percentage) <= tolerance.TaxTolerance )
                        {
                            taxRateFound = true;
                            break;
                        }
                    }

                    if ( !taxRateFound )
                        l.TaxRate = String.Empty;
                }
            }
        }       

        private ICAL.Invoices.LinePairing.Data.LineItemsTable ConvertLineItems(ITable fieldTable)
        {
            ICAL.Invoices.LinePairing.Data.LineItemsTable ret = new ICAL.Invoices.LinePairing.Data.LineItemsTable();

            if ( fieldTable == null )
                return ret;

            for ( int r = 0; r < fieldTable.RowCount; r++ )
            {
                ICAL.Invoices.LinePairing.Data.LineItemsTableRow row = new ICAL.Invoices.LinePairing.Data.LineItemsTableRow();
                // Location is read once per row; the first call only supplies the page index.
                row.PageNo = fieldTable.GetRowLocation(r).PageIndex;
                var b = fieldTable.GetRowLocation(r);
                row.Location = new ICAL.Invoices.LinePairing.Data.Location(b.Top, b.Left, b.Bottom, b.Right);

                float tmp;
                for ( int i = 0; i < fieldTable.ColumnCount; i++ )
                {
                    // Only columns present in the table are read, and numeric cells that fail to
                    // parse leave the row default.
                    if ( fieldTable.GetColumnName(i) == LineItemColumnNames.Category )
                        row.Category = fieldTable.GetCellText(LineItemColumnNames.Category, r);
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.Description )
                        row.Description = fieldTable.GetCellText(LineItemColumnNames.Description, r);
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.Discount )
                    {
                        string sDiscount = fieldTable.GetCellText(LineItemColumnNames.Discount, r);
                        if ( sDiscount != null && TryParse(sDiscount.Replace("%", ""), out tmp) )
                            row.Discount = tmp;
                    }
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.Line )
                        row.Line = fieldTable.GetCellText(LineItemColumnNames.Line, r);
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.MaterialNo )
                        row.MaterialNo = fieldTable.GetCellText(LineItemColumnNames.MaterialNo, r);
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.PO )
                        row.PO = fieldTable.GetCellText(LineItemColumnNames.PO, r);
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.PriceUnit && TryParse(fieldTable.GetCellText(LineItemColumnNames.PriceUnit, r), out tmp) )
                        row.PriceUnit = tmp;
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.Quantity && TryParse(fieldTable.GetCellText(LineItemColumnNames.Quantity, r), out tmp) )
                        row.Quantity = tmp;
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.Total && TryParse(fieldTable.GetCellText(LineItemColumnNames.Total, r), out tmp) )
                        row.Total = tmp;
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.UOM )
                        row.UnitOfMeasurement = fieldTable.GetCellText(LineItemColumnNames.UOM, r);
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.UnitPrice && TryParse(fieldTable.GetCellText(LineItemColumnNames.UnitPrice, r), out tmp) )
                        row.UnitPrice = tmp;
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.VATAmount && TryParse(fieldTable.GetCellText(LineItemColumnNames.VATAmount, r), out tmp) )
                        row.VATAmount = tmp;
                    else if ( fieldTable.GetColumnName(i) == LineItemColumnNames.VATRate )
                    {
                        string sVATRate = fieldTable.GetCellText(LineItemColumnNames.VATRate, r);
                        if ( sVATRate != null && TryParse(sVATRate.Replace("%", ""), out tmp) )
                            row.VATRate = tmp;
                    }
                }

                ret.Rows.Add(row);
            }
            return ret;
        }

        private static bool TryParse(string str, out float value)
        {
            // Invariant culture with NumberStyles.Any: a dot is the decimal separator and a comma
            // is read as a thousands separator.
            return float.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        private float ParseValue(string text)
        {
            float value = 0;
            if ( string.IsNullOrEmpty(text) )
                return value;

            // Parse failures return 0, so unreadable amounts count as zero.
            if ( TryParse(text, out value) )
                return value;
            return 0;
        }

        /// <summary>
        /// Tries to fetch the text of a cell, and returns null if the column name is not part of the table.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="col">Name of the column to fetch</param>
        /// <param name="row">Row of the column to fetch</param>
        /// <returns></returns>
        private string GetCellTextOrNull(ITable table, string col, int row)
        {
            try
            {
                return table.GetCellText(col, row);
            }
            catch ( Exception ) { return null; }
        }

        public void UpdateTaxDataForExport()
        {
            // Existing tax data is kept; the VAT table is parsed only when there is none.
            if ( TaxData == null || TaxData.Count == 0 )
            {
                if ( ctx.Settings.GetBooleanSetting("TAX", "ExtractTaxIntoVATTable", false) 
                    && !ctx.Settings.GetBooleanSetting("SAP", "CreateSAPDocuments", false) ) //SAP Portal doesnt need to have the VAT tax at all
                {
                    //Parse tax lines
                    var vt = this.VATTable;
                    this.TaxData = new List<TaxData>();
                    for ( int i = 0; i < vt.RowCount; i++ )
                    {
                        if ( !string.IsNullOrEmpty(vt.GetTaxableAmount(i)) )
                        {
                            float fTax = ParseValue(vt.GetTaxableAmount(i));
                            // Rows with zero or unparseable taxable amounts are skipped;
                            // ExtractLine keeps the 1-based VAT table row.
                            if ( fTax != 0 )
                            {
                                TaxData l = new TaxData();
                                l.TaxBase = fTax;
                                l.TaxRate = ParseValue(vt.GetTaxRate(i));
                                l.TaxAmount = ParseValue(vt.GetTaxAmount(i));
                                l.ExtractLine = i + 1;
                                TaxData.Add(l);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the exchange rate of this document and returns it; returns null if usable values are not available.
        /// </summary>
        /// <returns></returns>
        private double? CalculateExhangeRate()
        {
            double? rate = new double?();
            // Without both the ExchangeRate and the LocalVATAmount field, the result is null and no
            // ratio is computed.
            if ( !this.FieldExists("ExchangeRate") && !this.FieldExists("LocalVATAmount") )
            {
                return rate;
            }

            if ( this.GetFieldValue("ExchangeRate") != null && StringUtils.ToDouble(this.GetFieldValue("ExchangeRate")) > 0 )
            {
                rate = StringUtils.ToDouble(this.GetFieldValue("ExchangeRate"));
            }
            else if ( this.GetFieldValue("LocalVATAmount") != null && Math.Abs(StringUtils.ToDouble(this.GetFieldValue("LocalVATAmount"))) > 0
                && this.GetFieldValue("AmountTax") != null && Math.Abs(StringUtils.ToDouble(this.GetFieldValue("AmountTax"))) > 0 )
            {
                // Derives the rate from tax in both currencies, e.g. local VAT 50 over document
                // tax 10 gives 5. Signs are ignored.
                rate = Math.Abs(StringUtils.ToDouble(this.GetFieldValue("LocalVATAmount")))
                        / Math.Abs(StringUtils.ToDouble(this.GetFieldValue("AmountTax")));
            }

            return rate;
        }


    }
}
