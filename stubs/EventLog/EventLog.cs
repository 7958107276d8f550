// Stand-in for System.Diagnostics.EventLog: the Windows event log can't be had on Linux, where the
// served package only throws. Event sources are kept for the process, and each entry is written to
// standard error as one line: "<log>/<source> <type> <event id>: <message>".
using System.Collections.Generic;

namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2,
        Information = 4,
        SuccessAudit = 8,
        FailureAudit = 16
    }

    public class EventLog
    {
        private static readonly Dictionary<string, string> sources = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static bool SourceExists(string source)
        {
            lock (sources) return sources.ContainsKey(source);
        }

        public static void CreateEventSource(string source, string logName)
        {
            lock (sources) sources[source] = logName;
        }

        /// <summary>An unknown source is registered with the Application log, as Windows does.</summary>
        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID)
        {
            string logName;
            lock (sources)
            {
                if (!sources.TryGetValue(source, out logName))
                {
                    sources[source] = logName = "Application";
                }
            }
            Console.Error.WriteLine(logName + "/" + source + " " + type + " " + eventID + ": " + message);
        }
    }
}
