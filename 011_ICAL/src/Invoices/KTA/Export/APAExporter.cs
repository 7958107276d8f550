/*
 * Sends an exported invoice to a TotalAgility process by starting a job whose input variables
 * carry the source document id, the comma-separated active field names, the verifier date format
 * and the invoice serialized as XML. The XML layout comes from the base exporter, steered by the
 * tag name overrides and four static field-to-element mappings built once in the static
 * constructor. Execute checks the SendToAPA setting and the document's export check, Export
 * chooses the process by id or by name, and CreateJob is the one place that calls the job service.
 */
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using ICAL.ComponentAccess;
using ICAL.Invoices.Data;
using ICAL.Invoices.Export;
using ICAL.Framework;
using Agility.Sdk.Model.Capture;
using Agility.Sdk.Model.Categories;
using Agility.Sdk.Model.Jobs;
using Agility.Sdk.Model.Processes;
using Agility.Sdk.Model.Server;
using Agility.Sdk.Model.Variables;
using TotalAgility.Sdk;
using System.Diagnostics;
using System.Linq;


namespace ICAL.Invoices.KTA.Export
{
    /// <summary>
    /// Amounts are formatted from field settings, while dates and text pass through unchanged, so
    /// the receiving process gets them as stored on the document.
    /// </summary>
    public class APAExporter : AbstractXMLExporter
    {
        #region Fields
        /// <summary>
        /// Shared by every instance; each maps a source field name (key) to the XML element name
        /// written for it (value).
        /// </summary>
        private static IDictionary<string, string> headerTagMapping;
        private static IDictionary<string, string> lineItemsTagMapping;
        private static IDictionary<string, string> taxInfoTagMapping;
        private static IDictionary<string, string> glAccountTagMapping;

        #endregion Fields

        #region Properties

        protected override string FileHeaderTag { get { return "Document"; } }

        protected override string InvoiceHeaderTag { get { return "InvHeader"; } }

        protected override string LineItemsHeaderTag { get { return "InvLines"; } }

        protected override string LineItemsTag { get { return "Line"; } }

        protected override string TaxHeaderTag { get { return "TaxLines"; } }

        protected override string TaxItemTag { get { return "TaxLine"; } }

        protected override string GLLinesHeaderTag { get { return "GLLines"; } }

        protected override string GLLineItemTag { get { return "GLLine"; } }

        protected override IDictionary<string, string> HeaderTagMapping { get { return headerTagMapping; } }

        protected override IDictionary<string, string> LineItemsTagMapping { get { return lineItemsTagMapping; } }

        protected override IDictionary<string, string> TaxInfoTagMapping { get { return taxInfoTagMapping; } }

        protected override IDictionary<string, string> GLAccountTagMapping { get { return glAccountTagMapping; } }
        #endregion Properties

        #region Constants

        /// <summary>
        /// Runs once before the first use of the type, so all four mappings are filled before any
        /// instance property returns them.
        /// </summary>
        static APAExporter()
        {
            InitializeTagMapping();
        }

        #endregion Constants

        #region Initialization

        private static void InitializeTagMapping()
        {
            //Populate HeaderTagMapping
            headerTagMapping = new Dictionary<string, string>();
            // The declared array size must equal the number of entries or the code does not
            // compile, so adding a tag means raising the size too.
            string[] headerTags = new string[64]{
                "AccountNumber",
                "AlternatePayee",
                "AmountMiscellaneous",
                "BankAccount",
                "BankAccountCode",
                "BIC",
                "BillToName",
                "BillToVATRegNo",
                "ClientID",
                "ClientName",
                "CompanyCode",
                "Currency",
                "Custom1",
                "Custom2",
                "Custom3",
                "Custom4",
                "Custom5",
                "DeliveryDate",
                "DeliveryNote",
                "Discount",
                "DocClass",
                "DocumentLink",
                "DocumentType",
                "DueDate",
                "EmployeeID",
                "EmployeeName",
                "ERPDocType",
                "ERPPOType",
                "ExchangeRate",
                "Freight",
                "HarmonisedSalesTax",
                "IBAN",
                "ICMS",
                "InternalVendorID",
                "InvalidReason",
                "InvalidReasonCode",
                "InvalidReasonRule",
                "InvoiceCodeCN",
                "InvoiceDate",
                "InvoiceNumber",
                "InvoiceType",
                "ISRRetention",
                "MexicanUUID",
                "PasswordCN",
                "PaymentMethod",
                "PaymentReference",
                "PermittedPayee",
                "POExtension",
                "PONumber",
                "PORNumber",
                "PORSubscriberNo",
                "POType",
                "ProvincialSalesTax",
                "ScanDate",
                "SiteID",
                "Tax",
                "URN",
                "VendorAccountGroup",
                "VendorID",
                "VendorName1",
                "VendorVATRegNo",
                "WithholdingTax",
                "WithholdingTaxCode",
                "YourRef"
            };

            foreach (string headerTag in headerTags)
            {
                // Identity mapping: the element carries the field's own name. Indexer assignment
                // means a repeated tag overwrites its entry instead of throwing.
                headerTagMapping[headerTag] = headerTag;
            }

            // These two are the only header fields renamed, and they are set after the identity
            // loop: AMOUNTTOTAL is written as Total and NETAMOUNT as SubTotal.
            headerTagMapping["AMOUNTTOTAL"] = "Total";
            headerTagMapping["NETAMOUNT"] = "SubTotal";

            //Populate LineItemsTagMapping
            lineItemsTagMapping = new Dictionary<string, string>();
            string[] lineItemTags = new string[32]{
                "BusinessUnit",
                "Category",
                "ChargeCode",
                "ChargeCodeID",
                "CompanyCode",
                "ConditionCount",
                "ConditionStepNo",
                "ConditionType",
                "Description",
                "ERPPOType",
                "FreightVendor",
                "GRDocItem",
                "GRDocNo",
                "GRDocYear",
                "LineType",
                "MaterialGroup",
                "MaterialNo",
                "Plant",
                "PO",
                "POLine",
                "PUOM",
                "Qty",
                "QtyPUOM",
                "SheetItem",
                "SheetNo",
                "SubDebIndicator",
                "TaxCode",
                "TaxJurCode",
                "Total",
                "UnitPrice",
                "UofM",
                "VATRate"
            };
            foreach (string lineItemTag in lineItemTags)
            {
                lineItemsTagMapping[lineItemTag] = lineItemTag;
            }

            // The one renamed line item field: INVOICEIMAGELINE is written as InvoiceLine.
            lineItemsTagMapping["INVOICEIMAGELINE"] = "InvoiceLine";

            //Populate TaxInfoTagMapping
            taxInfoTagMapping = new Dictionary<string, string>();
            // All tax fields keep their own names.
            string[] taxTags = new string[4]{
                "TaxableAmount",
                "TaxAmount",
                "TaxCode",
                "TaxRate"
            };

            foreach (string taxTag in taxTags)
            {
                taxInfoTagMapping[taxTag] = taxTag;
            }

            //Populate GLAccountTagMapping
            glAccountTagMapping = new Dictionary<string, string>();
            // All GL fields keep their own names. CompanyCode, TaxCode, TaxJurCode and Total also
            // occur in other mappings, but each dictionary is separate, so they don't clash.
            string[] glAccountTags = new string[15]{
                "Activity",
                "BusinessArea",
                "CompanyCode",
                "CostCenter",
                "GLAccount",
                "Indicator – DB_CR_IND",
                "InternalOrder",
                "Network",
                "ProfitCenter",
                "SalesOrder",
                "SalesOrderItem",
                "TaxCode",
                "TaxJurCode",
                "Total",
                "WBSElem"
            };

            foreach (string glAccountTag in glAccountTags)
            {
                glAccountTagMapping[glAccountTag] = glAccountTag;
            }
        }
        #endregion Initialization

        #region Constructor

        /// <summary>
        /// Passes "%APA" to the base exporter along with the context.
        /// </summary>
        public APAExporter(ProjectContext ctx)
            : base(ctx, "%APA")
        {
        }

        #endregion Constructor

        #region Public members

        public override bool Enabled
        {
            get { return Settings.GetBooleanSetting("EXP", "SendToAPA", false); }
        }

        public override bool RequiresMove
        {
            // Tied to Enabled: when SendToAPA is on, the export handler moves the document into a
            // new folder before this task runs.
            get { return Enabled; }
        }

        #endregion Public members

        #region Export

        /// <summary>
        /// With no field settings the format stays "F", which under the invariant culture gives two
        /// decimals and a '.' separator: 1234.5 becomes "1234.50" whatever the server locale is.
        /// </summary>
        public override string FormatAmountForExport(double amount, string fieldName = "AMOUNTTOTAL")
        {
            FieldSettings fs = GetFieldSettings(fieldName);
            string format = "F";
            if (fs == null)
            {
                Log.Warn("No field settings for " + fieldName + " - leaving amount value unmodified");
            }
            else
            {
                format = DocumentExporter.DetermineFormatExp(fs);
            }

            return amount.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Dates are passed on exactly as stored; no reformatting happens here.
        /// </summary>
        public override string FormatDateForExport(string date)
        {
            return date;
        }

        /// <summary>
        /// Text is passed on unchanged, whatever the field name.
        /// </summary>
        public override string FormatTextForExport(string text, string fieldName)
        {
            return text;
        }

        /// <summary>
        /// Accepts a string of at least 32 characters in which every character is a digit or an
        /// uppercase 'A' through 'F'. "Invoice Process" fails on the space and lowercase letters
        /// and is used as a name; lowercase hex also fails. There is no upper length limit, and a
        /// null id throws on Length.
        /// </summary>
        private static bool IsProcessID(string id)
        {
            if (id.Length < 32)
            {
                return false;
            }

            foreach (char c in id.ToCharArray())
            {
                if (!char.IsDigit(c))
                {
                    if (c < 0x41 || c > 0x46)
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }

        #endregion Export

        #region KTA specific

        /// <summary>
        /// Does nothing when the export is disabled or the document's check for this export type
        /// fails. An error recorded on the document after Export becomes an ExportException, which
        /// the handler then prefixes with this type's name.
        /// </summary>
        public override void Execute(ExportDocument doc, string path)
        {
            if (Enabled && doc.CheckExport(ExportType))
            {
                Export(doc, path);

                if (!string.IsNullOrEmpty(doc.ExportError))
                {
                    throw new ExportException(doc.ExportError);
                }
            }
        }
        public override void Export(ExportDocument doc, string path)
        {
            // The APAProcess setting may hold a process id or a process name; IsProcessID decides
            // which ProcessIdentity property is set, and only one of them is.
            string processName = Settings.GetStringSetting("EXP", "APAProcess", "B7D79C5760E14B63A4B61916C9EC5DF2");

            var processIdentity = new ProcessIdentity();
            if (IsProcessID(processName))
            {
                Log.Debug("Send document to AP Agility, process id = " + processName);
                processIdentity.Id = processName;
            }
            else
            {
                Log.Debug("Send document to AP Agility, process name = " + processName);
                processIdentity.Name = processName;
            }
           
            // ISFOLDER is always false because one document is sent per job. DOCUMENTDATA runs the
            // full XML generation while the initializer is built, so generation errors surface
            // before any job is created.
            JobInitialization jobInitialization = new JobInitialization
            {
                InputVariables = new InputVariableCollection
                {
                    new InputVariable {Id = "SOURCEID", Value = doc.Workdoc.Id},
                    new InputVariable {Id = "ISFOLDER", Value = false},
                    new InputVariable {Id = "ACTIVEFIELDS", Value = ResolveActiveFields()},
                    new InputVariable {Id = "DATEFORMAT", Value = Settings.GetStringSetting("DAT", "VerifierFormat", "MMDDYYYY")},
                    new InputVariable {Id = "DOCUMENTDATA", Value = BuildDocumentData(doc)}
                }
            };

            // The job is started in the document's own session rather than a new one.
            CreateJob(doc, processIdentity, jobInitialization);
        }

        /// <summary>
        /// Neccessary to override this to be able to write this to unit tests
        /// </summary>
        protected virtual void CreateJob(ExportDocument doc, ProcessIdentity processIdentity, JobInitialization jobInit)
        {
            var jobService = new JobService();
            // The 'as' cast gives null for a Workdoc that is not an ICAL.KTAAccess.Document, and
            // reading SessionId then throws a NullReferenceException.
            string sessionId = (doc.Workdoc as ICAL.KTAAccess.Document).SessionId;
            jobService.CreateJob(sessionId, processIdentity, jobInit);
        }

        /// <summary>
        /// Joins the names of active fields in lookup order, with no trailing comma: active
        /// InvoiceNumber and InvoiceDate give "InvoiceNumber,InvoiceDate". If no field is active,
        /// the result is an empty string.
        /// </summary>
        internal string ResolveActiveFields()
        {
            StringBuilder activeFields = new StringBuilder();
            foreach (FieldSettings fs in ctx.FieldSettingsLookup.GetAllFieldSettings())
            {
                if (fs.Active)
                {
                    if (activeFields.Length > 0)
                    {
                        activeFields.Append(",");
                    }
                    activeFields.Append(fs.FieldName);
                }
            }

            return activeFields.ToString();
        }

        /// <summary>
        /// Turns the XmlDocument from GenerateXMLObject into one string, which becomes the
        /// DOCUMENTDATA job variable.
        /// </summary>
        internal string BuildDocumentData(ExportDocument doc)
        {
            XmlDocument xmlDoc = GenerateXMLObject(doc);
            string xml;
            using (StringWriter sw = new StringWriter())
            {
                xmlDoc.Save(sw);
                xml = sw.ToString();
            }

            return xml;
        }

        #endregion
    }
}
