/*
 * Drives TDInvoicesAccess the way the capture engine would. Each test builds a fresh TDHost,
 * initializes it against its configuration database and loads a sample document with Load. It then
 * calls the access's entry points in the order a run uses them: DocumentBeforeExtract before the
 * field events, or Extract for the whole after-extract path. Results are read back through the
 * TDHost helpers Texts and XValue, through rows of host.Db and through the text ReadLogs gathers
 * from a temporary log folder. The TD collection makes these tests run one at a time with the
 * other tests of that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CaptureEngine;
using ICAL.Invoices;
using ICAL.Invoices.Component;
using ICAL.Invoices.Custom;
using ICAL.Invoices.TD;
using Kofax.Cascade.Project;
using Kofax.Cascade.XDoc;
using Xunit;
using static ICAL.Tests.TD.TDHost;

namespace ICAL.Tests.TD
{
    /// <summary>
    /// The capture engine's calls of TDInvoicesAccess on documents from the loader, reaching
    /// TDInvoicesSolution's handlers, the address locators over the project's search databases and
    /// the post-extract rules.
    /// </summary>
    [Collection("TD")]
    public class TDInvoicesAccessTests
    {
        [Fact]
        public void InitializeLoadsTheSettingsAndSetsTheAddressSearchRegions()
        {
            var host = new TDHost().Initialize();

            Assert.Equal("Default client", host.Access.GetSetting("GRL", "ClientName"));
            // The locator regions are read back from the project's Invoices class, so Initialize
            // has written them into the loaded project itself.
            var vendorRegions = ((XRegions)host.Project.Classes["Invoices"].LocatorList["DB_Vendor"].LocatorRegions).Regions;
            Assert.Equal(new[] { "RegionA", "RegionB" }, vendorRegions.Select(r => r.Name));
            // The first vendor region spans a width of 1.0 and a height of 0.4 and is active on
            // page value 1; the int is widened to double to share the array.
            Assert.Equal(new[] { 1.0, 0.4, 1 }, new[] { vendorRegions[0].Width, vendorRegions[0].Height, vendorRegions[0].ActivePages });
            // The employee locator's first region carries ActivePages 255 where the vendor's
            // carries 1, so each locator gets its own regions.
            Assert.Equal(255, ((XRegions)host.Project.Classes["Invoices"].LocatorList["DB_Employee"].LocatorRegions).Regions[0].ActivePages);
            // A connection string whose database can't be reached stops the start.
            Assert.Throws<RepositoryLookupException>(() => new TDInvoicesAccess().Initialize(host.Project, "Data Source=" + Path.Combine(Directory.CreateTempSubdirectory().FullName, "none") + ";Initial Catalog=config.db", null));
            // The verifier's script initializes the solution as the verifier.
            var verifier = new TDInvoicesSolution();
            // The trailing true passes the verifier flag, which the test sees on the solution
            // instance handed to the constructor.
            new TDInvoicesAccess(verifier).Initialize(host.Project, host.Db.ConnectionString, null, true);
            Assert.True(verifier.IsVerifier);
        }

        [Fact]
        public void LogWritesToTheConfiguredFileAndLogTable()
        {
            var host = new TDHost().Initialize();
            string folder = Directory.CreateTempSubdirectory().FullName;

            host.Access.ConfigureLogging(folder, "INFO", 2);
            host.Access.Log("script started");
            // SQL logging is configured only after "script started" was logged, so that message
            // reaches the file but never the Log table.
            host.Access.ConfigureSQLLogging(host.Db.ConnectionString, "INFO");
            // A log folder that can't be made leaves the loggers as they were.
            host.Access.ConfigureLogging(Path.Combine(Directory.GetFiles(folder)[0], "logs"), "INFO");
            // Because the failed reconfiguration kept both loggers, this message must land in the
            // file and in the table.
            host.Access.Log("document done");

            // (.|\n)* lets the pattern span line breaks, so this checks only the order of the
            // three messages in the file.
            Assert.Matches("Started ExtractionProcess(.|\n)*script started(.|\n)*document done", ReadLogs(folder));
            // Configuring each logger writes "Started ExtractionProcess" to it, which is why the
            // table's first row is that line and not "script started".
            Assert.Equal(new[] { "Started ExtractionProcess", "document done" }, host.Db.Rows("SELECT Message FROM Log WHERE Logger = 'IPA'"));
        }

        [Fact]
        public void FieldEventsRunTheHandlersOfTheMappedFields()
        {
            var host = new TDHost().Initialize();
            XDocument xdoc = Load();
            host.Access.DocumentBeforeExtract(xdoc);

            // PostAnalysis takes the field name and then the locator name, and the IBAN handler
            // keeps the text but sets the first alternative's confidence to 0.
            host.Access.PostAnalysis(xdoc, "IBAN", "FL_IBAN");
            Assert.Equal(new[] { "DE89370400440532013000" }, Texts(xdoc, "FL_IBAN"));
            Assert.Equal(0, xdoc.Locators.get_ItemByName("FL_IBAN").Alternatives[0].Confidence);
            host.Access.PostEvaluate(xdoc, "InvoiceNumber", "FL_InvoiceNumber");
            host.Access.PostEvaluate(xdoc, "AmountTotal", "FL_AmountTotal");

            Assert.Equal("SW-7781", Texts(xdoc, "FL_InvoiceNumber")[0]);
            Assert.Equal("119.00", Texts(xdoc, "FL_AmountTotal")[0]);
            // The table is taken before the handler runs; the same object loses its one row, so
            // the handler clears it in place rather than replacing it.
            CscXDocTable generic = xdoc.Locators.get_ItemByName("LineItemsGeneric").Alternatives[0].Table;
            Assert.Equal(1, generic.Rows.Count);
            host.Access.PostEvaluate(xdoc, "LineItemsGeneric", "LineItemsGeneric");
            Assert.Equal(0, generic.Rows.Count);
            // The field-name map's EmployeeASE entry reads EmployeeASSA, which is the name the
            // handlers resolve.
            Assert.Equal("EmployeeASSA", host.Access.FieldNames.EmployeeASE);
        }

        [Fact]
        public void BeforeExtractFiltersTheAddressSearchByPartitionAndLogsAMissingLocator()
        {
            var host = new TDHost().Initialize();
            XDocument xdoc = Load();
            host.Access.DocumentBeforeExtract(xdoc);

            // DocumentBeforeExtract sets all three flags to NO on the document.
            Assert.Equal(new[] { "NO", "NO", "NO" }, new[] { "MIRA", "ThirdPartyFreight", "UtilityFlag" }.Select(key => XValue(xdoc, key)));
            CscDatabase vendors = host.Project.Databases["VendorASE"];
            string[] query = { "Suedwind Buerobedarf Marktplatz Muenchen" };
            int[] counts = new int[1];
            // A best-match search with at most 10 results; query and counts are passed by ref as
            // the database API requires.
            CscDatabaseResItems found = vendors.Search(ref query, ref counts, CscQueryEvalMode.CscQueryEvalBestMatch, 10);
            // Only record 7-70002 comes back, its first record column being the index id, so the
            // filter set before extraction hides the other vendor records.
            Assert.Equal(new[] { "7-70002" }, Enumerable.Range(0, found.Count).Select(i => vendors.GetRecordData64(found[i].RecID64)[0]));

            // A vendor locator that the document lacks is logged and its filter skipped.
            string folder = Directory.CreateTempSubdirectory().FullName;
            host.Access.ConfigureLogging(folder, "INFO");
            // Remapping VendorASSA to a locator no document has makes the next
            // DocumentBeforeExtract hit the missing-locator path.
            host.Access.RegisterFieldNameMapping("VendorASSA", "DB_Nowhere");
            host.Access.DocumentBeforeExtract(Load());
            Assert.Contains("No such locator: DB_Nowhere", ReadLogs(folder));
        }

        [Fact]
        public void AfterExtractRunsThePostExtractRules()
        {
            var host = new TDHost().Initialize();
            XDocument xdoc = Load();
            xdoc.XValues.Add("ClassExtracted", "InvoicesSub", false);
            host.Extract(xdoc);

            // InternalVendorID is the vendor index id 7-70002 without its 7- prefix.
            Assert.Equal("70002", XValue(xdoc, "InternalVendorID"));
            // IndexIds holds one id per line, each ended by CRLF.
            Assert.Equal("7-70002\r\n", XValue(xdoc, "VendorASSA.IndexIds"));
            Assert.Equal("1", XValue(xdoc, "ClientID"));
            Assert.Equal("100.00", Texts(xdoc, "FL_AmountSubtotal")[0]);
            Assert.Equal("19%", Texts(xdoc, "FL_TaxRate1")[0]);
            Assert.Equal("ACME PROJECT", Texts(xdoc, "FL_Custom1")[0]);
            Assert.Equal("NONE", Texts(xdoc, "FL_InvalidReason")[0]);
            Assert.Equal("NON-PO", Texts(xdoc, "FL_InvoiceType")[0]);
            Assert.Equal("scan_1_7781.tif", XValue(xdoc, "Filename"));
            // The threshold is written with the installed UI culture, so the expected 0.5 is
            // formatted the same way to match the machine's decimal separator.
            Assert.Equal(0.5.ToString(System.Globalization.CultureInfo.InstalledUICulture), XValue(xdoc, "VendorASSA.MinThreshold"));
            Assert.Null(XValue(xdoc, "ClassExtracted"));
            string settings = XValue(xdoc, "tmpSettings");
            Assert.Contains("{\"T\":\"DAT\"},{\"T\":\"MMDDCOUNTRIES\"},{\"T\":\"US,CA\"}", settings);
            // The hash is SHA-1 over the settings text in Encoding.Default, written as upper-case
            // hex pairs joined by dashes.
            Assert.Equal(BitConverter.ToString(SHA1.HashData(Encoding.Default.GetBytes(settings))), XValue(xdoc, "tmpSettingsHash"));
        }

        [Fact]
        public void AfterExtractOfAPixDocumentTakesOverWhatPixSent()
        {
            var host = new TDHost().Initialize();
            // The tax setting is changed after Initialize and is still in effect for this
            // extraction.
            host.Db.Exec("UPDATE BRWTAXCONFIG SET ExtractTaxIntoVATTable = 0");
            XDocument xdoc = host.Extract(Load("pix.json"));
            Func<string, string> field = name => xdoc.Fields.get_ItemByName(name).Text;

            Assert.Equal(new[] { "SW-7781", "INVOICE", "PO" }, new[] { field("InvoiceNumber"), field("DocumentType"), field("InvoiceType") });
            // The amounts are taken over as sent: 100.00 net and 19.00 tax with a total of 128.95,
            // which is not their sum, and an empty tax rate stays empty.
            Assert.Equal(new[] { "100.00", "", "19.00", "", "", "128.95" }, new[] { "NetAmount1", "NetAmount2", "TaxAmount1", "TaxAmount2", "TaxRate1", "Total" }.Select(field));
            Assert.Equal(new[] { "DE999888777", "DE123456789" }, new[] { field("VendorVATRegNo"), field("BillToVATRegNo") });
            Assert.Equal("ACME Ltd", field("BillToName"));
            // The company code lands on the CompanyCode sub-field of DB_CompanyCode's first
            // alternative.
            Assert.Equal("1000", xdoc.Locators.get_ItemByName("DB_CompanyCode").Alternatives[0].SubFields.get_ItemByName("CompanyCode").Text);
            Assert.Equal("70002", XValue(xdoc, "InternalVendorID"));
        }

        /// <summary>
        /// A user exit that marks the document with the class it was classified to.
        /// </summary>
        public class ClassifyExit : ICustomInitializer
        {
            public void Initialize(ProjectContext ctx)
            {
                // The exit stores the document's class name under ClassifiedAs, which the test
                // reads back as an XValue.
                ctx.UserExits.PostClassify = doc => doc.SetStorageFieldValue("ClassifiedAs", doc.DocClassName);
            }
        }

        [Fact]
        public void CustomInitializeLoadsTheUserExitThatAfterClassifyCalls()
        {
            var host = new TDHost().Initialize();
            // The type name of a nested class contains a plus sign, and CustomInitialize loads it
            // by assembly name and that full name.
            host.Access.CustomInitialize("ICAL.Tests", typeof(ClassifyExit).FullName);
            XDocument xdoc = Load();
            host.Access.DocumentAfterClassify(xdoc);
            Assert.Equal("Invoices", XValue(xdoc, "ClassifiedAs"));

            // A user-exit class that can't be loaded is logged and no exit is set.
            var other = new TDHost().Initialize();
            // A second host keeps the exit loaded by the first out of this check.
            other.Access.CustomInitialize("ICAL.Tests", "ICAL.Tests.TD.NoSuchExit");
            XDocument unmarked = Load();
            other.Access.DocumentAfterClassify(unmarked);
            Assert.Null(XValue(unmarked, "ClassifiedAs"));
        }

        [Fact]
        public void LocatorsAreCopiedAndFieldsKeptThroughTheReclassification()
        {
            var host = new TDHost().Initialize();
            XDocument xdoc = Load();
            host.Access.CopyLocator(xdoc, "FL_IBAN", "BIC");
            Assert.Equal(new[] { "DE89370400440532013000", "DE999888777" }, Texts(xdoc, "BIC"));

            // Setting the extraction class by hand stands for a document already classified to
            // InvoicesDE.
            xdoc.ExtractionClass = "InvoicesDE";
            xdoc.Fields.get_ItemByName("InvoiceNumber").Text = "SW-7781";
            host.Access.ReclassifyToInvoices(xdoc);
            // After reclassification the class is Invoices, the old class is kept in OriginalClass
            // and PreservedFields lists five field names separated by newlines.
            Assert.Equal(new[] { "Invoices", "InvoicesDE", "InvoicesSub", "InvoiceNumber\nInvoiceDate\nAmountTotal\nCurrency\nCustom1" },
                new[] { xdoc.ExtractionClass, XValue(xdoc, "OriginalClass"), XValue(xdoc, "ClassExtracted"), XValue(xdoc, "PreservedFields") });
            // The text typed into InvoiceNumber before the reclassification is still there
            // afterwards.
            Assert.Equal("SW-7781", xdoc.Fields.get_ItemByName("InvoiceNumber").Text);

            XDocument reloaded = Load();
            // The list names one real field and one unknown; the unknown name marks nothing.
            reloaded.XValues.Add("PreservedFields", "Currency\nNoSuchField", false);
            host.Access.PreserveFields(reloaded);
            // Only the fourth field, Currency, is flagged Preserve.
            Assert.Equal(new[] { false, false, false, true, false }, Enumerable.Range(0, reloaded.Fields.Count).Select(i => reloaded.Fields[i].Preserve));
        }

        [Fact]
        public void SettingsAndIDsFollowTheClientOfTheDocument()
        {
            var host = new TDHost().Initialize();
            Assert.Equal(host.Db.ConnectionString, host.Access.GetDictionarySetting("SQL", "ConnectionString", "1"));
            // Client 9 has no dictionary entry, so the lookup yields null rather than throwing.
            Assert.Null(host.Access.GetDictionarySetting("SQL", "ConnectionString", "9"));

            host.Access.DocumentBeforeExtract(Load());
            // Before DocumentBeforeExtract the settings are those read at Initialize; afterwards
            // they follow the document's client, whose DefaultCountry is DE.
            Assert.Equal("DE", host.Access.GetSetting("VND", "DefaultCountry"));
            // With true the vendor's partition prefix 7- is added; with false the leading blank is
            // trimmed and the prefix dropped; employee ids get the prefix 0-.
            Assert.Equal(new[] { "7-70002", "70002", "0-E100" },
                new[] { host.Access.AdjustVendorID("70002", true), host.Access.AdjustVendorID(" 7-70002", false), host.Access.AdjustEmployeeID("E100", true) });
        }

        [Fact]
        public void MonthFirstDatesFollowTheVendorsCountry()
        {
            var host = new TDHost().Initialize();
            XDocument xdoc = Load();
            host.Access.DocumentBeforeExtract(xdoc);
            Assert.False(host.Access.IsMMDDVendor(xdoc));

            // A new vendor alternative with an index id and country makes the vendor's country
            // decide the date order.
            CscXDocFieldAlternative found = xdoc.Locators.get_ItemByName("DB_Vendor").Alternatives.Create();
            found.SubFields.Create("IndexID").Text = "7-70003";
            // The lower-case us still counts, so the country is compared without regard to case.
            found.SubFields.Create("Country").Text = "us";
            Assert.True(host.Access.IsMMDDVendor(xdoc));
            // A host under database.windows.net is taken as Azure, while the local test database
            // is not.
            Assert.True(host.Access.IsAzure("Server=tcp:ical.database.windows.net,1433;Initial Catalog=config"));
            Assert.False(host.Access.IsAzure(host.Db.ConnectionString));
        }

        [Fact]
        public void EachDocumentLogsAtItsOwnLevel()
        {
            var host = new TDHost().Initialize();
            string folder = Directory.CreateTempSubdirectory().FullName;
            host.Access.ConfigureLogging(folder, "INFO");
            foreach (string level in new[] { "DEBUG", "INFO" })
            {
                XDocument xdoc = Load();
                // The level comes from the document's own IPALoggingLevel XValue, applied when its
                // DocumentBeforeExtract runs.
                xdoc.XValues.Add("IPALoggingLevel", level, false);
                host.Access.Log("document at " + level);
                host.Access.DocumentBeforeExtract(xdoc);
            }
            // Splitting at the second document's marker leaves the DEBUG document's extraction
            // lines in logs[0] and the INFO document's in logs[1].
            string[] logs = ReadLogs(folder).Split("document at INFO");
            Assert.Contains("DEBUG |", logs[0]);
            // Switching back to INFO for the second document stops DEBUG lines, so the level is
            // not kept from the previous document.
            Assert.DoesNotContain("DEBUG |", logs[1]);
        }

        [Fact]
        public void InvoiceTypeIsReadFromTheFileName()
        {
            var host = new TDHost();
            // The updates come before Initialize, which is called only inside the assertion.
            host.Db.Exec("UPDATE BRWIMP SET INVOICETYPE = 'Component1'");
            host.Db.Exec("UPDATE BRWITY SET POVALUE = 'SCAN'");
            // The sample file name scan_1_7781.tif carries scan in lower case, yet the upper-case
            // SCAN PO value still matches and the type comes out PO.
            Assert.Equal("PO", Texts(host.Initialize().Extract(Load()), "FL_InvoiceType")[0]);
        }
    }
}
