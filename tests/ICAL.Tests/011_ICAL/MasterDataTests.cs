/*
 * Runs the master-data activities against the shared workflow server from ActivityTests. Imports
 * read the vendor-site, company and employee tables and write the vendor and company address
 * masters. The address dump stores those tables as CSV resources in the server's store. The log
 * handler pages the Log table and the purge deletes old rows from it. Tests share one database, so
 * each puts back any row it changes and reads the Log table only under its own logger name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICAL.Invoices.KTA.Component;
using ICAL.Invoices.KTA.Connector.MarkView;
using ICAL.Invoices.KTA.Logging;
using StandIn.WorkflowServer;
using Xunit;

namespace ICAL.Tests.KTA
{
    /// <summary>
    /// The activities that keep the configuration database: the MarkView imports (client 2's
    /// export profile sends to MarkView, vendor partition 9), the address table dump into the
    /// server's resources, and the log pages and purge.
    /// </summary>
    public class MasterDataTests : ActivityTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test's inserted log rows carry a name
        /// no other test uses and the shared Log table can be read without interference.
        /// </summary>
        readonly string logger = "W13-" + Guid.NewGuid().ToString("N");

        public MasterDataTests(WorkflowServer server) : base(server) { }

        // W12
        [Fact]
        public void MarkViewsVendorSitesCompaniesAndEmployeesAreImportedByName()
        {
            server.Db.MarkViewExec("DELETE FROM MV_VENDOR_SITE");
            server.Db.MarkViewExec("INSERT INTO MV_VENDOR_SITE (VENDORID, VENDORSITEID, NAME, CITY, COUNTRY, INVOICECURRENCYCODE, ERPORGID) VALUES ('300300', 'MUC', 'Isar Tools KG', 'Munich', 'DE', 'EUR', '1000')");
            server.Db.MarkViewExec("DELETE FROM MV_COMPANY");
            server.Db.MarkViewExec("INSERT INTO MV_COMPANY (ERPORGID, NAME, ADDRESSLINE1, CITY) VALUES ('1000', 'ACME Deutschland', 'Industriestrasse 1', 'Bremen')");

            // Vendors, companies and employees are imported in turn, all through the same session.
            new MarkViewVendorImport().UpdateVendors(session);
            new MarkViewCompanyImport().UpdateCompanies(session);
            new MarkViewEmployeeImport().UpdateEmployees(session);

            // A site row becomes index id partition-vendor-site, here 9-300300-MUC, in partition 9
            // only.
            Assert.Equal(new List<string> { "9-300300-MUC|Isar Tools KG|Munich" }, server.Db.Rows("SELECT IndexID, Name, City FROM BRWVendorMaster WHERE PartitionID = 9"));
            // Client 1's partition does not send to MarkView and keeps its vendors.
            Assert.Equal(2, server.Db.Rows("SELECT IndexID FROM BRWVendorMaster WHERE PartitionID = 7").Count);
            // The company address joins address line and city with a comma and a space.
            Assert.Equal(new List<string> { "1000|ACME Deutschland|Industriestrasse 1, Bremen" }, server.Db.Rows("SELECT CompanyCode, Name, Address FROM BRWCompanyAddressMaster"));
        }

        [Fact]
        public void TheAddressTablesAreDumpedAsResourcesWhichAreRewrittenOnlyWhenTheyChange()
        {
            var dump = new AddressTableDump();
            // The first write creates the resources; its description is kept to compare with later
            // writes.
            dump.WriteCSVFiles(session);
            StoredAsset vendors = store.Assets.Single(a => a.Name == "VendorASE.csv");
            string description = vendors.Description;

            dump.WriteCSVFiles(session);
            // Writing unchanged data again leaves the stored description as it was.
            Assert.Equal(description, vendors.Description);
            server.Db.Exec("UPDATE BRWVendorMaster SET City = 'Altona' WHERE IndexID = '7-100100'");
            dump.WriteCSVFiles(session);
            // The city is put back at once so later tests see the original row; the resource keeps
            // the Altona dump.
            server.Db.Exec("UPDATE BRWVendorMaster SET City = 'Hamburg' WHERE IndexID = '7-100100'");

            Assert.Equal(new[] { "CompanyCodeASE.csv", "EmployeeASE.csv", "VendorASE.csv" }, store.Assets.Select(a => a.Name).OrderBy(n => n));
            // Three rewrites still leave three assets, so a changed table replaces its resource
            // instead of adding one.
            Assert.Equal(3, store.Assets.Count);
            Assert.NotEqual(description, vendors.Description);
            // The data is UTF-16 text opening with a byte-order mark, split on the platform's
            // newline.
            string[] lines = Encoding.Unicode.GetString(vendors.Data).TrimStart('\uFEFF').Split(Environment.NewLine);
            Assert.StartsWith("IndexID;PartitionID;ID;SiteID;Name;Address1", lines[0]);
            // A bit column is written as 0 or 1.
            Assert.Contains("7-100100;7;100100;;Bolt & Nut GmbH;Hafenstrasse 12;;Altona;20457;;DE;;;;EUR;;;;;;;;;;;;;;;;;200200;;;0", lines);
            // Row 7-200200 has its bit column set and ends in 1.
            Assert.Contains(lines, l => l.StartsWith("7-200200;") && l.EndsWith(";1"));
        }

        [Fact]
        public void ANullBitColumnIsDumpedAsAnEmptyValue()
        {
            server.Db.Exec("UPDATE BRWVendorMaster SET InterCompany = NULL WHERE IndexID = '7-200200'");
            try
            {
                new AddressTableDump().WriteCSVFiles(session);
            }
            finally
            {
                // The finally block restores the value even when the dump throws, so other tests
                // still find InterCompany set.
                server.Db.Exec("UPDATE BRWVendorMaster SET InterCompany = 1 WHERE IndexID = '7-200200'");
            }

            string[] lines = Encoding.Unicode.GetString(store.Assets.Single(a => a.Name == "VendorASE.csv").Data).TrimStart('\uFEFF').Split(Environment.NewLine);
            Assert.Contains(lines, l => l.StartsWith("7-200200;") && l.EndsWith(";"));
        }

        // W13
        [Fact]
        public void TheLogIsReadInPagesFromTheChosenLevelUp()
        {
            // Rows 0 and 1 are DEBUG and rows 2 to 6 ERROR, dated ten to four minutes ago and
            // alternating between threads 0 and 1, so five rows are at WARN or above.
            for (int i = 0; i < 7; i++)
            {
                server.Db.Exec("INSERT INTO Log (Id, Date, Thread, Level, Logger, Message) VALUES (@0, @1, @2, @3, @4, @5)",
                    1000 + i, DateTime.Now.AddMinutes(i - 10), (i % 2).ToString(), i < 2 ? "DEBUG" : "ERROR", logger, "message " + i);
            }
            var handler = new LogMessageHandler();

            LogMessageResult first = handler.GetLogMessages(session, new LogMessageFilter { Logger = logger, MinLevel = "WARN", PageSize = 3 });
            LogMessageResult second = handler.GetLogMessages(session, new LogMessageFilter { Logger = logger, MinLevel = "WARN", PageSize = 3, PageNo = 1, Thread = "1" });

            // Page 0 holds the three oldest qualifying rows, messages 2 to 4; five rows over pages
            // of three give NumPages 2.
            Assert.Equal(new[] { "message 2", "message 3", "message 4" }, first.Messages.Select(m => m.Message));
            Assert.Equal(2, first.NumPages);
            Assert.True(first.NextEnabled);
            // The thread list offers * beside the two threads found.
            Assert.Equal(new[] { "*", "0", "1" }, first.ThreadIds.Select(t => t.Value).OrderBy(t => t));
            // Thread 1 has only messages 3 and 5 at WARN or above, which fit on page 0, so page 1
            // is empty.
            Assert.Empty(second.Messages);
            Assert.Equal("ERROR", first.Messages[0].Level);

            // The five rows fill one page of five exactly: no second page.
            LogMessageResult full = handler.GetLogMessages(session, new LogMessageFilter { Logger = logger, MinLevel = "WARN", PageSize = 5 });
            Assert.Equal(1, full.NumPages);
            Assert.False(full.NextEnabled);
        }

        [Fact]
        public void ThePurgeDeletesTheRowsOlderThanTheRetentionInHours()
        {
            // The retention is 24 hours: the row 30 hours old goes and the row 2 hours old stays.
            store.ServerVariables.Add(new StoredVariable { Id = "IPADBLOGMESSAGERETENTION", Value = 24 });
            server.Db.Exec("INSERT INTO Log (Id, Date, Thread, Level, Logger, Message) VALUES (2001, @0, '1', 'INFO', @2, 'old'), (2002, @1, '1', 'INFO', @2, 'new')",
                DateTime.Now.AddHours(-30), DateTime.Now.AddHours(-2), logger);

            new LogMessagePurge().PurgeDBLogMessages(session);

            Assert.Equal(new List<string> { "new" }, server.Db.Rows("SELECT Message FROM Log WHERE Logger = '" + logger + "'"));
        }
    }
}
