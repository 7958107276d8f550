/*
 * Four strings describing a confirmation prompt (field, message, decision type) and an info
 * message.
 */
namespace ICAL.Invoices.KTA.Validation.Data
{
    public class UserInteractionFormState
    {
        public string ConfirmationField { get; set; }
        public string ConfirmationMessage { get; set; }
        public string ConfirmationDecisionType { get; set; }
        public string InfoMessage { get; set; }
    }
}
