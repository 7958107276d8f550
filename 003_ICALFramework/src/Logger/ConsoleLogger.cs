/*
 * Writes log messages to standard output when their level is at or below the configured
 * LoggingLevel. The level starts at Info. Each named method routes through Log with its own level.
 */
using System;
using System.Runtime.InteropServices;

namespace ICAL.Framework.Logger
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(ILogger)), Guid("327636C4-3643-4C76-B5A4-08F60F6063E8")]
    public class ConsoleLogger : ILogger
    {
        public LoggingLevel LoggingLevel { get; set; }

        public ConsoleLogger()
        {
            LoggingLevel = LoggingLevel.Info;
        }

        public void Debug(string data)
        {
            Log(data, LoggingLevel.Debug);
        }

        public void Error(string data)
        {
            // Error and Critical share one enum value, so both names give the same result.
            Log(data, LoggingLevel.Critical);
        }

        public void Info(string data)
        {
            Log(data, LoggingLevel.Info);
        }

        public void Log(string data, LoggingLevel logLevel)
        {
            // With the default level Info (3), Warn (2) and Critical (1) are written and Debug (4)
            // is skipped; None (0) suppresses everything.
            if (logLevel <= LoggingLevel)
            {
                Console.WriteLine(data);
            }
        }

        public void Warn(string data)
        {
            Log(data, LoggingLevel.Warn);
        }
    }
}
