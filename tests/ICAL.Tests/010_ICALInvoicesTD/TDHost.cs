using System.IO;
using System.Linq;
using CaptureEngine;
using ICAL.Invoices.TD;
using ICAL.Tests.Invoices;
using Kofax.Cascade.XDoc;
using Xunit;

namespace ICAL.Tests.TD
{
    /// <summary>
    /// 010's tests change the process-wide names that TDInvoicesSolution sets once (line item
    /// columns, class names), so they run alone, after the other parts' tests.
    /// </summary>
    [CollectionDefinition("TD", DisableParallelization = true)]
    public class TDCollection
    {
    }

    /// <summary>
    /// The capture engine's part, as examples/CaptureScript does it: ConfigDb's client 1 (profile
    /// 10, vendor partition 7) with the address search and profile settings that 010 reads, the
    /// project and documents of this folder, and TDInvoicesAccess with the fields mapped to their
    /// locators.
    /// </summary>
    public class TDHost
    {
        public static readonly string[,] Mappings =
        {
            { "InvoiceNumber", "FL_InvoiceNumber" }, { "InvoiceDate", "FL_InvoiceDate" }, { "AmountTotal", "FL_AmountTotal" },
            { "AmountSubtotal", "FL_AmountSubtotal" }, { "AmountTax", "FL_AmountTax" }, { "Currency", "FL_Currency" },
            { "IBAN", "FL_IBAN" }, { "BillToName", "FL_BillToName" }, { "Custom1", "FL_Custom1" }, { "DocumentType", "FL_DocumentType" },
            { "InvalidReason", "FL_InvalidReason" }, { "InvoiceType", "FL_InvoiceType" }, { "LineItemsGeneric", "LineItemsGeneric" },
            { "VendorASSA", "DB_Vendor" }, { "EmployeeASSA", "DB_Employee" }
        };

        public readonly ConfigDb Db = new ConfigDb();
        public readonly XProject Project = Loader.LoadProject(Path.Combine("010_ICALInvoicesTD", "project.json"));
        public readonly TDInvoicesAccess Access = new TDInvoicesAccess();

        public TDHost()
        {
            Db.Exec("UPDATE BRWGRL SET ActivateVendorFiltering = 1, VendorFilterColumn = 'PartitionID', ActivateEmployeeFiltering = 1, EmployeeFilterColumn = 'PartitionID'");
            Db.Exec("INSERT INTO BRWSRC (NAME, ADDRESS1, CITY, ZIP, COUNTRY, CURRENCY, VATREGNO, PARTITIONID, EXTERNALVENDORID) VALUES ('Name', 'Address1', 'City', 'Zip', 'Country', 'Currency', 'VATRegNo', 'PartitionID', 'ExternalVendorID')");
            Db.Exec("INSERT INTO BRWASE (IndexID, Class, FieldName, FirstPageOnly, PageZoneATop, PageZoneALeft, PageZoneAWidth, PageZoneAHeight) VALUES (1, 'Invoices', 'DB_Vendor', 'True', 0, 0, 100, 40)");
            Db.Exec("INSERT INTO BRWVND (ProfileID, DefaultCountry, UseBillToBasedVendorExtraction) VALUES (10, 'DE', 1)");
            Db.Exec("INSERT INTO BRWDAT (ProfileID, MMDDCountries) VALUES (10, 'US,CA')");
            Db.Exec("INSERT INTO BRWITY (ProfileID, DEFAULTVALUE) VALUES (10, 'NPO')");
            Db.Exec("UPDATE BRWTAXCONFIG SET PrimaryRates = '19,7', ExtractTaxIntoVATTable = 1 WHERE ProfileID = 10");
            Db.Exec("INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, FieldType, ExtractionProfileID) VALUES (10, 'INVOICES', 'Custom1', 'Text', 5)");
            Db.Exec("INSERT INTO BRWExtractionProfile (ExtractionProfileID, AnalysisProfileID, BaseWeighting, EvaluationDistance, Distance, OverwriteWithSearchString) VALUES (5, 6, 1, 0, 0, 1)");
            Db.Exec("INSERT INTO BRWAnalysisProfile (AnalysisProfileID, FormatNo, CompareType, Format) VALUES (6, 1, 'LEVEN', 'ACME PROJECT'), (6, 2, 'LEVEN', 'GLOBEX PROJECT')");
        }

        public TDHost Initialize()
        {
            Access.Initialize(Project, Db.ConnectionString, null);
            for (int i = 0; i < Mappings.GetLength(0); i++)
                Access.RegisterFieldNameMapping(Mappings[i, 0], Mappings[i, 1]);
            return this;
        }

        public static XDocument Load(string file = "invoice.json")
        {
            return Loader.LoadDocument(Path.Combine("010_ICALInvoicesTD", file));
        }

        /// <summary>
        /// The script's calls for one document: before extraction, post-analysis and post-evaluate
        /// of each mapped field, after extraction.
        /// </summary>
        public XDocument Extract(XDocument xdoc)
        {
            Access.DocumentBeforeExtract(xdoc);
            for (int i = 0; i < Mappings.GetLength(0); i++)
            {
                Access.PostAnalysis(xdoc, Mappings[i, 0], Mappings[i, 1]);
                Access.PostEvaluate(xdoc, Mappings[i, 0], Mappings[i, 1]);
            }
            Access.DocumentAfterExtract(xdoc);
            return xdoc;
        }

        /// <summary>
        /// The texts of a locator's alternatives, best first.
        /// </summary>
        public static string[] Texts(CscXDocument xdoc, string locator)
        {
            CscXDocFieldAlternatives alternatives = xdoc.Locators.get_ItemByName(locator).Alternatives;
            return Enumerable.Range(0, alternatives.Count).Select(i => alternatives[i])
                .OrderByDescending(a => a.Confidence).Select(a => a.Text).ToArray();
        }

        public static string XValue(CscXDocument xdoc, string key)
        {
            return xdoc.XValues.get_ItemExists(key) ? xdoc.XValues.get_ItemByName(key).Value : null;
        }

        /// <summary>
        /// The text of the log files in the folder, read while the logger holds them open.
        /// </summary>
        public static string ReadLogs(string folder)
        {
            return string.Concat(Directory.GetFiles(folder).Select(file =>
            {
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }));
        }
    }
}
