/*
 * Stores a chosen address index id in the VendorIndexID or EmployeeIndexID field through the
 * document's service, then validates only that field. The update comes first, so validation checks
 * the newly selected index id rather than the previous one.
 */
using Agility.Sdk.Model.Capture;
using ICAL.Framework.Logger;
using ICAL.KTAAccess;
using Document = ICAL.KTAAccess.Document;
using TotalAgility.Sdk;

namespace ICAL.Invoices.KTA.Validation
{
    public class AddressSelectionHandler
    {
        public void SelectVendorAddress(string sessionId, string documentId, string indexId)
        {
            Document doc = new Document(sessionId, documentId);
            RuntimeField field = new RuntimeField { Name = "VendorIndexID", Value = indexId };
            doc.CoreDocument.DocumentService.UpdateDocumentFieldValue(sessionId, null, documentId, field);
            doc.ValidateSingleField("VendorIndexID");
        }

        public void SelectEmployeeAddress(string sessionId, string documentId, string indexId)
        {
            Document doc = new Document(sessionId, documentId);
            RuntimeField field = new RuntimeField { Name = "EmployeeIndexID", Value = indexId };
            doc.CoreDocument.DocumentService.UpdateDocumentFieldValue(sessionId, null, documentId, field);
            doc.ValidateSingleField("EmployeeIndexID");
        }
    }
}
