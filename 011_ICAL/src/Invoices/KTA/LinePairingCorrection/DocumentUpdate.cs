/*
 * Finishes a line pairing correction on a document. It recalculates tax and purchase order
 * quantities through the export line pairing component, sorts the stored lines and renumbers the
 * paired ones. It then updates account assignments, sets the pairing error code and saves. Once
 * the try block is entered, the client is released however the method ends, and any failure is
 * logged and reported as false instead of being thrown.
 */
using System;
using System.Collections.Generic;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.KTA.Export;
using ICAL.Invoices.LinePairing;
using ICAL.KTAAccess;
using ExportLinePairing = ICAL.Invoices.Export.LinePairing;

namespace ICAL.Invoices.KTA.LinePairingCorrection
{
    /// <summary>
    /// Provides methods for correcting line matching information for an invoice on post commands.
    /// </summary>
    public class DocumentUpdate
    {
        #region Private member variables
        /// <summary>
        /// Sort rank per pairing result type, filled once by the static constructor. Lower ranks
        /// sort first, so P lines lead, then U, then A, and types missing from the table rank after
        /// all of these.
        /// </summary>
        private static Dictionary<string, int> pairingResultTypeOrder;
        #endregion Private member variables
        #region Constructor

        static DocumentUpdate()
        {
            pairingResultTypeOrder = new Dictionary<string, int>();
            pairingResultTypeOrder["P"] = 0;
            pairingResultTypeOrder["U"] = 1;
            pairingResultTypeOrder["A"] = 2;
        }
        #endregion Constructor


        #region Public methods

        /// <summary>
        /// Returns true when there was nothing to save or the save succeeded, and false after an
        /// exception in the update. A failure in GetClient happens before the try block, so it is
        /// thrown to the caller.
        /// </summary>
        public bool PostLinePairingCorection(string sessionId, string documentId)
        {
            ICAL.KTAAccess.Document ktaReviewDocumentAccess = new ICAL.KTAAccess.Document(sessionId, documentId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, ktaReviewDocumentAccess, false, "EN");
            try
            {
                var ktaReviewDocument = new KTAExportDocument(client.ProjectContext, ktaReviewDocumentAccess);
                if (ktaReviewDocument.LinePairingResult == null)
                {
                    // Without pairing data there is nothing to recalculate, and the document is
                    // left unsaved.
                    return true;
                }

                client.ProjectContext.Log.Info("Updating data after line pairing correction");
                using (ExportLinePairing linePairing = new ExportLinePairing(client.ProjectContext))
                {
                    linePairing.CalculateTax(ktaReviewDocument);
                    linePairing.UpdatePOPRQuantities(ktaReviewDocument);
                    // Sort the lineData
                    if (ktaReviewDocument.LinePairingResult.LineData != null)
                    {
                        // The sort reads the old InvoiceDocItem values, so existing P lines keep
                        // their relative order and P lines without a positive number move to the
                        // end of the P group before renumbering.
                        ktaReviewDocument.LinePairingResult.LineData.Sort(CompareLineData);
                        int rowNo = 1;
                        foreach (LineData ldRow in ktaReviewDocument.LinePairingResult.LineData)
                        {
                            if (ldRow.PairingResultType == "P")
                            {
                                // P lines get consecutive numbers from 1 in sorted order, and
                                // other lines keep the number they had. Example: P items 4, 0 and
                                // 2 sort as 2, 4, 0 and become 1, 2 and 3.
                                ldRow.InvoiceDocItem = rowNo;
                                rowNo++;
                            }
                        }
                    }
                    // Runs after the renumbering, so it sees the new InvoiceDocItem values.
                    linePairing.UpdateAccountAssignments(ktaReviewDocument);
                }

                // No unpaired lines clears any error. Otherwise only a Successful code is replaced,
                // so an existing specific error is kept.
                if (ktaReviewDocument.LinePairingResult.UnpairedLines == 0)
                {
                    ktaReviewDocument.LinePairingResult.ErrorCode = ErrorCode.Successful;
                }
                else if (ktaReviewDocument.LinePairingResult.ErrorCode == ErrorCode.Successful)
                {
                    ktaReviewDocument.LinePairingResult.ErrorCode = ErrorCode.Unsuccessful;
                }

                ktaReviewDocument.SaveLinePairingData();
                ktaReviewDocumentAccess.SubmitChanges();
                return true;
            }
            catch (Exception exc)
            {
                client.ProjectContext.Log.Error("Error while updating data after line pairing correction: " + exc.Message);
                try
                {
                    // Removes the temporary settings hash extension if it is present. Errors here
                    // are swallowed so that the false result still reaches the caller.
                    if (!string.IsNullOrEmpty(ktaReviewDocumentAccess.CoreDocument.DocumentService.GetTextExtension(ktaReviewDocumentAccess.CoreDocument.SessionId, null, ktaReviewDocumentAccess.CoreDocument.DocumentID, "XValue.tmpSettingsHash")))
                    {
                        ktaReviewDocumentAccess.CoreDocument.DocumentService.DeleteExtension(ktaReviewDocumentAccess.CoreDocument.SessionId, null, ktaReviewDocumentAccess.CoreDocument.DocumentID, "XValue.tmpSettingsHash");
                    }
                }
                catch (Exception) { /* If this fails, can't do anything */ }
                return false;
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Orders lines first by pairing type rank, then by InvoiceDocItem ascending. Example: a P
        /// line numbered 5 precedes a U line numbered 1, and of two P lines numbered 0 and 3 the 3
        /// comes first, because 0 counts as 9999.
        /// </summary>
        private int CompareLineData(LineData l1, LineData l2)
        {
            int result = 0;
            if (l1.PairingResultType != l2.PairingResultType)
            {
                int v1;
                if (l1.PairingResultType == null || !pairingResultTypeOrder.TryGetValue(l1.PairingResultType, out v1))
                {
                    // Null and unknown types share rank 99, so two different unknown types compare
                    // equal here and fall through to the item number.
                    v1 = 99;
                }
                int v2;
                if (l2.PairingResultType == null || !pairingResultTypeOrder.TryGetValue(l2.PairingResultType, out v2))
                {
                    v2 = 99;
                }
                result = v1.CompareTo(v2);
            }
            if (result == 0)
            {
                int v1 = l1.InvoiceDocItem > 0 ? l1.InvoiceDocItem : 9999;
                int v2 = l2.InvoiceDocItem > 0 ? l2.InvoiceDocItem : 9999;
                result = v1.CompareTo(v2);
            }
            return result;
        }
        #endregion Private methods
    }
}
