/*
 * Validates requested fields of a capture document, then runs document-level VAT registration and
 * user-exit checks. Validate turns incoming field descriptors into field or table names, and
 * ValidateFields sorts them by fieldOrder, preloads them together with related vendor and amount
 * fields, and runs each field's handler through ValidateField. In verifier mode a yes/no dialog is
 * carried between calls in "IPA.Dialog." storage fields. InitializeUserInteraction loads pending
 * requests and the stored answer into a UIContext before validation, and HandleUserInteraction
 * writes the next request back afterwards. The static valuesForValidation map supplies
 * per-document override values, which are set by ValidateWithFieldValue and dropped when
 * ValidateFields finishes for that document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Logger;
using ICAL.Framework.UserInteraction;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Event.Document.Invoices;
using ICAL.Invoices.Event.Field.Invoices;
using ICAL.Invoices.KTA.Validation.Data;
using ICAL.Invoices.Util;
using ICAL.KTAAccess;
using Newtonsoft.Json;
using ICAL.Invoices.Component;

namespace ICAL.Invoices.KTA.Validation
{
    public class DocumentFieldValidator
    {
        private const bool TracePerformance = false;

        /// <summary>
        /// Resolved through the client manager singleton on every access rather than cached in a
        /// field.
        /// </summary>
        private static ILogger Logger
        {
            get { return InvoicesClientManager.Instance.Logger; }
        }

        /// <summary>
        /// Special value for list of fields meaning all fields
        /// </summary>
        private const string Any = "*";

        #region PreloadList definition

        /// <summary>
        /// Always preloaded, whatever fields are validated, and copied at the start of each
        /// ValidateFields call.
        /// </summary>
        private static readonly List<string> preloadedFieldsDefault;
        /// <summary>
        /// Preloaded when any validated field is in this set, and also whenever VendorID is
        /// validated.
        /// </summary>
        private static readonly HashSet<string> preloadedFieldsAmount;
        /// <summary>
        /// Preloaded only when VendorID is among the validated fields.
        /// </summary>
        private static readonly HashSet<string> preloadedFieldsVendor;
        private static readonly HashSet<string> preloadedTablesAmount;

        /// <summary>
        /// Field order sorting
        /// </summary>
        static readonly Dictionary<string, int> fieldOrder = new Dictionary<string, int>();

        /// <summary>
        /// Table IDs mapping to TS table name
        /// </summary>
        static readonly Dictionary<string, string> tablesById;

        static DocumentFieldValidator()
        {
            preloadedFieldsDefault = new List<string> {"VendorID", "SiteID"};

            preloadedFieldsVendor = new HashSet<string>
                                        {
                                            "VendorCity", "VendorIndexID", "VendorName1",
                                            "VendorName2", "VendorState", "VendorStreet1", "VendorStreet2", "VendorVAT", "VendorVATRegNo",
                                            "PONumber", "POExtension", "InvoiceNumber", "AccountNumber", "BankAccount", "BankAccountCode",
                                            "AlternatePayee", "EmployeeID", "CompanyCode"
                                        };

            preloadedFieldsAmount = new HashSet<string>
                                        {
                                            "Total", "Currency", "AmountMiscellaneous",
                                            "DocumentType", "ICMS", "InvalidReason", "InvoiceType", "ISRRetention", "POType",
                                            "HarmonisedSalesTax", "AmountWithholdingTax", "NetAmount0", "NetAmount1", "NetAmount2",
                                            "NetAmount3", "NetAmount4", "TaxAmount1", "TaxAmount2", "TaxAmount3", "TaxAmount4",
                                            "TaxRate1", "TaxRate2", "TaxRate3", "TaxRate4", "Postage", "Discount", "ProvincialSalesTax"
                                        };

            preloadedTablesAmount = new HashSet<string>();
            preloadedTablesAmount.Add("LineItems");

            // Each Add takes the next rank from 0, so DocumentType is 0, CompanyCode 1 and Total
            // 21; a duplicate name would make Add throw and the type fail to initialize.
            int i = 0;
            fieldOrder.Add("DocumentType", i++);
            fieldOrder.Add("CompanyCode", i++);
            fieldOrder.Add("InvoiceNumber", i++);
            fieldOrder.Add("InvoiceDate", i++);
            fieldOrder.Add("VendorID", i++);
            fieldOrder.Add("PONumber", i++);
            fieldOrder.Add("BillToName", i++);
            fieldOrder.Add("NetAmount0", i++);
            fieldOrder.Add("NetAmount1", i++);
            fieldOrder.Add("NetAmount2", i++);
            fieldOrder.Add("NetAmount3", i++);
            fieldOrder.Add("NetAmount4", i++);
            fieldOrder.Add("Postage", i++);
            fieldOrder.Add("TaxRate1", i++);
            fieldOrder.Add("TaxRate2", i++);
            fieldOrder.Add("TaxRate3", i++);
            fieldOrder.Add("TaxRate4", i++);
            fieldOrder.Add("TaxAmount1", i++);
            fieldOrder.Add("TaxAmount2", i++);
            fieldOrder.Add("TaxAmount3", i++);
            fieldOrder.Add("TaxAmount4", i++);
            fieldOrder.Add("Total", i++);
            fieldOrder.Add("Currency", i++);
            fieldOrder.Add("AmountWithholdingTax", i++);
            fieldOrder.Add("LineItems", i++);
            fieldOrder.Add("POType", i++);
            fieldOrder.Add("InvalidReason", i++);
            fieldOrder.Add("InvoiceType", i++);
            fieldOrder.Add("EmployeeID", i++);
            fieldOrder.Add("ProvincialSalesTax", i++);
            fieldOrder.Add("PORNumber", i++);
            fieldOrder.Add("PaymentReference", i++);
            fieldOrder.Add("AccountNumber", i++);
            fieldOrder.Add("BankAccount", i++);
            fieldOrder.Add("BankAccountCode", i++);
            fieldOrder.Add("SiteID", i++);
            fieldOrder.Add("AmountMiscellaneous", i++);
            fieldOrder.Add("ExchangeRate", i++);
            fieldOrder.Add("Discount", i++);
            fieldOrder.Add("PORSubscriberNo", i++);
            fieldOrder.Add("LocalVATAmount", i++);
            fieldOrder.Add("VendorVAT", i++);
            fieldOrder.Add("BillToVATRegNo", i++);
            fieldOrder.Add("ICMS", i++);
            fieldOrder.Add("POExtension", i++);
            fieldOrder.Add("DeliveryNote", i++);
            fieldOrder.Add("DueDate", i++);
            fieldOrder.Add("DeliveryDate", i++);
            fieldOrder.Add("ISRRetention", i++);
            fieldOrder.Add("Custom1", i++);
            fieldOrder.Add("Custom2", i++);
            fieldOrder.Add("Custom3", i++);
            fieldOrder.Add("Custom4", i++);
            fieldOrder.Add("Custom5", i++);
            fieldOrder.Add("IBAN", i++);
            fieldOrder.Add("BIC", i++);
            fieldOrder.Add("YourRef", i++);
            fieldOrder.Add("AlternatePayee", i++);
            fieldOrder.Add("HarmonisedSalesTax", i++);
            fieldOrder.Add("MexicanUUID", i++);

            tablesById = new Dictionary<string, string>();
            // Only this table id is known; Validate drops table descriptors whose id is not a key
            // here.
            tablesById["60EE83776A124EE6BFA60A65A57F2FD2"] = "LineItems";
        }

        #endregion

        /// <summary>
        /// Restores the dialog state saved by HandleUserInteraction in the previous run, so that
        /// handlers see both the still-open questions and the user's answer to the one that was
        /// shown.
        /// </summary>
        private void InitializeUserInteraction(InvoicesClient client, Document doc, UIContext uiContext, List<string> fieldNames)
        {

            string requestsstr = doc.GetStorageFieldValue("IPA.Dialog.", "PendingRequests");
            // A null storage value means no dialog is stored; the empty string written when none
            // are pending does not go through this null check.
            UserDecisionRequest[] requests = (requestsstr == null) ? null : JsonConvert.DeserializeObject<UserDecisionRequest[]>(requestsstr);

            if (requests != null)
            {
                foreach (var req in requests)
                {
                    uiContext.AddDecisionRequest(req);
                }
            }

            // Without restored requests there is nothing an answer could belong to, so any stored
            // response is ignored.
            if (uiContext.DecisionRequests.Length == 0)
                return;

            UserDecisionResponse response = null;
            string responseStr = doc.GetStorageFieldValue("IPA.Dialog.", "Response");
            string thisFieldName = doc.GetStorageFieldValue("IPA.Dialog.", "Field");

            if (!string.IsNullOrEmpty(responseStr))
            {
                // Upper-casing lets "yes", "Ok" or "true" count as acceptance; any other text, for
                // example "No", gives Accepted = false.
                responseStr = responseStr.ToUpper();

                int index = -1;

                // The first request whose FieldName matches the stored Field receives the answer.
                for (var i = 0; i < uiContext.DecisionRequests.Length; i++)
                {
                    if (uiContext.DecisionRequests[i].FieldName == thisFieldName)
                    {
                        index = i;
                        break;
                    }
                }

                // An answer for a field with no pending request is discarded, and all restored
                // requests stay open.
                if (index == -1)
                {
                    return;
                }
                else
                {
                    // The response carries the request's Key so a handler can match it; the
                    // request is removed so the same question is not asked again in this run.
                    response = new UserDecisionResponse { 
                        Key = uiContext.DecisionRequests[index].Key, 
                        Accepted = (responseStr == "YES" || responseStr == "TRUE" || responseStr == "OK") };
                    uiContext.AddDecisionResponse(response);
                    uiContext.RemoveDecisionRequestAt(index);
                    Logger.Debug("Adding response: " + response.Key + " => " + responseStr);
                }
            }
        }

        /// <summary>
        /// Writes the dialog state back after all fields are validated: info messages joined by
        /// newlines, the first open request as the visible question, and all open requests as JSON
        /// for the next run.
        /// </summary>
        private void HandleUserInteraction(InvoicesClient client, Document doc, UIContext uiContext)
        {
            if (uiContext.InfoMessages.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string infoMessage in uiContext.InfoMessages)
                {
                    if (sb.Length > 0)
                        sb.Append('\n');
                    sb.Append(infoMessage);
                }

                doc.SetStorageFieldValue("IPA.Dialog.", "InfoMessage", sb.ToString());
            }
            else
            {
                // Cleared explicitly so an info message from an earlier run does not remain on the
                // form.
                doc.SetStorageFieldValue("IPA.Dialog.", "InfoMessage", "");
            }

            // Only the first open request is shown; the rest wait in PendingRequests until it has
            // been answered.
            if (uiContext.DecisionRequests.Length > 0)
            {
                Logger.Debug("Writing decision request: " + uiContext.DecisionRequests[0].MessageText);

                doc.SetStorageFieldValue("IPA.Dialog.", "DecisionType",
                                          (uiContext.DecisionRequests[0].Type == DecisionType.YesNo) ? "YesNo" : "OkCancel");

                doc.SetStorageFieldValue("IPA.Dialog.", "MessageText", uiContext.DecisionRequests[0].MessageText);
                doc.SetStorageFieldValue("IPA.Dialog.", "Field", uiContext.DecisionRequests[0].FieldName);

                IField field = doc.GetField(uiContext.DecisionRequests[0].FieldName);

                // Marks the question's field invalid with message 11 so the form draws attention
                // to it; a field that is already invalid keeps its own error text. ValidateField
                // later treats this marker as valid.
                if (field.Valid)
                {
                    field.Valid = false;
                    field.ErrorDescription = client.InfoMessageLookup.GetText(11, null);
                }
            }
            else
            {
                // Cleared so the form shows no question when nothing is pending.
                doc.SetStorageFieldValue("IPA.Dialog.", "MessageText", "");
                doc.SetStorageFieldValue("IPA.Dialog.", "Field", "");
            }

            // update pending requests field
            string requestsstr = (uiContext.DecisionRequests.Length > 0) ? JsonConvert.SerializeObject(uiContext.DecisionRequests, Formatting.None) : "";
            // An empty string, rather than null, is stored when no requests remain.
            doc.SetStorageFieldValue("IPA.Dialog.", "PendingRequests", requestsstr);
            // The answer is cleared so it is consumed in only one run.
            doc.SetStorageFieldValue("IPA.Dialog.", "Response", "");
        }

        /// <summary>
        /// Entry point taking raw descriptors; anything other than object[][] yields an empty name
        /// list, yet ValidateFields still runs.
        /// </summary>
        public void Validate(string sessionID, string documentID, object listOfFieldNames)
        {
            if (string.IsNullOrEmpty(documentID)) return;

            List<string> fieldNames = new List<string>();
            object[][] listOfFieldNamesObjects = listOfFieldNames as object[][];

            if (listOfFieldNamesObjects != null)
            {
                foreach (object[] objects in listOfFieldNamesObjects)
                {
                    // Each descriptor is expected to hold the table id at 0, the field name at 1
                    // and an int field id at 3; other lengths are skipped.
                    if (objects.Length != 4) continue;
                    // Unboxing needs objects[3] to be a boxed int, otherwise an
                    // InvalidCastException is thrown.
                    var fieldId = (short)((int)objects[3]);
                    var name = objects[1] as string;
                    
                    // With a negative id, an empty name selects the table and a name selects that
                    // field; a non-negative id is a table column and selects its table. For
                    // example, a descriptor with name "Total" and id -1 gives "Total", and one
                    // with id 3 gives "LineItems".
                    if ((string.IsNullOrEmpty(name)) && (fieldId < 0))
                    {
                        var tableGuid = (string)objects[0];
                        string tableName;
                        if (tablesById.TryGetValue(tableGuid, out tableName)) 
                            if (!fieldNames.Contains(tableName))
                                fieldNames.Add(tableName);
                    }else
                    if (fieldId < 0)
                    {
                        // Contains checks keep each name once, so several columns of one table add
                        // the table a single time.
                        if (!fieldNames.Contains(name))
                            fieldNames.Add(name);
                    }
                    else
                    {
                        var tableGuid = (string)objects[0];
                        string tableName;
                        if (tablesById.TryGetValue(tableGuid, out tableName)) 
                            if (!fieldNames.Contains(tableName))
                                fieldNames.Add(tableName);
                    }
                }
            }

            ValidateFields(sessionID, documentID, fieldNames);
        }

        /// <summary>
        /// Comparison for sorting; names missing from fieldOrder get 9999 and go after all listed
        /// fields, so "Total" (21) sorts before an unlisted name.
        /// </summary>
        private int CompareTSFieldPosition(string name1, string name2)
        {
            int order1 = fieldOrder.ContainsKey(name1) ? fieldOrder[name1] : 9999;
            int order2 = fieldOrder.ContainsKey(name2) ? fieldOrder[name2] : 9999;

            return order1.CompareTo(order2);
        }

        #region VALIDATION
        /// <summary>
        /// Drives a full validation pass: dialog restore, sort, preload, per-field validation,
        /// dialog write-back, submit, then the document-level checks. The caller's fieldNames list
        /// is modified in place.
        /// </summary>
        public void ValidateFields(string sessionID, string documentID, List<string> fieldNames)
        {
            if (string.IsNullOrEmpty(documentID)) return;

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            Document doc = new Document(sessionID, documentID);
      
            var memberClient = InvoicesClientManager.Instance.GetClient(sessionID, doc, true, "EN");

            var validationResult = true;

            try
            {
                var isVerifier = memberClient.ProjectContext.ProjectData.IsVerifier;
                // uiContext is null outside verifier mode, and ValidateField then skips all dialog
                // handling.
                var uiContext = isVerifier ? new UIContext { FieldNames = fieldNames } : null;

                if (isVerifier)
                {
                    memberClient.Language = Thread.CurrentThread.CurrentCulture.Name;
                    InitializeUserInteraction(memberClient, doc, uiContext, fieldNames);
                }
                else
                {
                    // Outside verifier mode the line items table is always validated, even when
                    // not requested.
                    if (!fieldNames.Contains("LineItems"))
                        fieldNames.Add("LineItems");
                }

                if (fieldNames.Count > 1)
                {
                    // List.Sort is not stable, so two names both missing from fieldOrder may end
                    // up in either order.
                    fieldNames.Sort(CompareTSFieldPosition);
                }

                List<string> fieldsToPreload = new List<string>(preloadedFieldsDefault);

                bool needsAmountInfo = false;
                bool needsVendorInfo = false;

                foreach (string fieldName in fieldNames)
                {
                    fieldsToPreload.Add(fieldName);
                    // Example: validating InvoiceDate and Total preloads VendorID, SiteID,
                    // InvoiceDate, Total and the amount set, because Total belongs to it; VendorID
                    // alone would also add the vendor set.
                    needsAmountInfo = needsAmountInfo || preloadedFieldsAmount.Contains(fieldName);
                    needsVendorInfo = needsVendorInfo || fieldName.Equals("VendorID");
                }

                if (needsVendorInfo)
                {
                    fieldsToPreload.AddRange(preloadedFieldsVendor);
                    fieldsToPreload.AddRange(preloadedFieldsAmount);
                }
                else if (needsAmountInfo)
                {
                    fieldsToPreload.AddRange(preloadedFieldsAmount);
                }

                // Preloading before the loop lets the handlers read related fields from the cache
                // instead of fetching them one by one.
                doc.PreloadFields(fieldsToPreload, null);

                // Every field is validated even after one fails; a single failure makes
                // validationResult false.
                foreach (var s in fieldNames)
                {
                    var result = ValidateField(memberClient, doc, s, uiContext);

                    if (!result) validationResult = false;
                }

                if (isVerifier)
                {
                    HandleUserInteraction(memberClient, doc, uiContext);
                }

                // Runs before SubmitChanges so that inactive fields set back to valid are saved in
                // the same submit.
                CheckInactiveInvalidFields(memberClient, doc);

                doc.SubmitChanges();

                //validate BillVATRegNo and VendorVATRegNo if requested plus user exit event could set those fields to valid
                List<string> fieldsThatCouldBeSet = new List<string> {"VendorVATRegNo", "BillToVATRegNo"};
                
                // In verifier mode the saved document is read back, and the later checks run only
                // if no field is invalid apart from the two VAT registration fields, which the
                // steps below may still set.
                if (isVerifier && validationResult)
                    validationResult = doc.CoreDocument.DocumentService.GetDocument(doc.SessionId, null, doc.Id).Fields.Find((Agility.Sdk.Model.Capture.RuntimeFieldData f) =>
                        { return (!f.Valid) && (!fieldsThatCouldBeSet.Contains(f.Name)); }) == null;
                    
                if (!isVerifier || validationResult)
                {
                    // A second Document built from doc carries the document-level changes; it is
                    // submitted on its own below.
                    Document pixdoc = new Document(doc);
                    Invoices_Document_Validate docValidate =
                        new Invoices_Document_Validate(memberClient.ProjectContext);

                    InvoiceDocument invDoc = new InvoiceDocument(memberClient.ProjectContext, pixdoc);
                    // The result of SetVATRegNumbers decides whether the VAT fields are validated;
                    // the user-exit validation below runs either way.
                    bool continueValidation = docValidate.SetVATRegNumbers(invDoc);
                    bool isPix = PixUtils.IsPixDocument(doc);
                    bool documentValid = true;
                    if (continueValidation)
                    {
                        if(!isPix)
                            foreach (string fieldName in fieldsThatCouldBeSet)
                            {
                                // A fresh UIContext has an empty ValidatedFields, so these two
                                // fields are not skipped as already processed.
                                ValidateField(memberClient, pixdoc, fieldName, new UIContext{ FieldNames = fieldNames});
                            }
                        docValidate.ValidateVATRegNumbers(invDoc, ref documentValid);
                    }
                    docValidate.ValidateViaUserExit(pixdoc, ref documentValid);
                    CheckInactiveInvalidFields(memberClient, pixdoc);
                    pixdoc.SubmitChanges();
                }
            }
            finally
            {
                // Runs even when validation throws: the client is released and this document's
                // override values are removed so they do not leak into a later run.
                InvoicesClientManager.Instance.ReleaseClient(memberClient);

                if (valuesForValidation != null) {
                    if (valuesForValidation.ContainsKey(documentID))
                        valuesForValidation.Remove(documentID);
                }

                string fieldNamesString = "";

                Logger.Debug("Validation of " + fieldNames.Count + " fields for document " + doc.Id + " took " + stopWatch.ElapsedMilliseconds + " ms" + fieldNamesString);
            }
        }

        /// <summary>
        /// Validates one field and returns its final Valid flag. A missing field is logged and
        /// counts as valid. A field without a registered or settings-based handler is forced valid
        /// with its error cleared.
        /// </summary>
        private bool ValidateField(InvoicesClient client, Document doc, string fieldName, UIContext uiContext)
        {
            IField field = doc.GetField(fieldName);

            if (field == null)
            {
                Logger.Error("Unable to validate field " + fieldName + " - field not found");
                return true;
            }

            // Handlers are looked up by internal name, while the field settings check below uses
            // the name as passed in.
            string fieldIdentification = client.ProjectContext.FieldNameMapping.GetInternalName(field.Name);

            IFieldValidateEventHandler handler = client.FieldValidateHandlers.Get(fieldIdentification);

            if ((handler == null) && (client.ProjectContext.FieldSettingsLookup.GetFieldSettings(fieldName) != null))
            {
                handler = new CustomValidate(client.ProjectContext);
            }

            if (handler != null)
            {
                Logger.Debug("Validate " + field.Name);
                // An override from ValidateWithFieldValue replaces the field text before
                // validating, since the document does not yet hold that value.
                if ((valuesForValidation != null) && valuesForValidation.ContainsKey(doc.Id) && valuesForValidation[doc.Id].ContainsKey(fieldName))
                    field.Text = valuesForValidation[doc.Id][fieldName];
                bool valid = field.Valid;
                bool fieldProcessed = false;
                if (uiContext != null)
                {
                  fieldProcessed = uiContext.ValidatedFields.Contains(fieldIdentification);
                  // An error equal to message 11 is only the dialog marker written by
                  // HandleUserInteraction, so validation starts from valid rather than keeping it.
                  if (!valid && (field.ErrorDescription == client.InfoMessageLookup.GetText(11, null)))
                  {
                    valid = true;
                  }
                  uiContext.EntryFieldName = fieldIdentification;
                  // Recording the internal name makes a later call for the same field in this run
                  // skip the handlers.
                  uiContext.ValidatedFields.Add(fieldIdentification);
                }

                if (!fieldProcessed)
                {
                  // PreValidate and Validate share valid by ref; the handler's final value is what
                  // gets stored.
                  handler.PreValidate(doc, field, ref valid);
                  handler.Validate(doc, field, ref valid, uiContext);
                  field.Valid = valid;
                }
                else
                {
                  Logger.Debug("Skipping validation of " + field.Name + " as it's validation has already been triggered by another field");
                }
            }
            else 
            {
                field.Valid = true;
                field.ErrorDescription = "";
            }

            return field.Valid;
        }

        /// <summary>
        /// Runs the document-level validation handler on doc, starting from a result of true.
        /// </summary>
        internal void DocumentValidate(ProjectContext ctx, Document doc)
        {
            Logger.Debug("Validate document");
            Invoices_Document_Validate handler = new Invoices_Document_Validate(ctx);
            bool result = true;
            handler.Validate(doc, ref result);
        }

        /// <summary>
        /// Path for validation using a user exit, where the values of validated fields are updated at the same time
        /// as the method is called. The values of those fields are not available from the document in this case. This
        /// map specifies those field names for those document ID's.
        /// </summary>
        static Dictionary<string, Dictionary<string, string>> valuesForValidation = null;

        /// <summary>
        /// Specifies the new field value for validation
        /// </summary>
        /// <param name="docId">Document ID</param>
        /// <param name="fieldName">Field name</param>
        /// <param name="value">Field value to be used for validation</param>
        internal static void ValidateWithFieldValue(string docId, string fieldName, string value)
        {
            // The map is created on first use; for each document and field the latest value wins.
            // ValidateField consumes the entry, and ValidateFields removes the document's entries
            // when it finishes.
            Dictionary<string, string> fieldValues = null;
            if (valuesForValidation == null)
                valuesForValidation = new Dictionary<string, Dictionary<string, string>>();
            if (!valuesForValidation.TryGetValue(docId, out fieldValues))
            {
                fieldValues = new Dictionary<string, string>();
                valuesForValidation[docId] = fieldValues;
            }
            fieldValues[fieldName] = value;
        }
        #endregion

        /// <summary>
        /// Make sure inactive fields are not set to invalid by sloppy programmers in customer
        /// extensions. This check is made by this method, in the case something fishy has been detected.
        /// </summary>
        private void CheckInactiveInvalidFields(InvoicesClient client, Document doc)
        {
            // Only cached fields whose status was changed in this run are checked; an invalid one
            // whose settings mark it inactive is logged, set valid and has its error cleared.
            // Fields without settings are left unchanged.
            IFieldSettingsLookup sl = client.ProjectContext.FieldSettingsLookup;
            
            foreach (IField field in doc.GetCachedFields())
            {
                ICAL.KTAAccess.Field ewiField = field as ICAL.KTAAccess.Field;

                if (ewiField.StatusValuesModified)
                {
                    if (!ewiField.Valid)
                    {
                        FieldSettings fieldSettings = (FieldSettings) sl.GetFieldSettings(client.ProjectContext.FieldNameMapping.GetInternalName(ewiField.Name));
                        if ((fieldSettings != null) && (!fieldSettings.Active))
                        {
                            client.ProjectContext.Log.Warn("Inactive field " + ewiField.Name + " was set to invalid with error '" + ewiField.ErrorDescription + "' - field is set back to valid");
                            ewiField.Valid = true;
                            ewiField.ErrorDescription = string.Empty;
                        }
                    }
                }
            }
        }
    }
}
