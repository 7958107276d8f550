using ICAL.Framework.Logger;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;

namespace ICAL.Framework.Log4net
{
    /// <summary>
    /// An implementation of the ILogger class that works with Log4Net
    /// </summary>
    public class Log4netLogger : ICAL.Framework.Logger.ILogger
    {
        public bool AdoNetAppender { get; set; }

        #region Log4Net Logger Objects
        public LoggingLevel LoggingLevel
        {
            get
            {
                return this.level;
            }

            set
            {
                this.level = value;
                ((log4net.Repository.Hierarchy.Logger)logger.Logger).Level = levelMapping[value];
            }
        }

        public const string Pattern = "%-5level | %property{pid} | %thread | %date | %message%newline";
        #endregion
        #region Log4Net Logger Maps
        private static Dictionary<LoggingLevel, Level> levelMapping;
        #endregion

        /// <summary>
        /// Runs once per process before any instance exists, so the pid property used by Pattern is
        /// already set when the first message is written.
        /// </summary>
        static Log4netLogger()
        {
            GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;

            levelMapping = new Dictionary<LoggingLevel, Level>();
            levelMapping[LoggingLevel.None] = Level.Off;
            // Critical maps to Error because the mapping has no separate fatal level; Debug maps
            // to Debug, the lowest level the mapping uses.
            levelMapping[LoggingLevel.Critical] = Level.Error;
            levelMapping[LoggingLevel.Warn] = Level.Warn;
            levelMapping[LoggingLevel.Info] = Level.Info;
            levelMapping[LoggingLevel.Debug] = Level.Debug;
        }

        private ILog logger;
        private LoggingLevel level;
        private string loggerName;
        private IAppender appender;

        /// <summary>
        /// Creates an new instance of the Log4netLogger Class
        /// </summary>
        /// <param name="logFile">Directory and full file name for log output</param>
        /// <param name="logLevel">How much detail to put in the log</param>
        /// <param name="maxSizeRollBackups">Number of files to contain log data, overflow files are deleted automatically</param>
        public Log4netLogger(string logFile, LoggingLevel logLevel, int maxSizeRollBackups, bool exclusiveLock = false, string loggerName = "IPA")
        {
            this.loggerName = loggerName;
            ConfigureFileAppender(loggerName, logFile, logLevel, maxSizeRollBackups, exclusiveLock);
        }

        /// <summary>
        /// Creates an new instance of the Log4netLogger Class
        /// </summary>
        /// <param name="connectionString">Connection string for database logger</param>
        /// <param name="logLevel">How much detail to put in the log</param>
        public Log4netLogger(string connectionString, LoggingLevel logLevel, string loggerName = "IPA")
        {
            this.loggerName = loggerName;
            ConfigureAdoNetAppender(loggerName, logLevel, connectionString);
        }

        /// <summary>
        /// Sets up the Marshal File Output appender for the Log4Net framework
        /// </summary>
        /// <param name="logFile">Directory and full file name for log output</param>
        /// <param name="logLevel">How much detail to put in the log</param>
        /// <param name="maxSizeRollBackups">Number of files to contain log data, overflow files are deleted automatically</param>
        private void ConfigureFileAppender(string loggerName, string logFile, LoggingLevel level, int maxSizeRollBackups, bool exclusiveLock)
        {
            // Sets up the default configuration only once for the repository; later instances
            // reuse it and just add their own appender.
            if (!LogManager.GetRepository().Configured)
            {
                BasicConfigurator.Configure();
            }

            logger = LogManager.GetLogger(loggerName);
            this.level = level;

            // output each log message on a single line
            PatternLayout layout = new PatternLayout(Pattern);
            layout.ActivateOptions();

            // Set up a file appender
            log4net.Appender.FileAppender.LockingModelBase lockModel;
            // MinimalLock opens and closes the file on each write, so other processes can share
            // it; ExclusiveLock keeps the file open for the appender's lifetime.
            if (exclusiveLock == false)
            {
                lockModel = new FileAppender.MinimalLock();
            }
            else
            {
                lockModel = new FileAppender.ExclusiveLock();
            }

            // Threshold is Debug so the appender passes everything; the logger level set below
            // does the actual filtering.
            log4net.Appender.RollingFileAppender roller = new log4net.Appender.RollingFileAppender
            {
                File = logFile,
                Encoding = Encoding.UTF8,
                Threshold = Level.Debug,
                AppendToFile = true,
                RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size,
                MaxFileSize = 5242880,
                MaxSizeRollBackups = maxSizeRollBackups,
                LockingModel = lockModel,
                Layout = (ILayout)layout
            };
            // Must run after all properties are set; the appender opens the file using these
            // values.
            roller.ActivateOptions();

            // apply output settings
            log4net.Repository.Hierarchy.Logger iLogger = (log4net.Repository.Hierarchy.Logger)logger.Logger;
            // The appender is added to the named logger, which is shared by every instance with
            // the same loggerName, so two instances with one name both write each message.
            iLogger.AddAppender(roller);
            ((log4net.Repository.Hierarchy.Logger)logger.Logger).Level = levelMapping[level];
            appender = roller;
        }

        private void ConfigureAdoNetAppender(string loggerName, LoggingLevel level, string connectionString)
        {
            if (!LogManager.GetRepository().Configured)
            {
                BasicConfigurator.Configure();
            }

            logger = LogManager.GetLogger(loggerName);
            this.level = level;
            // Uses a local that shadows the appender field; the field is assigned at the end of
            // the method.
            log4net.Appender.AdoNetAppender appender = new log4net.Appender.AdoNetAppender
            {
                ConnectionType = "System.Data.SqlClient.SqlConnection, System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089",
                ConnectionString = connectionString,
                CommandText = "INSERT INTO Log ([Date],[Thread],[Level],[Logger],[Message],[Exception]) VALUES (@log_date, @thread, @log_level, @logger, @message, @exception)"
            };

            // write messages immediately
            appender.BufferSize = 1;

            // Each parameter name must match a placeholder in CommandText, and its size limits the
            // stored value, for example a message of 5000 characters is cut to 4000.
            appender.AddParameter(new AdoNetAppenderParameter
            {
                ParameterName = "@log_date",
                DbType = DbType.DateTime,
                Layout = new RawTimeStampLayout()
            });

            appender.AddParameter(new AdoNetAppenderParameter
            {
                ParameterName = "@thread",
                DbType = DbType.String,
                Size = 255,
                Layout = new Layout2RawLayoutAdapter(new PatternLayout("%thread"))
            });

            appender.AddParameter(new AdoNetAppenderParameter
            {
                ParameterName = "@log_level",
                DbType = DbType.String,
                Size = 50,
                Layout = new Layout2RawLayoutAdapter(new PatternLayout("%level"))
            });

            appender.AddParameter(new AdoNetAppenderParameter
            {
                ParameterName = "@logger",
                DbType = DbType.String,
                Size = 255,
                Layout = new Layout2RawLayoutAdapter(new PatternLayout("%logger"))
            });

            appender.AddParameter(new AdoNetAppenderParameter
            {
                ParameterName = "@message",
                DbType = DbType.String,
                Size = 4000,
                Layout = new Layout2RawLayoutAdapter(new PatternLayout("%message"))
            });

            appender.AddParameter(new AdoNetAppenderParameter
            {
                ParameterName = "@exception",
                DbType = DbType.String,
                Size = 2000,
                Layout = new Layout2RawLayoutAdapter(new ExceptionLayout())
            });

            // Must come after the parameters are added so the command is prepared with all six of
            // them.
            appender.ActivateOptions();

            // apply output settings
            log4net.Repository.Hierarchy.Logger iLogger = (log4net.Repository.Hierarchy.Logger)logger.Logger;
            iLogger.AddAppender(appender);
            ((log4net.Repository.Hierarchy.Logger)logger.Logger).Level = levelMapping[level];
            // Set only on the database path; callers can test this to tell which kind of appender
            // is attached.
            this.AdoNetAppender = true;
            this.appender = appender;
        }

        /// <summary>
        /// Can be called more than once; after the first call the appender is null and nothing more
        /// happens. Later log calls still reach the logger but no longer reach this instance's
        /// appender.
        /// </summary>
        public void Close()
        {
            if (this.appender != null)
            {
                logger = LogManager.GetLogger(loggerName);
                log4net.Repository.Hierarchy.Logger iLogger = (log4net.Repository.Hierarchy.Logger)logger.Logger;
                iLogger.RemoveAppender(this.appender);
                this.appender.Close();
                this.appender = null;
                this.AdoNetAppender = false;
            }
        }

        /// <summary>
        /// Write debug messages to the log using Log4Net
        /// </summary>
        /// <param name="data">The message to log</param>
        public void Debug(string data)
        {
            logger.Debug(data);
        }

        /// <summary>
        /// Write error messages to the log using Log4Net
        /// </summary>
        /// <param name="data">The message to log</param>
        public void Error(string data)
        {
            logger.Error(data);
        }

        /// <summary>
        /// Write info messages to the log using Log4Net
        /// </summary>
        /// <param name="data">The message to log</param>
        public void Info(string data)
        {
            logger.Info(data);
        }

        /// <summary>
        /// Write with level messages to the log using Log4Net
        /// </summary>
        /// <param name="data">The message to log</param>
        /// <param name="logLevel">The level to log the message</param>
        public void Log(string data, LoggingLevel logLevel)
        {
            // LoggingLevel.None and any other value fall through and nothing is written.
            switch (logLevel)
            {
                case LoggingLevel.Info:
                    Info(data);
                    break;
                case LoggingLevel.Debug:
                    Debug(data);
                    break;
                case LoggingLevel.Warn:
                    Warn(data);
                    break;
                case LoggingLevel.Critical:
                    Error(data);
                    break;
            }
        }

        /// <summary>
        /// Write warning messages to the log using Log4Net
        /// </summary>
        /// <param name="data">The message to log</param>
        public void Warn(string data)
        {
            logger.Warn(data);
        }
    }
}
