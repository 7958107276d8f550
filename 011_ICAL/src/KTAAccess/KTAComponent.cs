/*
 * Holds an optional shared logger and writes timing messages through it at debug level.
 */
using ICAL.Framework.Logger;

namespace ICAL.KTAAccess
{
    public static class KTAComponent
    {
        public static ILogger Logger { get; set; }
        public static void LogPerformance(string msg, long time)
        {
            // Logs nothing when no logger is set or the measured time is zero.
            if (Logger != null && time > 0)
            {
                Logger.Debug(msg + " took " + time + " ms");
            }
        }
    }
}
