/*
 * Defines the JSON shape of an exported document and converts it to and from text with
 * Newtonsoft.Json. DocumentData holds the header flags, plain fields with their positions, line
 * items, storage values, and the purchase-order and pairing structures; FieldData and LineItemData
 * are its row types. DocumentSerializer writes compact JSON without back-references and rebuilds
 * those references when reading.
 */
using ICAL.ComponentAccess;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace ICAL.Invoices.KTA.Export.Json
{
    /// <summary>
    /// Every property is public with a getter and setter, so Newtonsoft.Json can both write and
    /// read it by name.
    /// </summary>
    public class DocumentData
    {
        public bool ShortPay { get; set; }
        public double UnplannedDeliveryCost { get; set; }
        public bool CalculateTax { get; set; }
        public List<FieldData> Fields { get; set; }
        public List<LineItemData> LineItems { get; set; }
        public Dictionary<string, string> TextExtensions { get; set; }
        public List<PurchaseOrder> PurchaseOrders { get; set; }
        public List<TaxData> TaxData { get; set; }
        public LinePairingResult LinePairingResult { get; set; }        
    }

    public class FieldData
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public string Export { get; set; }
        public BoundingBox Position { get; set; }
    }

    public class LineItemData
    {
        public string PO { get; set; }
        public string Line { get; set; }
        public string MaterialNo { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public string UnitOfMeasurement { get; set; }
        public string UnitPrice { get; set; }
        public string PriceUnit { get; set; }
        public string Discount { get; set; }
        public string Total { get; set; }
        public string Category { get; set; }
        public string VATRate { get; set; }
        public string VATAmount { get; set; }
        public BoundingBox Position { get; set; }
    }

    public static class DocumentSerializer
    {
        public static string Serialize(DocumentData doc)
        {
            // POConstractResolver drops the Parent and ParentPOLine properties of POLine, GRLine
            // and ServiceLine, so each purchase order is written as a plain tree.
            return JsonConvert.SerializeObject(doc, Formatting.None, new JsonSerializerSettings { ContractResolver = new POConstractResolver() });
        }

        public static DocumentData Deserialize(string json)
        {
            DocumentData doc = JsonConvert.DeserializeObject<DocumentData>(json);
            // Parent links were not written, so they are restored here: each GRLine is pointed at
            // its POLine and each ServiceLine at its GRLine, and a null collection at any level is
            // skipped.
            if (doc.PurchaseOrders != null)
            {
                foreach (PurchaseOrder po in doc.PurchaseOrders)
                {
                    if (po.POLines != null)
                    {
                        foreach (POLine poLine in po.POLines)
                        {
                            if (poLine.GRLines != null)
                            {
                                foreach (GRLine grLine in poLine.GRLines)
                                {
                                    grLine.Parent = poLine;
                                    if (grLine.ServiceLines != null)
                                    {
                                        foreach (ServiceLine serviceLine in grLine.ServiceLines)
                                        {
                                            serviceLine.Parent = grLine;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return doc;
        }
    }
}
