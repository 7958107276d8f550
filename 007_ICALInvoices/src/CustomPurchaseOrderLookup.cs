/*
 * Builds a purchase order for an invoice by calling user exits from the project context. If the
 * ReadPurchaseOrder exit is set, its result is consistency-checked and returned. Otherwise the
 * ReadPODetails exit fills header and line structures, which are mapped onto PurchaseOrder and
 * POLine objects and checked. On that path, line amounts may then be converted into the invoice
 * currency. On both paths, fully invoiced lines can be dropped depending on a setting, and
 * settings are read again on every call.
 */
namespace ICAL.Invoices
{
    using System;
    using System.Collections.Generic;
    using Component;
    using Data;
    using Framework.Logger;
    using Util;

    public class CustomPurchaseOrderLookup : IPurchaseOrderLookup
    {
        private IProjectSettingStore settings;
        private ILogger logger;
        private TextMessageLookup errorMessageLookup;
        private ProjectContext ctx;
        private VendorUtils vendorUtils;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="ctx">Project context object</param>
        /// <param name="projectData">Project data</param>
        /// <param name="logger"></param>
        /// <param name="export">Indicates whether exporting is in current state</param>
        public CustomPurchaseOrderLookup(ProjectContext ctx, ProjectData projectData, ILogger logger, bool export = true)
        {
            settings = ctx.Settings;
            this.logger = logger;
            // The same error text lookup is passed to each consistency checker, so PO errors from
            // both paths come from one message source.
            errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData, true);
            this.ctx = ctx;
            vendorUtils = new VendorUtils(settings);
        }

        /// <summary>
        /// Try to get PurchaseOrder by POKey
        /// </summary>
        /// <param name="doc">Invoice document</param>
        /// <param name="key">PO key</param>
        /// <param name="loadAdditionalInfo">The loadAdditionalInfo</param>
        /// <returns>PO object</returns>
        /// <exception cref="RepositoryLookupException">Cannot find PO by number via external script</exception>
        /// <exception cref="PONotFoundException">PON specified in the invoice not found</exception>
        /// <exception cref="ArgumentNullException"></exception>
        public PurchaseOrder GetPurchaseOrder(InvoiceDocument doc, POKey key, bool loadAdditionalInfo = true)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // This flag is only used by the legacy ReadPODetails path and has no effect when the
            // ReadPurchaseOrder exit is set.
            var readPOLines = settings.GetBooleanSetting("LPR", "ReadPOLinesViaUserExit", false);

            // At least one exit must be set; when neither is, no lookup is possible and a
            // repository error is raised before any work is done.
            if (ctx.UserExits.ReadPurchaseOrder == null && ctx.UserExits.ReadPODetails == null)
            {
                throw new RepositoryLookupException(errorMessageLookup.GetText(Constants.MessageID.POReadingHandlerNotDefined));
            }

            // ReadPurchaseOrder takes precedence, so when both exits are set, ReadPODetails is
            // never called.
            if (ctx.UserExits.ReadPurchaseOrder != null)
            {
                var purchaseOrder = ctx.UserExits.ReadPurchaseOrder(doc.Workdoc, key, loadAdditionalInfo);

                var consistencyChecker = new PurchaseOrderConsistencyChecker(ctx, logger, errorMessageLookup);
                // The check runs before completed lines are removed, so it sees every line the
                // exit returned.
                consistencyChecker.Check(purchaseOrder, doc, key);

                if (settings.GetBooleanSetting("LPR", "IgnoreCompletedPOLines", false))
                {
                    POLookupUtils.RemoveFullyInvoicedLines(purchaseOrder);
                }

                return purchaseOrder;
            }
            else
            {
                return OldGettingPurchaseOrder(doc, key, loadAdditionalInfo, readPOLines);
            }
        }

        [Obsolete]
        private PurchaseOrder OldGettingPurchaseOrder(InvoiceDocument doc, POKey key, bool loadAdditionalInfo, bool readPOLines)
        {
            var header = new POHeaderStructure();
            IPOLineItemsStructure[] poLineItems = null;
            var clientInfo = new ClientData();
            VendorAddress orderVendorAddress = null;
            string errorMessage = null;
            bool duplicatePO = false;
            var emptyResult = false;

            // Failure, absence and duplication come back through ref flags rather than exceptions;
            // they are checked below in a fixed order: error message, then empty result, then
            // duplicate.
            ctx.UserExits.ReadPODetails(doc.Workdoc, header, ref poLineItems, key, 
                clientInfo, orderVendorAddress, ref errorMessage, readPOLines, ref duplicatePO, 
                true, ref emptyResult, loadAdditionalInfo);

            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new RepositoryLookupException(errorMessage);
            }

            if (emptyResult)
            {
                // The %PON placeholder in the message template is replaced with the PO number
                // being looked up.
                throw new PONotFoundException(errorMessageLookup.GetText(Constants.MessageID.PONumberNotFound).Replace("%PON", key.PONumber));
            }

            // A duplicate is only fatal when the SkipDuplicatePOCheck setting is false, so that
            // setting lets the first result be used.
            if (duplicatePO && !settings.GetBooleanSetting("PON", "SkipDuplicatePOCheck"))
            {
                throw new DuplicatePOException("Line pairing cannot be performed: PO number not unique in database - " + key.PONumber);
            }

            var po = CreatePurchaseOrderFromStructure(header, key);
            // Without line reading, the order has no lines mapped here, and the return below skips
            // both currency conversion and removal of completed lines.
            if (readPOLines)
            {
                CreatePOLines(po, poLineItems, key);
            }

            var consChecker = new PurchaseOrderConsistencyChecker(ctx, logger, errorMessageLookup);
            consChecker.Check(po, doc, key);

            if (!readPOLines)
            {
                return po;
            }

            // if po and invoice documents currency is the same - no convertion is needed

            var poCurrency = po.Curr;
            var invoiceCurrency = doc.GetFieldValue("Currency");
            var companyData = ctx.CompanyDataLookup != null ? ctx.CompanyDataLookup.GetCompanyData(doc.GetFieldValue("CompanyCode")) : null;
            // When there is no company lookup, no company data or an empty currency, the
            // placeholder "XXX" is used, so conversion happens only if the invoice currency is
            // literally that value.
            var companyCurrency = companyData == null || string.IsNullOrEmpty(companyData.Curr) ? "XXX" : companyData.Curr;
            // if po and invoice currencies are different AND document currency matches with the company default currency
            if (invoiceCurrency != poCurrency && invoiceCurrency == companyCurrency)
            {
                var exchangeRate = (float)header.ExRate;

                // Only monetary values are scaled; quantities and PriceUnit keep the values taken
                // from the PO.
                foreach (var poLine in po.POLines)
                {
                    poLine.UnitPrice = poLine.UnitPrice * exchangeRate;
                    poLine.POTotal = poLine.POTotal * exchangeRate;
                    poLine.TotalDelivered = poLine.TotalDelivered * exchangeRate;
                    poLine.TotalInvoiced = poLine.TotalInvoiced * exchangeRate;
                    poLine.TotalRemaining = poLine.TotalRemaining * exchangeRate;
                }
            }

            // Removal happens after conversion, so the remaining lines already hold converted
            // amounts.
            if (settings.GetBooleanSetting("LPR", "IgnoreCompletedPOLines", false))
            {
                POLookupUtils.RemoveFullyInvoicedLines(po);
            }

            return po;
        }

        [Obsolete]
        private void CreatePOLines(PurchaseOrder po, IPOLineItemsStructure[] poLineItems, POKey key)
        {
            var poLineItemsList = new List<POLine>();
            // With no line items, the method returns before assigning POLines, so the order keeps
            // whatever line list it already had.
            if (poLineItems == null || poLineItems.Length == 0)
            {
                return;
            }
            var jdePo = settings.GetBooleanSetting("PON", "JDEPO");
            var peoplesoftPo = settings.GetBooleanSetting("PON", "PeoplesoftPO");

            var hasService = 0;

            // The cast to the concrete POLineItemsStructure throws InvalidCastException if the
            // exit returns another implementation of the interface.
            foreach (POLineItemsStructure poLineItem in poLineItems)
            {
                var item = new POLine();
                item.PONumber = key.PONumber;
                item.POLine = poLineItem.LineNo;
                item.Description = poLineItem.Description;
                item.MaterialNo = poLineItem.MaterialNo;
                item.MaterialGroup = poLineItem.MaterialGroup;
                item.POQuantity = (float)poLineItem.POQuantity;
                item.UnitPrice = (float)poLineItem.UnitPrice;
                item.PriceUnit = (float)poLineItem.PriceUnit;
                item.POTotal = (float)poLineItem.Total;
                item.PUOM = poLineItem.PUOM;
                item.TaxCode = poLineItem.TaxCode;
                item.TaxJurisdictionCode = poLineItem.TaxJurCode;
                item.ItemCategory = poLineItem.ItemCategory;
                item.Plant = poLineItem.Plant;
                item.QuantityDelivered = (float)poLineItem.TotalQuantityDelivered;
                item.TotalDelivered = (float)poLineItem.TotalValueDelivered;
                item.QuantityInvoiced = (float)poLineItem.TotalQuantityInvoiced;
                item.TotalInvoiced = (float)poLineItem.TotalValueInvoiced;
                item.ChargeCode = poLineItem.ChargeCode;
                item.ChargeCodeID = poLineItem.ChargeCodeID;
                item.AccountAssignmentCategory = poLineItem.AccountAssignmentCategory;
                item.MultiAccountAssignment = POLookupUtils.DetermineAccountAssignment(poLineItem.MultipleAccountAssignment);
                item.POKey = key;
                item.ProfileID = settings.ClientData.ProfileID.ToString();
                item.POPartition = key.POPartition;
                item.ERSIndicator = poLineItem.ERS ? "X" : string.Empty;
                item.GRIVEnabled = poLineItem.GRIV;
                item.SRIVEnabled = poLineItem.SRIV;

                item.POType = string.Empty;
                item.BusinessUnit = string.Empty;
                item.CompanyCode = key.CompanyCode;

                // PeopleSoft is tested first, so when both flags are set the PO extension goes
                // into BusinessUnit and POType stays empty.
                if (peoplesoftPo)
                {
                    item.BusinessUnit = key.POExtension;
                }
                else if (jdePo)
                {
                    item.POType = key.POExtension;
                }

                // The vendor key is built from the header's vendor and site, so every line of one
                // order shares the same order vendor.
                item.OrderVendor = vendorUtils.BuildVendorKey(po.VendorID, po.SiteID, po.VendorID);

                // Completion runs after all mapped fields are set, so it can derive values from
                // them.
                POLookupUtils.CompletePOLine(item);

                // Lines with item category "1" are counted; if all lines match, for example 3 of
                // 3, the order gets MultiLineLimits set to true.
                if (item.ItemCategory == "1")
                {
                    hasService++;
                }


                poLineItemsList.Add(item);
            }

            if (hasService == poLineItemsList.Count)
            {
                po.MultiLineLimits = true;
            }

            po.POLines = poLineItemsList;
        }

        [Obsolete]
        private PurchaseOrder CreatePurchaseOrderFromStructure(POHeaderStructure poHeader, POKey key)
        {
            var jdePo = settings.GetBooleanSetting("PON", "JDEPO");
            var peoplesoftPo = settings.GetBooleanSetting("PON", "PeoplesoftPO");

            // ExRate is stored as text using the current culture's number format, and
            // MultiLineLimits starts false so that only CreatePOLines can turn it on.
            return new PurchaseOrder
            {
                PONumber = key.PONumber,
                VendorID = poHeader.VendorID,
                SiteID = poHeader.SiteID,
                CompanyCode = poHeader.CompanyCode,
                Curr = poHeader.Curr,
                DiffInv = poHeader.DiffInv,
                DocCond = poHeader.DocCond,
                ExRate = poHeader.ExRate.ToString(),
                ReleaseFlag = poHeader.ReleaseFlag,
                Status = poHeader.Status,
                FreightVendors = string.Empty,
                ProfileID = settings.ClientData.ProfileID.ToString(),
                POPartition = key.POPartition,
                MultiLineLimits = false,
                BusinessUnit = peoplesoftPo ? key.POExtension :  string.Empty,
                DocType = jdePo ? key.POExtension : poHeader.DocType
            };
        }
    }
}
