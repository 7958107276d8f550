/*
 * Paging and filter criteria for log entries: page size defaults to 50, while page number, thread,
 * logger and minimum level start unset.
 */
namespace ICAL.Invoices.KTA.Logging
{
    public class LogMessageFilter
    {
        public int PageSize { get; set; } = 50;

        public int PageNo { get; set; }

        public string Thread { get; set; }

        public string Logger { get; set; }

        public string MinLevel { get; set; }
    }
}
