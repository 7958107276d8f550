using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace ICAL.Framework.Log4net
{
    /// <summary>
    /// Checks log folders and picks log file names; all failures are reported to the Windows event
    /// log and returned as false or null, never thrown.
    /// </summary>
    public static class LogDirChecker
    {
        /// <summary>
        /// Source to use for Event Log exceptions
        /// </summary>
        public static string EventLogSource { get; set; } = "InvoiceProcessingAgility";

        /// <summary>
        /// Check to see if the directory exists, and attempt to create it if it doesn't
        /// Additionaly, if the directory exists, check to see if it's wriable
        /// </summary>
        /// <param name="logDir">Log Directory to check</param>
        public static bool Check(string logDir)
        {
            bool success;

            // Creating an event source needs administrative rights; failure is ignored, and the
            // later WriteEntry calls depend on the source existing.
            try
            {
                if(!EventLog.SourceExists(EventLogSource))
                {
                    //ensure the event source exists
                    EventLog.CreateEventSource(EventLogSource, "Application");
                }
            }
            catch { }

            var processInformation = "\r\n\r\nProcess: " + Process.GetCurrentProcess().ProcessName;

            //check if exists
            if (!Directory.Exists(logDir))
            {
                //create and check for success
                try
                {
                    // A new directory is assumed writable, so the write test in the else branch
                    // runs only for a directory that already exists.
                    if (!Directory.CreateDirectory(logDir).Exists)
                    {
                        EventLog.WriteEntry(EventLogSource, "Unable to create directory for logging: " + logDir + "\r\nUnable to write log files." + processInformation, EventLogEntryType.Warning, 100);
                        return false;
                    }
                }
                catch(Exception ex)
                {
                    WriteWarning("Unable to create directory for logging: " + logDir + "\r\nUnable to write log files." + processInformation + "\r\n\r\n" + ex.ToString(), 100);
                    return false;
                }

                return true;
            }
            else
            {
                //check if writable
                try
                {
                    // A unique name keeps the probe from clashing with real files or with other
                    // processes running the same check.
                    string filename = Guid.NewGuid().ToString();
                    string path = Path.Combine(logDir, filename + ".tmp");
                    File.Create(path).Dispose();
                    File.Delete(path);
                }
                catch(Exception ex)
                {
                    WriteWarning("Unable to write to directory for logging: " + logDir + "\r\nUnable to write log files." + processInformation + "\r\n\r\n" + ex.ToString(), 101);
                    return false;
                }

                return true;
            }
        }

        private static void WriteWarning(string message, int eventId)
        {
            try
            {
                EventLog.WriteEntry(EventLogSource, message, EventLogEntryType.Warning, eventId);
            }
            catch { }
        }

        /// <summary>
        /// Returns an exclusive filename for logging
        /// </summary>
        /// <param name="logDir">Directory to place log file</param>
        /// <param name="baseName">Base name of log file</param>
        public static string GetExclusiveFilename(string logDir, string baseName, bool tryWithoutSuffix = true)
        {
            var lastErrorEncountered = (Exception)null;
            const int timeoutMs = 10000;
            
            // With tryWithoutSuffix the first name is base.log, otherwise base1.log; the first
            // increment then gives base2.log in both cases.
            int suffix = 1; //start with 1 because the user may want to try on without a suffix

            var suffixString = (tryWithoutSuffix) ? String.Empty : suffix.ToString();

            string filename = Path.Combine(logDir, baseName + suffixString + ".log");
            // At most 1000 names are tried before giving up with a logged warning and a null
            // result.
            for (int i = 0; i < 1000; i++)
            {
                //first, reuse the file if it was not accessed for more than timeoutMs
                if (File.Exists(filename) && (DateTime.Now - File.GetLastAccessTime(filename)).TotalMilliseconds > timeoutMs)
                {
                    try
                    {
                        // Opening for write proves no other process holds the file; the empty
                        // using closes it at once so the caller's logger can open it.
                        using (var fs = File.Open(filename, FileMode.Open, FileAccess.Write, FileShare.Read)) { }
                        return filename;
                    }
                    catch(Exception ex)
                    {
                        // Only the first failure is kept, so the event log entry shows the
                        // original cause, not the last of many.
                        if (lastErrorEncountered == null)
                            lastErrorEncountered = ex;

                        //assume existing log file is locked, go to the next one
                        suffix++;
                        filename = Path.Combine(logDir, baseName + suffix + ".log");
                    }
                }
                else if (File.Exists(filename))
                {
                    suffix++;
                    filename = Path.Combine(logDir, baseName + suffix + ".log");
                }
                else
                {
                    try
                    {
                        // FileMode.Create also truncates, so if another process created the file
                        // since the Exists check, its content is lost.
                        using (var fs = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read)) { }
                        return filename;
                    }
                    catch (Exception ex)
                    {
                        if(lastErrorEncountered == null)
                            lastErrorEncountered = ex;

                        //ignore
                        suffix++;
                        filename = Path.Combine(logDir, baseName + suffix + ".log");
                    }
                }
            }

            //too many tries
            var errorString = new StringBuilder();
            errorString.Append("Unable to obtain exclusive log file for current process in " + logDir + "\r\n\r\n");
            errorString.Append("Process: " + Process.GetCurrentProcess().ProcessName + "\r\n\r\n");

            if (lastErrorEncountered != null)
                errorString.Append(lastErrorEncountered.ToString());

            WriteWarning(errorString.ToString(), 102);
            return null;
        }
    }
}
