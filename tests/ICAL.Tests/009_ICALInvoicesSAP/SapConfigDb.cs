using System;
using System.IO;
using CaptureEngine;
using ICAL.CascadeAccess;
using ICAL.ComponentAccess;
using ICAL.Tests.Invoices;

namespace ICAL.Tests.InvoicesSAP
{
    /// <summary>
    /// 007's configuration database whose profile 10 (client 1) selects SAP for the lookups and
    /// the export, with the SAP client's settings pointing at the stand-in SAP system QAS.json
    /// beside this file (ApplicationServer its folder, SystemName the file).
    /// </summary>
    internal static class SapConfigDb
    {
        public static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "009_ICALInvoicesSAP");

        public static ConfigDb Create()
        {
            var db = new ConfigDb();
            db.Exec("INSERT INTO BRWSAP (ProfileID, ConnectToSAP, ApplicationServer, SystemName, Client, UserID, Password, Language, POLOOKUP, CompanyLookUp, " +
                    "CreateSAPDocuments, InvoicePost, InvoicePark, MMInvoiceDocType) VALUES (10, 1, @0, 'QAS', '800', 'ICAL', 'secret', 'EN', 'BAPI_PO_GETDETAIL', " +
                    "'BAPI_COMPANYCODE_GETDETAIL', 1, 'BAPI_INCOMINGINVOICE_CREATE', 'BAPI_INCOMINGINVOICE_PARK', 'RE')", Folder);
            db.Exec("UPDATE BRWGRL SET ActivateVendorFiltering = 1");
            db.Exec("UPDATE BRWPON SET ValidateFromSAP = 1");
            db.Exec("UPDATE BRWLPR SET GETPOLINESFROMSAP = 1, ConvertQuantityFromSAP = 1");
            db.Exec("UPDATE BRWCCO SET ValidateFromSAP = 1");
            db.Exec("UPDATE BRWCUR SET ValidateFromDB = 0, ValidateFromSAP = 1");
            db.Exec("UPDATE BRWTAXCONFIG SET ReadPlantFromSAP = 1");
            return db;
        }

        public static IWorkdoc Document() =>
            new ComponentFactory().GetWorkdoc(Loader.LoadDocument(Path.Combine(Folder, "invoice.json")));
    }
}
