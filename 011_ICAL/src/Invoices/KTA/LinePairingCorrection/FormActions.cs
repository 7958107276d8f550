/*
 * Entry points for the line pairing correction form. They take the workflow activity to find its
 * document, read the correction data, validate and write user edits, detect unsaved edits and
 * fetch the cancel confirmation text. Reading and writing each build a fresh CorrectionLogic that
 * is disposed when the call ends, so no state is kept between calls. A successful write returns
 * data re-read from the document, and a failed balance check returns the caller's own data with
 * the error.
 */
using System.Linq;
using System;
using TotalAgility.Sdk;
using Agility.Sdk.Model.Activities;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Util;
using Agility.Sdk.Model.Server;
using Agility.Sdk.Model.Variables;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.LinePairingCorrection
{
    public class FormActions
    {
        #region REGION Take activity

        /// <summary>
        /// Takes the activity and returns the document ID found in its input variables.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="nodeId">Node ID of the activity to take.</param>
        /// <param name="epc">EPC of the activity to take.</param>
        /// <param name="jobId">Job ID of the activity to take.</param>
        /// <param name="activityName">Name of the activity to take.</param>
        public string TakeCurrentActivity(string sessionId, short nodeId, short epc, string jobId, string activityName)
        {
            ActivityService takeActivityService = new ActivityService();
            JobActivity takeActivity =
                takeActivityService.TakeActivity(sessionId, new JobActivityIdentity
                {
                    NodeId = nodeId,
                    EmbeddedProcessCount = epc,
                    JobId = jobId,
                    ActivityName = activityName
                });

            var docId = string.Empty;

            if (takeActivity?.InputOutputVariables?.InputVariables != null)
            {
                // A variable qualifies when its display name contains ".InstanceID" and the part
                // before the first dot starts with DOC in any case, such as "doc1.InstanceID".
                // When several variables match, the last one wins.
                foreach (var jobVariable in takeActivity.InputOutputVariables.InputVariables)
                {
                    if (jobVariable.DisplayName.Contains(".InstanceID") && jobVariable.DisplayName.Split('.')[0].StartsWith("DOC", StringComparison.OrdinalIgnoreCase))
                    {
                        docId = jobVariable.Value?.ToString();
                    }
                }
            }
            // Also thrown when the matching variable has a null or empty value.
            if (string.IsNullOrEmpty(docId))
            {
                throw new ArgumentException("Unable to find document ID.");
            }
            return docId;
        }
        #endregion REGION Take activity

        #region REGION Public values

        public LineMatchingFormData GetDataFromDocument(string sessionId, string documentId, string language)
        {
            // The constructor throws when the document has no line pairing result and releases its
            // client before doing so; otherwise disposal releases the client.
            using (CorrectionLogic correction = new CorrectionLogic(sessionId, documentId, language))
            {
                return correction.GetFormDataResults();
            }
        }

        public LineMatchingFormData UpdateDataToDocument(string sessionId, string documentId, string language, LineMatchingFormData updatedData)
        {
            using (CorrectionLogic correction = new CorrectionLogic(sessionId, documentId, language))
            {
                // Lines tagged with index -2 are dropped before both the balance check and the
                // write. Any other index outside the stored lines, such as -1, reaches Update and
                // is appended there as a new U line.
                updatedData.UnallocatedLines = updatedData.UnallocatedLines.Where(a => a.LineIndex != -2).ToArray();
                correction.UpdateBalanced(updatedData);
                // When unbalanced, nothing is written, and the caller's data comes back with
                // Balanced false and the error text set by UpdateBalanced.
                if (!updatedData.Balanced)
                {
                    return updatedData;
                }
                correction.Update(updatedData);
                // Re-reads through the same instance, so the form receives the saved state, or
                // only Balanced true when the LinePairingSuccess storage field reads true.
                return correction.GetFormDataResults();
            }
        }

        /// <summary>
        /// A changed unplanned cost returns true at once; otherwise any line with a changed
        /// editable field does. Amounts use AmountUtils.AreEqual and text comparisons ignore case,
        /// so tax code "a1" against "A1" counts as unchanged. Null line arrays count as unchanged.
        /// </summary>
        public bool CheckChanges(LineMatchingFormData updatedData)
        {
            if (AmountUtils.AreEqual(updatedData.OriginalUnplannedCosts, updatedData.UnplannedCosts))
            {
                // For available lines, only the fields that Update writes back are checked; unit
                // of measure, description and order fields are not.
                if (updatedData.AvailableLines != null && updatedData.AvailableLines.Any(line =>
                                   line.OriginalApplyLine != line.ApplyLine ||
                                   line.OriginalSubsequentDebitFlag != line.SubsequentDebitFlag ||
                                   !AmountUtils.AreEqual(line.OriginalQuantity, line.Quantity) ||
                                   !AmountUtils.AreEqual(line.OriginalInvoiceLineAmount, line.InvoiceLineAmount) ||
                                   string.Compare(line.OriginalTaxCode, line.TaxCode, StringComparison.OrdinalIgnoreCase) != 0 ))
                {
                    return true;
                }
                if (updatedData.UnallocatedLines != null && updatedData.UnallocatedLines.Any(line =>
                                line.OriginalApplyLine != line.ApplyLine ||
                                string.Compare(line.OriginalLineNumber, line.LineNumber, StringComparison.OrdinalIgnoreCase) != 0 ||
                                !AmountUtils.AreEqual(line.OriginalQuantity, line.Quantity) ||
                                !AmountUtils.AreEqual(line.OriginalUnitPrice, line.UnitPrice) ||
                                !AmountUtils.AreEqual(line.OriginalLineTotal, line.LineTotal) ||
                                string.Compare(line.OriginalUnitOfMeasure, line.UnitOfMeasure, StringComparison.OrdinalIgnoreCase) != 0 ||
                                string.Compare(line.OriginalDescription, line.Description, StringComparison.OrdinalIgnoreCase) != 0))
                {
                    return true;
                }
                return false;
            }
            return true;
        }
        #endregion REGION Public values

        #region REGION GetCancelConfirmationMessage

        public string GetCancelConfirmationMessage(string sessionId, string docId, string language)
        {
            ICAL.KTAAccess.Document ktaReviewDocumentAccess = new ICAL.KTAAccess.Document(sessionId, docId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, ktaReviewDocumentAccess, false, "EN");
            try
            {
                // The client is fetched with EN and then switched to the caller's language before
                // the lookup is built from it.
                client.Language = language;
                TextMessageLookup lookup = new TextMessageLookup(client.ProjectContext.Settings, "INF", client.ProjectContext.ProjectData, false);
                return lookup.GetText(12);
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }
        #endregion REGION GetCancelConfirmationMessage


    }
}
