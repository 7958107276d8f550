/*
 * Writes one or more configurable CSV files for each exported document, driven by per-file
 * settings dictionaries keyed "1", "2" and so on. Export walks each configured file index, filters
 * by invoice type, builds the target name, and writes or appends the text that GenerateCSV
 * assembles from header format lines and optional line-item lines. Each format line is a template
 * whose <%XXX> tokens a CSVLineBuilder fills; the line is then cleaned and passed to an optional
 * user exit. When a file is combined per batch, every document appends to a .TMP file, which is
 * renamed once the batch, or its invoice-type partition, is judged complete. Subclasses supply
 * batch naming, completion and document enumeration.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Util;
using ICAL.Invoices.Data;
using ICAL.Framework.Settings;

namespace ICAL.Invoices.Export
{
    public abstract class CSVExporter : DocumentExporter
    {
        protected CSVExporter(ProjectContext ctx)
            : base(ctx, "%CSV")
        {
        }

        /// <summary>
        /// Subclasses return false to turn off combined output entirely. Every COMBINEDFILEPERBATCH
        /// check is ANDed with this value, so the .TMP naming, append mode and rename are then all
        /// skipped.
        /// </summary>
        public virtual bool CombinedPerBatchSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns only the file-name part, e.g. "C:\scan\doc1.tif" gives "doc1.tif" and with
        /// stripExtension gives "doc1". An extension-less "C:\scan\doc1" gives "doc1.tif", and a
        /// null file name yields an empty string in every mode.
        /// </summary>
        public virtual string GetOriginalFileName(IWorkdoc workdoc, bool stripExtension = false)
        {
            if (workdoc.FileName == null)
            {
                return string.Empty;
            }
            else if (stripExtension)
            {
                return Path.GetFileName(Path.GetFileNameWithoutExtension(workdoc.FileName));
            }
            else if (string.IsNullOrEmpty(Path.GetExtension(workdoc.FileName)))
            {
                return Path.GetFileName(workdoc.FileName) + ".tif";
            }
            return Path.GetFileName(workdoc.FileName);
        }

        /// <summary>
        /// Documents that return the same batch name build the same combined file name, so every
        /// document of one batch must return the same value to append to one file.
        /// </summary>
        public abstract string GetBatchFileName(IWorkdoc doc);

        /// <summary>
        /// Decides whether a document counts as completed when CloseCombinedFileIfPossible judges
        /// whether the combined file can be closed.
        /// </summary>
        public abstract bool IsBatchCompleted(IWorkdoc doc);

        /// <summary>
        /// Together with GetDocumentCount, lets CloseCombinedFileIfPossible enumerate the batch of
        /// a document by index, from 0 to count-1.
        /// </summary>
        public abstract IWorkdoc GetDocument(IWorkdoc doc, int docindex);

        public abstract int GetDocumentCount(IWorkdoc doc);

        /// <summary>
        /// Builds prefix + name part + "." + FILETYPE, where FILETYPE defaults to CSV. The name
        /// part is the batch name when combined, the URN storage field when FILENAME is "URN", and
        /// otherwise the original name without its extension. For example, prefix "INV_" with
        /// "C:\scan\doc1.tif" gives "INV_doc1.CSV", while combined output with batch "B7" gives
        /// "INV_B7.CSV.TMP".
        /// </summary>
        internal String GetFilename(ExportDocument doc, String index)
        {
            string baseName = GetCSVStringSetting("FILEPREFIX", index, "").Trim();
            bool combinedFilePerBatch = CombinedPerBatchSupported && GetCSVBoolSetting("COMBINEDFILEPERBATCH", index);
            if (combinedFilePerBatch)
            {
                baseName += GetBatchFileName(doc.Workdoc);
            }
            else if (GetCSVStringSetting("FILENAME", index, "") == "URN")
            {
                baseName += GetStorageFieldValue("URN", doc);
            }
            else
            {
                baseName += GetOriginalFileName(doc.Workdoc, true);
            }
            string extension = GetCSVStringSetting("FILETYPE", index, "CSV");
            // The .TMP suffix marks an unfinished combined file; CloseCombinedFileIfPossible later
            // drops exactly these four characters.
            if (combinedFilePerBatch)
            {
                extension += ".TMP";
            }
            return baseName + "." + extension;
        }

        /// <summary>
        /// Replaces any extension and drops the directory, e.g. ("scan.TIF", "tif") gives
        /// "scan.tif" and ("doc1", "tif") gives "doc1.tif".
        /// </summary>
        private static string EnsureExtension(string filename, string extension)
        {
            return Path.GetFileNameWithoutExtension(filename) + "." + extension;
        }

        public override void Export(ExportDocument doc, string path)
        {
            Log.Debug("CSV export of " + doc.Workdoc.FileName);

            // The number of OUTPUTFILE entries sets how many indexes are tried, starting at 1, so
            // the keys are expected to be contiguous. With keys "1" and "3" the count is 2, so
            // only indexes 1 and 2 are visited.
            int entrycount = Settings.GetDictionarySetting("CSV", "OUTPUTFILE").Count;
            for (int i = 1; i <= entrycount; i++)
            {
                string index = i.ToString();
                bool output = GetCSVBoolSetting("OUTPUTFILE", index);
                string invoiceType = GetCSVStringSetting("INVOICETYPE", index, "");
                String docInvoiceType = doc.GetFieldValue(FieldNames.InvoiceType);

                // An empty INVOICETYPE matches any document, "PO" needs a document type of "PO",
                // and "NPO" needs "NON-PO". Any other setting value matches nothing, so that file
                // is skipped.
                if (output &&
                    ((invoiceType == "") ||
                    (invoiceType == "PO" && docInvoiceType == "PO") ||
                    (invoiceType == "NPO" && docInvoiceType == "NON-PO")))
                {
                    Log.Debug("File " + index + ", invoice type = " + (invoiceType ?? "any"));
                    // FILEPATH defaults to the caller's path. After CheckPath the path is joined
                    // directly to the file name, with no separator added here.
                    string exportpath = GetCSVStringSetting("FILEPATH", index, path);
                    CheckPath(doc, ref exportpath);
                    String outputfilename = exportpath + GetFilename(doc, index);
                    // Computed the same way as inside GetFilename, so WriteCSVFile's append mode
                    // always agrees with whether the name carries .TMP.
                    bool combinedFilePerBatch = CombinedPerBatchSupported && GetCSVBoolSetting("COMBINEDFILEPERBATCH", index);
                    this.WriteCSVFile(doc, index, outputfilename, exportpath, combinedFilePerBatch);
                    // The image goes into the same export path under the original name, with its
                    // extension forced to tif.
                    if (GetCSVBoolSetting("OUTPUTIMAGE", index))
                    {
                        String originalfilename = GetOriginalFileName(doc.Workdoc, false);
                        OutputImage(doc, Path.Combine(exportpath, EnsureExtension(originalfilename, "tif")));
                    }
                    // The close check runs after this document has been appended, so the renamed
                    // file already contains it.
                    if (combinedFilePerBatch)
                    {
                        CloseCombinedFileIfPossible(doc, index, outputfilename);
                    }
                }
                else
                {
                    String reason = !output ? " - not enabled" : "target invoice type: " + invoiceType + ", found: " + docInvoiceType;
                    Log.Debug("Skipping file " + index + " - " + reason);
                }
            }
        }

        /// <summary>
        /// Streams the workdoc's TIFF into the target in 32 KB chunks; FileMode.Create overwrites
        /// an existing file of the same name.
        /// </summary>
        protected virtual void OutputImage(ExportDocument doc, string targetFile)
        {
            Log.Debug("Copy image to export directory");
            using (Stream src = ctx.ComponentUtils.GetTiff(doc.Workdoc))
            {
                using (FileStream fs = new FileStream(targetFile, FileMode.Create))
                {
                    byte[] rgb = new byte[32768];
                    int cb;
                    while ((cb = src.Read(rgb, 0, rgb.Length)) > 0)
                    {
                        fs.Write(rgb, 0, cb);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the documents of the batch to judge whether this document's partition is at most
        /// one document short of complete. If it is, renames outputfilename to the same name minus
        /// its last four characters, the .TMP. Example: 2 PO documents with 1 completed give
        /// poLeftover 1 &gt;= 2-1, so a PO-filtered file closes.
        /// </summary>
        private void CloseCombinedFileIfPossible(ExportDocument doc, string fileIndex, string outputfilename)
        {
            // we process combined files in partitions. A partition has all
            // the completed docs in the batch with the same invoicetype. When
            // no invoicetype is specified, a partition has all the completed
            // docs in the batch.
            // Since it's not known whether the closing doc will have invalidreason,
            // we accept closing combined upon 1 completedoc away from close point.

            int compTotalDocs = 0;
            // poDocs and ndocs count documents whose invoice type is PO or NON-PO, and poLeftover
            // and ndLeftover count the completed ones among them. Documents of other types or
            // without the field count only toward the overall total.
            int poDocs = 0;
            int ndocs = 0;
            int poLeftover = 0;
            int ndLeftover = 0;
            for (int i = 0, n = GetDocumentCount(doc.Workdoc); i < n; i++)
            {
                IWorkdoc workdoc = GetDocument(doc.Workdoc, i);
                if (workdoc.FieldExists(FieldNames.InvoiceType))
                {
                    if (((ITextContainer)workdoc.GetField(FieldNames.InvoiceType)).Text == "PO")
                    {
                        poDocs++;
                        if (IsBatchCompleted(workdoc))
                        {
                            poLeftover++;
                        }
                    }
                    if (((ITextContainer)workdoc.GetField(FieldNames.InvoiceType)).Text == "NON-PO")
                    {
                        ndocs++;
                        if (IsBatchCompleted(workdoc))
                        {
                            ndLeftover++;
                        }
                    }
                }
                // A document counts toward the overall total when it is completed, or when the
                // exported document's base class is not INVOICES; in that case every document of
                // the batch is counted.
                if (IsBatchCompleted(workdoc) || doc.BaseClass != DocumentClassNames.INVOICES) // non-invoice doc. considering complete
                {
                    compTotalDocs++;
                }
            }

            // In the first two branches, both the document's invoice type and the file's
            // INVOICETYPE must agree, so a PO document never closes an NPO file. The third branch
            // serves files with no INVOICETYPE and uses the whole-batch counts: 4 documents with 3
            // completed give 3 >= 4-1, so the file closes.
            if ((doc.GetFieldValue(FieldNames.InvoiceType) == "PO" &&
                GetCSVStringSetting("INVOICETYPE", fileIndex, "") == "PO" && poLeftover >= (poDocs - 1))  ||
                (doc.GetFieldValue(FieldNames.InvoiceType) == "NON-PO" &&
                GetCSVStringSetting("INVOICETYPE", fileIndex, "") == "NPO" && ndLeftover >= (ndocs - 1)) ||
                (compTotalDocs >= (GetDocumentCount(doc.Workdoc) - 1) && string.IsNullOrEmpty(GetCSVStringSetting("INVOICETYPE", fileIndex, ""))))
            {
                // If the final name already exists, the .TMP file stays in place and later
                // documents keep appending to it. Otherwise its content is copied to the final
                // name and the temporary file is deleted.
                if (!File.Exists(outputfilename.Substring(0, outputfilename.Length - 4)))
                {
                    File.Copy(outputfilename, outputfilename.Substring(0, outputfilename.Length - 4));
                    File.Delete(outputfilename);
                }
            }
        }

        /// <summary>
        /// Writes up to five header lines from FormatLine1 to FormatLine5 and stops at the first
        /// empty one, so FormatLine3 is ignored when FormatLine2 is empty. Line-item lines follow
        /// only when a LineItem format exists, the document requires lines and it has line data;
        /// every line ends with a newline.
        /// </summary>
        protected string GenerateCSV(ExportDocument doc, string exportpath, string fileIndex)
        {
            using (StringWriter sw = new StringWriter())
            {
                for (int i = 1; i <= 5; i++)
                {
                    String line = GetCSVStringSetting("FormatLine" + i.ToString(), fileIndex);
                    if (String.IsNullOrEmpty(line))
                    {
                        break;
                    }
                    sw.WriteLine(this.GetCSVFileLine(doc, line, exportpath, fileIndex));
                }

                string lineItemsFormat = GetCSVStringSetting("LineItem", fileIndex, "");
                if (!string.IsNullOrEmpty(lineItemsFormat))
                {
                    if (doc.LinesRequired && doc.LineData != null)
                    {
                        for (int i = 0; i < doc.LineData.Count; i++)
                        {
                            if (doc.LineData[i].PairingResultType == "A")
                            {
                                // this should never happen because the doc would have failed export by now
                                Log.Debug("Skipping line data with pairing result type A");
                                continue;
                            }
                            sw.WriteLine(this.GetCSVFileLineItem(doc, doc.LineData[i], lineItemsFormat, fileIndex));
                        }
                    }
                    else
                    {
                        Log.Debug("No line items required or available");
                    }
                }
                else
                {
                    Log.Debug("No line items output configured");
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// Opens with append set to combinedFilePerBatch, so a combined .TMP file gathers every
        /// document of the batch while a single-document file is overwritten. Content already ends
        /// with a newline and WriteLine adds one more, so each block is followed by an empty line.
        /// The text is UTF-16; in append mode the byte-order mark is written only when the file is
        /// empty.
        /// </summary>
        private void WriteCSVFile(ExportDocument doc, string fileIndex, string filename, string exportpath, bool combinedFilePerBatch)
        {
            Log.Debug("Write CSV file " + filename);

            using (StreamWriter sw = new StreamWriter(filename, combinedFilePerBatch, Encoding.Unicode))
            {
                string content = GenerateCSV(doc, exportpath, fileIndex);

                sw.WriteLine(content);
            }
        }

        /// <summary>
        /// Without a DATEFORMAT setting, the base FormatDateForExport is used. Otherwise the value
        /// is read in the DAT VERIFIERFORMAT layout (default MMDDYYYY with "/"), converted to the
        /// internal form and written with this file's DateFormat and DateSeparator.
        /// </summary>
        private string FormatDate(ExportDocument doc, string date, string index)
        {
            if (string.IsNullOrEmpty(GetCSVStringSetting("DATEFORMAT", index, "")))
            {
                return FormatDateForExport(date);
            }
            date = DateUtils.ConvertToInternalFormat(date, Settings.GetStringSetting("DAT", "VERIFIERFORMAT", "MMDDYYYY"), '/');
            date = DateUtils.ConvertToExternalFormat(date, this.GetCSVStringSetting("DateFormat", index, ""), this.GetCSVStringSetting("DateSeparator", index, ""));
            return date;
        }

        /// <summary>
        /// Fills one header format line by replacing each &lt;%XXX&gt; token, wherever it occurs,
        /// with a document, storage or derived value. Tokens the format does not contain are
        /// ignored, and text that looks like a token but is not handled here stays literal.
        /// </summary>
        private string GetCSVFileLine(ExportDocument doc, string lineformat, string exportpath, string fileIndex)
        {
            CSVLineBuilder builder = new CSVLineBuilder(lineformat, GetCSVStringSetting("Separator", fileIndex, ""));

            string originalfilename = GetOriginalFileName(doc.Workdoc, false);
            builder.Replace("<%TNM>", originalfilename);
            builder.Replace("<%TNF>", Path.GetFileNameWithoutExtension(originalfilename));
            builder.Replace("<%TND>", Path.Combine(exportpath, originalfilename));
            builder.Replace("<%BNM>", GetStorageFieldValue("BatchName", doc));
            builder.Replace("<%SDT>", FormatDate(doc, GetStorageFieldValue("ScanDate", doc), fileIndex));
            builder.Replace("<%LNK>", doc.DocLink);
            builder.Replace("<%EID>", doc.GetFieldValue(FieldNames.EmployeeID, string.Empty));

            string employeeFirstName = string.Empty;
            string employeeLastName = string.Empty;
            // The employee address is looked up only when the document has an employee address
            // field. A missing field, address or name leaves both name tokens empty.
            VendorAddress employeeAddress = doc.EmployeeAddressField != null ? doc.EmployeeAddressField.GetAddress(doc.EmployeeKey) : null;
            if (employeeAddress != null && employeeAddress.Name != null)
            {
                // Only the first two space-separated parts are used: "A B C" gives first name "A"
                // and last name "B", and a one-word name leaves both values empty.
                List<string> nameParts = StringUtils.Split(employeeAddress.Name, ' ', false);
                if (nameParts.Count >= 2)
                {
                    employeeFirstName = nameParts[0];
                    employeeLastName = nameParts[1];
                }
            }

            builder.Replace("<%EFN>", employeeFirstName);
            builder.Replace("<%ELN>", employeeLastName);
            builder.Replace("<%DTP>", FormatTextForExport(doc.GetFieldValue(FieldNames.DocumentType, string.Empty), FieldNames.DocumentType));
            builder.Replace("<%ITP>", FormatTextForExport(doc.GetFieldValue(FieldNames.InvoiceType, string.Empty), FieldNames.InvoiceType));
            builder.Replace("<%IDT>", this.FormatDate(doc, doc.GetFieldValue(FieldNames.InvoiceDate, string.Empty), fileIndex));
            builder.Replace("<%INO>", FormatTextForExport(doc.GetFieldValue(FieldNames.InvoiceNumber, string.Empty), FieldNames.InvoiceNumber));
            builder.Replace("<%TOT>", FormatAmountForExport(doc.Total, FieldNames.AmountTotal));
            builder.Replace("<%PON>", FormatTextForExport(doc.GetFieldValue(FieldNames.PONumber, string.Empty), FieldNames.PONumber));
            builder.Replace("<%URN>", GetStorageFieldValue("URN", doc));

            string verifVendorID = string.Empty;
            string verifSiteID = string.Empty;
            string verifInternalVendorID = string.Empty;
            // VNM falls back to UNKNOWN when IsSetVendorToValid is true and when there is no
            // vendor address; in the first case the ID and payee tokens also stay empty.
            string verifVendorName = "UNKNOWN";
            string alternatePayee = string.Empty;

            // don't write vendor id or alt payee if vendor is invalid.
            if (!doc.IsSetVendorToValid)
            {
                verifVendorID = doc.GetFieldValue(FieldNames.VendorID);
                verifSiteID = doc.GetFieldValue(FieldNames.SiteID);
                verifInternalVendorID = GetStorageFieldValue("InternalVendorID", doc);

                if (doc.VendorAddress != null)
                {
                    verifVendorName = doc.VendorAddress.Name;
                }

                if (doc.HasAlternativePayee)
                {
                    alternatePayee = doc.GetFieldValue(FieldNames.AlternatePayee);
                }
            }

            builder.Replace("<%VID>", verifVendorID);
            builder.Replace("<%SID>", verifSiteID);
            builder.Replace("<%IVD>", verifInternalVendorID);
            builder.Replace("<%VNM>", verifVendorName);
            builder.Replace("<%ALT>", alternatePayee);

            builder.Replace("<%TAX>", FormatAmountForExport(doc.Tax, FieldNames.AmountTax));
            builder.Replace("<%CUR>", FormatTextForExport(doc.GetFieldValue(FieldNames.Currency, string.Empty), FieldNames.Currency));
            builder.Replace("<%PST>", FormatAmountForExport(doc.PST, FieldNames.PST));
            builder.Replace("<%HST>", FormatAmountForExport(doc.HST, FieldNames.HST));
            builder.Replace("<%ICM>", FormatAmountForExport(doc.ICMS, FieldNames.ICMS));
            double freightCost = 0;
            // With LPR DoLinePairing on, freight comes from the document's unplanned delivery
            // cost. Otherwise the freight field's text is parsed, which dereferences that field
            // and so expects it to exist.
            if (Settings.GetBooleanSetting("LPR", "DoLinePairing", false))
            {
                freightCost = doc.UnplannedDeliveryCost;
            }
            else
            {
                freightCost = StringUtils.ToDouble(doc.GetField(FieldNames.AmountFreightPrepaidAndAdded).Text);
            }
            builder.Replace("<%FRT>", FormatAmountForExport(freightCost, FieldNames.AmountFreightPrepaidAndAdded));
            builder.Replace("<%BTO>", FormatTextForExport(doc.GetFieldValue(FieldNames.BillToName, string.Empty), FieldNames.BillToName));
            builder.Replace("<%CCO>", FormatTextForExport(doc.GetFieldValue(FieldNames.CompanyCode, string.Empty), FieldNames.CompanyCode));
            builder.Replace("<%WTX>", FormatAmountForExport(doc.WHTax, FieldNames.AmountWithholdingTax));
            builder.Replace("<%ISR>", FormatAmountForExport(doc.ISR, FieldNames.ISRRetention));
            builder.Replace("<%MSC>", FormatAmountForExport(StringUtils.ToDouble(doc.GetFieldValue(FieldNames.AmountMisc, string.Empty)), FieldNames.AmountMisc));
            builder.Replace("<%DCT>", FormatAmountForExport(StringUtils.ToDouble(doc.GetFieldValue(FieldNames.AmountDiscount, string.Empty)), FieldNames.AmountDiscount));
            builder.Replace("<%POR>", FormatTextForExport(doc.GetFieldValue(FieldNames.PORNumber, string.Empty), FieldNames.PORNumber));
            builder.Replace("<%PSN>", FormatTextForExport(doc.GetFieldValue(FieldNames.PORSubscriberNo, string.Empty), FieldNames.PORSubscriberNo));
            builder.Replace("<%KID>", FormatTextForExport(doc.GetFieldValue(FieldNames.PaymentReference, string.Empty), FieldNames.PaymentReference));
            builder.Replace("<%ACC>", FormatTextForExport(doc.GetFieldValue(FieldNames.AccountNumber, string.Empty), FieldNames.AccountNumber));
            builder.Replace("<%BAC>", FormatTextForExport(doc.GetFieldValue(FieldNames.BankAccount, string.Empty), FieldNames.BankAccount));
            builder.Replace("<%BCD>", doc.GetFieldValue(FieldNames.BankAccountCode, string.Empty));
            builder.Replace("<%EXC>", FormatAmountForExport(StringUtils.ToDouble(this.CalculateExchangeRate(doc)), FieldNames.ExchangeRate));
            builder.Replace("<%IVR>", doc.GetFieldValue(FieldNames.InvalidReason, string.Empty));
            // <%ICD> is empty when no invalid-reason object is set, whereas <%IVR> reads the field
            // text.
            builder.Replace("<%ICD>", doc.InvalidReason == null ? "" : doc.InvalidReason.ExportCode);
            builder.Replace("<%ERP>", GetStorageFieldValue("ERPDOCNO", doc));

            string erpPO = string.Empty;
            string bulletPO = string.Empty;
            // JDEPO takes precedence: when both settings are YES, only <%EPT> receives the PO
            // extension and <%BSU> stays empty. Without the field, both tokens are empty.
            if (doc.FieldExists(FieldNames.POExtension))
            {
                if (Settings.GetStringSetting("PON", "JDEPO") == "YES")
                {
                    erpPO = doc.GetFieldValue(FieldNames.POExtension);
                }
                else if (Settings.GetStringSetting("PON", "PeoplesoftPO") == "YES")
                {
                    bulletPO = doc.GetFieldValue(FieldNames.POExtension);
                }
            }
            builder.Replace("<%EPT>", erpPO);
            builder.Replace("<%BSU>", bulletPO);
            string deliveryNotes = this.GetDeliveryNotes(doc);
            builder.Replace("<%DEL>", deliveryNotes == null ? "" : deliveryNotes);
            builder.Replace("<%DUE>", FormatDate(doc, doc.GetFieldValue(FieldNames.DueDate, string.Empty), fileIndex));
            builder.Replace("<%DLD>", FormatDate(doc, doc.GetFieldValue(FieldNames.DeliveryDate, string.Empty), fileIndex));
            builder.Replace("<%IBN>", FormatTextForExport(doc.GetFieldValue(FieldNames.IBAN, string.Empty), FieldNames.IBAN));
            builder.Replace("<%BIC>", FormatTextForExport(doc.GetFieldValue(FieldNames.BIC, string.Empty), FieldNames.BIC));
            builder.Replace("<%REF>", FormatTextForExport(doc.GetFieldValue(FieldNames.YourRef, string.Empty), FieldNames.YourRef));
            builder.Replace("<%CNC>", doc.GetFieldValue(FieldNames.InvoiceCodeCN, string.Empty));
            builder.Replace("<%CNP>", doc.GetFieldValue(FieldNames.PasswordCN, string.Empty));
            builder.Replace("<%VVT>", doc.GetFieldValue(FieldNames.VendorVATRegNo, string.Empty));
            builder.Replace("<%BVT>", doc.GetFieldValue(FieldNames.BillToVATRegNo, string.Empty));
            builder.Replace("<%MXU>", doc.GetFieldValue(FieldNames.MexicanUUID, string.Empty));

            Log.Debug("Line = " + builder.Text);
            // Cleaning happens before the user exit, so anything the exit writes into the line is
            // returned without being cleaned.
            string line = StringUtils.CleanStringForFlatFileOutput(builder.Text);

            if (ctx.UserExits.CSVFile != null)
            {
                ctx.UserExits.CSVFile(doc.Workdoc, ref line, fileIndex);
                Log.Debug("Line after user exit = " + line);
            }
            return line;
        }

        /// <summary>
        /// Fills the LineItem format for one line-data row the same way as header lines. Quantity,
        /// prices, amounts and tax rate are all formatted with the AMOUNTTOTAL field's amount
        /// rules, and the item number uses the invariant culture.
        /// </summary>
        private string GetCSVFileLineItem(ExportDocument doc, LineData lineData, string lineformat, string index)
        {
            CSVLineBuilder builder = new CSVLineBuilder(lineformat, GetCSVStringSetting("Separator", index, ""));

            builder.Replace("<%LNO>", lineData.InvoiceDocItem.ToString(CultureInfo.InvariantCulture));
            builder.Replace("<%LPO>", lineData.PONumber);
            builder.Replace("<%LPL>", lineData.POItem);
            builder.Replace("<%LDS>", lineData.Description);
            builder.Replace("<%LMN>", lineData.MaterialNo);
            builder.Replace("<%LMG>", lineData.MaterialGroup);
            builder.Replace("<%LQT>", FormatAmountForExport((double)lineData.Quantity, "AMOUNTTOTAL"));
            builder.Replace("<%LUM>", lineData.POUnit);
            builder.Replace("<%LUP>", FormatAmountForExport((double)lineData.UnitPrice, "AMOUNTTOTAL"));
            builder.Replace("<%LPU>", lineData.PO_PR_UOM);
            builder.Replace("<%LQU>", FormatAmountForExport((double)lineData.PO_PR_QNT, "AMOUNTTOTAL"));
            builder.Replace("<%LTO>", FormatAmountForExport((double)lineData.Item_Amount, "AMOUNTTOTAL"));
            builder.Replace("<%LTC>", lineData.TaxCode);
            builder.Replace("<%LTJ>", lineData.TaxJurCode);
            builder.Replace("<%LST>", lineData.CondType);
            builder.Replace("<%LSS>", lineData.CondStNo);
            builder.Replace("<%LSC>", lineData.CondCount);
            builder.Replace("<%LFV>", lineData.FreightVen);
            builder.Replace("<%LGN>", lineData.RefDoc);
            builder.Replace("<%LGY>", lineData.RefDocYear);
            builder.Replace("<%LGI>", lineData.RefDocIt);
            builder.Replace("<%LSN>", lineData.SheetNo);
            builder.Replace("<%LSI>", lineData.SheetItem);
            builder.Replace("<%LSD>", lineData.DE_CRE_IND);
            builder.Replace("<%LLT>", lineData.LineType);
            builder.Replace("<%LCD>", lineData.ChargeCode);
            builder.Replace("<%LCI>", lineData.ChargeCodeID);
            builder.Replace("<%LDL>", lineData.DistillerLine);
            builder.Replace("<%LPT>", lineData.Plant);
            builder.Replace("<%LTY>", lineData.POType);
            builder.Replace("<%LBU>", lineData.BusinessUnit);
            builder.Replace("<%LCC>", lineData.CompanyCode);
            builder.Replace("<%LTR>", FormatAmountForExport(StringUtils.ToDouble(lineData.TaxRate, false), "AMOUNTTOTAL"));

            string line = StringUtils.CleanStringForFlatFileOutput(builder.Text);

            Log.Debug("Line Items = " + line);

            if (ctx.UserExits.CSVFileLine != null)
            {
                ctx.UserExits.CSVFileLine(doc.Workdoc, lineData, ref line, index);
                Log.Debug("Line Items after user exit = " + line);
            }
            return line;
        }

        /// <summary>
        /// Looks up this file's entry by its index key in the CSV dictionary. A missing entry and
        /// an empty value both return defaultValue, so an empty setting cannot override a non-empty
        /// default.
        /// </summary>
        internal String GetCSVStringSetting(String dictionaryName, String fileIndex, String defaultValue = "")
        {
            ISettingSimple setting;
            Settings.GetDictionarySetting("CSV", dictionaryName).TryGetValue(fileIndex, out setting);
            if (setting == null || String.IsNullOrEmpty(setting.GetStringValue()))
            {
                return defaultValue;
            }
            return setting.GetStringValue();
        }

        /// <summary>
        /// A missing entry counts as false, so per-file features stay off unless they are set for
        /// that index.
        /// </summary>
        internal bool GetCSVBoolSetting(String dictionaryName, String fileIndex)
        {
            ISettingSimple setting;
            Settings.GetDictionarySetting("CSV", dictionaryName).TryGetValue(fileIndex, out setting);
            if (setting == null)
            {
                return false;
            }
            return setting.GetBooleanValue();
        }
    }

    /// <summary>
    /// Holds the format text and replaces tokens one at a time. The separator is removed from each
    /// substituted value so that a value cannot split a field.
    /// </summary>
    internal class CSVLineBuilder
    {
        private string separator;
        private string text;

        public string Text
        {
            get
            {
                return text;
            }
        }

        /// <summary>
        /// Separators ".", "/" and "\" are discarded, so values such as amounts, dates and paths
        /// keep those characters. A separator that is empty after trimming also turns stripping
        /// off.
        /// </summary>
        public CSVLineBuilder(string format, string separator)
        {
            if (separator == "." || separator == "/" || separator == "\\")
            {
                separator = null;
            }
            separator = StringUtils.Trim(separator, null);
            this.text = format;
            this.separator = !string.IsNullOrEmpty(separator) ? separator : null;
        }

        /// <summary>
        /// Example: with separator ",", the value "1,234.50" is substituted as "1234.50". A null
        /// value replaces the token with an empty string, and the separator is removed only from
        /// values, never from the format text.
        /// </summary>
        public void Replace(string pattern, string value)
        {
            if (separator != null && value != null)
            {
                value = value.Replace(separator, String.Empty);
            }
            this.text = this.text.Replace(pattern, value ?? String.Empty);
        }
    }
}
