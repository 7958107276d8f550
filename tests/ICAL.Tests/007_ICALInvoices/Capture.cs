/*
 * Capture derives from InvoicesSolution to run invoice extraction from a test. Load connects the
 * project on the first call only, then loads a document into Workdoc and hands it to the vendor
 * search. EvaluateFields runs pre-extract and then Evaluate for each name in Fields; Extract adds
 * the post-extract rules; Validate runs one field's registered validate handler, optionally after
 * setting its text. Db, Factory and Vendors are created with the instance and shared by every
 * later call, and Load must come before Evaluate or Validate, since both read Workdoc.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaptureEngine;
using ICAL.CascadeAccess;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Document;
using ICAL.Framework.Event.Field;
using ICAL.Invoices;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Engine.LineItems;
using ICAL.Invoices.Event.Document;
using ICAL.Invoices.Event.Document.Invoices;
using ICAL.Invoices.Event.Document.PostExtract;
using ICAL.Invoices.Event.Field.Generic;
using ICAL.Invoices.Event.Field.Invoices;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// The extraction as the capture engine's script drives it through the solution: before
    /// extraction, post-analysis and post-evaluate per field with the best candidate then made the
    /// field's value, as the engine's evaluation does, and the post-extract rules; then field
    /// validation through the handlers registered as the workflow host registers them. The
    /// document is extraction.json, for client 1 (profile 10) of ConfigDb; the vendor search
    /// knows ACME Trading (1001), its sender, and Other Corp (2002).
    /// </summary>
    public class Capture : InvoicesSolution
    {
        /// <summary>
        /// EvaluateFields evaluates the fields in exactly this order.
        /// </summary>
        public static readonly string[] Fields = { "InvoiceNumber", "InvoiceDateSoftTag", "InvoiceDate", "DueDate", "AmountTotal", "AmountSubtotal", "AmountTax", "Currency", "IBAN", "PONumber", "VendorVATRegNo" };

        public readonly ConfigDb Db = new ConfigDb();
        public readonly ComponentFactory Factory = new ComponentFactory();
        public readonly VendorSearch Vendors = new VendorSearch();
        public IWorkdoc Workdoc;
        public PostExtractRules Rules;

        public Capture()
        {
            // The profile's tax configuration and vendor table are prepared in ConfigDb before
            // Load passes Db.ConnectionString to Initialize.
            Db.Exec("UPDATE BRWTAXCONFIG SET PrimaryRates = '19,7' WHERE ProfileID = 10");
            Db.Exec("INSERT INTO BRWVND (ProfileID) VALUES (10)");
            // GetAddress(int) finds an entry only when a VendorASSA candidate's text equals its
            // ID, here 1001 or 2002.
            Vendors.Addresses.Add(new VendorAddress("1001") { Name = "ACME Trading", Address1 = "Hauptstrasse 12", Zip = "10115", City = "Berlin", Country = "DE", VATRegNo = "DE123456789", Currency = "EUR" });
            Vendors.Addresses.Add(new VendorAddress("2002") { Name = "Other Corp", Zip = "80331", City = "Muenchen", Country = "DE" });
        }

        /// <summary>
        /// Gives tests access to the protected ctx of the solution.
        /// </summary>
        public ProjectContext Context => ctx;

        public IWorkdoc Load(string file = "extraction.json")
        {
            // The ProjectConnected check makes Initialize run once per instance; later calls only
            // replace the document.
            if (!ProjectConnected)
            {
                Initialize(Factory, new Project { CscProject = Loader.LoadProject(Path.Combine("007_ICALInvoices", "project.json")) }, Db.ConnectionString);
                // Set after Initialize, which sets up ctx.
                ctx.VendorAddressFieldFactory = Vendors;
            }
            Workdoc = Factory.GetWorkdoc(Loader.LoadDocument(Path.Combine("007_ICALInvoices", file)));
            // VendorSearch reads its candidates from the current Workdoc, so it must be updated on
            // each load.
            Vendors.Workdoc = Workdoc;
            return Workdoc;
        }

        /// <summary>
        /// Runs the script's steps on the document up to the post-extract rules: before extraction,
        /// then each field's evaluation.
        /// </summary>
        public IWorkdoc EvaluateFields(string file = "extraction.json")
        {
            Load(file);
            Document_PreExtract(Workdoc);
            foreach (string name in Fields)
            {
                Evaluate(name);
            }
            return Workdoc;
        }

        /// <summary>
        /// Runs the script's steps on the document, up to and including the post-extract rules.
        /// </summary>
        public IWorkdoc Extract(string file = "extraction.json")
        {
            EvaluateFields(file);
            Document_PostExtract(Workdoc);
            return Workdoc;
        }

        public ICandidateList Evaluate(string name)
        {
            // The name is registered as internal, external and locator name at once, so the
            // candidate list of that name reaches the handlers registered under the field name.
            FieldNameMapping.Register(name, name, name);
            ICandidateList list = Workdoc.GetCandidateList(name);
            Field_PostAnalysis(list, Workdoc);
            Field_PostEvaluate(list, Workdoc);
            // Sorting by weight first makes list[0] the best candidate, the one copied into the
            // field below.
            list.SortByWeight();
            // When the list is empty or the document has no such field, the field is left
            // untouched, but the list is still returned.
            if (list.Count > 0 && Workdoc.FieldExists(name))
            {
                IField field = Workdoc.GetField(name);
                for (int i = 0; i < list.Count; i++)
                {
                    // Each candidate is copied word by word into the field's candidates, keeping
                    // its weight, as the engine's evaluation leaves them.
                    int added = field.Candidates.Add(Enumerable.Range(0, list[i].WordCount).Select(list[i].GetWord).ToList());
                    field.Candidates[added].Weight = list[i].Weight;
                }
                ctx.ComponentUtils.CopyToField(Workdoc, field, list[0]);
            }
            return list;
        }

        /// <summary>
        /// Pre-validation and validation of one field; the field's error text is returned, null
        /// when it is valid.
        /// </summary>
        public string Validate(string name, string text)
        {
            IField field = Workdoc.GetField(name);
            // A null text keeps the field's current text, so an extracted value can be validated
            // as it stands.
            if (text != null)
            {
                field.Text = text;
            }
            // valid starts as true, and PreValidate or Validate may set it to false, in which case
            // the field's ErrorDescription is returned.
            bool valid = true;
            IFieldValidateEventHandler handler = ctx.FieldValidateHandlers.Get(name);
            handler.PreValidate(Workdoc, field, ref valid);
            handler.Validate(Workdoc, field, ref valid);
            return valid ? null : field.ErrorDescription;
        }

        protected override void RegisterEventHandlers()
        {
            RegisterDocumentPreExtractEventHandler(new Invoices_Document_PreExtract(ctx));
            // The rules handler is kept in Rules, so tests can read its VendorAddress after
            // extraction.
            RegisterDocumentPostExtractEventHandler(Rules = new PostExtractRules(ctx));
            RegisterFieldPostAnalysisEventHandler("InvoiceNumber", new InvoiceNumberPostAnalysis(ctx));
            RegisterFieldPostAnalysisEventHandler("InvoiceDateSoftTag", new InvoiceDateSoftTagPostAnalysis(ctx));
            RegisterFieldPostAnalysisEventHandler("VendorVATRegNo", new VendorVATRegNoPostAnalysis(ctx));
            RegisterFieldPostAnalysisEventHandler("IBAN", new IBANPostAnalyisis(ctx));
            RegisterFieldPostEvaluateEventHandler("InvoiceNumber", new InvoiceNumberPostEvaluate(ctx));
            RegisterFieldPostEvaluateEventHandler("InvoiceDate", new InvoiceDatePostEvaluate(ctx));
            RegisterFieldPostEvaluateEventHandler("DueDate", new DueDatePostEvaluate(ctx));
            RegisterFieldPostEvaluateEventHandler("AmountTotal", new AmountTotalPostEvaluate(ctx));
            RegisterFieldPostEvaluateEventHandler("AmountSubtotal", new AmountSubTotalPostEvaluate(ctx));
            RegisterFieldPostEvaluateEventHandler("AmountTax", new AmountTaxPostEvaluate(ctx));
            RegisterFieldPostEvaluateEventHandler("IBAN", new IBANPostEvaluate(ctx));
            RegisterFieldPostEvaluateEventHandler("PONumber", new PONumberPostEvaluate(ctx));

            // Validators are registered in ctx.FieldValidateHandlers, where Validate looks them up
            // by field name.
            var validators = ctx.FieldValidateHandlers;
            validators.Register("AmountTotal", new AmountTotalValidate(ctx));
            validators.Register("Currency", new CurrencyValidate(ctx));
            validators.Register("DocumentType", new DocumentTypeValidate(ctx));
            validators.Register("IBAN", new IBANValidate(ctx));
            validators.Register("InvoiceDate", new InvoiceDateValidate(ctx));
            validators.Register("InvoiceNumber", new InvoiceNumberValidate(ctx));
            validators.Register("PONumber", new PONumberValidate(ctx));
            validators.Register("POType", new POTypeValidate(ctx));
            validators.Register("PST", new PSTValidate(ctx));
            validators.Register("YourRef", new YourRefValidate(ctx));
        }

        /// <summary>
        /// The post-extract rules of 007 in the order the capture solution runs them.
        /// </summary>
        public class PostExtractRules : DocumentEventHandler, IDocumentPostExtractEventHandler
        {
            public readonly List<DocumentPostExtractRule> Rules;
            public VendorAddress VendorAddress;

            public PostExtractRules(ProjectContext ctx) : base(ctx)
            {
                // PostExtract runs the rules in the order of this list.
                Rules = new List<DocumentPostExtractRule>
                {
                    new BillToBasedVendorExtraction(ctx), new SearchFieldCandidateCheck(ctx, false), new CreditNoteCheck(ctx),
                    new CurrencyResolver(ctx), new CountryFieldChecks(ctx), new AmountChecks(ctx),
                    new LineItemsChecks(ctx, new LineItemsExtractor(ctx)), new InvoiceNumberAndDateChecks(ctx)
                };
            }

            public void PostExtract(IWorkdoc workdoc)
            {
                var doc = new PostExtractDocument(ctx, workdoc);
                // VendorAddress is cleared for each document, then passed by ref through the
                // rules, so a value one rule sets reaches the rules after it and stays readable
                // after PostExtract.
                VendorAddress = null;
                foreach (DocumentPostExtractRule rule in Rules)
                {
                    rule.Execute(doc, ref VendorAddress);
                }
            }
        }

        /// <summary>
        /// The vendor search the host hands in: the candidates of the VendorASSA locator, whose
        /// texts are the vendors' IDs; it remembers the text it was asked to search.
        /// </summary>
        public class VendorSearch : IAddressSearchFieldFactory, IAddressSearchField
        {
            public readonly List<VendorAddress> Addresses = new List<VendorAddress>();
            public IWorkdoc Workdoc;
            public string SearchText;

            /// <summary>
            /// The same object serves as both the factory and the search field, whatever the
            /// document.
            /// </summary>
            public IAddressSearchField GetAddressSearchField(IWorkdoc doc) => this;
            public double MinThreshold => 0.3;
            public string ClientFilter { get; set; }
            public ICandidateList Candidates => Workdoc.GetCandidateList("VendorASSA");
            public int Count => Candidates.Count;
            /// <summary>
            /// Search only records the text and returns 0; the addresses come from the VendorASSA
            /// candidates, not from this text.
            /// </summary>
            public int Search(string searchText) { SearchText = searchText; return 0; }
            public VendorAddress GetAddress(int index) => GetAddress(Candidates[index].Text);
            /// <summary>
            /// An ID with no matching entry gives null, from FirstOrDefault.
            /// </summary>
            public VendorAddress GetAddress(string id) => Addresses.FirstOrDefault(a => a.ID == id);
            /// <summary>
            /// Setting an address has no effect here.
            /// </summary>
            public void SetAddress(VendorAddress address, string displayFieldName = null) { }
        }
    }
}
