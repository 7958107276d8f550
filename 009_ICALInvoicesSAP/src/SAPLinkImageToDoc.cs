/*
 * Links an exported invoice image to its posted SAP document by one of two routes chosen by
 * settings. With ARCHIVETOURL on, it builds link text, stores it as a URL object in the folder
 * returned by SO_FOLDER_ROOT_ID_GET through SO_OBJECT_INSERT, then ties that object to the ERP
 * document with BINARY_RELATION_CREATE. With CreateLinkToExternalArchive on instead, it registers
 * the archive document id against the ERP document through ARCHIV_CONNECTION_INSERT. Both routes
 * run inside one RFC session context. That context is committed when the document carries no
 * export error and rolled back otherwise, and the errorNumbers step marker tells the catch blocks
 * which call failed.
 */
using ICAL.Invoices;
using ICAL.Invoices.Component;
using ICAL.Invoices.Export;
using ICAL.Framework.Logger;
using ICAL.Framework.Settings;
using ICAL.Framework.SAP;
using SAP.Middleware.Connector;
using System;
using System.IO;
using ICAL.Invoices.Util;
using ICAL.Invoices.Data;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.SAP
{
    public class SAPLinkImageToDoc : DocumentExporter
    {
        /// <summary>
        /// Names of the remote function modules called during export. They are also appended to
        /// error messages, so the failing call can be identified.
        /// </summary>
        private const string SO_FOLDER_ROOT_ID_GET = "SO_FOLDER_ROOT_ID_GET";
        private const string SO_OBJECT_INSERT = "SO_OBJECT_INSERT";
        private const string BINARY_RELATION_CREATE = "BINARY_RELATION_CREATE";
        private const string ARCHIV_CONNECTION_INSERT = "ARCHIV_CONNECTION_INSERT";
        
        /// <summary>
        /// Source of SAP connections. A connection is requested on each export that reaches an RFC
        /// call.
        /// </summary>
        private SAPConnectionFactory sap;
        /// <summary>
        /// Step marker, set before a risky call and reset after it succeeds. When a call throws,
        /// the marker still names that step, so the catch blocks can read which step failed.
        /// </summary>
        private ErrorNumbers errorNumbers;

        public SAPLinkImageToDoc(ProjectContext ctx, SAPConnectionFactory sap)
			: base(ctx, "%LINK")
		{
            this.sap = sap;
            this.errorNumbers = new ErrorNumbers();
        }

        /// <summary>
        /// True only when the SAP connection setting is on and at least one of the two linking
        /// modes is on. If both modes are on, Export takes the ARCHIVETOURL route and never the
        /// external-archive one.
        /// </summary>
        public override bool Enabled
		{
			get
			{
                return Settings.GetBooleanSetting("SAP", "ConnectToSAP", false) &&
                    (Settings.GetBooleanSetting("SAP", "ARCHIVETOURL", false) ||
                       Settings.GetBooleanSetting("SAP", "CreateLinkToExternalArchive", false));
			}
		}

        /// <summary>
        /// Links one document. When the ERPDOCNO storage field is empty it returns at once and
        /// changes nothing, since there is no SAP document to attach to. Failures of the caught
        /// exception types are written to doc.ExportError and logged rather than thrown.
        /// </summary>
        public override void Export(ExportDocument doc, string path)
        {
            string linkObjectContent = string.Empty;
            string arDocId = string.Empty;
            // Set once an RFC session context has been begun. Together with a non-null connection,
            // it gates the commit or rollback and the EndContext call at the end.
            bool isTransaction = false;
            string erpDocNo;
            string queue;
            string queueNumber;
            string documentYear;
            string objectQueue;
            string objectQueueNumber;
            string objectYear;
            string arArchiveId;

            erpDocNo = doc.Workdoc.GetStorageFieldValue("ERPDOCNO");
            if (string.IsNullOrEmpty(erpDocNo))
            {
                return;
            } 
            ISAPConnection sapConnection = null;

            try
            {
                // Read up front because the external-archive route uses it to choose between the
                // invoice and credit archive objects.
                string documentType = doc.GetField("DocumentType").Text;

                // The URL route is tested first, and each link text it builds starts with &KEY&.
                if (Settings.GetBooleanSetting("SAP", "ARCHIVETOURL", false))
                {
                    if (!string.IsNullOrEmpty(Settings.GetStringSetting("REP", "ArchiveURL", string.Empty)))
                    {
                        // A link generated from the URN storage field is preferred. Without a URN,
                        // the workdoc file name minus its extension is used, so a file named
                        // ABC123.tif gives &KEY&ABC123.
                        if (!string.IsNullOrEmpty(doc.Workdoc.GetStorageFieldValue("URN")))
                        {
                            linkObjectContent = "&KEY&" + GenerateDocLink(
                                doc.Workdoc.GetStorageFieldValue("URN"));
                        }
                        else
                        {
                            linkObjectContent = "&KEY&" + Path.GetFileNameWithoutExtension(doc.Workdoc.FileName);
                        }


                    }
                    else if (!string.IsNullOrEmpty(Settings.GetStringSetting("REP", "StorageDirectory", string.Empty)))
                    {
                        // With no archive URL but a storage directory, the image is copied there
                        // and the returned value becomes the link key. The marker lets the
                        // ExportException handler recognise a copy failure.
                        errorNumbers.SetErrorNumber(ErrorNumbers.CopyImageToStorageDirectory);
                        linkObjectContent = "&KEY&" + CopyImageToStorageDirectory(doc);
                        errorNumbers.ResetErrorNumber();
                    }
                    else
                    {
                        // Neither an archive URL nor a storage directory is configured, so the
                        // document gets a configuration error and no SAP call is made.
                        doc.ExportError = GetErrorMessage(MessageNumbers.CopyImageDirectoryConfig, null);
                        return;
                    }

                    errorNumbers.SetErrorNumber(ErrorNumbers.SAPConnect);
                    sapConnection = this.sap.GetSAPConnection();
                    errorNumbers.ResetErrorNumber();

                    // Opens a stateful session so the following calls and the final commit or
                    // rollback run in the same SAP context. It is matched by EndContext at the end
                    // of Export.
                    RfcSessionManager.BeginContext(sapConnection.SAPDestination);

                    isTransaction = true;

                    IRfcFunction so_folder_root_id_get = sapConnection.GetRFCFunction(SO_FOLDER_ROOT_ID_GET);
                    // The root folder is requested for region B, and its three id parts become the
                    // target folder of the new object.
                    so_folder_root_id_get.SetValue("REGION", "B");

                    errorNumbers.SetErrorNumber(ErrorNumbers.SAPCallRoot);
                    so_folder_root_id_get.Invoke(sapConnection.SAPDestination);
                    errorNumbers.ResetErrorNumber();

                    // The folder id parts are kept separately because they are passed to
                    // SO_OBJECT_INSERT and are later joined into the relation key.
                    queue = so_folder_root_id_get.GetStructure("FOLDER_ID").GetString("OBJTP");
                    documentYear = so_folder_root_id_get.GetStructure("FOLDER_ID").GetString("OBJYR");
                    queueNumber = so_folder_root_id_get.GetStructure("FOLDER_ID").GetString("OBJNO");

                    IRfcFunction so_object_insert = sapConnection.GetRFCFunction(SO_OBJECT_INSERT);

                    IRfcTable objcont = so_object_insert.GetTable("OBJCONT");
                    // Clears any leftover content rows, deleting from the last index down so the
                    // remaining indices stay valid during removal.
                    for (int i = objcont.RowCount - 1; i >= 0; i--)
                    {
                        objcont.Delete(i);
                    }

                    so_object_insert.GetStructure("FOLDER_ID").SetValue("OBJTP", queue);
                    so_object_insert.GetStructure("FOLDER_ID").SetValue("OBJYR", documentYear);
                    so_object_insert.GetStructure("FOLDER_ID").SetValue("OBJNO", queueNumber);
                    so_object_insert.GetStructure("OBJECT_HD_CHANGE").SetValue("OBJLA", "EN");
                    so_object_insert.GetStructure("OBJECT_HD_CHANGE").SetValue("OBJSNS", "O");
                    so_object_insert.GetStructure("OBJECT_HD_CHANGE").SetValue("OBJDES", "Invoice Image");
                    // The object is created with type URL and a single content line holding the
                    // link text built above.
                    so_object_insert.SetValue("OBJECT_TYPE", "URL");
                    so_object_insert.GetTable("OBJCONT").Append();
                    // RowCount - 1 is the row just appended, which is row 0 after the clearing
                    // loop.
                    int linecount = so_object_insert.GetTable("OBJCONT").RowCount - 1;
                    so_object_insert.GetTable("OBJCONT")[linecount].SetValue("LINE", linkObjectContent);

                    errorNumbers.SetErrorNumber(ErrorNumbers.SAPCallObjIns);
                    so_object_insert.Invoke(sapConnection.SAPDestination);
                    errorNumbers.ResetErrorNumber();

                    // The new object's id parts identify it in the relation created next.
                    objectYear = so_object_insert.GetStructure("OBJECT_ID").GetString("OBJYR");
                    objectQueue = so_object_insert.GetStructure("OBJECT_ID").GetString("OBJTP");
                    objectQueueNumber = so_object_insert.GetStructure("OBJECT_ID").GetString("OBJNO");

                    so_object_insert = null;

                    IRfcFunction binary_relation_create = sapConnection.GetRFCFunction(BINARY_RELATION_CREATE);

                    // A PO invoice, or any ERP number exactly 14 characters long, is related as
                    // object type BUS2081, and every other document uses BKPF. The same test
                    // chooses SAP_OBJECT on the external-archive route.
                    if (doc.GetField("InvoiceType").Text.Equals("PO") || erpDocNo.Length == 14)
                    {

                        binary_relation_create.GetStructure("OBJ_ROLEA").SetValue("OBJTYPE", "BUS2081");
                        binary_relation_create.GetStructure("OBJ_ROLEA").SetValue("OBJKEY", erpDocNo);
                        binary_relation_create.GetStructure("OBJ_ROLEB").SetValue("OBJTYPE", "MESSAGE");
                        // The role B key joins folder type, folder year and folder number, padded
                        // to 12 characters, followed by the object's type, year and number. For
                        // example, folder number 42 becomes 42 plus ten spaces, so the object
                        // parts begin right after a 12-character number field.
                        binary_relation_create.GetStructure("OBJ_ROLEB").SetValue("OBJKEY", queue + documentYear + queueNumber.PadRight(12) + objectQueue + objectYear + objectQueueNumber);
                        binary_relation_create.SetValue("RELATIONTYPE", "URL");
                    }
                    else
                    {
                        binary_relation_create.GetStructure("OBJ_ROLEA").SetValue("OBJTYPE", "BKPF");
                        binary_relation_create.GetStructure("OBJ_ROLEA").SetValue("OBJKEY", erpDocNo);
                        binary_relation_create.GetStructure("OBJ_ROLEB").SetValue("OBJTYPE", "MESSAGE");
                        binary_relation_create.GetStructure("OBJ_ROLEB").SetValue("OBJKEY", queue + documentYear + queueNumber.PadRight(12) + objectQueue + objectYear + objectQueueNumber);
                        binary_relation_create.SetValue("RELATIONTYPE", "URL");
                    }
                    errorNumbers.SetErrorNumber(ErrorNumbers.SAPCallRelCre);
                    binary_relation_create.Invoke(sapConnection.SAPDestination);
                    errorNumbers.ResetErrorNumber();

                    binary_relation_create = null;
                }
                else if (Settings.GetBooleanSetting("SAP", "CreateLinkToExternalArchive", false))
                {
                    // The archive document id comes from the ArcDocID storage field, falling back
                    // to the URN part of the first document file name.
                    arDocId = doc.Workdoc.GetStorageFieldValue("ArcDocID");
                    if (string.IsNullOrEmpty(arDocId))
                    {
                        arDocId = this.ExtractFromFileName("URN", doc.Workdoc.GetDocFileName(0));
                    }

                    if (string.IsNullOrEmpty(arDocId))
                    {
                        doc.ExportError = GetErrorMessage(MessageNumbers.ARCHIV_ID_CHECK, null);
                        return;
                    }


                    // The archive id is read from the workdoc file name first, and from the
                    // DestinationArchive setting only when the file name yields none.
                    arArchiveId = this.ExtractFromFileName("DestinationArchive", doc.Workdoc.FileName);
                    if (string.IsNullOrEmpty(arArchiveId))
                    {
                        arArchiveId = Settings.GetStringSetting("SAP", "DestinationArchive", string.Empty);
                    }

                    if (string.IsNullOrEmpty(arArchiveId))
                    {
                        doc.ExportError = GetErrorMessage(MessageNumbers.NO_ARCHIV_ID_FOUND, null);
                        return;
                    }



                    errorNumbers.SetErrorNumber(ErrorNumbers.SAPConnect);
                    sapConnection = this.sap.GetSAPConnection();
                    errorNumbers.ResetErrorNumber();


                    // As on the URL route, a session context is opened before the insert call so
                    // the insert can be committed or rolled back afterwards.
                    RfcSessionManager.BeginContext(sapConnection.SAPDestination);

                    isTransaction = true;
                    
                    IRfcFunction archiv_connection_insert = sapConnection.GetRFCFunction(ARCHIV_CONNECTION_INSERT);

                    archiv_connection_insert.SetValue("ARCHIV_ID", arArchiveId);
                    archiv_connection_insert.SetValue("ARC_DOC_ID", arDocId);
                    archiv_connection_insert.SetValue("OBJECT_ID", erpDocNo);
                    // The link date is the current local date in yyyyMMdd form.
                    archiv_connection_insert.SetValue("AR_DATE", DateTime.Now.ToString("yyyyMMdd"));

                    if (doc.GetField("InvoiceType").Text.Equals("PO") || erpDocNo.Length == 14)
                    {
                        
                        archiv_connection_insert.SetValue("SAP_OBJECT", "BUS2081");

                        // Only a document type equal to INVOICE, ignoring case, selects the
                        // invoice archive object, and any other value selects the credit object. A
                        // missing setting ends the export with an error before the call is made.
                        if (documentType.ToUpper().Equals("INVOICE"))
                        {
                            if (!string.IsNullOrEmpty(Settings.GetStringSetting("SAP", "MMINVOICEOBJECT", null)))
                            {
                                archiv_connection_insert.SetValue("AR_OBJECT", Settings.GetStringSetting("SAP", "MMINVOICEOBJECT", null));
                            }
                            else
                            {
                                doc.ExportError = GetErrorMessage(MessageNumbers.NO_MM_INVOICE_OBJECT_SET, null);
                                return;
                            }
                        }
                        else 
                        {
                            if (!string.IsNullOrEmpty(Settings.GetStringSetting("SAP", "MMCREDITOBJECT", null)))
                            {
                                archiv_connection_insert.SetValue("AR_OBJECT", Settings.GetStringSetting("SAP", "MMCREDITOBJECT", null));
                            }
                            else
                            {
                                doc.ExportError = GetErrorMessage(MessageNumbers.NO_MM_CREDIT_OBJECT_SET, null);
                                return;
                            }
                        }
                    }
                    else
                    {

                        // Documents that are not PO invoices use BKPF and choose between the
                        // FIINVOICEOBJECT and FICREDITOBJECT settings in the same way.
                        archiv_connection_insert.SetValue("SAP_OBJECT", "BKPF");

                        if (documentType.ToUpper().Equals("INVOICE"))
                        {
                            if (!string.IsNullOrEmpty(Settings.GetStringSetting("SAP", "FIINVOICEOBJECT", null)))
                            {
                                archiv_connection_insert.SetValue("AR_OBJECT", Settings.GetStringSetting("SAP", "FIINVOICEOBJECT", null));
                            }
                            else
                            {
                                doc.ExportError = GetErrorMessage(MessageNumbers.NO_FI_INVOICE_OBJECT_SET, null);
                                return;
                            }
                        }
                        else 
                        {
                            if (!string.IsNullOrEmpty(Settings.GetStringSetting("SAP", "FICREDITOBJECT", null)))
                            {
                                archiv_connection_insert.SetValue("AR_OBJECT", Settings.GetStringSetting("SAP", "FICREDITOBJECT", null));
                            }
                            else
                            {
                                doc.ExportError = GetErrorMessage(MessageNumbers.NO_FI_CREDIT_OBJECT_SET, null);
                                return;
                            }
                        }
                    }

                    errorNumbers.SetErrorNumber(ErrorNumbers.SAPCallArchcreate);
                    archiv_connection_insert.Invoke(sapConnection.SAPDestination);
                    errorNumbers.ResetErrorNumber();

                    archiv_connection_insert = null;
                }
                else 
                {
                    // Reached when neither mode setting is on, and the document is left untouched.
                    return;
                }

            }
            catch (SAPConfigurationParameterMissingException e)
            {
                // Ends the export here and skips the commit or rollback stage.
                doc.ExportError = GetErrorMessage(MessageNumbers.CONNECTION_ERROR, null) + ": " + e.Message;
                Log.Error(doc.ExportError);
                return;
            }
            catch (RfcBaseException e)
            {
                // The step marker left by the failed call picks the message. A connection failure
                // returns at once. A failed function call names the function and falls through,
                // and the non-empty error then triggers a rollback.
                switch (errorNumbers.ErrorNumber)
                {
                    case ErrorNumbers.SAPConnect:
                        doc.ExportError = GetErrorMessage(MessageNumbers.CONNECTION_ERROR, null);
                        Log.Error(doc.ExportError + e.ToString());
                        return;
                    case ErrorNumbers.SAPCallRoot:
                        doc.ExportError = e.Message + ": " + SO_FOLDER_ROOT_ID_GET;
                        break;
                    case ErrorNumbers.SAPCallObjIns:
                        doc.ExportError = e.Message + ": " + SO_OBJECT_INSERT;
                        break;
                    case ErrorNumbers.SAPCallRelCre:
                        doc.ExportError = e.Message + ": " + BINARY_RELATION_CREATE;
                        break;
                    case ErrorNumbers.SAPCallArchcreate:
                        doc.ExportError = e.Message + ": " + ARCHIV_CONNECTION_INSERT;
                        break;
                    default:
                        doc.ExportError = e.Message;
                        break;
                }

                Log.Error(doc.ExportError + e.ToString());

            }
            catch (ExportException e)
            {
                // Only a failure during the storage-directory copy whose message mentions the
                // storage directory is written to the document. Other export exceptions are only
                // logged and leave ExportError as it was.
                if (errorNumbers.ErrorNumber == ErrorNumbers.CopyImageToStorageDirectory)
                {
                    if(e.Message.Contains("storage directory"))
                    {
                        doc.ExportError = e.Message;
                    }
                }

                Log.Error(doc.ExportError + e.ToString());
            }

            try
            {
                // Commits when no error was recorded and rolls back otherwise. Skipped when no
                // session context was opened.
                if (isTransaction && sapConnection != null)
                {
                    if (string.IsNullOrEmpty(doc.ExportError))
                    {
                        errorNumbers.SetErrorNumber(ErrorNumbers.SAPCommitTransaction);
                        sapConnection.CommitWork();
                        errorNumbers.ResetErrorNumber();
                    }
                    else
                    {
                        errorNumbers.SetErrorNumber(ErrorNumbers.SAPRollbackTransaction);
                        sapConnection.RollbackWork();
                        errorNumbers.ResetErrorNumber();
                    }
                }
            }
            catch (Exception e)
            {
                // Records whether the commit or the rollback failed. With any other marker value,
                // the existing ExportError is only logged again.
                switch (errorNumbers.ErrorNumber)
                {
                    case ErrorNumbers.SAPRollbackTransaction:
                        doc.ExportError = e.Message + ": " + "BAPI_TRANSACTION_ROLLBACK";
                        break;
                    case ErrorNumbers.SAPCommitTransaction:
                        doc.ExportError = e.Message + " : " + "BAPI_TRANSACTION_COMMIT";
                        break;
                }

                Log.Error(doc.ExportError + e.ToString());
            }

            if (isTransaction && sapConnection != null)
            {
                // Closes the session context opened by BeginContext.
                RfcSessionManager.EndContext(sapConnection.SAPDestination);
                isTransaction = false;
            }
        }
    }
}
