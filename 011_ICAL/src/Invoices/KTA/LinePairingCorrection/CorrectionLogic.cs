using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.KTA.Export;
using ICAL.Invoices.Util;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.LinePairingCorrection
{
    /// <summary>
    /// Provides methods for correcting line matching information for an invoice.
    /// </summary>
    internal class CorrectionLogic : IDisposable
    {
        #region Public methods

        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="sessionId">The session ID to connect to</param>
        /// <param name="documentId">The document ID to process</param>
        /// <param name="language">Language to use for non-translated messages</param>
        internal CorrectionLogic(string sessionId, string documentId, string language)
        {
            // A session may be missing at this point, but a document is required.
            if (string.IsNullOrEmpty(documentId))
            {
                throw new ArgumentException("Document ID must be specified");
            }

            if (string.IsNullOrEmpty(language))
            {
                // Falls back to the current thread's culture name, for example "en-US".
                language = Thread.CurrentThread.CurrentCulture.Name;
            }

            KtaAccessDocument = new ICAL.KTAAccess.Document(sessionId, documentId);
            // The client must be released, and Dispose does that. Callers therefore wrap this
            // class in using.
            Client = InvoicesClientManager.Instance.GetClient(sessionId, KtaAccessDocument, false, language);

            KtaExportDocument = new KTAExportDocument(Client.ProjectContext, KtaAccessDocument);

            ErrorMessageLookup = new TextMessageLookup(Client.ProjectContext.Settings, "ERR", Client.ProjectContext.ProjectData, true);

            // Correction needs existing pairing data. Without it, message 854 is raised after the
            // lookup is built, because the message text depends on that lookup.
            if (KtaExportDocument.LinePairingResult == null)
            {
                string message = ErrorMessageLookup.GetText(854);
                InvoicesClientManager.Instance.ReleaseClient(Client);
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Gets a list of line item matching data for the document to be displayed.
        /// </summary>
        /// <returns>
        /// Object containing information on existing line item matching.
        /// </returns>
        public LineMatchingFormData GetFormDataResults()
        {
            // A stored success flag short-circuits the rest: only Balanced is set, and both line
            // arrays stay null.
            if (string.Compare("true", KtaAccessDocument.GetStorageFieldValue("LinePairingSuccess"), StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Balanced and no user changes possible
                return new LineMatchingFormData() { Balanced = true };
            }

            List<UnallocatedLineFormData> unallocatedLines = new List<UnallocatedLineFormData>();
            List<AvailableLineFormData> availableLines = new List<AvailableLineFormData>();

            if (KtaExportDocument.LinePairingResult?.LineData != null)
            {
                // LineIndex records each line's position in LineData, and Update writes back to
                // that position.
                for (int index = 0; index < KtaExportDocument.LinePairingResult.LineData.Count; index++)
                {
                    LineData lineData = KtaExportDocument.LinePairingResult.LineData[index];
                    // "P" lines are paired and applied, "A" lines are available but not applied.
                    // Every other type, including "U" and null, goes to the unallocated list.
                    switch (lineData.PairingResultType)
                    {
                        case "P":
                            AddToAvailableLines(availableLines, index, lineData, true);
                            break;
                        case "A":
                            AddToAvailableLines(availableLines, index, lineData, false);
                            break;
                        default:
                            AddToUnallocatedLines(unallocatedLines, index, lineData);
                            break;
                    }
                }
            }

            // Applied lines come first. PO items are left-padded to 16 characters so numeric
            // strings sort by length first, for example "  9" before " 10".
            var entries = new LineMatchingFormData
            {
                AvailableLines = availableLines.OrderByDescending(a => a.ApplyLine)
                                               .ThenBy(a => a.PurchaseOrderItem?.PadLeft(16, ' ') ?? string.Empty)
                                               .ThenBy(a => a.DeliveryNote ?? string.Empty)
                                               .ToArray(),
                UnallocatedLines = unallocatedLines.ToArray()
            };

            entries.DocumentType = ((ITextContainer)KtaExportDocument.GetField("DocumentType")).Text;
            entries.VendorId = ((ITextContainer)KtaExportDocument.GetField("VendorID")).Text;
            entries.VendorName = ((ITextContainer)KtaExportDocument.GetField("VendorName1")).Text;
            entries.InvoiceCurrency = ((ITextContainer)KtaExportDocument.GetField("Currency")).Text;
            entries.InvoiceTotal = FormatAmountAsString(KtaExportDocument.Total);
            entries.TaxTotal = FormatAmountAsString(KtaExportDocument.Tax);
            entries.UnplannedCosts = KtaExportDocument.UnplannedDeliveryCost;
            entries.OriginalUnplannedCosts = entries.UnplannedCosts;
            // Computes the initial Balanced flag and message for the data shown.
            UpdateBalanced(entries);

            return entries;
        }

        /// <summary>
        /// Update the result set to determine whether matching is correct or not.
        /// </summary>
        /// <param name="dataResults">Container for the result set to update.</param>
        public void UpdateBalanced(LineMatchingFormData dataResults)
        {
            // An applied line with both quantity and amount under 0.005 in absolute value is
            // treated as empty and blocks balancing.
            if (dataResults.AvailableLines.Any(a => a.ApplyLine && Math.Abs(a.Quantity) < 0.005 && Math.Abs(a.InvoiceLineAmount) < 0.005))
            {
                dataResults.Balanced = false;
                dataResults.ErrorMessage = ErrorMessageLookup.GetText(852);
                return;
            }

            // Sum up the unallocated items
            float unallocatedItemsTotal = dataResults.UnallocatedLines.Where(invoiceLine => invoiceLine.ApplyLine).Sum(invoiceLine => invoiceLine.LineTotal);

            // Sum up the line total of the applied available items
            float lineValueAvailableTotal = dataResults.AvailableLines.Where(line => line.ApplyLine).Sum(line => line.InvoiceLineAmount);

            // Calculate the difference between the header values and the sum of the line item values
            double valueTotal = AmountUtils.ParseAmount(dataResults.InvoiceTotal);
            double taxTotal = AmountUtils.ParseAmount(dataResults.TaxTotal);
            double unplannedTotal = dataResults.UnplannedCosts;
            // The header total is compared with tax plus unplanned costs plus the applied lines.
            // Example: total 110, tax 10, lines 99.5 gives a remaining 0.5.
            double remainingValueTotal = Math.Abs((taxTotal + unplannedTotal + lineValueAvailableTotal + unallocatedItemsTotal) - valueTotal);

            // Determine whether the total is greater than the header tolerance
            bool balanced = remainingValueTotal < KtaExportDocument.Tolerance.HeaderTolerance;
            // The %AMT placeholder in message 851 receives the difference, formatted to the
            // document's decimal places.
            dataResults.ErrorMessage = balanced ? string.Empty : ErrorMessageLookup.GetText(851).Replace("%AMT", FormatAmountAsString(remainingValueTotal));
            dataResults.Balanced = balanced;
            // When balanced, the message is message 853 appended to an empty string.
            dataResults.ErrorMessage += balanced ? ErrorMessageLookup.GetText(853) : string.Empty;
        }
        
        /// <summary>
        /// Creates a <see cref="UnallocatedLineFormData"/> object based on the source line from the PairingResult and adds it to the provided list.
        /// </summary>
        private void AddToUnallocatedLines(List<UnallocatedLineFormData> unallocatedLineList, int index, LineData lineData)
        {
            // Nulls become empty strings so the change comparisons in CheckChanges see matching
            // originals.
            string description = lineData.Description ?? string.Empty;
            string lineNumber = lineData.DistillerLine ?? string.Empty;
            float lineTotal = lineData.Item_Amount;
            float quantity = lineData.Quantity;
            string unitOfMeasure = lineData.POUnit ?? string.Empty;
            float unitPrice = lineData.UnitPrice;

            // Unallocated lines always start applied. Each Original* copy lets CheckChanges detect
            // edits.
            var unallocatedLine = new UnallocatedLineFormData()
            {
                LineIndex = index,
                Description = description,
                OriginalDescription = description,
                LineNumber = lineNumber,
                OriginalLineNumber = lineNumber,
                LineTotal = lineTotal,
                OriginalLineTotal = lineTotal,
                Quantity = quantity,
                OriginalQuantity = quantity,
                UnitOfMeasure = unitOfMeasure,
                OriginalUnitOfMeasure = unitOfMeasure,
                UnitPrice = unitPrice,
                OriginalUnitPrice = unitPrice,
                ApplyLine = true,
                OriginalApplyLine = true
            };
            unallocatedLineList.Add(unallocatedLine);
        }

        /// <summary>
        /// Creates a <see cref="AvailableLineFormData"/> object based on the source line from the PairingResult and adds it to the provided list.
        /// </summary>
        private void AddToAvailableLines(List<AvailableLineFormData> availableLineList, int index, LineData lineData, bool applyLine)
        {
            float quantity = lineData.Quantity;
            float invoiceLineAmount = lineData.Item_Amount;
            string taxCode = lineData.TaxCode ?? string.Empty;
            string unitOfMeasure = lineData.POUnit ?? string.Empty;
            string itemDescription = lineData.Description ?? string.Empty;
            string purchaseOrderNumber = lineData.PONumber ?? string.Empty;
            string purchaseOrderItem = lineData.POItem ?? string.Empty;
            string deliveryNote = lineData.DeliveryNote ?? string.Empty;
            // "X", in any case, means subsequent debit. Update writes it back as "X" or null.
            bool subsequentDebitFlag = string.Compare(lineData.DE_CRE_IND, "X", StringComparison.OrdinalIgnoreCase) == 0;

            var availableLine = new AvailableLineFormData()
            {
                LineIndex = index,
                Quantity = quantity,
                OriginalQuantity = quantity,
                InvoiceLineAmount = invoiceLineAmount,
                OriginalInvoiceLineAmount = invoiceLineAmount,
                TaxCode = taxCode,
                OriginalTaxCode = taxCode,
                SubsequentDebitFlag = subsequentDebitFlag,
                OriginalSubsequentDebitFlag = subsequentDebitFlag,
                UnitOfMeasure = unitOfMeasure,
                ItemDescription = itemDescription,
                PurchaseOrderNumber = purchaseOrderNumber,
                PurchaseOrderItem = purchaseOrderItem,
                DeliveryNote = deliveryNote
            };

            availableLine.ApplyLine = applyLine;
            availableLine.OriginalApplyLine = applyLine;

            availableLineList.Add(availableLine);

        }

        /// <summary>
        /// Updates the document content with manual line pairing correction changes.
        /// </summary>
        /// <param name="updatedData">The corrected line matching data.</param>
        public void Update(LineMatchingFormData updatedData)
        {
            // Without pairing data nothing is changed, not even the unplanned costs.
            if (KtaExportDocument.LinePairingResult == null)
            {
                return;
            }

            List<LineData> lineData = KtaExportDocument.LinePairingResult.LineData;
            if (lineData == null)
            {
                return;
            }

            KtaExportDocument.UnplannedDeliveryCost = updatedData.UnplannedCosts;

            if (updatedData.AvailableLines != null)
            {
                foreach (var pairLine in updatedData.AvailableLines)
                {
                    LineData ld;
                    // LineIndex must still point to the same PO number and item. Otherwise the
                    // document changed since the form was loaded, and the update aborts. A
                    // negative index is not checked here and throws from the list.
                    if (pairLine.LineIndex < lineData.Count)
                    {
                        ld = lineData[pairLine.LineIndex];
                        if (!StringsMatch(ld.PONumber, pairLine.PurchaseOrderNumber) || !StringsMatch(ld.POItem, pairLine.PurchaseOrderItem))
                        {
                            throw new ArgumentException("Incorrect PO line found. Was the document changed?");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("PO line could not be found. Was the document changed?");
                    }

                    // Applied lines become "P" and unapplied ones "A", matching how
                    // GetFormDataResults reads them.
                    ld.PairingResultType = pairLine.ApplyLine ? "P" : "A";
                    ld.Quantity = pairLine.Quantity;
                    ld.Item_Amount = pairLine.InvoiceLineAmount;
                    ld.TaxCode = pairLine.TaxCode;
                    ld.DE_CRE_IND = pairLine.SubsequentDebitFlag ? "X" : null;
                }
            }

            if (updatedData.UnallocatedLines != null)
            {
                // Deletions are deferred so the indexes used by other form lines stay valid during
                // the loop.
                List<int> deleteList = new List<int>();

                foreach (var invLine in updatedData.UnallocatedLines)
                {
                    LineData ld;
                    if(!invLine.ApplyLine)
                    {
                        deleteList.Add(invLine.LineIndex);
                        continue;
                    }
                    // An index outside the list, for example a newly added form line, is appended
                    // as a new "U" line.
                    if (0 <= invLine.LineIndex && invLine.LineIndex < lineData.Count)
                    {
                        ld = lineData[invLine.LineIndex];
                        ld.DistillerLine = invLine.LineNumber;
                        ld.Quantity = invLine.Quantity;
                        ld.UnitPrice = invLine.UnitPrice;
                        ld.Item_Amount = invLine.LineTotal;
                        ld.POUnit = invLine.UnitOfMeasure;
                        ld.Description = invLine.Description;
                    }
                    else
                    {
                        ld = new LineData()
                        {
                            PairingResultType = "U",
                            DistillerLine = invLine.LineNumber,
                            Description = invLine.Description,
                            Quantity = invLine.Quantity,
                            UnitPrice = invLine.UnitPrice,
                            POUnit = invLine.UnitOfMeasure,
                            Item_Amount = invLine.LineTotal,
                        };
                        lineData.Add(ld);
                    }
                }
                if(deleteList.Count > 0)
                {
                    // Deleting in reverse keeps earlier indexes valid, but only if deleteList is
                    // in ascending order, which follows the order the form sends. Out-of-range
                    // indexes are skipped.
                    for (int i = deleteList.Count - 1; i >= 0; i--)
                    {
                        int linetoDelete = deleteList[i];
                        if (0 <= linetoDelete && linetoDelete < lineData.Count)
                        {
                            lineData.RemoveAt(linetoDelete);
                        }
                    }
                }
            }
            
            // The pairing data is saved into the document before the document is submitted.
            KtaExportDocument.SaveLinePairingData();
            KtaAccessDocument.SubmitChanges();
        }
        #endregion

        #region Private types and methods

        /// <summary>
        /// Compares two strings and determines if both strings are NULL or refer to the same value, honouring empty strings.
        /// </summary>
        /// <param name="string1">The first string</param>
        /// <param name="string2">The second string</param>
        /// <returns>
        /// True, when two strings are both empty/NULL or refer to same value.
        /// False when string refers to a different string.
        /// </returns>
        private static bool StringsMatch(string string1, string string2)
        {
            // Null and empty compare as equal, and the comparison ignores case.
            return (string.IsNullOrEmpty(string1) && string.IsNullOrEmpty(string2)) || string.Compare(string1, string2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Formats a <see cref="double"/> value to a formatted string with the correct number of decimals.
        /// </summary>
        private string FormatAmountAsString(double value)
        {
            // Rounds to 2 decimals first and then applies the document's configured decimal
            // places.
            return AmountUtils.Parse(string.Format("{0:0.00}", value), KtaExportDocument.Tolerance.NoDecimalPlaces, KtaExportDocument.Workdoc.Id).ToString();
        }

        /// <summary>
        /// Dispose of the instance releasing the client
        /// </summary>
        public void Dispose() {
            // Releases the client obtained in the constructor. Use once.
            InvoicesClientManager.Instance.ReleaseClient(Client);
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Invoices client used for storing and accessing latest configuration settings
        /// </summary>
        private InvoicesClient Client { get; }

        /// <summary>
        /// Document access factory to control communication with the KTA Document
        /// </summary>
        private KTAExportDocument KtaExportDocument { get; }

        /// <summary>
        /// Document access factory to extract relevant information from the document
        /// </summary>
        private ICAL.KTAAccess.Document KtaAccessDocument { get; }

        /// <summary>
        /// Text message lookup.
        /// </summary>
        private TextMessageLookup ErrorMessageLookup { get; }

        #endregion
    }
}
