/*
 * Writes each exported document as a UTF-8 JSON file when the CUS ExportJson setting is on. Export
 * picks a base file name, builds a DocumentData snapshot with Convert, serializes it through
 * DocumentSerializer and writes it into the target folder. Convert copies the header flags,
 * purchase orders, pairing result and tax data from the ExportDocument. It then adds the fields
 * that are not in a table, a fixed list of storage values and the rows of the LineItems table.
 */
using System.IO;
using System.Text;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Export;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Export.Json
{
    public class JsonExporter : DocumentExporter
    {
        public JsonExporter(ProjectContext ctx)
            : base(ctx, "%JSN")
        {
        }

        #region DocumentExporter Members

        public override bool Enabled
        {
            get
            {
                // Off unless the CUS section sets ExportJson to true.
                return Settings.GetBooleanSetting("CUS", "ExportJson", false);
            }
        }

        public override void Export(ExportDocument doc, string path)
        {
            // The path is concatenated directly with the file name below, so the value left by
            // CheckPath needs its trailing separator.
            CheckPath(doc, ref path);

            // The file name falls back in order: the URN storage value, then a URN taken from the
            // workdoc file name, then the whole workdoc file name; for example, a URN storage
            // value ABC123 gives ABC123.json.
            string fileName = GetStorageFieldValue("URN", doc);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = ExtractFromFileName("URN", doc.Workdoc.FileName);
            }
            if (string.IsNullOrEmpty(fileName)) {
                fileName = doc.Workdoc.FileName;
            }
            fileName += ".json";
            string newPath = path + fileName;
            // Serialization goes through DocumentSerializer so that the parent back-links inside
            // purchase-order lines are left out of the JSON.
            DocumentData data = Convert(doc);
            string text = DocumentSerializer.Serialize(data);

            //Write to file
            using (StreamWriter w = new StreamWriter(newPath, false, Encoding.UTF8))
            {
                // The writer is opened with append set to false, so an existing file of the same
                // name is overwritten.
                w.Write(text);
            }
        }

        #endregion

        /// <summary>
        /// Builds the serializable snapshot.
        /// </summary>
        public DocumentData Convert(ExportDocument doc)
        {
            // The header values and the pairing structures are assigned by reference, so the
            // snapshot shares those lists and objects with the ExportDocument instead of copying
            // them.
            DocumentData data = new DocumentData();
            data.ShortPay = doc.ShortPay;
            data.CalculateTax = doc.CalculateTax;
            data.PurchaseOrders = doc.PurchaseOrders;
            data.LinePairingResult = doc.LinePairingResult;
            data.TaxData = doc.TaxData;
            data.UnplannedDeliveryCost = doc.UnplannedDeliveryCost;
            
            //Add fields
            WriteFields(doc, data);
            //Add XValue
            WriteXValues(doc.Workdoc, data);
            //Add FieldTable/Line Items
            WriteLineData(doc.Workdoc, data);
            return data;
        }

        private void WriteFields(ExportDocument doc, DocumentData data)
        {
            data.Fields = new System.Collections.Generic.List<FieldData>();
            for(int i = 0; i < doc.Workdoc.FieldCount; i++)
            {
                IField field = doc.Workdoc.GetField(i);
                // Only fields outside a table are written here; the LineItems table is written
                // separately by WriteLineData.
                if (field.Table == null)
                {
                    bool isDefaulted;
                    // Export holds the value that GetFieldValue returns for export, while Text is
                    // the raw field text; a null in either becomes an empty string.
                    string exportText = GetFieldValue(field.Name, doc, out isDefaulted);
                    BoundingBox bb = null;
                    // A Left of -1 or less means no position and leaves Position null; otherwise
                    // the right and bottom edges are derived, for example Left 100 and Width 50
                    // give Right 150.
                    if (field.Left > -1)
                    {
                        bb = new BoundingBox()
                            {
                                Left = field.Left, 
                                Right = field.Left + field.Width, 
                                Top = field.Top,
                                Bottom = field.Top + field.Height,
                                PageIndex = field.PageIndex
                            };
                    }

                    data.Fields.Add(new FieldData() { 
                        Name = field.Name, 
                        Text = field.Text != null ? field.Text : string.Empty, 
                        Export = exportText != null ? exportText : string.Empty,
                        Position = bb
                    });
                }
            }            
        }

        private void WriteXValues(IWorkdoc doc, DocumentData data)
        {
            // The same storage names are copied for every document, so each key is present in
            // TextExtensions, holding an empty string when the stored value is null.
            string[] names = {
                                 "ArcDocID",
                                 "ClientID",
                                 "ERPDOCNO",
                                 "InternalVendorID",
                                 "LineItemsSource",
                                 "MIRA",
                                 "OriginalClass",
                                 "PIVendor",
                                 "POReleaseFlag",
                                 "ScanDate",
                                 "ThirdPartyFreight",
                                 "tmpDuplicatePO",
                                 "tmpERPDocStatus",
                                 "tmpLimits",
                                 "tmpPDWorkItemID",
                                 "tmpPOValue",
                                 "URN",
                                 "UtilityFlag"
            };
            data.TextExtensions = new System.Collections.Generic.Dictionary<string, string>();
            foreach (string name in names)
            {
                string val = doc.GetStorageFieldValue(name);
                data.TextExtensions[name] = val != null ? val : string.Empty;
            }
        }

        private void WriteLineData(IWorkdoc doc, DocumentData data)
        {
            // Requires the workdoc to have a LineItems field with a table. Each row becomes one
            // LineItemData read column by column, and its Position is left unset.
            ITable lineItems = doc.GetField("LineItems").Table;
            data.LineItems = new System.Collections.Generic.List<LineItemData>();
            for (int i = 0; i < lineItems.RowCount; i++)
            {
                var line = new LineItemData()
                {
                    Category = lineItems.GetCellText(LineItemColumnNames.Category, i),
                    Description = lineItems.GetCellText(LineItemColumnNames.Description, i),
                    Discount = lineItems.GetCellText(LineItemColumnNames.Discount, i),
                    Line = lineItems.GetCellText(LineItemColumnNames.Line, i),
                    MaterialNo = lineItems.GetCellText(LineItemColumnNames.MaterialNo, i),
                    PO = lineItems.GetCellText(LineItemColumnNames.PO, i),
                    PriceUnit = lineItems.GetCellText(LineItemColumnNames.PriceUnit, i),
                    Quantity = lineItems.GetCellText(LineItemColumnNames.Quantity, i),
                    Total = lineItems.GetCellText(LineItemColumnNames.Total, i),
                    UnitOfMeasurement = lineItems.GetCellText(LineItemColumnNames.UOM, i),
                    UnitPrice = lineItems.GetCellText(LineItemColumnNames.UnitPrice, i),
                    VATAmount = lineItems.GetCellText(LineItemColumnNames.VATAmount, i),
                    VATRate = lineItems.GetCellText(LineItemColumnNames.VATRate, i),
                };
                data.LineItems.Add(line);
            }
        }
    }
}
