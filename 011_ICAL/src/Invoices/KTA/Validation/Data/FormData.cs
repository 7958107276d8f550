/*
 * Instruction text and invalid-reason choices returned by ValidationFormHandler.GetFormData.
 */
namespace ICAL.Invoices.KTA.Validation.Data
{
    public class FormData
    {
        public string Instructions { get; set; }
        public Option[] InvalidReasonOptions { get; set; }
    }
}
