/*
 * Builds a throwaway configuration database in a new temporary folder, seeds it with two clients
 * and the settings rows for their profiles, and offers helpers that run statements, read rows back
 * and build a ProjectContext over it. The constructor must finish seeding before any Context call,
 * because Context points the settings at ConnectionString and then loads them. Each helper opens
 * its own connection through DatabaseConnectionFactory and disposes it, so no connection is held
 * between calls. AddMarkView is optional: it creates a second database and registers it as
 * connection index 2. Until it runs, MarkView stays null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Framework.Database;
using ICAL.Invoices;
using ICAL.Invoices.Db;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// A configuration database made from 007's schema on the SQL Server stand-in, holding two
    /// clients (1: ACME, profile 10; 2: Globex, profile 20) and the settings that point the
    /// lookups at the master data tables of the schema.
    /// </summary>
    public class ConfigDb
    {
        /// <summary>
        /// Set once in the constructor. Exec, the Context methods, and Rows when it gets no other
        /// string all use it.
        /// </summary>
        public string ConnectionString { get; }

        /// <summary>
        /// The MarkView database that AddMarkView made.
        /// </summary>
        public string MarkView { get; private set; }

        public ConfigDb()
        {
            // Each instance gets its own new temporary subdirectory. Because xUnit builds a new
            // test class instance per test, rows inserted by one test never reach another.
            string folder = Directory.CreateTempSubdirectory().FullName;
            ConnectionString = "Data Source=" + folder + ";Initial Catalog=config.db";
            // Must run before the inserts below, which write into the tables it sets up.
            ConfigDatabase.Create(ConnectionString);

            // Connection group 1 pairs with BRWSQL index 1 below, whose connection string is this
            // database's own. ProjectContextTests relies on the GRL and SQL settings to recover
            // this connection string from a document.
            Exec("INSERT INTO BRWGRL (ClientName, SQLCONNECTIONGROUP) VALUES ('Default client', 1)");
            // ProjectContextTests resolves its sample document to client 2 through this value.
            Exec("INSERT INTO BRWIMP (ClientID) VALUES ('Component2')");
            Exec("INSERT INTO BRWSQL (IndexID, ConnectionString) VALUES (1, @0)", ConnectionString);
            // Only client 1 sets ForceVerify and VendorPartition. Client 2 leaves them to the
            // column defaults. The profiles 10 and 20 keep the two clients' settings apart.
            Exec("INSERT INTO BRWCLIENT (ClientID, ProfileID, ExportProfileID, ClientName, ForceVerify, VendorPartition) VALUES (1, 10, 100, 'ACME', 1, 7)");
            Exec("INSERT INTO BRWCLIENT (ClientID, ProfileID, ExportProfileID, ClientName) VALUES (2, 20, 200, 'Globex')");
            // Message 267 carries the %PON placeholder. PurchaseOrderTests expects "Purchase order
            // 4599999 not found", so the number is substituted into it.
            Exec("INSERT INTO BRWERR (MessageID, LanguageID, Message) VALUES (8, 'EN', 'Settings are missing'), (267, 'EN', 'Purchase order %PON not found')");
            // Tolerance group 1 allows small differences, and group 2 allows none and sets
            // NoDecimalPlaces. The currencies below refer to them through ToleranceGroup: EUR uses
            // group 1 and JPY uses group 2.
            Exec("INSERT INTO BRWTOL (IndexID, HeaderTolerance, TableRowTolerance, TaxTolerance, NoDecimalPlaces) VALUES (1, 0.01, 0.02, 0.5, 0), (2, 0, 0, 0, 1)");
            Exec("INSERT INTO BRWCurrency (IndexID, ISOCode, Alias, AmountPrefix, Symbol, Country, ToleranceGroup) VALUES (1, 'EUR', 'EURO', 'EUR', '€', 'DE', 1), (2, 'JPY', 'YEN', 'JPY', '¥', 'JP', 2)");

            // This row has no ProfileID, so it is inserted once rather than per profile.
            Exec("INSERT INTO BRWCTR (ValidateFromDB, DBTableName, DBCountry, DBEUMember, DBCurrency, DBName) VALUES (1, 'BRWCountry', 'Country', 'EUMember', 'Currency', 'Name')");
            // Both profiles get identical rows, so either client resolves the same database-backed
            // lookups. A profile added later without these rows is how ProjectContextTests reaches
            // the fallback lookups.
            foreach (int profile in new[] { 10, 20 })
            {
                Exec("INSERT INTO BRWCCO (ProfileID, ValidateFromDB, DBTableName, DBColumnName, DBCountry, DBCurrency, DBVatRegNos) VALUES (@0, 1, 'BRWCompany', 'CompanyCode', 'Country', 'Currency', 'VATRegNos')", profile);
                Exec("INSERT INTO BRWCUR (ProfileID, ValidateFromDB, DBTableName, DBColumnName) VALUES (@0, 1, 'BRWCurrency', 'ISOCode')", profile);
                Exec("INSERT INTO BRWTAB (ProfileID, ExtractLineItems, ValidateUOMFromDB, DBUOMTableName, DBUOMColumnName) VALUES (@0, 1, 1, 'BRWUOMType', 'ISOCode')", profile);
                Exec("INSERT INTO BRWTAXCONFIG (ProfileID, ValidateFromDB, ActivateTaxDetermination, DBTableName, DBPlantTable, DBPlant, DBPlantCountry, DBPlantState, DBPlantTaxJurCode) " +
                     "VALUES (@0, 1, 1, 'BRWTaxDetermination', 'BRWPlant', 'Plant', 'Country', 'State', 'TaxJurCode')", profile);
                Exec("INSERT INTO BRWMSC (ProfileID, ValidateFromDB, DBTableName) VALUES (@0, 1, 'BRWMiscAccounts')", profile);
                Exec("INSERT INTO BRWUOM (ProfileID, DBTableName, DBMaterialNo, DBExternalUOM, DBBaseUOM, DBNumerator, DBDenominator) VALUES (@0, 'BRWUOMConversion', 'MaterialNo', 'ExternalUOM', 'BaseUOM', 'Numerator', 'Denominator')", profile);
                Exec("INSERT INTO BRWNUM (ProfileID, DBTableName, InvoiceNumber, VendorID, DocumentType, RecID, MaxRecords) VALUES (@0, 'BRWInvoiceNumbers', 'InvoiceNumber', 'VendorID', 'DocumentType', 'RecID', '2')", profile);
                Exec("INSERT INTO BRWPON (ProfileID, ValidateFromDB, DBTableName, DBPO, DBVendorID, DBCompanyCode, DBCurrency, DBStatus, DBDocType) VALUES (@0, 1, 'BRWPOHeader', 'PONumber', 'VendorID', 'CompanyCode', 'Currency', 'Status', 'DocType')", profile);
                Exec("INSERT INTO BRWLPR (ProfileID, ConvertQuantityFromDB, GetPOLinesFromDB, DBTableName, DBPO, DBLine, DBDescription, DBPOQuantity, DBMaterialNo, DBUnitPrice, DBUOM, DBPriceUnit, DBPOTotal, DBTotalQuantityDelivered, DBTotalValueDelivered, DBTotalQuantityInvoiced, DBTotalValueInvoiced, DBCompanyCode, DBGRIVFlag) " +
                     "VALUES (@0, 1, 1, 'BRWPOLines', 'PONumber', 'LineNo', 'Description', 'Quantity', 'MaterialNo', 'UnitPrice', 'UOM', 'PriceUnit', 'Total', 'QuantityDelivered', 'ValueDelivered', 'QuantityInvoiced', 'ValueInvoiced', 'CompanyCode', 'GRIV')", profile);
            }
            // Unit types exist only for profiles 10 and 20. Alias holds several spellings
            // separated by commas, each mapped to one ISO code.
            Exec("INSERT INTO BRWUOMType (ProfileID, IndexID, Alias, ISOCode) VALUES (10, 1, 'PCS,PIECES,STK', 'EA'), (10, 2, 'KILO', 'KG'), (20, 1, 'STUECK', 'EA')");
        }

        public int Exec(string sql, params object[] parameters)
        {
            using (IDatabaseConnection db = new DatabaseConnectionFactory().GetDatabaseConnection(ConnectionString))
            {
                return db.ExecuteNonQueryConnection(sql, new List<object>(parameters));
            }
        }

        /// <summary>
        /// The rows of a query on this database, or on that of the connection string, each row's
        /// values joined by "|".
        /// </summary>
        public List<string> Rows(string sql, string connectionString = null)
        {
            // With no connectionString the query runs on this database. Passing MarkView reads the
            // second database instead.
            using (IDatabaseConnection db = new DatabaseConnectionFactory().GetDatabaseConnection(connectionString ?? ConnectionString))
            using (var reader = db.ExecuteQueryConnection(sql))
            {
                var rows = new List<string>();
                while (reader.Read())
                {
                    // Each column value goes through ToString and the values are joined with "|".
                    // A row of 1 and 'Default client' becomes "1|Default client".
                    rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
                }
                return rows;
            }
        }

        /// <summary>
        /// A MarkView database made from 008's schema on the Oracle stand-in, which connection
        /// group 2 points at.
        /// </summary>
        public void AddMarkView()
        {
            // The second database lives in a file of its own temporary folder. The whole string,
            // provider part included, is what gets stored in BRWSQL below.
            MarkView = "Provider=OraOLEDB.Oracle;Data Source=" + Path.Combine(Directory.CreateTempSubdirectory().FullName, "mv.db");
            // The schema script is read from the test output directory, so markview.sql must be
            // copied there with the build.
            ConfigDatabase.Create(MarkView, Path.Combine(AppContext.BaseDirectory, "markview.sql"));
            // Registered under index 2, the connection group the summary says points at it.
            Exec("INSERT INTO BRWSQL (IndexID, ConnectionString) VALUES (2, @0)", MarkView);
        }

        public void MarkViewExec(string sql)
        {
            using (IDatabaseConnection db = new DatabaseConnectionFactory().GetDatabaseConnection(MarkView))
            {
                // No parameter list is passed, so the SQL must carry its values inline.
                db.ExecuteNonQueryConnection(sql, null);
            }
        }

        /// <summary>
        /// A project context whose settings are loaded for the client, as a host loads them.
        /// </summary>
        public ProjectContext Context(int clientId)
        {
            // The connection string is set before LoadSettings because loading reads the settings
            // from that database.
            var ctx = new ProjectContext();
            ctx.Settings.ConfigDBConnectionString = ConnectionString;
            ctx.Settings.LoadSettings(clientId);
            return ctx;
        }

        /// <summary>
        /// A project context whose settings are loaded for the document's client, as the capture
        /// script loads them.
        /// </summary>
        public ProjectContext Context(IWorkdoc workdoc)
        {
            // Same order as Context(int): the connection string first, then the load, here keyed
            // by the document rather than a client number.
            var ctx = new ProjectContext();
            ctx.Settings.ConfigDBConnectionString = ConnectionString;
            ctx.Settings.LoadSettings(workdoc);
            return ctx;
        }
    }
}
