/*
 * Text and value pair for one selectable list entry.
 */
namespace ICAL.Invoices.KTA.Logging {
    public class Option {
        public string Text { get; set; }

        public string Value { get; set; }
    }
}
