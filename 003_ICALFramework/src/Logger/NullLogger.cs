/*
 * Logger that discards every message. LoggingLevel is stored but never consulted, and it starts at
 * None, the enum's zero value.
 */
namespace ICAL.Framework.Logger
{
    public class NullLogger : ILogger
    {
        public LoggingLevel LoggingLevel { get; set; }

        public void Debug(string data)
        {
            //Nothing
        }

        public void Error(string data)
        {
            //Nothing
        }

        public void Info(string data)
        {
            //Nothing
        }

        public void Log(string data, LoggingLevel logLevel)
        {
            //Nothing
        }

        public void Warn(string data)
        {
            //Nothing
        }
    }
}
