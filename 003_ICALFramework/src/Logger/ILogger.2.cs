namespace ICAL.Framework.Logger
{
    public interface ILogger
    {
        #region Properties

        /// <summary>
        /// Messages above this level are dropped, in enum order None through Debug.
        /// </summary>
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
    /// Higher values are more verbose; None logs nothing.
    /// </summary>
    public enum LoggingLevel
    {
        None,
        Critical,
        Warn,
        Info,
        Debug
    }
}
