/*
 * Keeps an export document's pairing state in workdoc storage fields as JSON so that a later load
 * can rebuild it. The constructor loads the purchase orders, pairing result, tax data and header
 * flags, but only when a header storage field exists. SaveLinePairingData writes them back, always
 * writing the header and writing the others only when set. POConstractResolver leaves out
 * back-references while writing, and the loader restores them after reading.
 */
using System.Collections.Generic;
using ICAL.Invoices.Data;
using ICAL.Invoices.Export;
using ICAL.Invoices.LinePairing;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ICAL.Invoices.KTA.Export
{
    /// <summary>
    /// Wrapper of document with XValue KTA structures inside
    /// </summary>
    /// <remarks>This implementation of the base ExportDocument stores line pairing data to 
    /// the KTA document while it remains loaded in the KTA Server's DocumentCache. This
    /// allows the document object to be re-used during Capture Review session without
    /// loading and re-parsing all of the export data.</remarks>
    public class KTAExportDocument : ExportDocument
    {
        /// <summary>
        /// Storage field names for the JSON values; renaming one stops any value already stored
        /// under the old name from being found.
        /// </summary>
        private const string StorageFieldNamePO = "PurchaseOrder";
        private const string StorageFieldNamePOs = "PurchaseOrders";
        private const string StorageFieldNameLinePairingResult = "LinePairingResult";
        private const string StorageFieldNameTaxData = "TaxData";
        private const string StorageFieldNameHeader = "ExpHeader";

        public KTAExportDocument(ProjectContext ctx, ICAL.ComponentAccess.IWorkdoc doc)
            : base(ctx, doc)
        {
            //Load line pairing data, if available, from the 
            //XValue storage fields in the workdoc:
            if (doc.GetStorageFieldValue(StorageFieldNameHeader) != null)
            {
                // The header is the test for saved data because SaveLinePairingData always writes
                // it, while the other fields are written only when non-null.
                LoadLinePairingData();
            }
        }

        /// <summary>
        /// Loads line item data from the XValue storage fields in the workdoc
        /// </summary>
        private void LoadLinePairingData()
        {
            string strPO = Workdoc.GetStorageFieldValue(StorageFieldNamePO);
            if (strPO != null)
            {
                // PurchaseOrder is read from its own field, which SaveLinePairingData never
                // writes.
                this.PO = JsonConvert.DeserializeObject<PurchaseOrder>(strPO);
            }
            string strPOS = Workdoc.GetStorageFieldValue(StorageFieldNamePOs);
            if (strPOS != null)
            {
                this.PurchaseOrders = JsonConvert.DeserializeObject<List<PurchaseOrder>>(strPOS);
            }
            string strLPR = Workdoc.GetStorageFieldValue(StorageFieldNameLinePairingResult);
            if (strLPR != null)
            {
                this.LinePairingResult = JsonConvert.DeserializeObject<LinePairingResult>(strLPR);
            }
            string strTD = Workdoc.GetStorageFieldValue(StorageFieldNameTaxData);
            if (strTD != null)
            {
                this.TaxData = JsonConvert.DeserializeObject<List<TaxData>>(strTD);
            }
            string strHeader = Workdoc.GetStorageFieldValue(StorageFieldNameHeader);
            if (strHeader != null)
            {
                // The header JSON is read into a temporary ExportDocumentHeaderData, which copies
                // ShortPay, UnplannedDeliveryCost and CalculateTax onto this document.
                JsonConvert.DeserializeObject<ExportDocumentHeaderData>(strHeader).AssignTo(this);
            }
            // Parent links are not stored, so they are rebuilt after reading: each GRLine gets its
            // POLine and each ServiceLine its GRLine, with null collections skipped at every
            // level. The single PO is not walked.
            if (this.PurchaseOrders != null)
            {
                foreach (PurchaseOrder po in this.PurchaseOrders)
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
        }

        /// <summary>
        /// Saves line pairing result to the XValue document and marks it as modified
        /// </summary>
        /// <remarks>Calling method must call SubmitChanges on the KTA document itself</remarks>
        public void SaveLinePairingData()
        {
            // A null value is skipped instead of cleared, so whatever was stored earlier under
            // that name stays in place.
            if (this.PurchaseOrders != null)
            {
                // Purchase orders use POConstractResolver so that the child-to-parent links, which
                // form cycles with the child collections, stay out of the JSON.
                var result = JsonConvert.SerializeObject(this.PurchaseOrders, Formatting.None, new JsonSerializerSettings { ContractResolver = new POConstractResolver() });
                this.Workdoc.SetStorageFieldValue(StorageFieldNamePOs, result);
            }
            if (LinePairingResult != null)
            {
                var result = JsonConvert.SerializeObject(this.LinePairingResult, Formatting.None);
                this.Workdoc.SetStorageFieldValue(StorageFieldNameLinePairingResult, result);
            }
            if (this.TaxData != null)
            {
                var result = JsonConvert.SerializeObject(this.TaxData, Formatting.None);
                this.Workdoc.SetStorageFieldValue(StorageFieldNameTaxData, result);
            }
            // The header is written on every call, even when all other values are null, and that
            // is what lets the constructor detect saved data.
            var header = JsonConvert.SerializeObject(new ExportDocumentHeaderData(this), Formatting.None);
            this.Workdoc.SetStorageFieldValue(StorageFieldNameHeader, header);
        }        
    }

    /// <summary>
    /// A contract resolver shared with the JSON export; it hides the Parent and ParentPOLine
    /// properties declared on POLine, ServiceLine and GRLine so they are never serialized.
    /// </summary>
    class POConstractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            if (prop.DeclaringType == typeof(POLine) || prop.DeclaringType == typeof(ServiceLine) || prop.DeclaringType == typeof(GRLine))
            {
                if (prop.PropertyName == "ParentPOLine" || prop.PropertyName == "Parent")
                {
                    // Returning false makes Newtonsoft.Json skip the property while writing;
                    // reading is unaffected.
                    prop.ShouldSerialize = a => false;
                }
            }

            return prop;
        }
    }

    /// <summary>
    /// A plain JSON carrier for the three header values; the public parameterless constructor lets
    /// Newtonsoft.Json create it while reading, and AssignTo copies the values back onto a
    /// document.
    /// </summary>
    public class ExportDocumentHeaderData
    {
        public bool ShortPay { get; set; }
        public double UnplannedDeliveryCost { get; set; }
        public bool CalculateTax { get; set; }

        public ExportDocumentHeaderData()
        {
        }

        internal ExportDocumentHeaderData(ExportDocument doc)
        {
            this.ShortPay = doc.ShortPay;
            this.UnplannedDeliveryCost = doc.UnplannedDeliveryCost;
            this.CalculateTax = doc.CalculateTax;
        }

        internal void AssignTo(ExportDocument doc)
        {
            doc.ShortPay = this.ShortPay;
            doc.UnplannedDeliveryCost = this.UnplannedDeliveryCost;
            doc.CalculateTax = this.CalculateTax;
        }
    }
}
