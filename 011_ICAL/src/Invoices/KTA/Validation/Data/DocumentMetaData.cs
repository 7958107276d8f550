/*
 * Per-document facts for the validation form, filled by ValidationFormHandler.GetDocumentMetaData:
 * PIX flag and type, which fields are active, partitions as strings, profile id, original class
 * and the permitted payee choices.
 */
namespace ICAL.Invoices.KTA.Validation.Data
{
    public class DocumentMetaData
    {
        public bool IsPixDocument { get; set; }
        public string PIXType { get; set; }
        public bool AlternatePayeeActive { get; set; }
        public Option[] PermittedPayees { get; set; }
        public int ProfileId { get; set; }
        public string VendorPartition { get; set; }
        public string EmployeePartition { get; set; }
        public bool VendorIDActive { get; set; }
        public bool EmployeeIDActive { get; set; }
        public bool PONumberActive { get; set; }
        public string OriginalClass { get; set; }
    }
}
