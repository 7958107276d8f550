/*
 * Runs the vendor, employee and company imports and the invoice export of the MarkView module
 * between the configuration database and a second database that holds the MV_ tables. The
 * constructor gives client 1 an export profile naming connection group 2, an employee partition
 * and a vendor site separator, and it adds an EN text for error 9. Import builds each import with
 * only basic settings and no document. The imports therefore find clients, partitions and
 * connection strings from the database alone. Each test then reads the target table back as
 * pipe-joined rows.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using ICAL.ComponentAccess;
using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;
using ICAL.Invoices.Connector;
using ICAL.Invoices.Export;
using ICAL.Invoices.KTA.MarkView.Export;
using ICAL.Invoices.KTA.MarkView.Import;
using ICAL.Tests.Invoices;
using Xunit;

namespace ICAL.Tests.MarkView
{
    /// <summary>
    /// The MarkView imports and export of 008, created as the workflow side creates them, between a
    /// configuration database of two clients and a MarkView database on the Oracle stand-in (from
    /// 008's db/markview.sql). Client 1's export profile 100 sends to MarkView through connection
    /// group 2; client 2's profile has no export settings.
    /// </summary>
    public class MarkViewImportTests
    {
        /// <summary>
        /// Fresh per test, so no rows carry over between tests.
        /// </summary>
        readonly ConfigDb db = new ConfigDb();

        public MarkViewImportTests()
        {
            // Adds the MV_ tables that the imports read and the export writes.
            db.AddMarkView();
            // Profile 100 sends through group 2, the group whose connection string the imports
            // use.
            db.Exec("INSERT INTO BRWEXP (EXPProfileID, ExportToMarkview, MarkviewConnectionGroup) VALUES (100, 1, 2)");
            // Client 1's employees go to partition 3, which becomes the first part of their
            // IndexID.
            db.Exec("UPDATE BRWCLIENT SET EmployeePartition = 3 WHERE ClientID = 1");
            // The separator joins partition, vendor ID and site ID into the vendor IndexID, as in
            // 7-120-45.
            db.Exec("INSERT INTO BRWVND (ProfileID, AlphNumSiteSeparator) VALUES (10, '-')");
            // The text for message 9, which the missing connection string error shows with code
            // EN009.
            db.Exec("INSERT INTO BRWERR (MessageID, LanguageID, Message) VALUES (9, 'EN', 'No connection string for connection group')");
        }

        /// <summary>An import as MarkViewVendorImport and its siblings set it up: basic settings only.</summary>
        T Import<T>() where T : ImportBase, new()
        {
            // No connection string is given to the factory; the settings point it at the
            // configuration database.
            var factory = new DatabaseConnectionFactory(null);
            var settings = new ProjectSettingStore(factory) { ConfigDBConnectionString = db.ConnectionString };
            // Loaded with a null workdoc, so only the basic settings are read and no document
            // fields.
            settings.LoadSettings((IWorkdoc)null);
            return new T { Logger = new NullLogger(), DatabaseConnectionFactory = factory, Settings = settings };
        }

        [Fact]
        public void VendorSitesAreInsertedUpdatedAndDeletedInTheirPartition()
        {
            // Partition 7 holds one outdated site and one that MarkView no longer has; partition 8
            // is outside the import.
            db.Exec("INSERT INTO BRWVendorMaster (IndexID, PartitionID, ID, SiteID, Name) VALUES ('7-120-45', 7, '120', '45', 'Old name'), ('7-999-1', 7, '999', '1', 'Gone'), ('8-5-1', 8, '5', '1', 'Other partition')");
            db.MarkViewExec("INSERT INTO MV_VENDOR_SITE (VENDORID, VENDORSITEID, NAME, CITY, COUNTRY, INVOICECURRENCYCODE, ERPORGID, VENDORNUMBER) VALUES " +
                         "('120', '45', 'Acme Supplies', 'Springfield', 'US', 'USD', '101', 'V-120'), ('130', '1', 'Bolt Ltd', 'Leeds', 'GB', 'GBP', '102', 'V-130')");

            // The import replaces partition 7 with MV_VENDOR_SITE: 120-45 is updated, 130-1 is
            // inserted and 999-1 is deleted.
            Import<VendorImport>().UpdateVendors();

            // ERPORGID lands in CompanyCodes and VENDORNUMBER in ExternalVendorID; partition 8
            // keeps its row with its empty columns.
            Assert.Equal(new List<string> { "7-120-45|7|120|45|Acme Supplies|Springfield|US|USD|101|V-120", "7-130-1|7|130|1|Bolt Ltd|Leeds|GB|GBP|102|V-130", "8-5-1|8|5|1|Other partition|||||" },
                db.Rows("SELECT IndexID, PartitionID, ID, SiteID, Name, City, Country, Currency, CompanyCodes, ExternalVendorID FROM BRWVendorMaster ORDER BY IndexID"));
        }

        [Fact]
        public void APartitionNotConfiguredIsSkippedAndTheNextOneIsImported()
        {
            // Client 2 now has an export profile as well, but its vendor partition of -1 makes the
            // import skip it.
            db.Exec("INSERT INTO BRWEXP (EXPProfileID, ExportToMarkview, MarkviewConnectionGroup) VALUES (200, 1, 2)");
            db.Exec("UPDATE BRWCLIENT SET VendorPartition = -1 WHERE ClientID = 2");
            db.MarkViewExec("INSERT INTO MV_VENDOR_SITE (VENDORID, VENDORSITEID, NAME) VALUES ('120', '45', 'Acme Supplies')");

            Import<VendorImport>().UpdateVendors();

            // Only partition 7 receives the site; client 2 gets no row.
            Assert.Equal(new List<string> { "7-120-45|7" }, db.Rows("SELECT IndexID, PartitionID FROM BRWVendorMaster"));
        }

        [Fact]
        public void EmployeesAreImportedIntoTheEmployeePartition()
        {
            db.MarkViewExec("INSERT INTO MV_EMPLOYEE (EMPLOYEEID, NAME, ADDRESSLINE1, CITY, POSTALCODE, COUNTRY) VALUES ('4711', 'Jane Doe', '1 High Street', 'Leeds', 'LS1 1AA', 'GB')");

            Import<EmployeeImport>().UpdateEmployees();

            // The IndexID is partition 3 and the employee ID joined by the separator.
            Assert.Equal(new List<string> { "3-4711|3|4711|Jane Doe|1 High Street|Leeds|LS1 1AA|GB" },
                db.Rows("SELECT IndexID, PartitionID, ID, Name, Address1, City, Zip, Country FROM BRWEmployeeMaster"));
        }

        [Fact]
        public void CompaniesAreImportedWithTheirAddressOnOneLine()
        {
            db.MarkViewExec("INSERT INTO MV_COMPANY (ERPORGID, NAME, ADDRESSLINE1, CITY, REGION, POSTALCODE, COUNTRY) VALUES ('101', 'Acme Corp', '100 Main Road', 'Springfield', 'IL', '62701', 'US')");

            Import<CompanyImport>().UpdateCompanies();

            // Address line, city, region, postal code and country are joined with a comma and a
            // space.
            Assert.Equal(new List<string> { "101|Acme Corp|100 Main Road, Springfield, IL, 62701, US" },
                db.Rows("SELECT CompanyCode, Name, Address FROM BRWCompanyAddressMaster"));
        }

        [Fact]
        public void AConnectionGroupWithoutConnectionStringStopsTheImport()
        {
            // Group 5 has no connection string.
            db.Exec("UPDATE BRWEXP SET MarkviewConnectionGroup = 5");
            // A row that has to survive the failed import.
            db.Exec("INSERT INTO BRWCompanyAddressMaster (CompanyCode, Name) VALUES ('101', 'Kept')");

            var e = Assert.Throws<RepositoryLookupException>(() => Import<CompanyImport>().UpdateCompanies());
            // The message text, its code, then the group number appended.
            Assert.Equal("No connection string for connection group (EN009) 5", e.Message);
            // The import stops before it touches the table, so the existing row is kept.
            Assert.Equal(new List<string> { "101|Kept" }, db.Rows("SELECT CompanyCode, Name FROM BRWCompanyAddressMaster"));
        }

        [Fact]
        public void AnInvoiceIsSentToMarkViewAndLoggedToTheDebugFolder()
        {
            // Client 2's profile 200 exports to group 2 as well, for the document's client.
            db.Exec("INSERT INTO BRWEXP (EXPProfileID, ExportToMarkview, MarkviewConnectionGroup) VALUES (200, 1, 2)");
            var workdoc = ProjectContextTests.Document();
            var ctx = db.Context(workdoc);
            // A new temporary folder, so the export's log file is looked up in a folder of its
            // own.
            string debugFolder = Directory.CreateTempSubdirectory().FullName;

            DocumentExporter exporter = new MarkViewExporterFactory().Create(ctx);
            // With a debug folder the export also writes MarkViewExport.txt there, as NAME=value
            // lines.
            exporter.Export(new ExportDocument(ctx, workdoc), debugFolder);
            // A null folder exports without writing a log file; after both exports the table still
            // holds one invoice row.
            exporter.Export(new ExportDocument(ctx, workdoc), null);

            // Read from the MarkView database: the document ID, the currency and the total with
            // two decimals.
            Assert.Equal(new List<string> { "doc-007|EUR|1190.00" }, db.Rows("SELECT DOCUMENTID, CURRENCY, AMOUNTTOTAL FROM MV_IPA_INVOICE", db.MarkView));
            Assert.Contains("CURRENCY=EUR", File.ReadAllLines(Path.Combine(debugFolder, "MarkViewExport.txt")));
        }
    }
}
