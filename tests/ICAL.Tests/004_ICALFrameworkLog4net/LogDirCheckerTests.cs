/*
 * Tests LogDirChecker. Check creates a missing log folder and returns true, also for a folder that
 * already exists; when the path runs through a regular file, it returns false and writes a warning
 * to standard error. GetExclusiveFilename picks a log file name in a folder, adding a number when
 * the plain name was used recently.
 */
using System;
using System.IO;
using ICAL.Framework.Log4net;
using Xunit;

namespace ICAL.Tests.Log4net
{
    public class LogDirCheckerTests
    {
        [Fact]
        public void CheckCreatesTheFolderAndReportsOneItCannotMake()
        {
            string folder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "logs");
            string file = Path.Combine(folder, "file");
            var eventLog = new StringWriter();
            TextWriter standardError = Console.Error;

            Assert.True(LogDirChecker.Check(folder));
            Assert.True(Directory.Exists(folder));
            Assert.True(LogDirChecker.Check(folder));
            Assert.Empty(Directory.GetFileSystemEntries(folder));
            File.WriteAllText(file, "");
            // Standard error is swapped for a StringWriter to capture the warning, and restored in
            // finally even if the assert fails.
            Console.SetError(eventLog);
            try
            {
                // A path below a regular file cannot become a folder, so Check fails.
                Assert.False(LogDirChecker.Check(Path.Combine(file, "logs")));
            }
            finally
            {
                Console.SetError(standardError);
            }

            Assert.Contains("Application/InvoiceProcessingAgility Warning 100: Unable to create directory for logging: " + Path.Combine(file, "logs"), eventLog.ToString());
        }

        [Fact]
        public void ExclusiveFilenameSkipsRecentFilesAndReusesIdleOnes()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;

            string first = LogDirChecker.GetExclusiveFilename(folder, "IPA", true);
            // The first call created IPA.log and its access time is current, so this call moves on
            // to IPA2.log.
            string second = LogDirChecker.GetExclusiveFilename(folder, "IPA", true);
            // Setting the last access a minute back makes IPA.log idle, so the next call hands it
            // out again.
            File.SetLastAccessTime(first, DateTime.Now.AddMinutes(-1));

            Assert.Equal(Path.Combine(folder, "IPA.log"), first);
            Assert.Equal(Path.Combine(folder, "IPA2.log"), second);
            Assert.Equal(first, LogDirChecker.GetExclusiveFilename(folder, "IPA", true));
            // With false, numbering starts at 1 even for the first file, giving
            // IPA_Extraction1.log.
            Assert.Equal(Path.Combine(folder, "IPA_Extraction1.log"), LogDirChecker.GetExclusiveFilename(folder, "IPA_Extraction", false));
        }
    }
}
