/*
 * Appends timestamped lines to a file, skipping messages whose level compares greater than
 * LoggingLevel. Each level method forwards to Log, and Error is written at Critical.
 */
using System;
using System.Globalization;
using System.IO;

namespace ICAL.Framework.Logger
{
    public class SimpleFileLogger: ILogger, IDisposable
    {
        private StreamWriter m_writer;


	    public LoggingLevel LoggingLevel { get; set; } = LoggingLevel.Info;


	    public SimpleFileLogger(string filename)
	    {
		    // The true argument appends to an existing file rather than overwriting it, and
		    // AutoFlush writes each line out as soon as it is logged.
		    m_writer = new StreamWriter(filename, true);
		    m_writer.AutoFlush = true;
	    }

	    ~SimpleFileLogger()
	    {
		    Dispose(false);
	    }


	    public void Debug(string data)
	    {
		    Log(data, LoggingLevel.Debug);
	    }

	    public void Dispose()
	    {
		    Dispose(true);
		    GC.SuppressFinalize(this);
	    }

	    protected virtual void Dispose(bool disposing)
	    {
		    // Only the explicit Dispose path closes the writer; the finalizer passes false and
		    // leaves it alone.
		    if (disposing && m_writer != null)
		    {
			    m_writer.Close();
			    m_writer = null;
		    }

	    }

	    public void Error(string data)
	    {
		    Log(data, LoggingLevel.Critical);
	    }

	    public void Info(string data)
	    {
		    Log(data, LoggingLevel.Info);
	    }

	    public void Log(string data, LoggingLevel logLevel)
	    {
		    if (logLevel <= LoggingLevel)
		    {
			    // Timestamps use the invariant culture, so the format is the same on every
			    // machine.
			    m_writer.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff", CultureInfo.InvariantCulture) + "\t" + data);
		    }
	    }

	    public void Warn(string data)
	    {
		    Log(data, LoggingLevel.Warn);
	    }


    }
}
