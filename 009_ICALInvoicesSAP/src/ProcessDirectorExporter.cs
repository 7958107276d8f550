/*
 * Sends one verified invoice to SAP Process Director through an RFC function and records the
 * resulting work item, document number or error on the document. The function is filled either as
 * a generic list of field/value rows in IT_DATA or as the structured I_STR_HEADER structure and
 * item, tax and account tables. Export first resolves the function name, mapping ID, archive ID,
 * archive destination and archive object from settings, storage fields and file names. When one of
 * these is missing it sets doc.ExportError and returns before any SAP connection is made. It then
 * connects, fills the parameters, lets user exits veto the call, invokes the function and reads
 * back the status messages. An ErrorNumbers marker is set before each risky SAP step and reset
 * after it, so the RfcBaseException handler can tell which step failed.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ICAL.Invoices.Export;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using SAP.Middleware.Connector;
using ICAL.Framework.SAP;
using ICAL.Framework.Util;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.SAP
{
	/// <summary>
	/// Most failures are reported by setting doc.ExportError and returning, not by throwing. An
	/// RfcBaseException whose step marker matches none of the handled steps is rethrown after its
	/// message is recorded.
	/// </summary>
	public class ProcessDirectorExporter : DocumentExporter
	{
		/// <summary>
		/// Source of SAP connections; Export asks it for a connection on each call.
		/// </summary>
		private SAPConnectionFactory sap;
		/// <summary>
		/// Step marker shared by Export's try block and its catch blocks. A number is set just
		/// before a call that can throw and reset once the call succeeds, so the value left behind
		/// names the step that failed. Value 100 marks the opening of the archive file stream
		/// during late archiving.
		/// </summary>
		private ErrorNumbers errorNumbers;

		public ProcessDirectorExporter(ProjectContext ctx, SAPConnectionFactory sap)
            : base(ctx, "%SDP")
		{
			this.sap = sap;
            errorNumbers = new ErrorNumbers();
		}

        public override Boolean Enabled
        {
            // Both the SAP connection switch and the Process Director switch must be on; a missing
            // setting counts as off.
            get { return Settings.GetBooleanSetting("SAP", "ConnectToSAP", false) && Settings.GetBooleanSetting("EXP", "SendToProcessDirector", false); }
        }
		
		public override void Export(ExportDocument doc, string path)
		{
            ISAPConnection sapconn = null;
            IRfcFunction func = null;
            // Generic mode sends every value as a row of IT_DATA. Late archive sends the document
            // bytes inside the call instead of referencing an already archived document.
            bool bPerformPDGeneric = false;
            bool bLateArchive = false;
            // True only for a PDF this method wrote into the temp directory, which is deleted
            // after its bytes are read. A source that is already a PDF is read in place and kept.
            bool bTempPDFCreated = false;
            bool bConvertToPDF = false;
            // Passed by ref to the user exits, which set it to stop the SAP call.
            bool bProcessDirectorExceptionFunction = false;
            String sFunctionName = String.Empty;
            String sMappingID = String.Empty;
            String sDestination = String.Empty;
            String sCompanyCode = String.Empty;
            String sArchiveObject = String.Empty;
            String sTifFilePath = String.Empty;
            String sTifTempDir = String.Empty;
            String sTifFileName = String.Empty;
            String sArchiveID = String.Empty;
            String sARFMessage = String.Empty;
            String PO = String.Empty;
            String sDocumentType = String.Empty;
            String invalidReason = String.Empty;
            String sErrorMessage = String.Empty;
			
			// Reset custom status (allows repeat exports)
			doc.Workdoc.SetStorageFieldValue("tmpERPDocStatus", String.Empty);

			bPerformPDGeneric = Settings.GetSetting("EXP", "UseGenericPDFunction").GetBooleanValue();
			bLateArchive = Settings.GetSetting("EXP", "LateArchiveViaPD").GetBooleanValue();

			// Each mode reads its function name from its own setting, and a missing name maps to a
			// mode-specific message: 225 for generic, 219 for structured.
			if (bPerformPDGeneric)
				sFunctionName = Settings.GetStringSetting("EXP", "GenericPDFunction", String.Empty);
			else
				sFunctionName = Settings.GetStringSetting("EXP", "ProcessDirectorFunction", String.Empty);

			if(String.IsNullOrEmpty(sFunctionName))
			{
				if (bPerformPDGeneric)
					doc.ExportError = GetErrorMessage(225);
				else
					doc.ExportError = GetErrorMessage(219);
				return;
			}

			// Generic mode also needs a mapping ID, which is sent later as IC_MAPID.
			if (bPerformPDGeneric)
			{
				sMappingID = Settings.GetStringSetting("EXP", "GenericMappingID", String.Empty);
				if (String.IsNullOrEmpty(sMappingID))
				{
					doc.ExportError = GetErrorMessage(226);
					return;
				}
			}

			// An archive ID is needed unless the call is generic with late archive, because that
			// path sends the image bytes itself. Sources are tried in order: the ArcDocID storage
			// field, the URN part of the first page's file name, then that file name without its
			// directory.
			if(!(bPerformPDGeneric && bLateArchive))
			{
				if (!String.IsNullOrEmpty(doc.Workdoc.GetStorageFieldValue("ArcDocID")))
				{
					sArchiveID = doc.Workdoc.GetStorageFieldValue("ArcDocID");
				}
				else
				{
					sArchiveID = ExtractFromFileName("URN", doc.Workdoc.GetDocFileName(0));
				}
				if (String.IsNullOrEmpty(sArchiveID))
				{
					sArchiveID = Path.GetFileName(doc.Workdoc.GetDocFileName(0));
				}

				if (String.IsNullOrEmpty(sArchiveID))
				{
					doc.ExportError = GetErrorMessage(MessageNumbers.ARCHIV_ID_CHECK);
					return;
				}
			}

			// The destination archive is taken from the work document's own file name first, then
			// from the SAP setting. It is needed in every mode.
			sDestination = ExtractFromFileName("DestinationArchive", doc.Workdoc.FileName);
			if (String.IsNullOrEmpty(sDestination))
			{
				sDestination = Settings.GetStringSetting("SAP", "DestinationArchive", null);
			}
			if(String.IsNullOrEmpty(sDestination))
			{
				doc.ExportError = GetErrorMessage(MessageNumbers.NO_ARCHIV_ID_FOUND);
				return;
			}

			// The archive object depends on InvoiceType and DocumentType. PO selects an MM setting
			// and NON-PO an FI setting, while DocumentType INVOICE picks the invoice setting and
			// anything else the credit setting. For example, PO with CREDIT reads MMCREDITOBJECT.
			// Any other InvoiceType leaves sArchiveObject empty without an error.
			if (!(bPerformPDGeneric && bLateArchive))
			{
			if (doc.GetField("InvoiceType").Text.Equals("PO"))
			{
				if(doc.GetField("DocumentType").Text.Equals("INVOICE"))				
				{
					sArchiveObject = Settings.GetStringSetting("SAP", "MMINVOICEOBJECT", null);
					if (String.IsNullOrEmpty(sArchiveObject))
					{
						doc.ExportError = GetErrorMessage(MessageNumbers.NO_MM_INVOICE_OBJECT_SET);
						return;
					}
				}
				else
				{
					sArchiveObject = Settings.GetStringSetting("SAP", "MMCREDITOBJECT", null);
					if (String.IsNullOrEmpty(sArchiveObject))
					{
						doc.ExportError = GetErrorMessage(MessageNumbers.NO_MM_CREDIT_OBJECT_SET);
						return;
					}
				}
			}
			else if (doc.GetField("InvoiceType").Text.Equals("NON-PO"))
			{
				if(doc.GetField("DocumentType").Text.Equals("INVOICE"))				
				{
					sArchiveObject = Settings.GetStringSetting("SAP", "FIINVOICEOBJECT", null);
					if (String.IsNullOrEmpty(sArchiveObject))
					{
						doc.ExportError = GetErrorMessage(MessageNumbers.NO_FI_INVOICE_OBJECT_SET);
						return;
					}
				}
				else
				{
					sArchiveObject = Settings.GetStringSetting("SAP", "FICREDITOBJECT", null);
					if (String.IsNullOrEmpty(sArchiveObject))
					{
						doc.ExportError = GetErrorMessage(MessageNumbers.NO_FI_CREDIT_OBJECT_SET);
						return;
					}
				}
			}
			}

			try
			{
                // The connection and the function lookup each get their own marker, so a failure
                // in either reaches its own case in the RfcBaseException handler.
                errorNumbers.SetErrorNumber(ErrorNumbers.SAPConnect);
				sapconn = this.sap.GetSAPConnection();
                errorNumbers.ResetErrorNumber();

                errorNumbers.SetErrorNumber(3);
				func = sapconn.GetRFCFunction(sFunctionName);
                errorNumbers.ResetErrorNumber();

				// The company code stays empty when the field is blank. It feeds COMP_CODE and the
				// tax exception list check below.
				if (!String.IsNullOrEmpty(doc.GetField("CompanyCode").Text))
				{
					sCompanyCode = doc.Workdoc.GetField("CompanyCode").Text;
				}
				
				// The PO number rule lives in GetPOForPDPIT: empty for NON-PO, or "INVALID" when a
				// PO-validity rule left the field blank.
				PO = GetPOForPDPIT(doc);

				// With AlwaysUseCalculateTaxFlag on, a false flag is first forced to true.
				// Membership of the company code in TaxFlagExceptionCompanyCodes then inverts the
				// flag either way. Example: the setting is on, the flag is false and the code is
				// listed, so the flag becomes true and then false again.
				if (!doc.CalculateTax && Settings.GetBooleanSetting("TAX", "AlwaysUseCalculateTaxFlag", false))
				{
					//this settign will use the CalculateTax Flag to indentify whther tax needs to be calculated by sap by default in case of AP and PD method
					//CalculateTax Flag is set to true by default
					doc.CalculateTax = true;

				}
				if (doc.CalculateTax && StringUtils.IsValueInList(Settings.GetStringSetting("TAX", "TaxFlagExceptionCompanyCodes", null), sCompanyCode))
				{
					//this setting is used to set the CalculateTax Flag if it is an exception to the Always use Calculate tax setting
					doc.CalculateTax = false;
				}
				else if (StringUtils.IsValueInList(Settings.GetStringSetting("TAX", "TaxFlagExceptionCompanyCodes", null), sCompanyCode) && !doc.CalculateTax)
				{
					doc.CalculateTax = true;
				}

				// Null when the document has no invalid reason. Otherwise this rule ID is compared
				// against the rule lists further down.
				invalidReason = (doc.InvalidReason != null) ? doc.InvalidReason.RuleID : null;

				if (Settings.GetSetting("SAP", "LogSAPExport").GetBooleanValue())
				{
					Log.Info("Initialising " + sFunctionName + "...");
				}

				if (bPerformPDGeneric)
				{
					func.SetValue("IC_OBJ", "IV");
					func.SetValue("IC_ENV", "02");
					func.SetValue("IC_MAPID", sMappingID);

					// Rows are deleted from the last index down, so each Delete leaves the lower
					// indexes unchanged. All three input tables and the message table are empty
					// before any row is appended.
					int i;
					for (i = func.GetTable("IT_DATA").RowCount-1; i >= 0; i--)
					{
						func.GetTable("IT_DATA").Delete(i);
					}
					for (i = func.GetTable("IT_ARC_HDR").RowCount-1; i >= 0; i--)
					{
						func.GetTable("IT_ARC_HDR").Delete(i);
					}
					for (i = func.GetTable("IT_ARC_OBJ").RowCount-1; i >= 0; i--)
					{
						func.GetTable("IT_ARC_OBJ").Delete(i);
					}
					for (i = func.GetTable("ET_MSG_TXT").RowCount-1; i >= 0; i--)
					{
						func.GetTable("ET_MSG_TXT").Delete(i);
					}

					// Each header field becomes its own IT_DATA row through AddPDGenericHeader, in
					// the order written here.
					AddPDGenericHeader(func, "COMP_CODE", sCompanyCode);
					AddPDGenericHeader(func, "CURRENCY_SAP", doc.GetField("Currency").Text);
					AddPDGenericHeader(func, "INVOICE_IND", doc.PostInvoiceIndicator);
					AddPDGenericHeader(func, "DOC_TYPE", doc.SAPDocType);
					// The posting date is always today, in yyyyMMdd form.
					AddPDGenericHeader(func, "PSTNG_DATE", DateTime.Now.ToString("yyyyMMdd"));
					AddPDGenericHeader(func, "REF_DOC_NO", doc.GetField("InvoiceNumber").Text);
					AddPDGenericHeader(func, "PAYMT_REF", doc.GetField("PaymentReference").Text);
					// The invoice date is converted with slash separators. Parts a/b/c are sent as
					// c+b+a; any other number of parts falls back to today's date.
					string[] dateParts = DateUtils.ConvertToInternalFormat(doc.GetField("InvoiceDate").Text, Settings.GetStringSetting("DAT", "VERIFIERFORMAT", null), '/').Split('/');
					if (dateParts.Length != 3)
					{
						AddPDGenericHeader(func, "DOC_DATE", DateTime.Now.ToString("yyyyMMdd"));
					}
					else
					{
						AddPDGenericHeader(func, "DOC_DATE", dateParts[2] + dateParts[1] + dateParts[0]);
					}
					AddPDGenericHeader(func, "GROSS_AMOUNT", doc.Total.ToString());

					if(doc.PO == null)
					{
						AddPDGenericHeader(func, "PMNTTRMS", "");
					}
					else
					{
						AddPDGenericHeader(func, "PMNTTRMS", doc.PO.Zterm);
					}

					AddPDGenericHeader(func, "KURSF", CalculateExchangeRate(doc));
					// Because && binds tighter than ||, each side checks for null before reading
					// RuleID. For the two vendor-validity rules, the vendor and DIFF_INV rows are
					// sent blank.
					if (doc.InvalidReason != null && doc.InvalidReason.RuleID.Equals("SETVENDORTOVALID") || doc.InvalidReason != null && doc.InvalidReason.RuleID.Equals("SETVENDORANDPOTOVALID"))
					{
						AddPDGenericHeader(func, "DIFF_INV", "");
						AddPDGenericHeader(func, "VENDOR_NO", "");
					}
					else
					{
						AddPDGenericHeader(func, "DIFF_INV", VendorUtils.ConvertVendor(doc.GetField("VendorID").Text));
						AddPDGenericHeader(func, "VENDOR_NO", VendorUtils.ConvertVendor(doc.GetField("VendorID").Text));
					}
					AddPDGenericHeader(func, "PO_NUMBER", PO);
					AddPDGenericHeader(func, "SGTXT", "");
					AddPDGenericHeader(func, "PMNT_BLOCK", doc.Block);
					AddPDGenericHeader(func, "BVTYP", doc.GetField("BankAccountCode").Text);
					// The ESR rows are appended only when both the POR number and the sub-number
					// are present; otherwise neither row is sent.
					if (!String.IsNullOrEmpty(doc.GetField("PORNumber").Text) && !String.IsNullOrEmpty(doc.PORSubNo))
					{
						AddPDGenericHeader(func, "ESRNR", doc.PORSubNo);
						AddPDGenericHeader(func, "ESRRE", doc.GetField("PORNumber").Text);
					}
					// DEL_COSTS is always sent, as "0" when there is no unplanned delivery cost.
					if (doc.UnplannedDeliveryCost != 0)
					{
						AddPDGenericHeader(func, "DEL_COSTS", doc.UnplannedDeliveryCost.ToString());
					}
					else
					{
						AddPDGenericHeader(func, "DEL_COSTS", "0");
					}

					if (doc.LineData != null)
					{
						for (int idx = 0; idx < doc.LineData.Count; idx++)
						{
							if (doc.LineData[idx].PairingResultType != "A")
							{
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "PO_NUMBER", doc.LineData[idx].PONumber);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "PO_ITEM", doc.LineData[idx].POItem);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "QUANTITY", doc.LineData[idx].Quantity.ToString());
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "ITEM_AMOUNT", doc.LineData[idx].Item_Amount.ToString());
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "INVOICE_ITEM", doc.LineData[idx].InvoiceDocItem.ToString());
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "TAX_CODE", doc.LineData[idx].TaxCode);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "TAXJURCODE", doc.LineData[idx].TaxJurCode);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "REF_DOC", doc.LineData[idx].RefDoc);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "REF_DOC_IT", doc.LineData[idx].RefDocIt);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "REF_DOC_YEAR", doc.LineData[idx].RefDocYear);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "SHEET_NO", doc.LineData[idx].SheetNo);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "SHEET_ITEM", doc.LineData[idx].SheetItem);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "COND_TYPE", doc.LineData[idx].CondType);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "COND_COUNT", doc.LineData[idx].CondCount);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "COND_ST_NO", doc.LineData[idx].CondStNo);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "FREIGHT_VEN", doc.LineData[idx].FreightVen);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "TBTKZ", doc.LineData[idx].DE_CRE_IND);
								AddPDGenericTable(func, "I_TAB_ITEM", idx, "ITEM_TEXT", doc.LineData[idx].Description);
								// Every line that carries a sheet number appends a further
								// SHEET_NO header row, so several such lines produce several rows.
								if(!String.IsNullOrEmpty(doc.LineData[idx].SheetNo))
								{
									AddPDGenericHeader(func, "SHEET_NO", doc.LineData[idx].SheetNo);
								}
							}
						}
					}

					if (doc.GLData != null)
					{
						// Every GL entry in doc.GLData is sent, with its list index as its
						// subnode.
						List<AccountingData> acctData = doc.GLData;
						for (int idx = 0; idx < acctData.Count; idx++)
						{
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "GL_ACCOUNT", VendorUtils.ConvertVendor(acctData[idx].GLAccount));
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "NET_AMOUNT", acctData[idx].ItemAmount.ToString());
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "SHZKG", acctData[idx].DB_CR_IND);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "COMP_CODE", acctData[idx].CompCode);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "TAX_CODE", acctData[idx].TaxCode);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "TAXJURCODE", acctData[idx].TaxJurCode);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "COSTCENTER", VendorUtils.ConvertVendor(acctData[idx].CostCenter));
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "ORDERID", acctData[idx].OrderID);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "PROFIT_CTR", acctData[idx].Profit_Ctr);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "WBS_ELEMENT", acctData[idx].WBSElem);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "NETWORK", acctData[idx].Network);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "NETWORK_OP", acctData[idx].Activity);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "SALES_ORD", acctData[idx].SDDoc);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "S_ORD_ITEM", acctData[idx].SDocItem);
							AddPDGenericTable(func, "I_TAB_ACCOUNT", idx, "BUS_AREA", acctData[idx].BusArea);
						}
					}

					// If not using SAP validation to calculate tax or short-pay, then set tax
					if (!doc.CalculateTax && !doc.ShortPay)
					{
						// Detailed tax rows are sent when they exist. Otherwise a single
						// TAX_AMOUNT row at subnode 000000 is sent if doc.Tax is positive; zero or
						// negative tax sends no tax rows.
						if (doc.TaxData != null && doc.TaxData.Count > 0)
						{
						  List<TaxData> taxData = doc.TaxData;
						  for (int idx = 0; idx < doc.TaxData.Count; idx++)
						  {
							AddPDGenericTable(func, "I_TAB_TAX", idx, "TAX_CODE", taxData[idx].TaxCode);
							AddPDGenericTable(func, "I_TAB_TAX", idx, "TAX_AMOUNT", taxData[idx].TaxAmount.ToString());
							AddPDGenericTable(func, "I_TAB_TAX", idx, "TAX_RATE", taxData[idx].TaxRate.ToString());
						  }
						}
						else if (doc.Tax > 0)
						{
							AddPDGenericTable(func, "I_TAB_TAX", 0, "TAX_AMOUNT", doc.Tax.ToString());
						}
					}

					// For these five rule IDs, one process-log entry is added with type E, number
					// 998 and ID /COCKPIT/GEN, carrying the text of the InvalidReason field.
					if ((invalidReason != null) && ((invalidReason.Equals("SETPOTOVALID")) || (invalidReason.Equals("SETVENDORANDPOTOVALID")) || (invalidReason.Equals("SETVENDORTOVALID")) || (invalidReason.Equals("NONVATCOMPLIANT")) || (invalidReason.Equals("SETAMOUNTSTOVALID"))))
					{
						AddPDGenericTable(func, "IT_PROCESSLOG", 0, "TYPE", "E");
						AddPDGenericTable(func, "IT_PROCESSLOG", 0, "NUMBER", "998");
						AddPDGenericTable(func, "IT_PROCESSLOG", 0, "ID", "/COCKPIT/GEN");
						AddPDGenericTable(func, "IT_PROCESSLOG", 0, "MESSAGE_V1", doc.GetField("InvalidReason").Text);
					}
					
					// Late archive reads the first page's file unless a PDF is written below. In
					// that case the path is switched to the temp PDF.
					sTifFilePath = doc.Workdoc.GetDocFileName(0);
					if (bLateArchive)
					{
						if (Settings.GetSetting("EXP", "PDLateArchiveAsPDF").GetBooleanValue())
						{
							bConvertToPDF = true;
							// A source that already ends in .PDF (in any case) is sent as is. Any
							// other source is written out as a PDF first, which needs a configured
							// and existing temp directory (messages 230 and 231).
							if (Path.GetExtension(sTifFilePath).ToUpper().Equals(".PDF") == false)
							{
									sTifTempDir = Settings.GetStringSetting("EXP", "PDFTempDirectory", null);
									if (String.IsNullOrEmpty(sTifTempDir))
									{
										doc.ExportError = GetErrorMessage(230);
										return;
									}
									if (!Directory.Exists(sTifTempDir))
									{
										doc.ExportError = GetErrorMessage(231).Replace("%PDFDIR", sTifTempDir);
										return;
									}
									// A trailing backslash is added so that the directory and the
									// file name join into a valid path.
									if (StringUtils.Right(sTifTempDir, 1) != @"\")
									{
										sTifTempDir += @"\";
									}
									// The temp PDF takes the first page's file name with its
									// extension replaced by .pdf.
									sTifFilePath = sTifTempDir + Path.GetFileNameWithoutExtension(doc.Workdoc.GetDocFileName(0)) + ".pdf";
									try
									{
										if (ctx.ComponentUtils != null)
											ctx.ComponentUtils.WriteToPDF(doc.Workdoc, sTifFilePath);
									}
									catch (Exception e)
									{
										doc.ExportError = GetErrorMessage(232).Replace("%PDFFILE", sTifFilePath);
										Log.Error(doc.ExportError);
										Log.Error(e.Message);
										return;
									}
									bTempPDFCreated = true;
							}
						}

						// One IT_ARC_HDR row describes the binary sent in IT_ARC_OBJ. AR_OBJECT is
						// left blank on this path, and DOCUMENT_TYPE follows the conversion
						// choice.
						IRfcTable archtable = func.GetTable("IT_ARC_HDR");
						
						archtable.Append();
						int rowArchIdx = archtable.RowCount - 1;
						IRfcStructure archtableRow = archtable[rowArchIdx];

						archtableRow.SetValue("AR_OBJECT", String.Empty);
						archtableRow.SetValue("ARCHIV_ID", sDestination);
						if(bConvertToPDF)
							archtableRow.SetValue("DOCUMENT_TYPE", "PDF");
						else
							archtableRow.SetValue("DOCUMENT_TYPE", "TIF");

						try
						{
						    BinaryReader reader;
						    if (bConvertToPDF)
						    {
                                // Marker 100 covers only opening the source stream. An IOException
                                // raised there is reported as message 229, while a later
                                // IOException reports its own text.
                                errorNumbers.SetErrorNumber(100);
							    reader = new BinaryReader(new FileStream(sTifFilePath, FileMode.Open, FileAccess.Read));
                                errorNumbers.ResetErrorNumber();
						    }
						    else
						    {
                                errorNumbers.SetErrorNumber(100);
							    reader = new BinaryReader(ctx.ComponentUtils.GetTiff(doc.Workdoc));							    
                                errorNumbers.ResetErrorNumber();
						    }
							// BINLENGTH is the full stream length in bytes, set before any reading
							// starts.
							archtableRow.SetValue("BINLENGTH", reader.BaseStream.Length);
							archtableRow.SetValue("FIRSTLINE", "1");

							int numlinesread = 0;
							byte[] bytes;
							StringBuilder line;

							// Each read takes up to 1024 bytes and turns every byte into two
							// uppercase hex digits, so a full read yields a 2048-character LINE.
							// The loop also appends a row for the final read that returns no
							// bytes. For example, 2500 bytes give reads of 1024, 1024, 452 and 0,
							// which is 4 rows, and LASTLINE becomes "4".
							do
							{
								bytes = reader.ReadBytes(1024);
								line = new StringBuilder(bytes.Length*2);

								for (i = 0; i < bytes.Length; i++)
									line.Append(StringUtils.Right("00" + String.Format("{0:X2}", bytes[i]), 2));

								IRfcTable archData = func.GetTable("IT_ARC_OBJ");
								archData.Append();
								int rowArchDataIdx = archData.RowCount-1;

								archData[rowArchDataIdx].SetValue("LINE", line.ToString());
								numlinesread ++;
							}
							while(bytes.Length > 0);

							archtableRow.SetValue("LASTLINE", numlinesread.ToString());

							reader.Close();
							// Only a temp PDF this method created is deleted; its read-only flag
							// is cleared first so that Delete can succeed.
							if( bTempPDFCreated && File.Exists(sTifFilePath))
							{
								FileInfo fInfo = new FileInfo(sTifFilePath);
								if(fInfo.IsReadOnly)
									fInfo.IsReadOnly = false;
								fInfo.Delete();
							}
						}
						catch (IOException exception)
						{
								if(errorNumbers.ErrorNumber == 100)
								{
									Log.Error(exception.Message);
									doc.ExportError = GetErrorMessage(229);
									return;
								}
								doc.ExportError = exception.Message;
								Log.Error(exception.Message);
								return;
						}
					
					}
					else
					{
						// Without late archive, the row points to the already archived document
						// through its object, archive and document ID, and the type is always PDF.
						IRfcTable archtable = func.GetTable("IT_ARC_HDR");
						
						archtable.Append();
						int rowArchIdx = archtable.RowCount - 1;
						IRfcStructure archtableRow = archtable[rowArchIdx];

						archtableRow.SetValue("AR_OBJECT", sArchiveObject);
						archtableRow.SetValue("ARCHIV_ID", sDestination);
						archtableRow.SetValue("ARC_DOC_ID", sArchiveID);
						archtableRow.SetValue("DOCUMENT_TYPE", "PDF");
					}
					
					// The exit receives array copies, with empty arrays in place of nulls. The GL
					// array comes from LinePairingResult, not from the doc.GLData list sent above.
					ctx.UserExits.SendToSAPProcessDirectorGeneric?.Invoke(doc.Workdoc, doc.LineData != null ? doc.LineData.ToArray() : new LineData[0], doc.TaxData != null ? doc.TaxData.ToArray() : new TaxData[0], doc.LinePairingResult != null ? doc.LinePairingResult.GLData.ToArray() : new AccountingData[0], func, ref bProcessDirectorExceptionFunction);
					// A veto from the exit stops the export before Invoke, with message 228 stored
					// as both the export error and the ERP error.
					if (bProcessDirectorExceptionFunction)
					{
						doc.ExportError = GetErrorMessage(228);
						ctx.GetDocumentData(doc.Workdoc).ERPError = doc.ExportError;
						Log.Info(doc.ExportError);
						return;
					}
				}
				else
				{
					// In structured mode the header fields are set directly on I_STR_HEADER, not
					// sent as IT_DATA rows.
					IRfcStructure hdr = func.GetStructure("I_STR_HEADER");
					
					hdr.SetValue("COMP_CODE", sCompanyCode);
					hdr.SetValue("CURRENCY_SAP", doc.GetField("Currency").Text);
					hdr.SetValue("INVOICE_IND", doc.PostInvoiceIndicator);
					hdr.SetValue("DOC_TYPE", doc.SAPDocType);
					hdr.SetValue("PSTNG_DATE", DateTime.Now.ToString("yyyyMMdd"));
					hdr.SetValue("REF_DOC_NO", doc.GetField("InvoiceNumber").Text);
					hdr.SetValue("PAYMT_REF", doc.GetField("PaymentReference").Text);
					string[] dateParts = DateUtils.ConvertToInternalFormat(doc.GetField("InvoiceDate").Text, Settings.GetStringSetting("DAT", "VERIFIERFORMAT", null), '/').Split('/');
					if (dateParts.Length != 3)
					{
						hdr.SetValue("DOC_DATE", DateTime.Now.ToString("yyyyMMdd"));
					}
					else
					{
						hdr.SetValue("DOC_DATE", dateParts[2] + dateParts[1] + dateParts[0]);
					}
					// The invariant culture keeps the decimal separator a point whatever the
					// machine's culture is.
					hdr.SetValue("GROSS_AMOUNT", doc.Total.ToString(CultureInfo.InvariantCulture));

					if(doc.PO == null)
					{
						hdr.SetValue("PMNTTRMS", "");
					}
					else
					{
						hdr.SetValue("PMNTTRMS", doc.PO.Zterm);
					}

					// The exchange rate is rounded to five decimals, so 1.234567 becomes 1.23457;
					// when no rate is set, 1.0 is sent.
					hdr.SetValue("KURSF", doc.ExchangeRate != null ? Math.Round((double)doc.ExchangeRate, 5) : 1.0);
					if (doc.InvalidReason != null && doc.InvalidReason.RuleID.Equals("SETVENDORTOVALID") || doc.InvalidReason != null && doc.InvalidReason.RuleID.Equals("SETVENDORANDPOTOVALID"))
					{
						hdr.SetValue("DIFF_INV", "");
						hdr.SetValue("VENDOR_NO", "");
					}
					else
					{
						hdr.SetValue("DIFF_INV", VendorUtils.ConvertVendor(doc.GetField("VendorID").Text));
						hdr.SetValue("VENDOR_NO", VendorUtils.ConvertVendor(doc.GetField("VendorID").Text));
					}
					hdr.SetValue("PO_NUMBER", PO);
					hdr.SetValue("SGTXT", "");
					hdr.SetValue("PMNT_BLOCK", doc.Block);
					hdr.SetValue("BVTYP", doc.GetField("BankAccountCode").Text);
					// Both ESR fields are set blank first, then overwritten only when the POR
					// number and sub-number both exist.
					hdr.SetValue("ESRNR", String.Empty);
					hdr.SetValue("ESRRE", String.Empty);
					if (!String.IsNullOrEmpty(doc.GetField("PORNumber").Text) && !String.IsNullOrEmpty(doc.PORSubNo))
					{
						hdr.SetValue("ESRNR", doc.PORSubNo);
						hdr.SetValue("ESRRE", doc.GetField("PORNumber").Text);
					}
					hdr.SetValue("DEL_COSTS", "0");
					if (doc.UnplannedDeliveryCost != 0)
					{
						hdr.SetValue("DEL_COSTS", doc.UnplannedDeliveryCost.ToString());
					}
					else
					{
						hdr.SetValue("DEL_COSTS", "0");
					}
					// The structured call refers to the archived document through these three
					// header fields instead of sending its bytes.
					hdr.SetValue("EC_ARC_ID", sDestination);
					hdr.SetValue("EC_DBC_ID", sArchiveID);
					hdr.SetValue("EC_ARC_OBJ", sArchiveObject);

					// Clear tax entries 
					for (int idx = func.GetTable("I_TAB_TAX").RowCount-1; idx >= 0; idx--)
					{
						func.GetTable("I_TAB_TAX").Delete(idx);
					}
					// Clear item entries 
					for (int idx = func.GetTable("I_TAB_ITEM").RowCount-1; idx >= 0; idx--)
					{
						func.GetTable("I_TAB_ITEM").Delete(idx);
					}
					// Clear Account entries 
					for (int idx = func.GetTable("I_TAB_ACCOUNT").RowCount-1; idx >= 0; idx--)
					{
						func.GetTable("I_TAB_ACCOUNT").Delete(idx);
					}
					// Clear messages 
					for (int idx = func.GetTable("E_TAB_MESSAGES").RowCount-1; idx >= 0; idx--)
					{
						func.GetTable("E_TAB_MESSAGES").Delete(idx);
					}
					// Clear Process log 
					for (int idx = func.GetTable("IT_PROCESSLOG").RowCount-1; idx >= 0; idx--)
					{
						func.GetTable("IT_PROCESSLOG").Delete(idx);
					}

					// This uses the same five rule IDs as the generic path. The row is appended to
					// the IT_PROCESSLOG table that was just emptied.
					if (invalidReason != null)
					{
						if ((invalidReason.Equals("SETPOTOVALID")) || (invalidReason.Equals("SETVENDORANDPOTOVALID")) || (invalidReason.Equals("SETVENDORTOVALID")) || (invalidReason.Equals("NONVATCOMPLIANT")) || (invalidReason.Equals("SETAMOUNTSTOVALID")))
						{
							IRfcTable table = func.GetTable("IT_PROCESSLOG");
							table.Append();
							int rowIdx = table.RowCount - 1;
							table[rowIdx].SetValue("TYPE", "E");
							table[rowIdx].SetValue("NUMBER", "998");
							table[rowIdx].SetValue("ID", "/COCKPIT/GEN");
							table[rowIdx].SetValue("MESSAGE_V1", doc.GetField("InvalidReason").Text);
						}
					}

					// The flag is reset so the exit starts from false. This exit also receives the
					// header structure, so it can change header fields before the call.
					bProcessDirectorExceptionFunction = false;
					ctx.UserExits.SendToSAPProcessDirector?.Invoke(doc.Workdoc, doc.LineData != null ? doc.LineData.ToArray() : new LineData[0], doc.TaxData != null ? doc.TaxData.ToArray() : new TaxData[0], doc.LinePairingResult != null ? doc.LinePairingResult.GLData.ToArray() : new AccountingData[0], func, func.GetStructure("I_STR_HEADER"), ref bProcessDirectorExceptionFunction);

					if (bProcessDirectorExceptionFunction)
					{
						doc.ExportError = GetErrorMessage(227);
						ctx.GetDocumentData(doc.Workdoc).ERPError = doc.ExportError;
						Log.Info(doc.ExportError);
						return;
					}

					// Pass tax lines using the PD table
					// If calculate tax is checked, let SAP do it
					if (!doc.CalculateTax && !doc.ShortPay)
					{
						// Tax follows the same rule as the generic path: detailed rows first,
						// otherwise one amount row when doc.Tax is positive.
						if (doc.TaxData != null && doc.TaxData.Count > 0)
						{
							for (int idx = 0; idx < doc.TaxData.Count; idx++)
							{
								IRfcTable table = func.GetTable("I_TAB_TAX");
								table.Append();
								int rowIdx = table.RowCount - 1;
								table[rowIdx].SetValue("TAX_CODE", doc.TaxData[idx].TaxCode);
								table[rowIdx].SetValue("TAX_AMOUNT", doc.TaxData[idx].TaxAmount.ToString());
								table[rowIdx].SetValue("TAX_RATE", doc.TaxData[idx].TaxRate.ToString());
							}
						}
						else if (doc.Tax > 0)
						{
							IRfcTable table = func.GetTable("I_TAB_TAX");
							table.Append();
							int rowIdx = table.RowCount - 1;
							table[rowIdx].SetValue("TAX_AMOUNT", doc.Tax.ToString());
						}
					}

					// Pass item data, if available, using PD table
					if (doc.LineData != null)
					{
						// Every line is sent here, including those the generic path skips for
						// pairing result "A".
						List<LineData> ld = doc.LineData;
						IRfcTable table = func.GetTable("I_TAB_ITEM");
						for (int idx = 0; idx < ld.Count; idx++)
						{
							table.Append();
							int rowIdx = table.RowCount - 1;
							table[rowIdx].SetValue("PO_NUMBER", ld[idx].PONumber);
							// POItem must parse as an integer. Convert.ToInt32 throws otherwise,
							// and that exception type is caught by neither catch block below, so
							// it leaves Export.
							table[rowIdx].SetValue("PO_ITEM", Convert.ToInt32(ld[idx].POItem));
							table[rowIdx].SetValue("QUANTITY", ld[idx].Quantity);
							table[rowIdx].SetValue("ITEM_AMOUNT", ld[idx].Item_Amount);
							table[rowIdx].SetValue("INVOICE_ITEM", ld[idx].InvoiceDocItem);
							table[rowIdx].SetValue("TAX_CODE", ld[idx].TaxCode);
							table[rowIdx].SetValue("TAXJURCODE", ld[idx].TaxJurCode);
							table[rowIdx].SetValue("REF_DOC", ld[idx].RefDoc);
							table[rowIdx].SetValue("REF_DOC_IT", ld[idx].RefDocIt);
							table[rowIdx].SetValue("REF_DOC_YEAR", ld[idx].RefDocYear);
							table[rowIdx].SetValue("SHEET_NO", ld[idx].SheetNo);
							table[rowIdx].SetValue("COND_TYPE", ld[idx].CondType);
							// TryNameToIndex returns -1 for a column the table's line type lacks.
							// These optional columns are set only when present, so the same code
							// works against a table without them.
							if( table.Metadata.LineType.TryNameToIndex("SHEET_ITEM") != -1)
								table[rowIdx].SetValue("SHEET_ITEM", ld[idx].SheetItem);
							if( table.Metadata.LineType.TryNameToIndex("COND_COUNT") != -1)
								table[rowIdx].SetValue("COND_COUNT", ld[idx].CondCount);
							if( table.Metadata.LineType.TryNameToIndex("COND_ST_NO") != -1)
								table[rowIdx].SetValue("COND_ST_NO", ld[idx].CondStNo);
							if( table.Metadata.LineType.TryNameToIndex("FREIGHT_VEN") != -1)
								table[rowIdx].SetValue("FREIGHT_VEN", ld[idx].FreightVen);
							table[rowIdx].SetValue("TBTKZ", ld[idx].DE_CRE_IND);
							table[rowIdx].SetValue("ITEM_TEXT", ld[idx].Description);
							if(!String.IsNullOrEmpty(ld[idx].SheetNo))
							{
								// Each line with a sheet number overwrites the header SHEET_NO, so
								// the last such line wins.
								func.GetStructure("I_STR_HEADER").SetValue("SHEET_NO", ld[idx].SheetNo);
							}
						}
					}

					// Pass G/L details if the invoice has been paired, using PD table
					if (doc.LinePairingResult != null)
					{
						// GL rows come from the pairing result. The GL account, cost center and
						// profit center all pass through VendorUtils.ConvertVendor.
						List<AccountingData> ad = doc.LinePairingResult.GLData;
						IRfcTable table = func.GetTable("I_TAB_ACCOUNT");
						for (int idx = 0; idx < ad.Count; idx++)
						{
							table.Append();
							int rowIdx = table.RowCount - 1;
							table[rowIdx].SetValue("GL_ACCOUNT", VendorUtils.ConvertVendor(ad[idx].GLAccount));
							table[rowIdx].SetValue("NET_AMOUNT", ad[idx].ItemAmount);
							table[rowIdx].SetValue("SHKZG", ad[idx].DB_CR_IND);
							table[rowIdx].SetValue("COMP_CODE", ad[idx].CompCode);
							table[rowIdx].SetValue("TAX_CODE", ad[idx].TaxCode);
							table[rowIdx].SetValue("TAXJURCODE", ad[idx].TaxJurCode);
							table[rowIdx].SetValue("COSTCENTER", VendorUtils.ConvertVendor(ad[idx].CostCenter));
							table[rowIdx].SetValue("ORDERID", ad[idx].OrderID);
							table[rowIdx].SetValue("PROFIT_CTR", VendorUtils.ConvertVendor(ad[idx].Profit_Ctr));
							table[rowIdx].SetValue("WBS_ELEMENT", ad[idx].WBSElem);
							table[rowIdx].SetValue("NETWORK", ad[idx].Network);
							table[rowIdx].SetValue("NETWORK_OP", ad[idx].Activity);
							table[rowIdx].SetValue("SALES_ORD", ad[idx].SDDoc);
							table[rowIdx].SetValue("S_ORD_ITEM", ad[idx].SDocItem);
							table[rowIdx].SetValue("BUS_AREA", ad[idx].BusArea);
						}
					}
				}

				if (Settings.GetSetting("SAP", "LogSAPExport").GetBooleanValue())
				{
					Log.Info("Calling " + sFunctionName + "...");
				}

                // Marker 4 lets an RFC failure during the call itself be reported with the
                // exception text and the function name.
                errorNumbers.SetErrorNumber(4);
				func.Invoke(sapconn.SAPDestination);
                errorNumbers.ResetErrorNumber();

				if (bPerformPDGeneric)
				{
					// Generic mode reports success only through RETCODE "S" in ES_STATUS.
					IRfcStructure response = func.GetStructure("ES_STATUS");
					if (!response.GetString("RETCODE").Equals("S"))
					{
						sARFMessage = response.GetString("TEXT");

						// The failure text comes from ES_STATUS TEXT, then from the first type E
						// row in ET_MSG_TXT, then from a fixed text that tells RETCODE "A" apart
						// from other codes.
						if(String.IsNullOrEmpty(sARFMessage))
						{
							int i;
							for(i = 0; i < func.GetTable("ET_MSG_TXT").RowCount; i++)
							{
								if(func.GetTable("ET_MSG_TXT")[i].GetString("MSG_TYPE") == "E")
								{
									sARFMessage = func.GetTable("ET_MSG_TXT")[i].GetString("MSG_TXT");
									break;
								}
							}
						}
						if(String.IsNullOrEmpty(sARFMessage))
						{
							if (response.GetString("RETCODE").Equals("A"))
								sARFMessage = "Unknown abend error occurred in Process Director";
							else
								sARFMessage = "Unknown error occurred in Process Director";							
						}

						// An error already recorded on the document is kept, so the first error
						// wins for both fields.
						if(String.IsNullOrEmpty(ctx.GetDocumentData(doc.Workdoc).ERPError))
							ctx.GetDocumentData(doc.Workdoc).ERPError = sARFMessage;
						if(String.IsNullOrEmpty(doc.ExportError))
							doc.ExportError = sARFMessage;

						Log.Error(sARFMessage);
					}
					else
					{
						// On success, the work item number from ES_BO_HDR NUMBR is stored in
						// tmpPDWorkItemID.
						sARFMessage = func.GetStructure("ES_BO_HDR").GetString("NUMBR");
						if (!String.IsNullOrEmpty(sARFMessage))
						{
							doc.Workdoc.SetStorageFieldValue("tmpPDWorkItemID", sARFMessage);
							if (Settings.GetSetting("SAP", "LogSAPExport").GetBooleanValue())
							{
								Log.Info("Process director workflow item " + sARFMessage + " created");
							}
						}
						else
						{
							// When no number comes back, every type E message is logged and the
							// first one becomes the error. If there is none, a fixed text is used.
							int i;
							for(i = 0; i < func.GetTable("ET_MSG_TXT").RowCount; i++)
							{
								if(func.GetTable("ET_MSG_TXT")[i].GetString("MSG_TYPE") == "E")
								{
									sARFMessage = func.GetTable("ET_MSG_TXT")[i].GetString("MSG_TXT");
									if(String.IsNullOrEmpty(ctx.GetDocumentData(doc.Workdoc).ERPError))
										ctx.GetDocumentData(doc.Workdoc).ERPError = sARFMessage;
									if(String.IsNullOrEmpty(doc.ExportError))
										doc.ExportError = sARFMessage;
									Log.Error(sARFMessage);
								}
							}
							if(String.IsNullOrEmpty(doc.ExportError))
							{
								doc.ExportError = "Unknown error occurred in Process Director - no workitem ID returned";
								if(String.IsNullOrEmpty(ctx.GetDocumentData(doc.Workdoc).ERPError))
									ctx.GetDocumentData(doc.Workdoc).ERPError = doc.ExportError;
							}
						}
					}
				}
				else
				{
					// Structured mode treats a non-empty E_DOCNO as the created work item.
					sARFMessage = func.GetString("E_DOCNO");
					if (!String.IsNullOrEmpty(sARFMessage))
					{
						doc.Workdoc.SetStorageFieldValue("tmpPDWorkItemID", sARFMessage);

						if (Settings.GetSetting("SAP", "LogSAPExport").GetBooleanValue())
						{
							Log.Info("Process director workflow item " + sARFMessage + " created");
						}

						// The scan stops at the first success message with ID M8, number 060 and
						// type S. A type E message seen before it sets the ERP error, but a later
						// success message clears it again.
						for (int idx = 0; idx < func.GetTable("E_TAB_MESSAGES").RowCount; idx++)
						{
							if (func.GetTable("E_TAB_MESSAGES")[idx].GetString("ID").Equals("M8") && func.GetTable("E_TAB_MESSAGES")[idx].GetString("NUMBER").Equals("060") && func.GetTable("E_TAB_MESSAGES")[idx].GetString("TYPE").Equals("S"))
							{
								ctx.GetDocumentData(doc.Workdoc).ERPError = String.Empty;
								sARFMessage = func.GetTable("E_TAB_MESSAGES")[idx].GetString("MESSAGE");
								// The posted document key is the third space-separated word of the
								// message followed by the current four-digit year. NON-PO
								// documents also get the company code in front, so word "X" and
								// company code "C" give "C" + "X" + year.
								sErrorMessage = sARFMessage.Split(' ')[2];
								sDocumentType = System.DateTime.Now.ToString("yyyy");
								if (doc.GetField("InvoiceType").Text.Equals("NON-PO"))
								{
									sErrorMessage = doc.GetField("CompanyCode").Text + sErrorMessage + sDocumentType;
								}
								else
								{
									sErrorMessage = sErrorMessage + sDocumentType;
								}

								doc.Workdoc.SetStorageFieldValue("ERPDOCNO", sErrorMessage);
								doc.DocKey = sErrorMessage;

								if (Settings.GetSetting("SAP", "LogSAPExport").GetBooleanValue())
								{
									Log.Info("SAP document created: " + sErrorMessage);
								}
								// The status is POSTEDMM or POSTEDFI when MM and FI are reported
								// separately, and POSTED otherwise.
								if (Settings.GetSetting("SAP", "BreakOutMMAndFIForReporting").GetBooleanValue())
								{
									if (doc.GetField("InvoiceType").Text.Equals("PO"))
									{
										doc.Workdoc.SetStorageFieldValue("tmpERPDocStatus", "POSTEDMM");
									}
									else
									{
										doc.Workdoc.SetStorageFieldValue("tmpERPDocStatus", "POSTEDFI");
									}
								}
								else
								{
									doc.Workdoc.SetStorageFieldValue("tmpERPDocStatus", "POSTED");
								}
								break;
							}
							else if (func.GetTable("E_TAB_MESSAGES")[idx].GetString("TYPE").Equals("E"))
							{
								sARFMessage = func.GetTable("E_TAB_MESSAGES")[idx].GetString("MESSAGE");
								if(String.IsNullOrEmpty(ctx.GetDocumentData(doc.Workdoc).ERPError))
									ctx.GetDocumentData(doc.Workdoc).ERPError = sARFMessage;
								if (Settings.GetSetting("SAP", "LogSAPExport").GetBooleanValue())
								{
									Log.Info("Could not create SAP document: " + sARFMessage);
								}
							}
						}
					}
					else
					{
						// Without a work item number, every "E" message is logged, and the first
						// one becomes the export error; without one, the logged error does.
						Log.Error("Error creating process director workitem");
						for (int idx = 0; idx < func.GetTable("E_TAB_MESSAGES").RowCount; idx++)
						{
							if (func.GetTable("E_TAB_MESSAGES")[idx].GetString("TYPE").Equals("E"))
							{
								sARFMessage = func.GetTable("E_TAB_MESSAGES")[idx].GetString("MESSAGE");
								if(String.IsNullOrEmpty(doc.ExportError))
									doc.ExportError = sARFMessage;
								if(String.IsNullOrEmpty(ctx.GetDocumentData(doc.Workdoc).ERPError))
									ctx.GetDocumentData(doc.Workdoc).ERPError = sARFMessage;
								if (Settings.GetSetting("SAP", "LogSAPExport").GetBooleanValue())
								{
									Log.Error(sARFMessage);
								}
							}
						}
						if(String.IsNullOrEmpty(doc.ExportError))
						{
							doc.ExportError = "Error creating process director workitem";
							if(String.IsNullOrEmpty(ctx.GetDocumentData(doc.Workdoc).ERPError))
								ctx.GetDocumentData(doc.Workdoc).ERPError = doc.ExportError;
						}
					}
				}
			}
			catch (SAPConfigurationParameterMissingException e)
			{
				// A missing SAP configuration parameter is reported as a connection error followed
				// by the exception message.
				doc.ExportError = GetErrorMessage(MessageNumbers.CONNECTION_ERROR) + ": " + e.Message;
				Log.Error(doc.ExportError);
				Log.Error(e.Message);
			}
			catch (RfcBaseException ex)
			{
				// The marker left set by the failing step picks the message: connection, function
				// lookup or invocation.
				switch(errorNumbers.ErrorNumber)
				{
				    case ErrorNumbers.SAPConnect:
					    doc.ExportError = GetErrorMessage(MessageNumbers.CONNECTION_ERROR);
					    Log.Error(doc.ExportError);
					    Log.Error(ex.ToString());
					    break;
				    case 3:
					    doc.ExportError = "Unable to access " + sFunctionName;
					    Log.Error(doc.ExportError);
					    Log.Error(ex.ToString());
					    break;
				    case 4:
					    doc.ExportError = ex.ToString() + ": " + sFunctionName;
					    Log.Error(doc.ExportError);
					    Log.Error(ex.ToString());
					    break;
				    // Any other RFC failure records its message and is rethrown to the caller.
				    default:
					    doc.ExportError = ex.Message;
					    Log.Error(ex.ToString());
					    throw;
							
				}
			}
		}

		/// <summary>
		/// Returns the PO number to send. NON-PO always gives an empty string. For the rules
		/// SETPOTOVALID and SETVENDORANDPOTOVALID, the trimmed PONumber field is used, or "INVALID"
		/// when it is blank. Every other case returns the field text untrimmed.
		/// </summary>
		private String GetPOForPDPIT(ExportDocument doc)
		{
			string PONumber = string.Empty;

			if(doc.GetField("InvoiceType").Text.Equals("NON-PO"))
			{
				PONumber = "";
			}
			else if (doc.InvalidReason != null && doc.InvalidReason.RuleID == "SETPOTOVALID" || doc.InvalidReason != null && doc.InvalidReason.RuleID == "SETVENDORANDPOTOVALID")
			{
				PONumber = doc.GetField("PONumber").Text.Trim();
				if (String.IsNullOrEmpty(PONumber))
				{
					PONumber = "INVALID";
				}
			}
			else
			{
				PONumber = doc.GetField("PONumber").Text;
			}

			return PONumber;
		}

		/// <summary>
		/// Appends one IT_DATA row for a single header field, on node I_STR_HEADER with no parent
		/// node, subnode 000000 and extent 001.
		/// </summary>
		private void AddPDGenericHeader(IRfcFunction sapFunc, string extField, string value)
		{
			IRfcTable table = sapFunc.GetTable("IT_DATA");
			table.Append();
			int rowIdx = table.RowCount - 1;
			IRfcStructure row = table[rowIdx];
			row.SetValue("NODE", "I_STR_HEADER");
			row.SetValue("EXTFIELD", extField);
			row.SetValue("EXTVALUE", value);
			row.SetValue("PARENTNODE", String.Empty);
			row.SetValue("SUBNODE", "000000");
			row.SetValue("PARENTSUBNODE", "000000");
			row.SetValue("EXTENT", "001");
		}

		/// <summary>
		/// Appends one IT_DATA row for a single field of a child table row, with I_STR_HEADER as
		/// its parent. All fields of the same table row share a SUBNODE, which is the row index
		/// padded with zeros to six characters, so row 3 gives 000003.
		/// </summary>
		private void AddPDGenericTable(IRfcFunction sapFunc, string node, int row, string extField, string value)
		{
			IRfcTable table = sapFunc.GetTable("IT_DATA");
			table.Append();
			int rowIdx = table.RowCount - 1;
			IRfcStructure line = table[rowIdx];
			line.SetValue("NODE", node);
			line.SetValue("EXTFIELD", extField);
			line.SetValue("EXTVALUE", value);
			line.SetValue("PARENTNODE", "I_STR_HEADER");
			line.SetValue("SUBNODE", StringUtils.Right("000000" + row.ToString(), 6));
			line.SetValue("PARENTSUBNODE", "000000");
			line.SetValue("EXTENT", "001");
		}

		/// <summary>
		/// Returns the file extension in uppercase without its dot, so "scan.tif" gives "TIF". A
		/// null or empty path gives an empty string.
		/// </summary>
		private string GetFileExtension(string inputFilePath)
		{
			string strExt = string.Empty;

			if (!string.IsNullOrEmpty(inputFilePath))
			{
				string fileName = Path.GetFileName(inputFilePath);
				strExt = fileName == null ? String.Empty : Path.GetExtension(fileName).Replace('.', ' ').Trim().ToUpper();
			}

			return strExt;
		}
	}
}
