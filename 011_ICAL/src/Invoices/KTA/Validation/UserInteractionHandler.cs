/*
 * Reads and answers the dialog that DocumentFieldValidator keeps in "IPA.Dialog." storage fields.
 * GetFormState returns the current question, its type, its field and the info text for display.
 * RevalidateFieldWithResponse stores the user's answer for a field that has a pending request,
 * then triggers revalidation, which the validator picks up through the stored Field and Response
 * values.
 */
using System.Collections.Generic;
using ICAL.Framework.UserInteraction;
using ICAL.Framework.Util;
using ICAL.Invoices.KTA.Validation.Data;
using ICAL.KTAAccess;
using Newtonsoft.Json;

namespace ICAL.Invoices.KTA.Validation
{
    public class UserInteractionHandler
    {
        public UserInteractionFormState GetFormState(string sessionId, string documentId)
        {
            var document = new Document(sessionId, documentId);

            return new UserInteractionFormState()
                       {
                           ConfirmationDecisionType = document 
                           .GetStorageFieldValue("IPA.Dialog.", "DecisionType"),
                        ConfirmationMessage = document
                           .GetStorageFieldValue("IPA.Dialog.", "MessageText"), 
                        ConfirmationField = document
                           .GetStorageFieldValue("IPA.Dialog.", "Field"),
                        InfoMessage = StringUtils.Trim(document
                           .GetStorageFieldValue("IPA.Dialog.", "InfoMessage"), "")
                    };
        }

        /// <summary>
        /// Returns the Key of the first request for fieldName, or null when requests is null or
        /// nothing matches.
        /// </summary>
        private string FindKey(UserDecisionRequest[] requests, string fieldName)
        {
            if (requests != null)
            {
                foreach (UserDecisionRequest request in requests)
                {
                    if (request.FieldName == fieldName) return request.Key;
                }
            }

            return null;
        }

        public void RevalidateFieldWithResponse(string sessionId, string documentId, string fieldName, string response)
        {
            var document = new Document(sessionId, documentId);
            var requestsstr = document.GetStorageFieldValue("IPA.Dialog.", "PendingRequests");

            var requests = (requestsstr == null) ? null : JsonConvert.DeserializeObject<UserDecisionRequest[]>(requestsstr);
            var key = FindKey(requests, fieldName);
            // An answer for a field without a pending request is ignored and nothing is written.
            if (key != null)
            {
                document.SetStorageFieldValue("IPA.Dialog.", "Field", fieldName);
                document.SetStorageFieldValue("IPA.Dialog.", "Response", response);
                // Submitted before revalidation so that the validator reads this Field and
                // Response.
                document.SubmitChanges();
                // With several open requests, the answered field goes first, followed by each
                // other field that has a request, with duplicates dropped. For example, requests
                // for A and B with an answer for B give [B, A].
                if (requests.Length == 1)
                {
                    document.ValidateSingleField(new string[] { fieldName });
                }
                else
                {   
                    List<string> multipleFieldNames = new List<string>();
                    multipleFieldNames.Add(fieldName);
                    foreach (UserDecisionRequest request in requests)
                    {
                        if (!multipleFieldNames.Contains(request.FieldName))
                            multipleFieldNames.Add(request.FieldName);
                    }
                    document.ValidateSingleField(multipleFieldNames.ToArray());
                }
            }
        }
    }
}
