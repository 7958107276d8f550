/*
 * Tests Log4netLogger against both of its targets. Against a log file, it checks the line layout
 * and the level filter; against a Log table, it checks rows for level, logger name, message length
 * and time. A third test has LogMessagePurger delete Log rows older than a given number of hours.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICAL.Framework.Database;
using ICAL.Framework.Log4net;
using ICAL.Framework.Logger;
using Xunit;

namespace ICAL.Tests.Log4net
{
    public class Log4netLoggerTests
    {
        /// <summary>
        /// Returns one column of every Log row in Id order, converted to strings, so ids and dates
        /// compare as text.
        /// </summary>
        private static List<string> Column(IDatabaseConnection db, string column)
        {
            var values = new List<string>();
            using (var reader = db.ExecuteQueryConnection("SELECT * FROM Log ORDER BY Id", null))
            {
                while (reader.Read())
                {
                    values.Add(Convert.ToString(reader[column]));
                }
            }
            return values;
        }

        [Fact]
        public void FileLoggerWritesThePatternAndDropsMessagesAboveItsLevel()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "IPA.log");
            // The Warn threshold keeps Error and Warn and drops Info and Debug, so of the four
            // messages logged before Close, two lines are written.
            var logger = new Log4netLogger(file, LoggingLevel.Warn, 3, loggerName: "FileTest");
            logger.Error("disk full");
            logger.Info("started");
            logger.Log("slow disk", LoggingLevel.Warn);
            logger.Debug("details");
            logger.Close();
            // Logging after Close adds nothing: the file still holds exactly two lines.
            logger.Error("after close");

            string[] lines = File.ReadAllLines(file);

            Assert.Equal(2, lines.Length);
            // Each line holds the level, two numbers, a timestamp with milliseconds after a comma,
            // and the message, all joined by " | "; the next asserts show WARN padded to five
            // characters.
            Assert.Matches(@"^ERROR \| \d+ \| \d+ \| \d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \| disk full$", lines[0]);
            Assert.StartsWith("WARN  | ", lines[1]);
            Assert.EndsWith(" | slow disk", lines[1]);
        }

        [Fact]
        public void DatabaseLoggerWritesRowsIntoTheLogTable()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            using (var db = new DatabaseConnectionFactory().GetDatabaseConnection("Provider=SQLOLEDB;Data Source=" + folder + ";Initial Catalog=config.db"))
            {
                db.ExecuteNonQueryConnection("CREATE TABLE Log (Id INT IDENTITY(1,1), [Date] DATETIME, [Thread] NVARCHAR(255), [Level] NVARCHAR(50), [Logger] NVARCHAR(255), [Message] NVARCHAR(4000), [Exception] NVARCHAR(2000))", null);

                // This overload takes a connection string without Provider, an Info threshold and
                // the logger name written to the Logger column.
                var logger = new Log4netLogger("Data Source=" + folder + ";Initial Catalog=config.db", LoggingLevel.Info, "IPA.T1");
                logger.Info("export done");
                logger.Debug("details");
                // A 5000-character message is stored cut to 4000 characters, the width of the
                // Message column.
                logger.Error(new string('x', 5000));
                Assert.True(logger.AdoNetAppender);
                logger.Close();

                // The Debug message was filtered out, so only two rows exist, with identities 1
                // and 2.
                Assert.Equal(new List<string> { "1", "2" }, Column(db, "Id"));
                Assert.Equal(new List<string> { "INFO", "ERROR" }, Column(db, "Level"));
                Assert.Equal(new List<string> { "IPA.T1", "IPA.T1" }, Column(db, "Logger"));
                Assert.Equal("export done", Column(db, "Message")[0]);
                Assert.Equal(4000, Column(db, "Message")[1].Length);
                // The Date column holds local time from within the last minute.
                Assert.InRange(DateTime.Parse(Column(db, "Date")[0]), DateTime.Now.AddMinutes(-1), DateTime.Now);
            }
        }

        [Fact]
        public void PurgeRemovesOnlyRowsOlderThanMaxAgeHours()
        {
            string connectionString = "Provider=SQLOLEDB;Data Source=" + Directory.CreateTempSubdirectory().FullName + ";Initial Catalog=config.db";
            var factory = new DatabaseConnectionFactory();
            using (var db = factory.GetDatabaseConnection(connectionString))
            {
                // Id as INTEGER PRIMARY KEY lets the inserts below leave Id out.
                db.ExecuteNonQueryConnection("CREATE TABLE Log (Id INTEGER PRIMARY KEY, [Date] DATETIME, [Message] NVARCHAR(4000))", null);
                foreach (int hours in new[] { 30, 24, 5 })
                {
                    db.ExecuteNonQueryConnection("INSERT INTO Log ([Date], [Message]) VALUES (@0, @1)", new List<object> { DateTime.Now.AddHours(-hours), hours + "h" });
                }

                // Purge reports 2 deleted rows: the 30-hour row and also the 24-hour row, whose
                // time was taken a moment before Purge computes its own cutoff.
                Assert.Equal(2, new LogMessagePurger(factory, connectionString, 24).Purge());
                Assert.Equal(new List<string> { "5h" }, Column(db, "Message"));
            }
        }
    }
}
