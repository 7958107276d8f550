/*
 * A value and display text pair for one entry in a selectable list, such as an invalid reason or a
 * permitted payee.
 */
namespace ICAL.Invoices.KTA.Validation.Data
{
    public class Option
    {
        public Option() { }

        public Option(string value, string text)
        {
            Value = value;
            Text = text;
        }
        public string Value { get; set; }
        public string Text { get; set; }
    }
}
