/*
 * Page of log messages returned to the viewer, with page count, current page, navigation flags and
 * thread filter options.
 */
using System.Collections.Generic;

namespace ICAL.Invoices.KTA.Logging {
    public class LogMessageResult {
        public int NumPages { get; set; }

        public int PageNo { get; set; }

        public bool PreviousEnabled { get; set; }

        public bool NextEnabled { get; set; }

        public List<Option> ThreadIds { get; set; }

        public List<LogMessage> Messages { get; set; }
    }
}
