/*
 * Checks that a ProjectContext pointed at a ConfigDb loads the right client, profile settings,
 * field settings and lookup implementations, and that its settings store survives a trip through a
 * document. Each test starts from a fresh, seeded ConfigDb and adds only the rows it needs.
 * Document loads the sample invoice into a workdoc; PurchaseOrderTests reuses it.
 */
using System.IO;
using System.Linq;
using CaptureEngine;
using ICAL.CascadeAccess;
using ICAL.ComponentAccess;
using ICAL.Invoices;
using ICAL.Invoices.Component;
using Xunit;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// ProjectContext initialised from a configuration database of two clients, as the hosts do.
    /// </summary>
    public class ProjectContextTests
    {
        /// <summary>
        /// The field initializer runs for every test instance, so each test's inserts stay in its
        /// own database.
        /// </summary>
        readonly ConfigDb db = new ConfigDb();

        /// <summary>
        /// Internal and static so other test classes in the assembly can build the same workdoc.
        /// </summary>
        internal static IWorkdoc Document() =>
            new ComponentFactory().GetWorkdoc(Loader.LoadDocument(Path.Combine("007_ICALInvoices", "invoice.json")));

        [Fact]
        public void SettingsClientDataAndFieldSettingsOfTheDocumentsClientAreLoaded()
        {
            // Profile 20 gets a 10-character InvoiceNumber under INVOICES, a 12-character one
            // under INVOICESDE, and AmountTotal as 'Amount'. No row is added for DueDate.
            db.Exec("INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, FieldType, MaxLength) VALUES (20, 'INVOICES', 'InvoiceNumber', 'Text', 10), (20, 'INVOICES', 'AmountTotal', 'Amount', 0), (20, 'INVOICESDE', 'InvoiceNumber', 'Text', 12)");
            var ctx = new ProjectContext();
            ctx.Settings.ConfigDBConnectionString = db.ConnectionString;

            // The client comes from the file name's second part (IMP.ClientID "Component2").
            ctx.Settings.LoadSettings(Document());

            // These values come from the BRWCLIENT row of client 2, which the document resolved
            // to.
            Assert.Equal(new object[] { 2, "Globex", 20, 200 }, new object[] { ctx.Settings.ClientData.ClientID, ctx.Settings.ClientData.ClientName, ctx.Settings.ClientData.ProfileID, ctx.Settings.ClientData.ExportProfileID });
            Assert.Equal("BRWPOLines", ctx.Settings.GetStringSetting("LPR", "DBTableName"));
            // Dictionary settings are keyed by IndexID as a string. Key "1" is tolerance group 1,
            // whose TaxTolerance is 0.5.
            Assert.Equal(0.5, ctx.Settings.GetDictionarySetting("TOL", "TaxTolerance")["1"].GetDoubleValue());
            Assert.Equal("EUR", ctx.Settings.GetDictionarySetting("CUR", "ISOCode")["1"].GetStringValue());
            // The class's own row wins over the INVOICES row of the same field.
            Assert.Equal(12, ctx.FieldSettingsLookup.GetFieldSettings("InvoiceNumber").MaxLength);
            // The type was inserted as 'Amount' and comes back as "AMOUNT", so the stored type is
            // upper-cased.
            Assert.Equal("AMOUNT", ctx.FieldSettingsLookup.GetFieldSettings("AmountTotal").FieldType);
            // No row exists for the field, so the lookup gives null rather than a default.
            Assert.Null(ctx.FieldSettingsLookup.GetFieldSettings("DueDate"));

            // Loading again on the same context replaces the client data. ForceVerify, stored as
            // 1, reads as true.
            ctx.Settings.LoadSettings(1);
            Assert.Equal(new object[] { 1, "ACME", 10, true }, new object[] { ctx.Settings.ClientData.ClientID, ctx.Settings.ClientData.ClientName, ctx.Settings.ClientData.ProfileID, ctx.Settings.ClientData.ForceVerify });
            // GetClients lists clients 1 and 2 in ID order and does not include the default row in
            // BRWGRL.
            Assert.Equal(new[] { "ACME", "Globex" }, ctx.Settings.GetClients().Select(c => c.ClientName));
        }

        [Fact]
        public void AnUnknownClientTakesTheRecordOfClientZero()
        {
            // Client 99 has no row, so this client 0 row is the one expected to stand in for it.
            db.Exec("INSERT INTO BRWCLIENT (ClientID, ProfileID, ClientName) VALUES (0, 10, 'Fallback')");

            var ctx = db.Context(99);

            Assert.Equal(new object[] { 0, "Fallback", 10 }, new object[] { ctx.Settings.ClientData.ClientID, ctx.Settings.ClientData.ClientName, ctx.Settings.ClientData.ProfileID });
        }

        [Fact]
        public void TheProfilesSettingsChooseTheLookups()
        {
            // Profile 30 gets no settings rows, unlike profiles 10 and 20.
            db.Exec("INSERT INTO BRWCLIENT (ClientID, ProfileID, ClientName) VALUES (3, 30, 'Initech')");

            var ctx = db.Context(1);
            Assert.IsType<DBCompanyDataLookup>(ctx.CompanyDataLookup);
            // One DB company lookup serves as the company code checker too.
            Assert.Same(ctx.CompanyDataLookup, ctx.CompanyCodeChecker);
            // For profile 10 each lookup is the database-backed class, because its settings rows
            // turn on ValidateFromDB.
            Assert.IsType<DBValueChecker>(ctx.CurrencyChecker);
            Assert.IsType<DBPurchaseOrderLookup>(ctx.PurchaseOrderLookupValidation);
            Assert.IsType<DBUOMConversionRulesSet>(ctx.UOMConversionRuleSet);

            // Profile 30 has no settings rows: every lookup falls back to its null object.
            ctx.Settings.LoadSettings(3);
            // The lookups are rebuilt on each LoadSettings, so the same context now holds the
            // fallback types.
            Assert.IsType<NullCompanyDataLookup>(ctx.CompanyDataLookup);
            Assert.IsType<NullValueChecker>(ctx.CurrencyChecker);
            // The purchase order lookup has no null object and is simply null.
            Assert.Null(ctx.PurchaseOrderLookupValidation);
            // Exists takes the unit by ref so it can rewrite it. Here "kg" comes back as "KG".
            string uom = "kg";
            Assert.True(ctx.UOMChecker.Exists(ref uom));
            Assert.Equal("KG", uom);
        }

        [Fact]
        public void SettingsTravelWithTheDocument()
        {
            var doc = Document();
            var ctx = db.Context(doc);
            // Writes the loaded settings into the document's storage table, where another process
            // can find them.
            ctx.Settings.WriteStoreToStorageTable(doc);

            // Another process reads the store back from the document; the connection string comes
            // from the stored GRL and SQL settings.
            var next = new ProjectSettingStore(ctx.DatabaseConnectionFactory);
            // The new store is never given ConfigDBConnectionString. Matching db.ConnectionString
            // shows it was rebuilt from the stored GRL and SQL rows, group 1 leading to index 1.
            next.PopulateExistingSettings(doc);

            Assert.Equal(db.ConnectionString, next.ConfigDBConnectionString);
            Assert.Equal(20, next.ClientData.ProfileID);
            Assert.Equal("BRWPOLines", next.GetStringSetting("LPR", "DBTableName"));
            // HeaderTolerance of tolerance group 1, carried in the document along with the rest.
            Assert.Equal(0.01, next.GetDictionarySetting("TOL", "HeaderTolerance")["1"].GetDoubleValue());
        }
    }
}
