/*
 * Archives an invoice image in SAP and stores the archive document id SAP returns in the
 * document's "ArcDocID" storage field. Export takes the archive id from the file name or from
 * settings. It then either hands the work to a configured user exit, or builds the payload itself:
 * a PDF written under the export path, or a TIFF stream from the component utilities. The bytes
 * are hex-encoded into rows of the TAB_IMAGE table of the configured RFC function, and that
 * function is invoked. An error number set before each risky step lets the catch blocks pick the
 * text stored in doc.ExportError, so failures inside the transfer are recorded on the document
 * instead of thrown.
 */
using ICAL.Framework.Util;
using ICAL.Invoices.Export;
using SAP.Middleware.Connector;
using System;
using System.IO;
using System.Text;

namespace ICAL.Invoices.SAP
{
	public class SAPArchiver : DocumentExporter
	{
		/// <summary>
		/// Connection factory supplied by the caller; a connection is requested from it on each
		/// export.
		/// </summary>
		private readonly ICAL.Framework.SAP.SAPConnectionFactory sap;

		/// <summary>
		/// Marks which step is running: it is set before a step and reset after that step succeeds,
		/// so a catch block can read which step failed.
		/// </summary>
		private readonly ICAL.Invoices.Util.ErrorNumbers errorNumbers;

		

		public SAPArchiver(ProjectContext ctx, ICAL.Framework.SAP.SAPConnectionFactory sap) : base(ctx, "%ARC")
		{
			this.sap = sap;
			errorNumbers = new ICAL.Invoices.Util.ErrorNumbers();
		}

		public override bool Enabled
		{
			get
			{
				// Both ConnectToSAP and ArchiveViaSAP must be true; a missing setting counts as
				// false.
				return (!base.Settings.GetBooleanSetting("SAP", "ConnectToSAP", false) ? false : base.Settings.GetBooleanSetting("SAP", "ArchiveViaSAP", false));
			}
		}

		public override void Export(ICAL.Invoices.Export.ExportDocument doc, string path)
		{
			string archiveId;
			string archiveDocId = string.Empty;
			string imageFileName = string.Empty;
			string documentType = string.Empty;
			bool archiveAsPdf = false;
			ICAL.Framework.SAP.ISAPConnection sapConnection = null;
			IRfcFunction rfcFunction = null;
			// An archive id taken from the document's file name overrides the DestinationArchive
			// setting, which is only a fallback.
			archiveId = base.ExtractFromFileName("DestinationArchive", doc.Workdoc.FileName);
			if (string.IsNullOrEmpty(archiveId))
			{
				archiveId = base.Settings.GetStringSetting("SAP", "DestinationArchive", string.Empty);
			}
			if (!string.IsNullOrEmpty(archiveId))
			{
				if (base.Settings.GetBooleanSetting("SAP", "ActivateSAPArchivingUserExit", false))
				{
					// If no handler is registered, archiveDocId stays empty and an empty ArcDocID
					// is still stored.
					ctx.UserExits.SAPArchiving?.Invoke(doc.Workdoc, archiveId, ref archiveDocId);
					doc.Workdoc.SetStorageFieldValue("ArcDocID", archiveDocId);
				}
				else
				{
					imageFileName = doc.Workdoc.GetDocFileName(0);
					documentType = "FAX";
					if (base.Settings.GetBooleanSetting("SAP", "ArchiveAsPDF", false))
					{
						// The extension check ignores case, so a source that is already a PDF is
						// sent as-is from GetDocFileName(0). Otherwise "scan.tif" becomes path +
						// "scan.pdf"; no separator is added, so the path from CheckPath must end
						// with one.
						if (!Path.GetExtension(doc.Workdoc.GetDocFileName(0)).ToUpper().Equals(".PDF"))
						{
							imageFileName = Path.GetFileNameWithoutExtension(doc.Workdoc.GetDocFileName(0)) + ".pdf";
							base.CheckPath(doc, ref path);
							imageFileName = path + imageFileName;
							// With no ComponentUtils nothing is written, and the later open of the
							// PDF fails under error number 245.
							if (ctx.ComponentUtils != null)
							{
								ctx.ComponentUtils.WriteToPDF(doc.Workdoc, imageFileName);
							}
						}
						documentType = "PDF";
						archiveAsPdf = true;
					}
					else
					{
						archiveAsPdf = false;
					}
					try
					{
						// Each Set/Reset pair brackets one step (connect, function lookup, file or
						// TIFF open, invoke); the catch blocks below switch on the number left
						// set.
						this.errorNumbers.SetErrorNumber(ICAL.Invoices.Util.ErrorNumbers.SAPConnect);
						sapConnection = this.sap.GetSAPConnection();
						this.errorNumbers.ResetErrorNumber();
						this.errorNumbers.SetErrorNumber(43);
						rfcFunction = sapConnection.GetRFCFunction(base.Settings.GetStringSetting("SAP", "SAPArchivingFunction", string.Empty));
						this.errorNumbers.ResetErrorNumber();
						rfcFunction.SetValue("I_ARCHIV_ID", archiveId);
						rfcFunction.SetValue("I_DOCUMENT_TYPE", documentType);
						// The output id is cleared before the call, so an empty value afterwards
						// means SAP did not archive.
						rfcFunction.SetValue("E_ARC_DOC_ID", string.Empty);
						BinaryReader binaryReader;
						if (archiveAsPdf)
						{
							this.errorNumbers.SetErrorNumber(245);
							binaryReader = new BinaryReader(new FileStream(imageFileName, FileMode.Open, FileAccess.Read));
							this.errorNumbers.ResetErrorNumber();
						}
						else
						{
							this.errorNumbers.SetErrorNumber(250);
							binaryReader = new BinaryReader(ctx.ComponentUtils.GetTiff(doc.Workdoc));
							this.errorNumbers.ResetErrorNumber();
						}
						// I_LENGTH is the full byte length of the stream, not the number of table
						// rows.
						rfcFunction.SetValue("I_LENGTH", binaryReader.BaseStream.Length);
						int rowsSent = 0;
						byte[] bytes;
						// Reads 1024-byte chunks, and each becomes one row of 2048 hex characters.
						// The test runs after the row is appended, so a final empty row is always
						// added: 2500 bytes give rows of 1024, 1024 and 452 bytes plus one empty
						// row.
						do
						{
							bytes = binaryReader.ReadBytes(1024);
							StringBuilder stringBuilder = new StringBuilder(bytes.Length * 2);
							for (int i = 0; i < bytes.Length; i++)
							{
								// Two uppercase hex digits per byte, e.g. 10 gives "0A".
								stringBuilder.Append(StringUtils.Right(string.Concat("00", string.Format("{0:X2}", bytes[i])), 2));
							}
							IRfcTable table = rfcFunction.GetTable("TAB_IMAGE");
							table.Append();
							// Append adds the new row at the end, so its index is RowCount - 1.
							int rowCount = table.RowCount - 1;
							table[rowCount].SetValue("LINE", stringBuilder.ToString());
							rowsSent++;
						}
						while (bytes.Length != 0);
						binaryReader.Close();
						this.errorNumbers.SetErrorNumber(ICAL.Invoices.Util.ErrorNumbers.ERROR_SAP_RFC_FUNCTION_INVOCATION);
						rfcFunction.Invoke(sapConnection.SAPDestination);
						this.errorNumbers.ResetErrorNumber();
						archiveDocId = rfcFunction.GetValue("E_ARC_DOC_ID").ToString();
						// With no id, the MESSAGE from the E_RETURN structure explains the
						// failure, and "Unknown reason" is used when it is empty.
						if (string.IsNullOrEmpty(archiveDocId))
						{
							object value = rfcFunction.GetStructure("E_RETURN").GetValue("MESSAGE");
							string message = value.ToString();
							if (string.IsNullOrEmpty(message))
							{
								doc.ExportError = base.GetErrorMessage(252, null) + ": Unknown reason";
							}
							else
							{
								doc.ExportError = base.GetErrorMessage(252, null) + ": " + message;
							}
						}
						else
						{
							doc.Workdoc.SetStorageFieldValue("ArcDocID", archiveDocId);
							this.Log.Info("Successfully archived image to SAP: " + archiveDocId);
						}
					}
					catch (IOException ioException)
					{
						// A failed PDF open (245) maps to message 245, a failed TIFF read (250) to
						// message 253, and any other I/O error uses the exception's own message.
						switch (this.errorNumbers.ErrorNumber)
						{
							case 245:
							{
								doc.ExportError = base.GetErrorMessage(245, null);
								this.Log.Error(doc.ExportError);
								this.Log.Error(ioException.ToString());
								break;
							}
							case 250:
							{
								doc.ExportError = base.GetErrorMessage(253, null);
								this.Log.Error(doc.ExportError);
								this.Log.Error(ioException.ToString());
								break;
							}
							default:
							{
								doc.ExportError = ioException.Message;
								this.Log.Error(doc.ExportError);
								this.Log.Error(ioException.ToString());
								break;
							}
						}
					}
					catch (Exception exception)
					{
						// Connection and function-lookup failures get fixed messages. Invoke
						// failures get the exception text plus the configured function name, and
						// anything else gets message 254 with the exception message.
						switch (this.errorNumbers.ErrorNumber)
						{
							case ICAL.Invoices.Util.ErrorNumbers.SAPConnect:
							{
								doc.ExportError = base.GetErrorMessage(MessageNumbers.CONNECTION_ERROR, null);
								this.Log.Error(doc.ExportError);
								this.Log.Error(exception.ToString());
								break;
							}
							case 43:
							{
								doc.ExportError = base.GetErrorMessage(43, null);
								this.Log.Error(doc.ExportError);
								this.Log.Error(exception.ToString());
								break;
							}
							case ICAL.Invoices.Util.ErrorNumbers.ERROR_SAP_RFC_FUNCTION_INVOCATION:
							{
								doc.ExportError = string.Concat(exception.ToString(), ": ", base.Settings.GetStringSetting("SAP", "SAPArchivingFunction", null));
								this.Log.Error(doc.ExportError);
								this.Log.Error(exception.ToString());
								break;
							}
							default:
							{
								doc.ExportError = string.Concat(base.GetErrorMessage(254, null), ": ", exception.Message);
								this.Log.Error(doc.ExportError);
								this.Log.Error(exception.ToString());
								break;
							}
						}
					}
				}
			}
			else
			{
				// Neither the file name nor the settings gave an archive id, so nothing is sent to
				// SAP.
				doc.ExportError = base.GetErrorMessage(MessageNumbers.NO_ARCHIV_ID_FOUND, null);
				this.Log.Error(doc.ExportError);
			}
		}
	}
}
