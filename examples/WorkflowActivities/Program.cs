// The workflow server's part for the activities of ICAL.Invoices.KTA (part 011): loads the
// documents of sample/documents.json into the server stand-in (stubs/WorkflowServer), creates a
// configuration database from 007's schema with the sample rows of sample/settings.sql and a
// MarkView database from 008's schema with those of sample/markview-data.sql, points the server's
// IPA variables at them, then runs the activity named on the command line and prints its result.
// Everything is made anew in <temp>/workflow-activities on each run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICAL.Framework.Database;
using ICAL.Invoices.Db;
using ICAL.Invoices.LinePairing;
using ICAL.Invoices.KTA;
using ICAL.Invoices.KTA.Component;
using ICAL.Invoices.KTA.Configuration;
using ICAL.Invoices.KTA.Connector;
using ICAL.Invoices.KTA.Connector.MarkView;
using ICAL.Invoices.KTA.Export;
using ICAL.Invoices.KTA.Ingestion;
using ICAL.Invoices.KTA.LinePairingCorrection;
using ICAL.Invoices.KTA.Logging;
using ICAL.Invoices.KTA.Validation;
using StandIn.WorkflowServer;

namespace WorkflowActivities
{
    public static class Program
    {
        /// <summary>
        /// Every activity passes this same session id to the handlers it calls.
        /// </summary>
        const string Session = "SESSION1";
        /// <summary>
        /// Set by Setup on each run; the default export path and the IPALOGDIR server variable both
        /// lie under it.
        /// </summary>
        static string folder;
        /// <summary>
        /// Connection string of the configuration database, set by Setup. It is stored as the
        /// IPADATABASECONNECTIONSTRING server variable and as BRWSQL row 1, and Import reads its
        /// master tables back.
        /// </summary>
        static string configDb;
        /// <summary>
        /// Connection string of the second database, set by Setup and stored as BRWSQL row 2;
        /// Export reads the exported invoices back from it.
        /// </summary>
        static string markView;

        public static int Main(string[] args)
        {
            // With no activity named, the usage is printed and 1 returned before Setup runs, so
            // the temp folder of the last run is left as it was.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: WorkflowActivities <activity> [document id] [argument]");
                Console.WriteLine("activities: config, settings, ingest, validate, form, payees, answer, select, pair, correct, export, import, dump, logs, purge, content");
                return 1;
            }
            // Setup runs before the switch, so every activity, even an unknown name, first deletes
            // and rebuilds the folder, databases and store; nothing one run writes is seen by the
            // next.
            Setup();
            // The document id defaults to DOC1 and the extra argument to null; each case that
            // needs the argument supplies its own default with ??.
            string doc = args.Length > 1 ? args[1] : "DOC1";
            string argument = args.Length > 2 ? args[2] : null;
            switch (args[0])
            {
                case "config": Config(); break;
                case "settings": Settings(doc); break;
                case "ingest": Ingest(doc, argument ?? "1_B0815_1000_12032026_URN77.pdf"); break;
                case "validate": Validate(doc); break;
                case "form": Form(doc); break;
                case "payees": Payees(doc); break;
                case "answer": Answer(doc, argument ?? "yes"); break;
                case "select": Select(doc, argument ?? "1-100100"); break;
                // Pairing prints the executor's return value and then the pairing result it stored
                // on the document.
                case "pair": Console.WriteLine("paired: " + new LinePairingExecutor().PairLines(Session, doc)); PrintPairing(doc); break;
                // The check is on args.Length, not on doc, because doc already defaults to DOC1;
                // correct alone works on DOC2 instead.
                case "correct": Correct(args.Length > 1 ? doc : "DOC2"); break;
                case "export": Export(doc, argument ?? Path.Combine(folder, "export")); break;
                case "import": Import(); break;
                case "dump": Dump(); break;
                // For logs the second argument is the minimum level, not a document id; without it
                // the filter gets a null level.
                case "logs": Logs(args.Length > 1 ? args[1] : null); break;
                case "purge": new LogMessagePurge().PurgeDBLogMessages(Session); break;
                case "content": Content(doc); break;
                // An unknown name still returns 1 only after Setup has already rebuilt everything.
                default: Console.WriteLine("unknown activity " + args[0]); return 1;
            }
            return 0;
        }

        /// <summary>The server's configuration and store, as the server holds them before an activity runs.</summary>
        static void Setup()
        {
            // The sample files are read from a folder beside the executable.
            string sample = Path.Combine(AppContext.BaseDirectory, "sample");
            folder = Path.Combine(Path.GetTempPath(), "workflow-activities");
            if (Directory.Exists(folder))
            {
                // A recursive delete wipes the databases, log folder and exports of the last run.
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            configDb = "Data Source=" + folder + ";Initial Catalog=config.db;User ID=ipa;Password=sample";
            markView = "Provider=OraOLEDB.Oracle;Data Source=" + Path.Combine(folder, "markview.db");
            // Each database is created from its schema first and then filled from a rows script;
            // the sample rows need the schema's tables, so this order is needed.
            ConfigDatabase.Create(configDb);
            ConfigDatabase.Create(configDb, Path.Combine(sample, "settings.sql"));
            ConfigDatabase.Create(markView, Path.Combine(AppContext.BaseDirectory, "markview.sql"));
            ConfigDatabase.Create(markView, Path.Combine(sample, "markview-data.sql"));
            // The two connection strings go in as parameters @0 and @1, in that order, so IndexID
            // 1 holds configDb and IndexID 2 holds markView. Query returns null here because the
            // statement is not a SELECT.
            Query(configDb, "INSERT INTO BRWSQL (IndexID, ConnectionString) VALUES (1, @0), (2, @1)", configDb, markView);

            // Both server variables are added to the store loaded from the sample documents, so
            // the activities find the database and log folder through them.
            ServerStore store = ServerStore.Load(Path.Combine(sample, "documents.json"));
            store.ServerVariables.Add(new StoredVariable { Id = "IPADATABASECONNECTIONSTRING", Value = configDb });
            store.ServerVariables.Add(new StoredVariable { Id = "IPALOGDIR", Value = Path.Combine(folder, "log") });
            // The store's field validation is DocumentFieldValidator's ValidateFields.
            store.FieldValidation = new DocumentFieldValidator().ValidateFields;
        }

        /// <summary>Runs SQL on a database and gives the rows it reads, their values joined by '|'.</summary>
        static List<string> Query(string connectionString, string sql, params object[] parameters)
        {
            // The connection is disposed when the using ends, on both the non-query and the
            // reading path.
            using (IDatabaseConnection db = new DatabaseConnectionFactory().GetDatabaseConnection(connectionString))
            {
                // The test is case-sensitive and allows no leading blank. A statement written as
                // 'select ...' runs as a non-query and gives null, and the ForEach its callers
                // chain on would then throw.
                if (!sql.StartsWith("SELECT"))
                {
                    db.ExecuteNonQueryConnection(sql, parameters.ToList());
                    return null;
                }
                var rows = new List<string>();
                using (var reader = db.ExecuteQueryConnection(sql, parameters.ToList()))
                {
                    while (reader.Read())
                    {
                        // Each row becomes one string of its columns in order: three columns 1, A
                        // and B give "1|A|B".
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
                    }
                }
                return rows;
            }
        }

        static StoredDocument Document(string id)
        {
            // Single throws when no stored document, or more than one, has the id, so an unknown
            // id on the command line ends the run with that exception.
            return ServerStore.Current.Documents.Single(d => d.Id == id);
        }

        static void PrintFields(string doc, params string[] names)
        {
            // With no names every field is printed; otherwise only the named ones, in the
            // document's field order rather than the order of the names.
            foreach (StoredField field in Document(doc).Fields.Where(f => names.Length == 0 || names.Contains(f.Name)))
            {
                // The error description is only printed for an invalid field.
                Console.WriteLine(field.Name + " = '" + field.Value + "' " + (field.Valid ? "valid" : "invalid: " + field.ErrorDescription));
            }
        }

        static void PrintExtensions(string doc, string prefix)
        {
            foreach (var extension in Document(doc).TextExtensions.Where(e => e.Key.StartsWith(prefix)))
            {
                Console.WriteLine(extension.Key + " = " + extension.Value);
            }
        }

        static void Config()
        {
            var config = new ConfigHandler();
            // The displayed string is printed and then saved back below, to show what saving the
            // shown form does.
            string shown = config.GetDatabaseConnectionStringDisplay(Session);
            Console.WriteLine("connection string shown: " + shown);
            Console.WriteLine("read back: " + config.GetDatabaseConnectionString(Session));
            Console.WriteLine("the masked Azure string saved: " + config.ConfigureClientDatabase(Session, "******************************"));
            // Only a FormatException is caught and printed; any other exception from saving ends
            // the run.
            try
            {
                config.ConfigureClientDatabase(Session, shown);
            }
            catch (FormatException e)
            {
                // AesCryptoProvider's key and IV are placeholders here: a string can't be encrypted.
                Console.WriteLine("the shown string not saved: " + e.Message);
            }
            // The two trailing settings are passed as null.
            ValidationResult result = config.ValidateUserExitSettings(Session, "Custom.Extraction", "Custom.Extractor", null, null);
            Console.WriteLine("user exit 'Custom.Extraction' valid: " + result.Valid + " " + result.ErrorMessage);
        }

        static void Settings(string doc)
        {
            var settings = new SettingsStoreAccess();
            Console.WriteLine("client ids: " + string.Join(", ", settings.GetClientIDs(Session)));
            var client = settings.GetClientData(Session, doc);
            Console.WriteLine(doc + ": client " + client.ClientID + " " + client.ClientName + ", profile " + client.ProfileID + ", export profile " + client.ExportProfileID);
            Console.WriteLine("DAT.VERIFIERFORMAT = " + settings.GetStringSetting(Session, doc, "DAT", "VERIFIERFORMAT"));
            Console.WriteLine("vendor partition: " + settings.GetVendorPartition(Session, doc) + ", force verify: " + settings.IsForceVerify(Session, doc));
        }

        static void Ingest(string doc, string fileName)
        {
            var utils = new IPAUtils();
            // The client id comes from the file name; the ingest case supplies a sample name when
            // none is given.
            string clientId = utils.ExtractClientIDFromFilename(Session, fileName);
            FileImportData data = new IngestionHandler().GetFileImportData(Session, clientId, fileName);
            Console.WriteLine(fileName + ": client " + clientId + ", batch " + data.BatchName + ", company " + data.CompanyCode + ", scan date " + data.ScanDate + ", URN " + data.URN);
            // The initial text extensions are written from the import data, with a fixed log file
            // count of 10, and then every key under XValue. is printed.
            new IngestionHandler().WriteTextExtensions(Session, doc, new InitialTextExtensions
            {
                ClientID = clientId, FileName = fileName, BatchName = data.BatchName, CompanyCode = data.CompanyCode,
                ScanDate = data.ScanDate, URN = data.URN, LanguageID = data.LanguageID, LogFilesCount = 10
            });
            PrintExtensions(doc, "XValue.");
        }

        static void Validate(string doc)
        {
            // The document is validated through the SDK's document service, and then all its
            // fields are printed with their validity.
            new TotalAgility.Sdk.CaptureDocumentService().ValidateDocument(Session, doc);
            PrintFields(doc);
        }

        static void Form(string doc)
        {
            var form = new ValidationFormHandler();
            // The form data and metadata are both asked for in language "EN".
            var data = form.GetFormData(Session, doc, "EN");
            Console.WriteLine("instructions: " + data.Instructions);
            Console.WriteLine("invalid reasons: " + string.Join(", ", data.InvalidReasonOptions.Select(o => o.Value + "=" + o.Text)));
            var meta = form.GetDocumentMetaData(Session, doc, "EN");
            Console.WriteLine("vendor partition " + meta.VendorPartition + ", profile " + meta.ProfileId + ", vendor id active " + meta.VendorIDActive + ", permitted payees: " + string.Join("; ", meta.PermittedPayees.Select(o => o.Value + " " + o.Text)));
        }

        static void Payees(string doc)
        {
            var handler = new AlternatePayeeHandler();
            List<string> payees = handler.GetPermittedPayees(Session, doc);
            Console.WriteLine("permitted payees: " + string.Join("; ", payees));
            // The first permitted payee is submitted; an empty list would throw
            // ArgumentOutOfRangeException here.
            handler.SubmitSelectedPermittedPayee(Session, doc, payees[0]);
            PrintFields(doc, "AlternatePayee");
            PrintExtensions(doc, "XValue.AlternatePayeeAddress");
        }

        static void Answer(string doc, string response)
        {
            // The store's validation component is set before validating, so the validation and the
            // form state read after it both run with that setting.
            ServerStore.Current.ValidationComponent = 1;
            var handler = new UserInteractionHandler();
            new TotalAgility.Sdk.CaptureDocumentService().ValidateDocument(Session, doc);
            // The form state is read after validation and names the field with the open question
            // and its message.
            var state = handler.GetFormState(Session, doc);
            Console.WriteLine("question on " + state.ConfirmationField + " (" + state.ConfirmationDecisionType + "): " + state.ConfirmationMessage);
            PrintFields(doc, state.ConfirmationField);
            // After the response, the form state is read again so that any question still left is
            // printed.
            handler.RevalidateFieldWithResponse(Session, doc, state.ConfirmationField, response);
            Console.WriteLine("answered '" + response + "', questions left: '" + handler.GetFormState(Session, doc).ConfirmationMessage + "'");
            PrintFields(doc, state.ConfirmationField);
        }

        static void Select(string doc, string indexId)
        {
            // The address row is picked by the given index id, and the vendor fields it fills are
            // printed.
            new AddressSelectionHandler().SelectVendorAddress(Session, doc, indexId);
            PrintFields(doc, "VendorIndexID", "VendorID", "SiteID", "VendorName1", "VendorStreet1", "VendorCity");
        }

        /// <summary>The pairing stored on the document: each invoice line's PO line, pairing type (P paired, U unpaired, A available) and amount.</summary>
        static void PrintPairing(string doc)
        {
            string stored;
            // Nothing is printed when the document has no stored pairing result.
            if (Document(doc).TextExtensions.TryGetValue("XValue.LinePairingResult", out stored))
            {
                var result = Newtonsoft.Json.Linq.JObject.Parse(stored);
                // The stored reason and error codes are numbers, cast to the enums so that their
                // names are printed.
                Console.WriteLine("reason " + (ReasonCode)(int)result["ReasonCode"] + ", error " + (ErrorCode)(int)result["ErrorCode"] + ", correction required " + result["CorrectionRequired"]);
                foreach (var line in result["LineData"])
                {
                    Console.WriteLine("  item " + line["InvoiceDocItem"] + " PO line " + line["POItem"] + " " + line["PairingResultType"] + " " + line["Description"] + " " + line["Item_Amount"]);
                }
            }
        }

        static void Correct(string doc)
        {
            // The lines are paired first, so the form reads a current pairing.
            Console.WriteLine("paired: " + new LinePairingExecutor().PairLines(Session, doc));
            var actions = new FormActions();
            LineMatchingFormData data = actions.GetDataFromDocument(Session, doc, "EN");
            foreach (var line in data.AvailableLines)
            {
                Console.WriteLine("PO line " + line.PurchaseOrderItem + ": applied " + line.ApplyLine + ", quantity " + line.Quantity + ", amount " + line.InvoiceLineAmount);
            }
            foreach (var line in data.UnallocatedLines)
            {
                Console.WriteLine("invoice line " + line.LineIndex + " unallocated: " + line.Description + " " + line.LineTotal);
            }
            Console.WriteLine("balanced: " + data.Balanced + ", " + data.ErrorMessage);
            // The first unallocated line is taken out of the allocation; a document with no
            // unallocated line would throw here. UpdateDataToDocument gives back the data with the
            // balance worked out anew.
            data.UnallocatedLines[0].ApplyLine = false;
            data = actions.UpdateDataToDocument(Session, doc, "EN", data);
            Console.WriteLine("without the unallocated line: balanced " + data.Balanced + ", " + data.ErrorMessage);
            // The correction is posted only after the updated data has been written to the
            // document; the pairing and tax data are printed after it.
            Console.WriteLine("post correction: " + new DocumentUpdate().PostLinePairingCorection(Session, doc));
            PrintPairing(doc);
            PrintExtensions(doc, "XValue.TaxData");
        }

        /// <summary>The pairing activity, then the export into the folder, as the workflow runs them.</summary>
        static void Export(string doc, string path)
        {
            // CreateDirectory does nothing when the folder already exists, as it may for a given
            // path.
            Directory.CreateDirectory(path);
            // Pairing runs before the export, the same order the workflow uses.
            Console.WriteLine("paired: " + new LinePairingExecutor().PairLines(Session, doc));
            Console.WriteLine("PDF rendering required: " + new DocumentExportAction().IsPDFCreationRequired(Session, doc));
            ExportResult result = new DocumentExportAction().ExportDocument(Session, doc, path);
            StoredDocument stored = Document(doc);
            Console.WriteLine("succeeded: " + result.Succeeded + ", completed: " + stored.ProcessingCompleted + ", rejected: " + stored.Rejected + " " + stored.RejectionReason);
            // The files are sorted by path so the listing is in a fixed order.
            foreach (string file in Directory.GetFiles(path).OrderBy(f => f))
            {
                Console.WriteLine(Path.GetFileName(file) + " (" + new FileInfo(file).Length + " bytes)");
            }
            // The invoices the export wrote are read back from the second database, their columns
            // joined by '|'.
            Query(markView, "SELECT DOCUMENTID, INVOICENUMBER, VENDORID, AMOUNTTOTAL, PONUMBER FROM MV_IPA_INVOICE").ForEach(row => Console.WriteLine("MarkView invoice: " + row));
        }

        static void Import()
        {
            // Vendors, employees and companies are imported in that order, and then their master
            // tables in the configuration database are printed.
            new MarkViewVendorImport().UpdateVendors(Session);
            new MarkViewEmployeeImport().UpdateEmployees(Session);
            new MarkViewCompanyImport().UpdateCompanies(Session);
            Query(configDb, "SELECT IndexID, Name, City FROM BRWVendorMaster").ForEach(row => Console.WriteLine("vendor " + row));
            Query(configDb, "SELECT IndexID, Name, City FROM BRWEmployeeMaster").ForEach(row => Console.WriteLine("employee " + row));
            Query(configDb, "SELECT CompanyCode, Name, Address FROM BRWCompanyAddressMaster").ForEach(row => Console.WriteLine("company " + row));
        }

        static void Dump()
        {
            new AddressTableDump().WriteCSVFiles(Session);
            foreach (StoredAsset asset in ServerStore.Current.Assets)
            {
                // Each asset is decoded as UTF-16 with the leading byte-order mark removed, then
                // split on Environment.NewLine with empty lines dropped.
                string[] lines = System.Text.Encoding.Unicode.GetString(asset.Data).TrimStart('\uFEFF').Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
                // The first line is counted as a header: four lines report 3 rows.
                Console.WriteLine(asset.Name + " (" + asset.Description + "), " + (lines.Length - 1) + " rows:");
                Console.WriteLine("  " + string.Join(Environment.NewLine + "  ", lines));
            }
        }

        static void Logs(string minLevel)
        {
            // Only the first page is asked for, five messages to a page.
            LogMessageResult result = new LogMessageHandler().GetLogMessages(Session, new LogMessageFilter { PageSize = 5, MinLevel = minLevel });
            // PageNo counts from zero, so the first page prints as page 1.
            Console.WriteLine("page " + (result.PageNo + 1) + " of " + result.NumPages + ", threads " + string.Join(", ", result.ThreadIds.Select(t => t.Text)));
            foreach (LogMessage message in result.Messages)
            {
                Console.WriteLine(message.Date + " [" + message.Thread + "] " + message.Level + " " + message.Logger + " - " + message.Message);
            }
        }

        static void Content(string doc)
        {
            var content = new PerceptiveContent();
            // The calls run left to right: the status update, then the early archive, then the
            // delete. A null archive id prints as "none".
            Console.WriteLine("status updated: " + content.UpdateStatus(Session, doc, 1, "J1") + ", early archive id: " + (content.EarlyArchive(Session, doc, "J1") ?? "none") + ", deleted: " + content.Delete(Session, doc));
        }
    }
}
