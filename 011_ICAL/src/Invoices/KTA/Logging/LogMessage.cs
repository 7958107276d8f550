/*
 * Holds one log entry as an integer id plus string date, thread, level, logger and message text.
 */
namespace ICAL.Invoices.KTA.Logging
{
    public class LogMessage
    {
        public int Id { get; set; }

        public string Date { get; set; }

        public string Thread { get; set; }

        public string Level { get; set; }

        public string Logger { get; set; }

        public string Message { get; set; }
    }
}
