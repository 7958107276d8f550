// The capture engine's part of a run, and no more (see ../../README.md): the document comes from a
// JSON file through the engine's stand-in (stubs/CaptureEngine), the configuration database from
// 007's schema with the sample rows of sample.sql, and the project script's calls go to
// TDInvoicesAccess in the engine's order. Once the document is extracted, the engine gives each
// field its locator's best alternative. Usage: CaptureScript <invoice.json> [project.json]
using System;
using System.IO;
using CaptureEngine;
using ICAL.Invoices.Db;
using ICAL.Invoices.TD;
using Kofax.Cascade.XDoc;

namespace CaptureScript
{
    public static class Program
    {
        /// <summary>
        /// Each field of the sample project and the locator that finds it, as the project script
        /// registers them.
        /// </summary>
        static readonly string[,] Mappings =
        {
            { "InvoiceNumber", "FL_InvoiceNumber" }, { "InvoiceDate", "FL_InvoiceDate" }, { "DueDate", "FL_DueDate" },
            { "AmountTotal", "FL_AmountTotal" }, { "AmountSubtotal", "FL_AmountSubtotal" }, { "AmountTax", "FL_AmountTax" },
            { "Currency", "FL_Currency" }, { "IBAN", "FL_IBAN" }, { "VendorVATRegNo", "FL_VendorVATRegNo" },
            { "BillToName", "FL_BillToName" }, { "DocumentType", "FL_DocumentType" }, { "InvalidReason", "FL_InvalidReason" },
            { "InvoiceType", "FL_InvoiceType" }, { "VendorASSA", "DB_Vendor" }, { "EmployeeASSA", "DB_Employee" }
        };

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CaptureScript <invoice.json> [project.json]");
                return 2;
            }
            string folder = Path.Combine(Path.GetTempPath(), "ical-capturescript");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            string connectionString = "Data Source=" + folder + ";Initial Catalog=config.db";
            ConfigDatabase.Create(connectionString);
            ConfigDatabase.Create(connectionString, Path.Combine(AppContext.BaseDirectory, "sample.sql"));

            XProject project = Loader.LoadProject(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "project.json"));
            XDocument xdoc = Loader.LoadDocument(args[0]);

            var access = new TDInvoicesAccess();
            access.Initialize(project, connectionString, null);
            for (int i = 0; i < Mappings.GetLength(0); i++)
                access.RegisterFieldNameMapping(Mappings[i, 0], Mappings[i, 1]);
            access.DocumentBeforeExtract(xdoc);
            for (int i = 0; i < Mappings.GetLength(0); i++)
            {
                access.PostAnalysis(xdoc, Mappings[i, 0], Mappings[i, 1]);
                access.PostEvaluate(xdoc, Mappings[i, 0], Mappings[i, 1]);
            }
            access.DocumentAfterExtract(xdoc);
            for (int i = 0; i < Mappings.GetLength(0); i++)
                Evaluate(xdoc, Mappings[i, 0], Mappings[i, 1]);

            for (int i = 0; i < xdoc.Fields.Count; i++)
            {
                CscXDocField field = xdoc.Fields[i];
                Console.WriteLine("{0,-16} {1,-28} {2,5:0.00} {3}", field.Name, field.Text, field.Confidence, field.Valid ? "valid" : "invalid");
            }
            if (xdoc.XValues.get_ItemExists("InternalVendorID"))
                Console.WriteLine("{0,-16} {1}", "vendor", xdoc.XValues.get_ItemByName("InternalVendorID").Value);
            return 0;
        }

        /// <summary>
        /// The engine's evaluation: the field of that name takes the locator's alternative of the
        /// highest confidence (the first of equals); it is valid when that confidence is at least
        /// one half.
        /// </summary>
        static void Evaluate(CscXDocument xdoc, string fieldName, string locatorName)
        {
            if (!xdoc.Fields.get_Exists(fieldName))
                return;
            CscXDocField field = xdoc.Fields.get_ItemByName(fieldName);
            CscXDocFieldAlternatives alternatives = xdoc.Locators.get_ItemByName(locatorName).Alternatives;
            CscXDocFieldAlternative best = null;
            for (int i = 0; i < alternatives.Count; i++)
            {
                if (best == null || alternatives[i].Confidence > best.Confidence)
                    best = alternatives[i];
            }
            field.Text = best == null ? "" : best.Text;
            field.Confidence = best == null ? 0 : best.Confidence;
            field.Valid = best != null && best.Confidence >= 0.5;
        }
    }
}
