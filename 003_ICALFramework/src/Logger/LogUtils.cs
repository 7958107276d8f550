/*
 * Converts a level name from configuration into a LoggingLevel. The name is compared
 * case-insensitively against DEBUG, INFO, WARN, CRITICAL, ERROR and NONE. ERROR and CRITICAL both
 * map to Critical. A null or unknown name yields Info.
 */
using System;

namespace ICAL.Framework.Logger
{
    public class LogUtils
    {
        public LogUtils()
        {
        }

        /// <summary>
        /// Converts the string based logging level to the enum.
        /// </summary>
        /// <param name="logLevel">The log level.</param>
        /// <returns></returns>
        public static LoggingLevel ToLoggingLevel(string logLevel)
        {
            // Info is the fallback for null and for any unmatched text, for example "verbose".
            var returnLevel = LoggingLevel.Info;
            if (logLevel != null)
            {
                switch (logLevel.ToUpper())
                {
                    case "DEBUG":
                        returnLevel = LoggingLevel.Debug;
                        break;
                    case "INFO":
                        returnLevel = LoggingLevel.Info;
                        break;
                    case "WARN":
                        returnLevel = LoggingLevel.Warn;
                        break;
                    case "CRITICAL":
                    case "ERROR":
                        returnLevel = LoggingLevel.Critical;
                        break;
                    case "NONE":
                        returnLevel = LoggingLevel.None;
                        break;
                }
            }

            return returnLevel;
        }
    }
}
