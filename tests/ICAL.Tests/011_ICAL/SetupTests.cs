/*
 * Covers the setup side of the workflow. ConfigHandler masks and stores the database connection
 * string and validates user exit settings. SettingsStoreAccess reads each client's settings,
 * either through a document or by client id. IPAUtils and IngestionHandler split an imported
 * file's name into the values stored on a new document. The Document wrapper reads and writes
 * storage tables, text lines and table rows against the shared store.
 */
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Invoices.KTA;
using ICAL.Invoices.KTA.Configuration;
using ICAL.Invoices.KTA.Ingestion;
using ICAL.KTAAccess;
using Xunit;

namespace ICAL.Tests.KTA
{
    /// <summary>
    /// The configuration, settings and ingestion activities, and the document access that they
    /// and the others rest on.
    /// </summary>
    public class SetupTests : ActivityTests
    {
        public SetupTests(WorkflowServer server) : base(server) { }

        // W1
        [Fact]
        public void TheDatabaseConnectionIsShownWithoutItsPasswordAndGivenWhole()
        {
            var config = new ConfigHandler();
            // Single throws unless exactly one server variable has this id, so a missing or
            // duplicated variable fails here rather than in the assertions.
            store.ServerVariables.Single(v => v.Id == "IPADATABASECONNECTIONSTRING").Value = server.Db.ConnectionString + ";Password=secret";

            // The display form keeps the rest of the string and replaces the password with five
            // asterisks, while the plain getter returns it unchanged.
            Assert.Equal(server.Db.ConnectionString + ";Password=*****", config.GetDatabaseConnectionStringDisplay(session));
            Assert.Equal(server.Db.ConnectionString + ";Password=secret", config.GetDatabaseConnectionString(session));
            // The masked string of an Azure connection is taken as unchanged and not stored.
            Assert.Equal("*****", config.ConfigureClientDatabase(session, "*****"));
            // Passing back the masked value leaves the stored server variable with its real
            // password.
            Assert.EndsWith("Password=secret", (string)store.ServerVariables.Single(v => v.Id == "IPADATABASECONNECTIONSTRING").Value);
        }

        [Fact]
        public void AUserExitNeedsAStrongAssemblyNameAndAClass()
        {
            var config = new ConfigHandler();
            // A strong name carries all four parts: the simple name, Version, Culture and
            // PublicKeyToken.
            const string strong = "Custom, Version=1.0.0.0, Culture=neutral, PublicKeyToken=b0325f7f11d50a3a";

            // With every setting null, no user exit is configured and validation passes.
            Assert.True(config.ValidateUserExitSettings(session, null, null, null, null).Valid);
            // An assembly given without its class is rejected with the extraction class message.
            Assert.Equal("Please enter a value for the Extraction Class", config.ValidateUserExitSettings(session, strong, null, null, null).ErrorMessage);
            // The third argument, "Custom", has no version or key parts, so it fails as the
            // validation assembly even though both classes are given.
            Assert.Equal("Please enter a strong assembly name for the Validation Assembly", config.ValidateUserExitSettings(session, strong, "Custom.Extractor", "Custom", "Custom.Validator").ErrorMessage);
        }

        // W2
        [Fact]
        public void ADocumentsSettingsAreThoseOfItsClient()
        {
            var settings = new SettingsStoreAccess();

            // Two clients are configured, with ids 1 and 2.
            Assert.Equal(new[] { 1, 2 }, settings.GetClientIDs(session));
            Assert.Equal("ACME", settings.GetClientData(session, "DOC1").ClientName);
            Assert.Equal("DDMMYYYY", settings.GetStringSetting(session, "DOC1", "DAT", "VerifierFormat"));
            // DOC1 belongs to client 1, so it reads that client's partition 7; client 2 is read
            // directly by id and has partition 9.
            Assert.Equal("7", settings.GetVendorPartition(session, "DOC1"));
            Assert.Equal("9", settings.GetClientDataForClient(session, "2").VendorPartition.ToString());
            // A setting that isn't there reads as empty.
            Assert.Equal("", settings.GetStringSettingForClient(session, "2", "DAT", "NoSuchSetting"));
        }

        // W3
        [Fact]
        public void TheFileNamesPartsBecomeTheDocumentsStoredValues()
        {
            var utils = new IPAUtils();
            var ingestion = new IngestionHandler();
            string fileName = "B0815_1_12032026_URN77.pdf";

            // The underscore-separated parts of "B0815_1_12032026_URN77.pdf" give batch B0815,
            // client 1, scan date 12032026 and URN URN77.
            string clientId = utils.ExtractClientIDFromFilename(session, fileName);
            FileImportData data = ingestion.GetFileImportData(session, clientId, fileName);
            ingestion.WriteTextExtensions(session, "DOC2", new InitialTextExtensions { ClientID = clientId, BatchName = data.BatchName, ScanDate = data.ScanDate, URN = data.URN, FileName = fileName });

            Assert.Equal("1", clientId);
            // The scan date 12032026 comes back as "12/03/2026".
            Assert.Equal(new[] { "B0815", "12/03/2026", "URN77" }, new[] { data.BatchName, data.ScanDate, data.URN });
            // The name has no company code part, so that value stays null.
            Assert.Null(data.CompanyCode);
            // The text extension is named "Filename", not "FileName" as on InitialTextExtensions.
            Assert.Equal(new[] { "1", "B0815", "12/03/2026", "URN77", fileName }, new[] { "ClientID", "BatchName", "ScanDate", "URN", "Filename" }.Select(n => Extension("DOC2", n)));
            // A client part that isn't a number, here "X", yields "0".
            Assert.Equal("0", utils.ExtractClientIDFromFilename(session, "B0815_X_12032026.pdf"));
        }

        [Fact]
        public void AStoredDateIsRewrittenInTheVerifierFormatAndAFieldThatDoesntExistGetsDefaultSettings()
        {
            var utils = new IPAUtils();
            // This stored value is month first and carries a time: March 14 at 10:00.
            store.Documents[0].TextExtensions["XValue.ScanDate"] = "3/14/2026 10:00";

            Assert.Equal("14/03/2026", utils.FormatXValueAsDate(session, "DOC1", "XValue.ScanDate"));
            // The call also writes the reformatted date back to the stored value.
            Assert.Equal("14/03/2026", Extension("DOC1", "ScanDate"));
            // A date already in the verifier format (DDMMYYYY) keeps its day and month.
            store.Documents[0].TextExtensions["XValue.ScanDate"] = "05/03/2026";
            Assert.Equal("05/03/2026", utils.FormatXValueAsDate(session, "DOC1", "XValue.ScanDate"));
            // A two-digit year is read month-first, as a four-digit one is in other formats.
            store.Documents[0].TextExtensions["XValue.ScanDate"] = "03/05/26";
            Assert.Equal("05/03/2026", utils.FormatXValueAsDate(session, "DOC1", "XValue.ScanDate"));
            // A field name that isn't configured gets default settings, which are inactive.
            Assert.False(utils.GetFieldSettings(session, "DOC1", "NoSuchField").Active);
            Assert.Equal("AMOUNT", utils.GetFieldSettings(session, "DOC1", "Total").FieldType);
        }

        [Fact]
        public void AStorageTableCommittedIsReadBackAndTextLinesComeFromTheWordsLines()
        {
            var doc = new Document(session, "DOC1");
            IStorageTable table = doc.GetStorageTable("tmpSettings");
            table[0] = new[] { "GRL", "ClientName", "ACME" };
            table.Commit();

            // A fresh Document reads the row back, so Commit must have written it to the store and
            // not only to the first instance.
            IStorageTable read = new Document(session, "DOC1").GetStorageTable("tmpSettings");

            Assert.Equal(new[] { "GRL", "ClientName", "ACME" }, read[0]);
            // The document has two text lines; the one at index 1 holds three words.
            Assert.Equal(2, doc.TextLineCount);
            ITextBlock line = doc.GetTextLine(1);
            Assert.Equal("INVOICE 4711 12.03.2026", line.Text);
            Assert.Equal(3, line.WordCount);
        }

        [Fact]
        public void ADeletedTableRowTakesItsOwnCellsAlong()
        {
            ITable table = new Document(session, "DOC1").GetField("LineItems").Table;
            Assert.Equal("Bolts", table.GetCellText("Description", 0));

            table.DeleteRow(0);

            // After row 0 is deleted the remaining rows move up, and RowCount shows two rows left
            // out of three.
            Assert.Equal(new[] { "Washers", "Hex nut zinc plated" }, Enumerable.Range(0, table.RowCount).Select(i => table.GetCellText("Description", i)));
        }
    }
}
