/*
 * Sends an invoice document to SAP by filling the header, tax, withholding tax, item, G/L and
 * accounting tables of a configured RFC function and invoking it inside one stateful RFC session.
 * Execute checks that export is enabled for the document, and Export decides whether to post or
 * only park it from the document's errors and line pairing. Export then calls CreateSAPDocument,
 * which calls itself again with weaker options when SAP returns no document number. On success
 * Export commits the work and stores the SAP number; on failure it rolls back and either hands the
 * document to a failure user exit or copies the error into ExportError. The withholding tax list
 * and the collected SAP RETURN messages live in fields, so the retries within one export share
 * them.
 */
namespace ICAL.Invoices.SAP
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using ICAL.Framework.SAP;
    using ICAL.Framework.Util;
    using ICAL.Invoices.Data;
    using ICAL.Invoices.Export;
    using ICAL.Invoices.LinePairing;
    using ICAL.Invoices.Util;
    using global::SAP.Middleware.Connector;

    /// <summary>
    /// Registers under the export key "%SAP", which Execute and Export also use to check and update
    /// the document's export state.
    /// </summary>
    public class SAPDocumentExporter : DocumentExporter
    {
        /// <summary>
        /// Used only by the constructor to obtain the connection.
        /// </summary>
        private SAPConnectionFactory sapFactory;
        /// <summary>
        /// A single connection obtained at construction and shared by every export through this
        /// instance; its SAPDestination scopes the session context, the function invocation, the
        /// commit and the rollback.
        /// </summary>
        private ISAPConnection sapConn;
        /// <summary>
        /// Null means "not read yet" for the current document; Export resets it, and the first
        /// CreateSAPDocument call with completeTax fills it, so retries reuse the same entries
        /// together with the base and amount computed for them.
        /// </summary>
        private List<WithholdingTax> whTax;
        /// <summary>
        /// Starts empty and is replaced only when an invocation returns no document number; the
        /// retry and failure user exits receive it as an array.
        /// </summary>
        private List<SAPReturn> sapReturn = new List<SAPReturn>();
        /// <summary>
        /// Supplies the numbered error texts 199 and 31 that Export writes into doc.Error.
        /// </summary>
        private TextMessageLookup errorMessageLookup;

        public SAPDocumentExporter(ProjectContext ctx, SAPConnectionFactory sap)
            : base(ctx, "%SAP")
        {
            // The lookup is built from the project's settings and data under the "ERR" group.
            this.errorMessageLookup = new TextMessageLookup(ctx.Settings, "ERR", ctx.ProjectData, true);
            this.sapFactory = sap;
            // The connection is fetched once here and kept for the instance's lifetime rather than
            // per document.
            this.sapConn = this.sapFactory.GetSAPConnection();
        }

        public override bool Enabled
        {
            // Both settings must be true, and both default to false, so an unconfigured project
            // exports nothing to SAP.
            get { return this.Settings.GetBooleanSetting("SAP", "CREATESAPDOCUMENTS", false) && this.Settings.GetBooleanSetting("SAP", "ConnectToSAP", false); }
        }

        /// <summary>
        /// Runs only when SAP export is enabled and the document passes CheckExport("%SAP");
        /// afterwards a non-empty ExportError is turned into an ExportException. An error held only
        /// in doc.Error does not raise.
        /// </summary>
        public override void Execute(ExportDocument doc, string path)
        {
            if (this.Enabled && doc.CheckExport("%SAP"))
            {
                this.Export(doc, path);
                if (!string.IsNullOrEmpty(doc.ExportError))
                {
                    throw new ExportException(doc.ExportError);
                }
            }
        }

        public override void Export(ExportDocument doc, string path)
        {
            // Clears any withholding data left by the previous document, so it is read again for
            // this one while retries inside this export reuse it.
            this.whTax = null;

            // checking error texts for export to SAP...
            if ((doc.InvalidReason != null) && 
                (doc.InvalidReason.RuleID == "SETPOTOVALID" 
                || doc.InvalidReason.RuleID == "SETAMOUNTSTOVALID" 
                || doc.InvalidReason.RuleID == "SETVENDORTOVALID" 
                || doc.InvalidReason.RuleID == "NONVATCOMPLIANT"
                || doc.InvalidReason.RuleID == "SETVENDORANDPOTOVALID"))
            {
                // For these five rule IDs the verifier's display text becomes the error, which
                // stops posting below and is sent to SAP as ITEM_TEXT.
                doc.Error = doc.InvalidReason.VerifierDisplay; // text is visible within fields SGTXT of document in SAP (or on Failed Documents tab)
            }

            // Only fills an empty error, so a verifier reason set above takes precedence over the
            // unreleased-PO text.
            if (string.IsNullOrEmpty(doc.Error) && doc.Flags.PONotReleased)
            {
                doc.Error = this.errorMessageLookup.GetText(199);
            }

            // A failed line pairing result adds text 31 only when no earlier error exists; a null
            // pairing result sets no text here but still prevents posting below.
            if (((doc.LinePairingResult != null) && (doc.LinePairingResult.ErrorCode != ErrorCode.Successful))
                && string.IsNullOrEmpty(doc.Error))
            {
                doc.Error = this.errorMessageLookup.GetText(31);
            }

            // Posting needs all three conditions: AlwaysParkInvoice off, no error, and a
            // successful pairing result. For example, a successfully paired document whose PO is
            // not released has Error set from text 199, so post is false and the document can only
            // be parked.
            var post = !this.ctx.Settings.GetBooleanSetting("SAP", "AlwaysParkInvoice", false) &&
                string.IsNullOrEmpty(doc.Error) && 
                ((doc.LinePairingResult != null) && (doc.LinePairingResult.ErrorCode == ErrorCode.Successful));

            try
            {
                // Begins a stateful RFC context so that the BAPI call and the later CommitWork or
                // RollbackWork run in the same SAP session; the finally block always ends it.
                RfcSessionManager.BeginContext(sapConn.SAPDestination);

                string docNumber = null;
                // No SAP document is attempted for SETVENDORANDPOTOVALID, or for SETVENDORTOVALID
                // when there is no PO order vendor. In those cases docNumber stays null and the
                // failure branch runs.
                if (((doc as InvoiceDocument).InvalidReason == null) ||
                    (((doc as InvoiceDocument).InvalidReason.RuleID != "SETVENDORTOVALID" || (doc.PO != null && !string.IsNullOrEmpty(doc.PO.OrderVendor))) &&
                    (doc as InvoiceDocument).InvalidReason.RuleID != "SETVENDORANDPOTOVALID"))
                {
                    docNumber = this.CreateSAPDocument(doc, post, true, true);
                }

                if (!string.IsNullOrEmpty(docNumber))
                {
                    // A returned number counts as success, so the error text is cleared even if it
                    // was already sent to SAP as ITEM_TEXT of a parked document.
                    doc.DocKey = docNumber;
                    doc.Error = null;

                    try
                    {
                        // The BAPI's changes are committed in the open session; if ExportError is
                        // set afterwards, the number is neither stored in ERPDOCNO nor is the
                        // export status updated.
                        this.sapConn.CommitWork();
                        if (!string.IsNullOrEmpty(doc.ExportError))
                        {
                            return;
                        }
                        
                        doc.Workdoc.SetStorageFieldValue("ERPDOCNO", docNumber);
                        doc.UpdateExportStatus("%SAP");
                    }
                    catch (SAPConfigurationParameterMissingException)
                    {
                        // A commit failure leaves its text in doc.Error only; this branch does not
                        // set ExportError, and DocKey keeps the number assigned above.
                        doc.Error = this.GetErrorMessage(MessageNumbers.CONNECTION_ERROR);
                    }
                    catch (RfcBaseException ex)
                    {
                        doc.Error = ex.Message;
                    }
                }
                else
                {
                    // On failure with ActivateSAPFailureUserExit on, the pending work is rolled
                    // back before the exit runs, so the exit starts from a clean session.
                    if (this.Settings.GetBooleanSetting("SAP", "ActivateSAPFailureUserExit", false))
                    {
                        if (this.sapConn != null)
                        {
                            this.sapConn.RollbackWork();
                        }

                        // Null line or tax lists are passed as empty arrays. The exit may hand
                        // back a document number through the ref argument, and receives the RETURN
                        // rows of the last failed call.
                        this.ctx.UserExits.SAPPostingFailure?.Invoke(doc.Workdoc, doc.LineData != null ? doc.LineData.ToArray() : new ILineData[0], doc.TaxData != null ? doc.TaxData.ToArray() : new ITaxData[0], ref docNumber, doc.VendorAddress, doc.LinesRequired, this.sapReturn.ToArray());                        
                        
                        if (!string.IsNullOrEmpty(doc.ExportError))
                        {
                            return;
                        }

                        // A number supplied by the exit is committed and stored just like one
                        // returned by CreateSAPDocument.
                        if (!string.IsNullOrEmpty(docNumber))
                        {
                            if (this.sapConn != null)
                            {
                                this.sapConn.CommitWork();
                            }

                            if (!string.IsNullOrEmpty(doc.ExportError))
                            {
                                return;
                            }

                            doc.Workdoc.SetStorageFieldValue("ERPDOCNO", docNumber);
                            doc.DocKey = docNumber;
                        }

                        // The export status is updated even when the exit supplied no number, as
                        // long as ExportError is still empty.
                        doc.UpdateExportStatus("%SAP");
                    }
                    else
                    {
                        // Without the failure exit, the work is rolled back and doc.Error is
                        // promoted to ExportError unless one is already set, which makes Execute
                        // throw.
                        if (this.sapConn != null)
                        {
                            this.sapConn.RollbackWork();
                        }

                        if (string.IsNullOrEmpty(doc.ExportError))
                        {
                            doc.ExportError = doc.Error;
                        }
                    }
                }
            }
            finally
            {
                // Runs even when an exception escapes, so the stateful context opened above is
                // always released.
                RfcSessionManager.EndContext(this.sapConn.SAPDestination);
            }
        }

        /// <summary>
        /// Builds and invokes the post or park function and returns the SAP number, or null. post
        /// chooses the posting or parking function, lines controls the
        /// ITEMDATA/GLACCOUNTDATA/ACCOUNTINGDATA tables, and completeTax controls the tax and
        /// withholding tables. When SAP returns no number, it calls itself with fewer options. With
        /// ParkWithLines on, a failed post goes through (false,true,true), then (false,true,false),
        /// then (false,false,false), and then stops with null. With ParkWithLines off, a failed
        /// post goes to (false,false,true), which matches no retry branch. Every parking attempt
        /// returns null at once unless ParkInvoice is on.
        /// </summary>
        private string CreateSAPDocument(ExportDocument doc, bool post, bool lines, bool completeTax)
        {
            string docNumber = null;
            var posted = false;

            // default status
            doc.Workdoc.SetStorageFieldValue("tmpERPDocStatus", null);
            
            // Set up Withholding Tax
            if (completeTax && this.whTax == null)
            {
                // Withholding data is read when the document has a positive withholding amount or
                // AlwaysSendWithholdingTax is on. No matching entry with a positive amount gives
                // error 58, and more than one gives error 59; both force parking. A single entry
                // gets split key "1".
                if (doc.WHTax > 0.0 || this.Settings.GetBooleanSetting("SAP", "AlwaysSendWithholdingTax", false))
                {
                    this.whTax = this.ReadWithholdingTaxData(doc, doc.GetFieldValue("CompanyCode"));
                    if (this.whTax.Count == 0 && doc.WHTax > 0.0)
                    {
                        doc.Error = this.GetErrorMessage(58);
                        post = false;
                    }
                    else if (this.whTax.Count > 1)
                    {
                        doc.Error = this.GetErrorMessage(59);
                        post = false;
                    }
                    else if (this.whTax.Count == 1)
                    {
                        this.whTax[0].SplitKey = "1";                    

                        // If the Tax Code is not present, don't populate the withholding tax data.
                        // The amount/base values have no meaning, alone.  Don't disturb the teams, and just create the 
                        // document without the tax data.
                        if (!string.IsNullOrEmpty(this.whTax[0].TaxCode))
                        {
                            // Only with a tax code is the entry given a base of total minus tax
                            // and an amount of doc.WHTax; for example, Total 1200 and Tax 200 give
                            // a base of 1000. Without a code, base and amount are left as they
                            // are, but the row is still sent later because the count is one.
                            this.whTax[0].TaxBase = doc.Total - doc.Tax;
                            this.whTax[0].TaxAmount = doc.WHTax;
                        }
                    }
                }
            }

            var park = this.Settings.GetBooleanSetting("SAP", "ParkInvoice", false);
            // When the document may not be posted and ParkInvoice is off, nothing is sent to SAP
            // and null is returned with whatever error is already set.
            if (!post && !park)
            {
                return docNumber;
            }

            // FI documents are parked instead of posted when AlwaysParkFI is on, even if every
            // check above allowed posting.
            if (post && doc.Flags.FI && this.Settings.GetBooleanSetting("SAP", "AlwaysParkFI", false))
            {
                post = false;
            }
            var functionName = this.Settings.GetStringSetting("SAP", post ? "InvoicePost" : "InvoicePark");
            var parkFIToFB60 = this.Settings.GetBooleanSetting("SAP", "ParkFIToFB60", false);

            // FI documents that are being parked use the FB60 function instead. When tax is
            // present, the tax data is replaced by one entry carrying only doc.Tax, and
            // CalculateTax is switched off so that entry is sent in TAXDATA, unless the settings
            // applied further down switch it back on.
            if ((!post && doc.Flags.FI) && parkFIToFB60)
            {
                functionName = this.Settings.GetStringSetting("SAP", "FB60InvoicePark");

                // overwrite tax data if necessary
                if (doc.Tax > 0)
                {
                    TaxData taxInfo = new TaxData();
                    taxInfo.TaxAmount = doc.Tax;

                    doc.TaxData = new List<TaxData>();
                    doc.TaxData.Add(taxInfo);

                    doc.CalculateTax = false;
                }
            }

            // A missing function name in the settings gives error 60 and no SAP call.
            if (string.IsNullOrEmpty(functionName))
            {
                doc.Error = this.GetErrorMessage(60);
                return docNumber;
            }

            try
            {
                string companyCode = doc.GetFieldValue("CompanyCode");

                var logSAPExport = this.Settings.GetBooleanSetting("SAP", "LogSAPExport", false);

                if (logSAPExport)
                {
                    this.Log.Info($"Initialising {functionName}...");
                }

                // The function is fetched by the configured name through the shared connection;
                // its HEADERDATA structure and tables are filled below before a single Invoke.
                IRfcFunction postFunc = this.sapConn.GetRFCFunction(functionName);

                var hd = postFunc.GetStructure("HEADERDATA");

                hd.SetValue("COMP_CODE", companyCode);
                hd.SetValue("CURRENCY", doc.GetFieldValue("Currency"));
                // INVOICE_IND is "X" only for DocumentType "INVOICE" and empty for any other
                // value.
                hd.SetValue("INVOICE_IND", this.GetPostInvoiceIndicator(doc.GetFieldValue("DocumentType")));
                hd.SetValue("DOC_TYPE", doc.SAPDocType);
                // The posting date is always today's local date as yyyyMMdd, while DOC_DATE comes
                // from the invoice date, falling back to today.
                hd.SetValue("PSTNG_DATE", this.NowFormatted());
                hd.SetValue("REF_DOC_NO", doc.GetFieldValue("InvoiceNumber"));
                hd.SetValue("PAYMT_REF", doc.GetFieldValue("PaymentReference"));
                hd.SetValue("DOC_DATE", this.GetFormattedInvoiceDate(doc));
                // Formatted with the invariant culture so the decimal separator is always a dot,
                // e.g. 1234.5, whatever the machine's locale is.
                hd.SetValue("GROSS_AMOUNT", doc.Total.ToString(CultureInfo.InvariantCulture));
                if (doc.PO == null)
                {
                    hd.SetValue("PMNTTRMS", "");
                }
                else
                {
                    hd.SetValue("PMNTTRMS", doc.PO.Zterm);
                }

                // Rounded to five decimals, e.g. 1.2345678 becomes 1.23457; 1.0 is sent when no
                // rate is known.
                hd.SetValue("EXCH_RATE", doc.ExchangeRate.HasValue ? Math.Round((double)doc.ExchangeRate, 5) : 1.0);

                // Normally the converted VendorID is sent. Under SETVENDORTOVALID, the PO's order
                // vendor is sent after adjustment, or an empty value when there is no PO.
                if ((doc as InvoiceDocument).InvalidReason == null || (doc as InvoiceDocument).InvalidReason != null && (doc as InvoiceDocument).InvalidReason.RuleID != "SETVENDORTOVALID")
                {
                    hd.SetValue("DIFF_INV", VendorUtils.ConvertVendor(doc.GetFieldValue("VendorID")));
                }
                else
                {
                    if (doc.PO == null)
                    {
                        hd.SetValue("DIFF_INV", "");
                    }
                    else
                    {
                        VendorUtils VendUtils = new VendorUtils(ctx.Settings);
                        hd.SetValue("DIFF_INV", VendUtils.AdjustVendorID(doc.PO.OrderVendor, false, false));
                    }
                }
                
                // Carries the current error text, so a parked document shows why it was not
                // posted; on retries this is the text restored after the failed attempt.
                hd.SetValue("ITEM_TEXT", doc.Error);
                hd.SetValue("PMNT_BLOCK", doc.Block);
                hd.SetValue("PARTNER_BK", doc.GetFieldValue("BankAccountCode"));

                // Both POR fields are cleared first and filled only when PORNumber and PORSubNo
                // are both non-empty; otherwise both stay empty.
                hd.SetValue("PO_SUB_NO", string.Empty);
                hd.SetValue("PO_REF_NO", string.Empty);
                if (!string.IsNullOrEmpty(doc.GetFieldValue("PORNumber")))
                {
                    var subNo = doc.PORSubNo;
                    if (!string.IsNullOrEmpty(subNo))
                    {
                        hd.SetValue("PO_SUB_NO", subNo);
                        hd.SetValue("PO_REF_NO", doc.GetFieldValue("PORNumber"));
                    }
                }

                // Unplanned delivery cost always goes with tax code "0".
                hd.SetValue("DEL_COSTS_TAXC", "0");
                hd.SetValue("DEL_COSTS", doc.UnplannedDeliveryCost);

                // The converted alternate payee is sent only when the document flags one;
                // otherwise the field is empty.
                hd.SetValue("PAYEE_PAYER", doc.HasAlternativePayee ? VendorUtils.ConvertVendor(doc.GetFieldValue("AlternatePayee")) : string.Empty);

                // Set CALCULATE_TAX_IND
                hd.SetValue("CALC_TAX_IND", string.Empty);
                if (!doc.CalculateTax)
                {
                    // When CalculateTax is false, AlwaysUseCalculateTaxFlag decides it; the value
                    // is then inverted for company codes listed in TaxFlagExceptionCompanyCodes.
                    // For example, false becomes true from the setting, then false again for a
                    // listed company. Because the result is written back to the document, each
                    // recursive attempt applies the inversion again to the value left by the
                    // previous one.
                    doc.CalculateTax = this.Settings.GetBooleanSetting("TAX", "AlwaysUseCalculateTaxFlag", false);
                }
                if (StringUtils.IsValueInList(this.Settings.GetStringSetting("TAX", "TaxFlagExceptionCompanyCodes"), companyCode))
                {
                    doc.CalculateTax = !doc.CalculateTax;
                }

                // Call user exit
                var abortPosting = false;
                // The user exit sees the filled header and the function, and can change both or
                // set abortPosting; null lists are passed as empty arrays.
                this.ctx.UserExits.CreateSAPDocument?.Invoke(doc.Workdoc, doc.LineData != null ? doc.LineData.ToArray() : new ILineData[0], doc.TaxData != null ? doc.TaxData.ToArray() : new ITaxData[0], doc.GLData != null ? doc.GLData.ToArray() : new AccountingData[0], post, completeTax, hd, ref abortPosting, postFunc);

                // An aborted posting returns null without setting an error, so Export takes its
                // failure path with whatever error was already there.
                if (abortPosting)
                {
                    this.ctx.Log.Info("SAP posting aborted by user exit");
                    return docNumber;
                }
                
                
                ////////////
                // Handle Tax
                ////////////
                if (completeTax)
                {
                    // With CALC_TAX_IND "X", no TAXDATA rows are sent and SAP determines the tax
                    // itself.
                    if (doc.CalculateTax || doc.ShortPay)
                    {
                        // NOTE SAP will use Tax Code from HEADERDATA or the PO document
                        hd.SetValue("CALC_TAX_IND", "X");
                    }
                    else
                    {
                        if (doc.TaxData != null && doc.TaxData.Count > 0)
                        {
                            var i = 0;
                            foreach (TaxData taxData in doc.TaxData)
                            {
                                // Each row is appended and then addressed by the running counter,
                                // so row i is the row just appended; this relies on the table
                                // starting empty for this function.
                                postFunc.GetTable("TAXDATA").Append();
                                var td = postFunc.GetTable("TAXDATA")[i];
                                td.SetValue("TAX_CODE", taxData.TaxCode);
                                td.SetValue("TAX_AMOUNT", taxData.TaxAmount);
                                i++;
                            }
                        }
                        else
                        {
                            // Without tax entries, a single row carrying only the amount is sent,
                            // and only when the document tax is positive.
                            if (doc.Tax > 0)
                            {
                                postFunc.GetTable("TAXDATA").Append();
                                postFunc.GetTable("TAXDATA")[0].SetValue("TAX_AMOUNT", doc.Tax);
                            }
                        }
                    }

                    // SAP.Connect loop: WITHTAXDATA
                    List<WithholdingTax> whTax = this.whTax ?? new List<WithholdingTax>();
                    if (whTax.Count == 1)
                    {
                        var i = 0;
                        foreach (WithholdingTax taxLine in whTax)
                        {
                            postFunc.GetTable("WITHTAXDATA").Append();
                            var twd = postFunc.GetTable("WITHTAXDATA")[i];
                            twd.SetValue("SPLIT_KEY", taxLine.SplitKey);
                            twd.SetValue("WI_TAX_TYPE", taxLine.TaxType);
                            twd.SetValue("WI_TAX_CODE", taxLine.TaxCode);
                            twd.SetValue("WI_TAX_BASE", taxLine.TaxBase);
                            twd.SetValue("WI_TAX_AMT", taxLine.TaxAmount);
                            i++;
                        }
                    }
                }

                
                ///////////
                // Handle Lines
                ///////////

                if (lines)
                {
                    // SAP.Connect loop: ITEMDATA
                    if (doc.LineData != null && doc.LineData.Count > 0)
                    {
                        int i = 0;
                        foreach (var li in doc.LineData)
                        {
                            // Only include lines...
                            if (string.IsNullOrEmpty(li.POItem) || li.PairingResultType == "A")
                            {
                                continue;
                            }

                            postFunc.GetTable("ITEMDATA").Append();
                            var itemdata = postFunc.GetTable("ITEMDATA")[i];

                            // NOTE: standard fields used by SAP to lookup and validate against PO
                            itemdata.SetValue("PO_NUMBER", li.PONumber);
                            itemdata.SetValue("PO_ITEM", li.POItem);
                            // Item amounts are rounded to four decimals, e.g. 10.123456 becomes
                            // 10.1235.
                            itemdata.SetValue("ITEM_AMOUNT", System.Math.Round((double)li.Item_Amount, 4));
                            itemdata.SetValue("INVOICE_DOC_ITEM", li.InvoiceDocItem);

                            // NOTE: these are passed for debit/credit line only...
                            if (li.LineType != "1" && (li.LineType != "9" || !string.IsNullOrEmpty(li.SheetItem)))
                            {
                                itemdata.SetValue("PO_UNIT", li.POUnit);
                                itemdata.SetValue("PO_PR_UOM", li.PO_PR_UOM);
                                itemdata.SetValue("PO_PR_QNT", li.PO_PR_QNT);
                                itemdata.SetValue("QUANTITY", li.Quantity);
                            }

                            // NOTE: these are passed for all line
                            itemdata.SetValue("TAX_CODE", li.TaxCode);
                            itemdata.SetValue("TAXJURCODE", li.TaxJurCode);
                            itemdata.SetValue("REF_DOC", li.RefDoc);
                            itemdata.SetValue("REF_DOC_IT", li.RefDocIt);
                            itemdata.SetValue("REF_DOC_YEAR", li.RefDocYear);
                            itemdata.SetValue("SHEET_NO", li.SheetNo);
                            itemdata.SetValue("SHEET_ITEM", li.SheetItem);
                            itemdata.SetValue("COND_COUNT", li.CondCount);
                            itemdata.SetValue("COND_ST_NO", li.CondStNo);
                            itemdata.SetValue("FREIGHT_VEN", li.FreightVen);
                            itemdata.SetValue("DE_CRE_IND", li.DE_CRE_IND);

                            i++;
                        }
                    }

                    // SAP.Connect loop: GLACCOUNTDATA
                    var j = 0;
                    if (doc.GLData != null && doc.GLData.Count > 0)
                    {
                        foreach (var ai in doc.GLData)
                        {
                            postFunc.GetTable("GLACCOUNTDATA").Append();
                            var gldata = postFunc.GetTable("GLACCOUNTDATA")[j];

                            gldata.SetValue("GL_ACCOUNT", VendorUtils.ConvertVendor(ai.GLAccount));
                            gldata.SetValue("ITEM_AMOUNT", ai.ItemAmount);
                            gldata.SetValue("INVOICE_DOC_ITEM", ai.Invoice_Doc_Item);
                            gldata.SetValue("DB_CR_IND", ai.DB_CR_IND);
                            gldata.SetValue("COMP_CODE", ai.CompCode);
                            gldata.SetValue("TAX_CODE", ai.TaxCode);
                            gldata.SetValue("TAXJURCODE", ai.TaxJurCode);

                            gldata.SetValue("COSTCENTER", VendorUtils.ConvertVendor(ai.CostCenter));
                            gldata.SetValue("ORDERID", ai.OrderID);
                            gldata.SetValue("PROFIT_CTR", VendorUtils.ConvertVendor(ai.Profit_Ctr));
                            gldata.SetValue("WBS_ELEM", ai.WBSElem);
                            gldata.SetValue("NETWORK", ai.Network);
                            gldata.SetValue("ACTIVITY", ai.Activity);
                            gldata.SetValue("SD_DOC", ai.SDDoc);
                            gldata.SetValue("SDOC_ITEM", ai.SDocItem);
                            gldata.SetValue("BUS_AREA", ai.BusArea);

                            j++;
                        }
                    }

                    // SAP.Connect loop: ACCOUNTINGDATA
                    var k = 0;
                    // Accounting rows come from the pairing result's lines, not from doc.LineData,
                    // and cover every account of every line. k runs across all lines, so the rows
                    // form one continuous table.
                    if (doc.LinePairingResult != null && (doc.LinePairingResult.LineData != null && doc.LinePairingResult.LineData.Count > 0))
                    {
                        foreach (var li in doc.LinePairingResult.LineData)
                        {
                            if (li.Accounts != null)
                            {
                                foreach (var ai in li.Accounts)
                                {
                                    postFunc.GetTable("ACCOUNTINGDATA").Append();
                                    var accdata = postFunc.GetTable("ACCOUNTINGDATA")[k];

                                    accdata.SetValue("INVOICE_DOC_ITEM", ai.Invoice_Doc_Item);
                                    accdata.SetValue("TAX_CODE", ai.TaxCode);
                                    accdata.SetValue("TAXJURCODE", ai.TaxJurCode);
                                    accdata.SetValue("QUANTITY", ai.Quantity);
                                    accdata.SetValue("PO_UNIT", ai.POUnit);
                                    accdata.SetValue("ITEM_AMOUNT", ai.ItemAmount);
                                    accdata.SetValue("SERIAL_NO", ai.Serial_No);
                                    accdata.SetValue("GL_ACCOUNT", ai.GLAccount);
                                    accdata.SetValue("COSTCENTER", ai.CostCenter);
                                    accdata.SetValue("SD_DOC", ai.SDDoc);
                                    accdata.SetValue("SDOC_ITEM", ai.SDocItem);
                                    accdata.SetValue("ORDERID", ai.OrderID);
                                    accdata.SetValue("ASSET_NO", ai.AssetNo);
                                    accdata.SetValue("SUB_NUMBER", ai.SubNumber);
                                    accdata.SetValue("PROFIT_CTR", ai.Profit_Ctr);
                                    accdata.SetValue("WBS_ELEM", ai.WBSElem);
                                    accdata.SetValue("PROFIT_SEGM_NO", ai.ProfitSegmNo);
                                    accdata.SetValue("CMMT_ITEM", ai.CmmtItem);
                                    accdata.SetValue("FUNDS_CTR", ai.FundsCtr);
                                    accdata.SetValue("BUS_AREA", ai.BusArea);
                                    accdata.SetValue("COSTOBJECT", ai.CostObject);
                                    accdata.SetValue("FUNC_AREA", ai.FuncArea);
                                    accdata.SetValue("REF_DATE", ai.RefDate);
                                    accdata.SetValue("NETWORK", ai.Network);
                                    accdata.SetValue("ACTIVITY", ai.Activity);
                                    accdata.SetValue("RL_EST_KEY", ai.RLEstKey);
                                    accdata.SetValue("CO_AREA", ai.CoArea);

                                    // populate sap account assignment
                                    this.ctx.UserExits.PopulateSAPAccountAssignment?.Invoke(doc.Workdoc, ai, accdata);

                                    k++;
                                }
                            }
                        }
                    }
                }

                /////////////////
                // Post invoice
                /////////////////

                if (logSAPExport)
                {
                    // Logging happens before the call, so the exact parameters are recorded even
                    // if the invocation throws.
                    this.LogBAPIParameters(postFunc);
                }

                // Runs on the destination whose context Export opened; RfcBaseException failures
                // are caught at the end and turned into doc.Error.
                postFunc.Invoke(this.sapConn.SAPDestination);

                var invoiceNumber = postFunc.GetString("INVOICEDOCNUMBER");
                var fiscalYear = postFunc.GetString("FISCALYEAR");
                // An empty INVOICEDOCNUMBER is the only failure signal checked; the RETURN table
                // is then read for the reason.
                if (string.IsNullOrEmpty(invoiceNumber))
                {
                    // Keeps the error known before this call, such as the verifier reason, so it
                    // can be restored after SAP's message overwrites doc.Error.
                    var errorMessage = doc.Error;

                    this.sapReturn = new List<SAPReturn>();

                    foreach (var returnStructure in postFunc.GetTable("RETURN"))
                    {
                        // Each RETURN row is collected before being checked. Because the loop
                        // stops at the first error row outside the listed pairs, sapReturn holds
                        // the rows up to and including that row.
                        this.sapReturn.Add(new SAPReturn(returnStructure.GetValue("TYPE").ToString(), returnStructure.GetValue("ID").ToString(),
                            int.Parse(returnStructure.GetValue("NUMBER").ToString()), returnStructure.GetValue("MESSAGE").ToString()));

                        if (returnStructure.GetValue("TYPE").ToString() != "E")
                        {
                            continue;
                        }

                        // Only rows of type "E" set doc.Error; warning and other rows are only
                        // collected.
                        doc.Error = returnStructure.GetValue("MESSAGE").ToString();

                        if (logSAPExport)
                        {
                            this.Log.Info("Failed to " + (post ? "post" : "park") + " SAP document: " + doc.Error);
                        }

                        // Check for specific error message... if so, refer to Settings
                        var messageID = returnStructure.GetString("ID");
                        var messageNumber = returnStructure.GetString("NUMBER");

                        // For the four listed ID/number pairs the loop continues instead of
                        // breaking, and the code below marks the document DUPLICATE and returns
                        // null with no retry.
                        if (
                            !(messageID == "M8" && messageNumber == "108") &&
                            !(messageID == "M8" && messageNumber == "462") &&
                            !(messageID == "F5A" && messageNumber == "291") &&
                            !(messageID == "F5" && messageNumber == "117")
                            )
                        {
                            break;
                        }

                        // Mark duplicate.
                        doc.Workdoc.SetStorageFieldValue("tmpERPDocStatus", "DUPLICATE");
                        return docNumber;
                    }

                    // When an earlier error existed and this is not the final (false,false,false)
                    // attempt, that error replaces SAP's message in both ERPError and doc.Error.
                    // Otherwise ERPError takes the SAP message. For example, with a
                    // PO-not-released text and a failed park with lines, the next attempt again
                    // sends the PO-not-released text as ITEM_TEXT.
                    if (!string.IsNullOrEmpty(errorMessage) && (post || lines || completeTax))
                    {
                        // set error messages if required
                        ctx.GetDocumentData(doc.Workdoc).ERPError = errorMessage;
                        doc.Error = errorMessage;
                    }
                    else
                    {
                        // set error messages anyway
                        ctx.GetDocumentData(doc.Workdoc).ERPError = doc.Error;
                    }

                    // errors
                    if (post)
                    {
                        // Only after a failed post can the retry exit set posted to true, which
                        // asks for a full repost below instead of falling back to parking.
                        this.ctx.UserExits.SAPPostingRetry?.Invoke(doc.Workdoc, doc.LineData != null ? doc.LineData.ToArray() : new ILineData[0], doc.TaxData != null ? doc.TaxData.ToArray() : new ITaxData[0], ref posted, this.sapReturn.ToArray());
                    }

                    // A failed FB60 park of an FI document is final; no further attempt is made.
                    if ((doc as InvoiceDocument).Flags.FI && parkFIToFB60 && !post)
                    {
                        return docNumber;
                    }

                    // handle failure scenario
                    bool parkInvoiceWithLines = this.Settings.GetBooleanSetting("SAP", "ParkWithLines", false);
                    // The error state is cleared so the repost sends no ITEM_TEXT and can post;
                    // the repost uses full lines and tax.
                    if (posted)
                    {
                        doc.Error = null;
                        errorMessage = null;

                        ctx.GetDocumentData(doc.Workdoc).ERPError = null;
                        // repost
                        docNumber = this.CreateSAPDocument(doc, true, true, true);
                    }
                    else if (post && parkInvoiceWithLines)
                    {
                        // A failed post falls back to parking, either with lines or, when
                        // ParkWithLines is off, without lines but with tax.
                        docNumber = this.CreateSAPDocument(doc, false, true, true);
                    }
                    else if (post && !parkInvoiceWithLines)
                    {
                        docNumber = this.CreateSAPDocument(doc, false, false, true);
                    }
                    else if (lines && completeTax && !post) // park with taxes
                    {
                        // Parking is retried with lines but without tax, and then without lines or
                        // tax; each step restores the error known before the previous attempt.
                        doc.Error = errorMessage;
                        docNumber = this.CreateSAPDocument(doc, false, true, false);
                    }
                    else if (lines && !completeTax && !post) // park with lines
                    {
                        doc.Error = errorMessage;
                        docNumber = this.CreateSAPDocument(doc, false, false, false);
                    }
                }
                else
                {
                    // Generate consolidated SAP ID
                    docNumber = ((((doc as InvoiceDocument).Flags.FI) && (parkFIToFB60) && (!(post))) ? companyCode : "") + invoiceNumber + fiscalYear;

                    if (logSAPExport)
                    {
                        this.Log.Info("SAP document created: " + docNumber);
                    }

                    // If the document is not blocked, set the status here.
                    if (doc.Workdoc.GetStorageFieldValue("tmpERPDocStatus") != "BLOCKED")
                    {
                        string docStatus = null;

                        if (this.Settings.GetBooleanSetting("SAP", "BreakOutMMAndFIForReporting", false))
                        {
                            if (post)
                            {
                                docStatus = (doc.GetFieldValue("InvoiceType") == "PO") ? "POSTEDMM" : "POSTEDFI";
                            }
                            else
                            {
                                docStatus = (doc.GetFieldValue("InvoiceType") == "PO") ? "PARKEDMM" : "PARKEDFI";
                            }
                        }
                        else
                        {
                            docStatus = (post) ? "POSTED" : "PARKED";
                        }

                        doc.Workdoc.SetStorageFieldValue("tmpERPDocStatus", docStatus);
                    }
                }
            }
            catch (SAPConfigurationParameterMissingException)
            {
                // Both exception cases return null with doc.Error set and skip the retry cascade,
                // so Export decides what happens next.
                doc.Error = this.GetErrorMessage(MessageNumbers.CONNECTION_ERROR);
            }
            catch (RfcBaseException ex)
            {
                // The function name is appended so the error shows which configured function
                // failed.
                doc.Error = ex.Message + " " + functionName;
            }
            return docNumber;
        }

        /// <summary>
        /// Writes the header and every table row to the log under fixed field lists. Some header
        /// fields, such as HEADER_TXT, PYMT_METH and ALLOC_NMBR, are not set by CreateSAPDocument,
        /// so they show whatever the user exit or the function itself left.
        /// </summary>
        private void LogBAPIParameters(IRfcFunction postFunc)
        {
            if (postFunc == null)
            {
                return;
            }

            var headerdataFields = new[] { "COMP_CODE", "CURRENCY", "INVOICE_IND", "DOC_TYPE", "PSTNG_DATE", "REF_DOC_NO", "PAYMT_REF", "DOC_DATE", "GROSS_AMOUNT",
                "PMNTTRMS", "EXCH_RATE", "DIFF_INV", "ITEM_TEXT", "HEADER_TXT", "PMNT_BLOCK", "PYMT_METH", "PARTNER_BK", "PO_SUB_NO", "PO_REF_NO", 
                "DEL_COSTS_TAXC", "DEL_COSTS", "ALLOC_NMBR", "CALC_TAX_IND", "PAYEE_PAYER" };
            LogStructure(postFunc.GetStructure("HEADERDATA"), "HEADERDATA", headerdataFields);            

            var taxdataFields = new[] { "TAX_CODE", "TAX_AMOUNT" };
            LogTable(postFunc, "TAXDATA", taxdataFields);

            var withtaxdataFields = new[] { "SPLIT_KEY", "WI_TAX_TYPE", "WI_TAX_CODE", "WI_TAX_BASE", "WI_TAX_AMT" };
            LogTable(postFunc, "WITHTAXDATA", withtaxdataFields);

            var itemdataFields = new[] { "INVOICE_DOC_ITEM", "PO_NUMBER", "PO_ITEM", "QUANTITY", "ITEM_AMOUNT", "PO_UNIT", "PO_PR_UOM", "PO_PR_QNT", 
                "TAX_CODE", "TAXJURCODE", "REF_DOC", "REF_DOC_IT", "REF_DOC_YEAR", "SHEET_NO", "SHEET_ITEM", "COND_COUNT", "COND_ST_NO", "FREIGHT_VEN", "DE_CRE_IND" };
            LogTable(postFunc, "ITEMDATA", itemdataFields);

            var glaccountdataFields = new[] { "INVOICE_DOC_ITEM", "GL_ACCOUNT", "ITEM_AMOUNT", "DB_CR_IND", "COMP_CODE","TAX_CODE", "TAXJURCODE", "COSTCENTER", "ORDERID", "PROFIT_CTR", "WBS_ELEM", 
                "NETWORK", "ACTIVITY","SD_DOC", "SDOC_ITEM", "BUS_AREA" };
            LogTable(postFunc, "GLACCOUNTDATA", glaccountdataFields);

            var accountingdataFields = new[] {  "INVOICE_DOC_ITEM", "TAX_CODE", "TAXJURCODE", "QUANTITY", "PO_UNIT", "ITEM_AMOUNT", "SERIAL_NO", "GL_ACCOUNT", "COSTCENTER", "SD_DOC", "SDOC_ITEM", 
                "ORDERID", "ASSET_NO", "SUB_NUMBER", "PROFIT_CTR", "WBS_ELEM", "PROFIT_SEGM_NO", "CMMT_ITEM", "FUNDS_CTR", "BUS_AREA","COSTOBJECT", "FUNC_AREA", "REF_DATE", "NETWORK", 
                "RL_EST_KEY", "CO_AREA" };
            LogTable(postFunc, "ACCOUNTINGDATA", accountingdataFields);

            // The empty line separates this dump from the next log entries.
            this.Log.Info("");
        }

        private void LogTable(IRfcFunction func, string tableName, string[] fields)
        {
            var table = func.GetTable(tableName);
            // Empty or missing tables are skipped, so only sections that were actually filled
            // appear in the log.
            if (table == null || table.RowCount == 0)
            {
                return;
            }
            foreach (var row in table)
            {
                this.LogStructure(row, tableName, fields);
            }
        }

        /// <summary>
        /// Quickly log a single row in a structure from fields defined
        /// </summary>
        /// <param name="structure">IRfcStructure to get values from</param>
        /// <param name="tableName">string a name for the structure</param>
        /// <param name="fields">array of string of fieldnames</param>
        private void LogStructure(IRfcStructure structure, string tableName, string[] fields)
        {
            // Each structure starts with an empty line so that rows stay apart in the log.
            this.Log.Info("");
            foreach (var f in fields)
            {
                // Names are padded to 16 characters so values line up, e.g. "TAXDATA.TAX_CODE
                // =" followed by the code.
                this.Log.Info(tableName + "." + f.PadRight(16) + "=" + structure.GetString(f));
            }
        }

        private string GetFormattedInvoiceDate(ExportDocument doc)
        {
            // The invoice date is converted from the verifier format into the internal form with
            // "/" separators and split into parts.
            List<string> dateParts = StringUtils.Split(
                DateUtils.ConvertToInternalFormat(doc.GetFieldValue("InvoiceDate"), this.Settings.GetStringSetting("DAT", "VERIFIERFORMAT", ""), '/'), '/', false);
            if (dateParts.Count == 3)
            {
                // The parts are joined last to first, which gives the same yyyyMMdd layout as
                // NowFormatted when the internal form is day/month/year; any other part count
                // falls back to today.
                return dateParts[2] + dateParts[1] + dateParts[0];
            }

            return this.NowFormatted();
        }

        private string NowFormatted()
        {
            // Uses local time and the invariant culture, so the digits do not depend on the
            // machine's calendar settings.
            return DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        private string GetPostInvoiceIndicator(string docType)
        {
            switch (docType)
            {
                case "INVOICE":
                    // "X" is returned only for the exact value "INVOICE"; any other document type
                    // gets an empty indicator.
                    return "X";
                default:
                    return string.Empty;
            }
        }

        private List<WithholdingTax> ReadWithholdingTaxData(ExportDocument doc, string companyCode)
        {
            var result = new List<WithholdingTax>();
            // Without a vendor address or withholding details, the list is empty, which makes
            // CreateSAPDocument report error 58 when the document has a positive withholding
            // amount.
            if (doc.VendorAddress == null || string.IsNullOrEmpty(doc.VendorAddress.WHTaxDetails))
            {
                return result;
            }

            // Entries are separated by ":" and each has three comma-separated fields: company
            // code, tax type and tax code. For example, "1000,A1,W1:2000,A2,W2" read for company
            // 1000 yields one entry with type A1 and code W1.
            var taxes = StringUtils.Split(doc.VendorAddress.WHTaxDetails, ':', false);
            foreach (var tax in taxes)
            {
                var taxFields = StringUtils.Split(tax, ',', false);
                // Entries without exactly three fields, or for another company code, are skipped,
                // so several matching entries lead to error 59 in CreateSAPDocument.
                if (taxFields.Count != 3 || taxFields[0] != companyCode)
                {
                    continue;
                }

                var whTax = new WithholdingTax();
                whTax.TaxType = taxFields[1];
                whTax.TaxCode = taxFields[2];
                result.Add(whTax);
            }

            return result;
        }
    }
}
