/*
 * Defines the logging contract shared by the framework, the ordered LoggingLevel enum and
 * LoggerWrapper. The wrapper holds a replaceable inner logger and forwards every call to it.
 * Because the level is also read from and written to the inner logger, swapping the inner logger
 * changes both where messages go and which level applies.
 */
namespace ICAL.Framework.Logger
{
    public interface ILogger
    {
        #region Properties

        LoggingLevel LoggingLevel { get; set; }

        #endregion

        #region Methods

        void Log(string data, LoggingLevel logLevel);

        void Debug(string data);

        void Info(string data);

        void Warn(string data);

        void Error(string data);

        #endregion
    }

    /// <summary>
    /// Ordered from least to most verbose. Error is an alias of Critical, so both share a value and
    /// compare equal.
    /// Higher values are more verbose; None logs nothing.
    /// </summary>
    public enum LoggingLevel
    {
        /// <summary>
        /// The resulting values are None 0, Critical and Error 1, Warn 2, Info 3 and Debug 4.
        /// </summary>
        None = 0,
        Critical,
        Error = Critical,
        Warn,
        Info,
        Debug
    }

    /// <summary>
    /// Has no level or state of its own; every member, the LoggingLevel property included, calls
    /// the inner logger, so a null inner logger throws on any use.
    /// </summary>
    public class LoggerWrapper : ILogger
    {
        ILogger logger;

        /// <summary>
        /// Replacing the inner logger redirects all later calls through this wrapper.
        /// </summary>
        public ILogger Logger
        {
            get
            {
                return logger;
            }
            set
            {
                logger = value;
            }
        }

        public LoggerWrapper(ILogger logger)
        {
            this.logger = logger;
        }

        #region ILogger Members

        public void Debug(string data)
        {
            logger.Debug(data);
        }

        public void Error(string data)
        {
            logger.Error(data);
        }

        public void Info(string data)
        {
            logger.Info(data);
        }

        public void Log(string data, LoggingLevel logLevel)
        {
            logger.Log(data, logLevel);
        }

        public void Warn(string data)
        {
            logger.Warn(data);
        }

        public LoggingLevel LoggingLevel
        {
            get
            {
                return logger.LoggingLevel;
            }
            set
            {
                logger.LoggingLevel = value;
            }
        }

        #endregion
    }
}
