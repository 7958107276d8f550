/*
 * Serves the validation form. It builds the form's instructions and invalid-reason choices, and
 * re-translates a document's pending dialog texts and fields when the language changes. It also
 * reports document metadata, lists permitted alternate payees and stores a chosen payee. Each
 * public method opens the document from the session and document ids and borrows an InvoicesClient
 * from InvoicesClientManager.Instance. The client is handed back in a finally block, so it is
 * released even when a step throws. Private helpers receive the borrowed client instead of
 * obtaining their own.
 */
using ICAL.KTAAccess;
using System.Collections.Generic;
using ICAL.Invoices.KTA.Validation.Data;
using Newtonsoft.Json;
using ICAL.Framework.Util;
using ICAL.Invoices.KTA.Component;
using System.Text;
using System.Threading;
using ICAL.ComponentAccess;
using ICAL.Invoices.Event;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Data;
using ICAL.Framework.Settings;
using System;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.KTA.Validation
{
    public class ValidationFormHandler
    {
        public FormData GetFormData(string sessionId, string documentId, string language)
        {
            FormData data = new FormData();

            Document doc = new Document(sessionId, documentId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, language);

            try
            {
                data.Instructions = GetInstructions(client);
                data.InvalidReasonOptions = GetInvalidReasonOptions(client);
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
            
            return data;
        }

        public void ApplyLanguage(string sessionId, string documentId, string language)
        {
            Document doc = new Document(sessionId, documentId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, language);

            try
            {
                TextMessageTranslator messageTranslator = new TextMessageTranslator(client.ProjectContext);
                // Nothing is written when the document's current language already matches the
                // client's language.
                string currentLanguage = messageTranslator.GetCurrentLanguage(doc);

                if (currentLanguage != client.Language)
                {
                    // Pending user decision requests are stored as a JSON array; each request's
                    // message text is translated and the array is written back. A missing value
                    // leaves requests null, and nothing is stored.
                    string json = doc.GetStorageFieldValue("IPA.Dialog.", "PendingRequests");
                    UserDecisionRequest[] requests = json != null ? JsonConvert.DeserializeObject<UserDecisionRequest[]>(json) : null;                    
                    if (requests != null)
                    {
                        foreach (UserDecisionRequest request in requests)
                        {
                            request.MessageText = messageTranslator.TranslateInfoMessage(request.MessageText, client.Language);
                        }

                        json = JsonConvert.SerializeObject(requests);

                        doc.SetStorageFieldValue("IPA.Dialog.", "PendingRequests", json);
                    }

                    string messageText = doc.GetStorageFieldValue("IPA.Dialog.", "MessageText");
                    // The dialog message is rewritten only when it has text.
                    if (!string.IsNullOrEmpty(messageText))
                    {
                        doc.SetStorageFieldValue("IPA.Dialog.", "MessageText", messageTranslator.TranslateInfoMessage(messageText, client.Language));
                    }

                    // Every field is preloaded by name and translated to the client language, and
                    // all changes are submitted in a single call at the end.
                    doc.PreloadFields(doc.FieldNames, null);
                    messageTranslator.Translate(doc, client.Language);       
                    doc.SubmitChanges();
                }
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }

        private string GetInstructions(InvoicesClient client)
        {            
            string instructions = client.ProjectContext.Settings.GetStringSetting("INS", "Instructions");
            // A null or empty INS/Instructions setting falls back to an ERR lookup text.
            if (string.IsNullOrEmpty(instructions))
                return new TextMessageLookup(client.ProjectContext.Settings, "ERR", client.ProjectContext.ProjectData).GetText(161);

            return instructions;
        }

        private Option[] GetInvalidReasonOptions(InvoicesClient client)
        {
            TextMessageLookup textMessage = new TextMessageLookup(client.ProjectContext.Settings, "IVR", client.ProjectContext.ProjectData, false);

            List<Option> options = new List<Option>();

            // The first entry pairs the IVR/DEFAULTTEXT setting with IVR lookup text 0.
            options.Add(new Option(client.ProjectContext.Settings.GetStringSetting("IVR", "DEFAULTTEXT"), textMessage.GetText(0)));

            IDictionary<string, ISettingSimple> verifierDisplaySettings = client.ProjectContext.Settings.GetDictionarySetting("IVR", "VERIFIERDISPLAY");

            // VERIFIERDISPLAY keys are read as "1" to Count, so three settings mean keys "1", "2"
            // and "3". Each text comes from the IVR lookup at the same index and falls back to the
            // setting value when empty.
            for (int i = 1; i <= verifierDisplaySettings.Count; i++)
            {
                string value = verifierDisplaySettings[i.ToString()].GetStringValue();
                string text = textMessage.GetText(i);
                if (string.IsNullOrEmpty(text))
                    text = value;

                options.Add(new Option(value, text));
            }
            
            // Sorting by display text means the default entry has no fixed position in the result.
            options.Sort((Option a, Option b) =>
            {
                    return a.Text.CompareTo(b.Text);
            });

            return options.ToArray();
        }

        public DocumentMetaData GetDocumentMetaData(string sessionId, string documentId, string language)
        {
            Document doc = new Document(sessionId, documentId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, language);

            try
            {
                DocumentMetaData meta = new DocumentMetaData();

                ICAL.Invoices.Component.IFieldSettingsLookup lookup = client.ProjectContext.FieldSettingsLookup;

                meta.EmployeePartition = client.ProjectContext.Settings.ClientData.EmployeePartition.ToString();
                meta.VendorPartition = client.ProjectContext.Settings.ClientData.VendorPartition.ToString();
                meta.ProfileId = client.ProjectContext.Settings.ClientData.ProfileID;
                meta.AlternatePayeeActive = lookup.GetFieldSettings("AlternatePayee").Active;
                // A missing VendorID field setting yields false.
                meta.VendorIDActive = lookup.GetFieldSettings("VendorID")?.Active ?? false;
                meta.EmployeeIDActive = lookup.GetFieldSettings("EmployeeID").Active;
                meta.PONumberActive = lookup.GetFieldSettings("PONumber").Active;
                string storageVal = doc.GetStorageFieldValue("PIXDOCUMENT");
                // Upper-casing makes "true", "True" and "TRUE" all count; a missing value counts
                // as false.
                meta.IsPixDocument = storageVal != null && storageVal.ToUpper() == "TRUE";
                meta.PIXType = doc.GetStorageFieldValue("PIXTYPE");
                meta.OriginalClass = doc.GetStorageFieldValue("OriginalClass");
                // Uses the same helper as the public GetPermittedPayees, so the list always has at
                // least one entry.
                meta.PermittedPayees = GetPermittedPayees(client, doc).ToArray();

                return meta;
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }

        public List<Option> GetPermittedPayees(string sessionId, string documentId, string language)
        {
            Document doc = new Document(sessionId, documentId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, language);

            try
            {
                return GetPermittedPayees(client, doc);
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }

        /// <summary>
        /// Reads the current vendor's comma-separated PermittedPayee list and looks each payee up
        /// as a vendor address. Payees that resolve to no address are skipped.
        /// </summary>
        private List<Option> GetPermittedPayees(InvoicesClient client, Document doc)
        {
            List<Option> options = new List<Option>();

            VendorUtils vendorUtils = new VendorUtils(client.ProjectContext.Settings);
            InvoiceDocument invoiceDoc = new InvoiceDocument(client.ProjectContext, doc);
            VendorAddress vendorAddr = invoiceDoc.VendorAddressField.GetAddress(invoiceDoc.VendorKey);
            if (vendorAddr != null && !string.IsNullOrEmpty(vendorAddr.PermittedPayee))
            {
                List<string> payees = StringUtils.Split(vendorAddr.PermittedPayee, ',', false);
                foreach (string payee in payees)
                {
                    // The lookup key is adjusted with true as second argument. The option value is
                    // the found vendor's ID adjusted with false. The option text is that value, a
                    // space and the vendor's address string.
                    string lookUpPayee = vendorUtils.AdjustVendorID(payee, true, false);
                    VendorAddress vendor = invoiceDoc.VendorAddressField.GetAddress(lookUpPayee);
                    if (vendor != null)
                    {
                        string value = vendorUtils.AdjustVendorID(vendor.ID, false, false);
                        StringBuilder builder = new StringBuilder();
                        builder.Append(value);
                        builder.Append(' ');
                        builder.Append(VendorAddressSearchField.ToString(vendor));
                        options.Add(new Option(value, builder.ToString()));
                    }
                }
            }

            // When no payee resolves, a single "-" option with info message text is returned, so
            // callers never get an empty list.
            if (options.Count == 0)
            {
                options.Add(new Option("-", client.InfoMessageLookup.GetText(10)));
            }

            return options;
        }

        public void SubmitSelectedPermittedPayee(string sessionId, string documentId, string value)
        {
            // Only non-empty values that pass StringUtils.IsDigits go on, which rejects the "-"
            // placeholder before any client is borrowed.
            if (string.IsNullOrEmpty(value) || !StringUtils.IsDigits(value, 0))
                return;

            Document doc = new Document(sessionId, documentId);
            // The language is taken from the current thread's culture name, where the other
            // methods receive it as an argument.
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, Thread.CurrentThread.CurrentCulture.Name);

            try
            {
                string blankValue = client.InfoMessageLookup.GetText(10);
                // A value equal to the placeholder's display text is ignored as well.
                if (value == blankValue)
                    return;

                VendorUtils vendorUtils = new VendorUtils(client.ProjectContext.Settings);
                InvoiceDocument invoiceDoc = new InvoiceDocument(client.ProjectContext, doc);
                VendorAddress vendor = invoiceDoc.VendorAddressField.GetAddress(vendorUtils.AdjustVendorID(value, true, false));
                IField field = doc.GetField("AlternatePayee");
                // The field changes only when the value resolves to a vendor and the document has
                // an AlternatePayee field; otherwise nothing is written.
                if (vendor != null && field != null)
                {
                    field.Text = value;
                    // The change is submitted before the two validation calls run.
                    doc.SubmitChanges();
                    DocumentFieldValidator.ValidateWithFieldValue(documentId, "AlternatePayee", value);

                    doc.ValidateSingleField("AlternatePayee");
                }
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }                
        }
    }
}
