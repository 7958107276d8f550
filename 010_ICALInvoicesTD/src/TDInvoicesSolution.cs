/*
 * Configures and runs invoice extraction for a Cascade project. The static constructor sets
 * process-wide settings and line-item column names before any instance exists. Initialize then
 * wires in password decryption, base initialization, field accessor and address locator factories,
 * and database locator regions. RegisterEventHandlers attaches document and per-field handlers,
 * which all share the context ctx. Logging can go to an exclusive file or to a database connection
 * string. IsMMDDVendor checks whether the vendor's country is in the DAT MMDDCountries list.
 */
using ICAL.Invoices.Component;
using ICAL.Invoices.Event.Field.Generic;
using ICAL.Invoices.Event.Field.Invoices;
using ICAL.Invoices.TD.Component;
using ICAL.Framework.Event.Document;
using ICAL.Invoices.TD.Event.Document;
using ICAL.Invoices.TD.Event.Field;
using ICAL.Invoices.TD.Util;
using ICAL.Invoices.Util.FieldAccess;
using System;
using ICAL.CascadeAccess.Exceptions;
using ICAL.CascadeAccess;
using ICAL.ComponentAccess;
using ICAL.Invoices.Data;
using ICAL.Framework.Logger;
using ICAL.Framework.Log4net;
using ICAL.Invoices.Util;
using ICAL.Framework.Util;
using ICAL.Invoices.Util.AmountAccess;
using ICAL.CascadeAccess.Data;
using Kofax.Cascade.Project;

namespace ICAL.Invoices.TD
{
    public class TDInvoicesSolution : InvoicesSolution
    {
        /// <summary>
        /// Reads ctx.Log on every access, so a logger swapped in by ConfigureLogging is seen here
        /// at once.
        /// </summary>
        public ILogger Log
        {
            get
            {
                return ctx.Log;
            }
        }

        /// <summary>
        /// A static constructor runs once, before the first instance is created or any static
        /// member is used, so these global values are in place before Initialize runs or any
        /// document is processed.
        /// </summary>
        static TDInvoicesSolution()
        {
            ProjectContext.UseSAPAssemblyType = SAPAssemblyType.Net40;
            ProjectContext.DeactivateFieldSettingsByConstraints = false;
            DocumentClassNames.InvoicesCN = "InvoicesCN";
            // Document file names are read from the X value stored under the key "Filename".
            Document.ReadFileNameFromXValue = "Filename";

            // Column names are static, so they are set once here rather than for each instance.
            UpdateColumnNames();
        }

        public void Initialize(IProject project, string configConnectionString, string configPassword, bool isVerifier = false)
        {
            var componentFactory = new CascadeAccess.ComponentFactory();
            // Both flags are set before base.Initialize, so the base setup runs with them already
            // switched on.
            Settings.ReadClientIDFromStorageField = true;
            Settings.ReloadBasicSettingsPeriodically = true;
            //Initializing the decrypter with Cedar crypter RSA keys
            ctx.ReplacePasswordDecrypter(new CedarCryptPasswordDecrypter("PRIVATE_RSA_KEY_PLACEHOLDER", "PUBLIC_RSA_KEY_PLACEHOLDER"));


            // Make sure that the two initializations are executed in the correct order
            // Changing the order in this file may break the applications


            base.Initialize(componentFactory, project, configConnectionString, configPassword);


            // The optional isVerifier parameter defaults to false, and the flag is stored only
            // after base initialization.
            IsVerifier = isVerifier;

            ctx.UsePersistentDocumentData = true;
            // These factories are assigned after base.Initialize and read ctx.Log, ctx.Settings
            // and ctx.FieldNameMapping when they are constructed.
            ctx.FieldAccessorFactory = new CandidateListAccessorFactory();
            ctx.AmountAccesorFactory = new AmountCandidateListAccessorFactory();
            // The vendor locator gets the vendor address cache and the user exits with the flag
            // false; the employee locator below gets true and no cache or user exits.
            ctx.VendorAddressFieldFactory = new AssaAddressLocatorFactory(ctx.Log, ctx.Settings, ctx.FieldNameMapping, project, false,
                ctx.VendorAddressCache, ctx.UserExits);
            ctx.EmployeeAddressFieldFactory = new AssaAddressLocatorFactory(ctx.Log, ctx.Settings, ctx.FieldNameMapping, project, true, null, null);
            profilingLogger = ctx.Log; //So that VS Addin can log


            // Each call casts project to CascadeAccess.Project, so an IProject of another type
            // throws InvalidCastException here. The three DB locators of the Invoices class are
            // each calibrated from their matching ASA settings row.
            SetDatabaseRegions((CascadeAccess.Project)project, "Invoices", "DB_Vendor");
            SetDatabaseRegions((CascadeAccess.Project)project, "Invoices", "DB_Employee");
            SetDatabaseRegions((CascadeAccess.Project)project, "Invoices", "DB_CompanyCode");
        }

        /// <summary>
        /// Calibrates an Lookup table locators
        /// </summary>
        /// <param name="project">Cascade project object</param>
        /// <param name="className">Class name of an Lookup table</param>
        /// <param name="locatorName">Lookup locator name</param>
        private void SetDatabaseRegions(CascadeAccess.Project project, string className, string locatorName)
        {
            // The locator name is looked up as the FIELDNAME column of the ASA settings. The
            // locator definition is then taken from the unwrapped project class, and its regions
            // are updated from those settings.
            var aseSettings = GetAseSettings(locatorName, className);
            CscLocatorDef locatorDef =
                project.unwrap<CscProject>()[className].Locators[locatorName];

            project.UpdateDatabaseLocatorRegions(locatorDef, aseSettings);
        }

        /// <summary>
        /// Scans the numbered ASA settings rows, keys "1" up to the row count, for one whose
        /// FIELDNAME and CLASS equal the arguments. It copies that row's first-page flag and two
        /// page zones into a new AseSettings. When several rows match, the last one wins; when none
        /// matches, the object comes back with no values read from settings. Example: if row "2"
        /// has FIELDNAME DB_Vendor and CLASS Invoices, zone A's top is read from PAGEZONEATOP under
        /// key "2".
        /// </summary>
        public AseSettings GetAseSettings(string fieldName, string className)
        {
            var aseSettings = new AseSettings();
            var classes = Settings.GetDictionarySetting("ASA", "Class");
            for (int i = 1; i <= classes.Count; i++)
            {
                string key = i.ToString();
                var db_fieldName = Settings.GetDictionarySetting("ASA", "FIELDNAME")[key].GetStringValue();
                var db_class = Settings.GetDictionarySetting("ASA", "CLASS")[key].GetStringValue();
                if (db_fieldName== fieldName && db_class == className)
                {
                    aseSettings.FirstPageOnly = Settings.GetDictionarySetting("ASA", "FIRSTPAGEONLY")[key].GetBooleanValue();
                    // Two passes fill zone A (j = 0) and zone B (j = 1). The zone is attached
                    // first, and its four coordinates are then read under the prefix PAGEZONEA or
                    // PAGEZONEB.
                    for (int j = 0; j < 2; j++)
                    {
                        var zone = new PageZone();
                        string zonePostFix;
                        if (j == 0)
                        {
                            aseSettings.PageZoneA = zone;
                            zonePostFix = "PAGEZONEA";
                        }
                        else
                        {
                            aseSettings.PageZoneB = zone;
                            zonePostFix = "PAGEZONEB";
                        }
                        zone.Top = Settings.GetDictionarySetting("ASA", zonePostFix + "TOP")[key].GetIntValue();
                        zone.Left = Settings.GetDictionarySetting("ASA", zonePostFix + "LEFT")[key].GetIntValue();
                        zone.Width = Settings.GetDictionarySetting("ASA", zonePostFix + "WIDTH")[key].GetIntValue();
                        zone.Height = Settings.GetDictionarySetting("ASA", zonePostFix + "HEIGHT")[key].GetIntValue();
                    }
                }
            }
            return aseSettings;
        }

        /// <summary>
        /// Each handler is built with the shared ctx and bound by field name to either the
        /// post-evaluate or the post-analysis event. Several fields, such as Custom1 and
        /// MexicanUUID, get one handler for each event.
        /// </summary>
        protected override void RegisterEventHandlers()
        {
            RegisterDocumentPreExtractEventHandler(new DocumentPreExtractHandler(ctx));

            RegisterDocumentPostExtractEventHandler(new DocumentPostExtractHandler(ctx));

            RegisterFieldPostEvaluateEventHandler("AccountNumber", new AccountNumberPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("AmountDiscount", new AmountDiscountPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("AmountFreightPrepaidAndAdded", new AmountFreightPrepaidPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("AmountMisc", new AmountMiscPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("AmountSubtotal", new AmountSubTotalPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("AmountTax", new AmountTaxPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("AmountTotal", new AmountTotalPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("AmountWithholdingTax", new AmountWithholdingTaxPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("Custom1", new Custom1PostEvaluate(ctx));

            RegisterFieldPostAnalysisEventHandler("Custom1", new Custom1PostAnalysis(ctx));

            RegisterFieldPostEvaluateEventHandler("Custom2", new Custom2PostEvaluate(ctx));

            RegisterFieldPostAnalysisEventHandler("Custom2", new Custom2PostAnalysis(ctx));

            RegisterFieldPostEvaluateEventHandler("Custom3", new Custom3PostEvaluate(ctx));

            RegisterFieldPostAnalysisEventHandler("Custom3", new Custom3PostAnalysis(ctx));

            RegisterFieldPostEvaluateEventHandler("Custom4", new Custom4PostEvaluate(ctx));

            RegisterFieldPostAnalysisEventHandler("Custom4", new Custom4PostAnalysis(ctx));

            RegisterFieldPostAnalysisEventHandler("Custom5", new Custom5PostAnalysis(ctx));

            RegisterFieldPostEvaluateEventHandler("Custom5", new Custom5PostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("DeliveryDate", new DeliveryDatePostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("DeliveryNote", new DeliveryNotePostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("DueDate", new DueDatePostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("HST", new HSTPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("IBAN", new IBANPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("ICMS", new ICMSPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("InvoiceDate", new InvoiceDatePostEvaluate(ctx));

            RegisterFieldPostAnalysisEventHandler("InvoiceDateSoftTag", new InvoiceDateSoftTagPostAnalysis(ctx));

            RegisterFieldPostEvaluateEventHandler("InvoiceNumber", new InvoiceNumberPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("ISRRetention", new ISRRetentionPostEvaluate(ctx));

            RegisterFieldPostAnalysisEventHandler("MexicanUUID", new MexicanUUIDPostAnalysis(ctx));

            RegisterFieldPostEvaluateEventHandler("MexicanUUID", new MexicanUUIDPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("PaymentReference", new PaymentReferencePostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("PST", new PSTPostEvaluate(ctx));

            RegisterFieldPostAnalysisEventHandler("VendorVATRegNo", new VendorVATRegNoPostAnalysis(ctx));

            RegisterFieldPostEvaluateEventHandler("YourRef", new YourRefPostEvaluate(ctx));

            /*
             * Invoices
             */
            RegisterFieldPostAnalysisEventHandler("AccountNumber", new AccountNumberPostAnalysis(ctx));

            RegisterFieldPostAnalysisEventHandler("DeliveryNote", new DeliveryNotePostAnalysis(ctx));

            RegisterFieldPostAnalysisEventHandler("DocumentType", new DocumentTypePostAnalysis(ctx));

            RegisterFieldPostAnalysisEventHandler("InvoiceNumber", new InvoiceNumberPostAnalysis(ctx));

            RegisterFieldPostAnalysisEventHandler("IBAN", new IBANPostAnalyisis(ctx));

            RegisterFieldPostEvaluateEventHandler("PONumber", new PONumberPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("PORNumber", new PORNumberPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("PORSubscriberNo", new PORSubscriberNoPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("LineItemsGeneric", new TDLineItemsGenericPostEvaluate(ctx));

            RegisterFieldPostEvaluateEventHandler("BillToName", new BillToNamePostEvaluate(ctx));
        }

        /// <summary>
        /// Maps the library's logical line-item columns to this project's column names, for example
        /// Quantity to "Qty" and UOM to "UofM". It is called only from the static constructor.
        /// </summary>
        private static void UpdateColumnNames()
        {
            LineItemColumnNames.PO = "PONumber";
            LineItemColumnNames.Line = "Line";
            LineItemColumnNames.MaterialNo = "MaterialNo";
            LineItemColumnNames.UnitPrice = "UnitPrice";
            LineItemColumnNames.Quantity = "Qty";
            LineItemColumnNames.PriceUnit = "UofQ";
            LineItemColumnNames.UOM = "UofM";
            LineItemColumnNames.Discount = "Discount";
            LineItemColumnNames.Total = "Total";
            LineItemColumnNames.VATRate = "VATRate";
            LineItemColumnNames.Description = "Description";
            LineItemColumnNames.VATAmount = "VATAmount";
            LineItemColumnNames.Category = "Category";
        }

        /// <summary>
        /// Replaces the logger held by ctx, so every later ctx.Log read, including the Log
        /// property, gets the new one.
        /// </summary>
        public void ConfigureLogging(ILogger logger)
        {
            ctx.ReplaceLogger(logger);
        }

        /// <summary>
        /// Creates a log4net file logger only when the directory passes LogDirChecker.Check and an
        /// exclusive file name with the prefix IPA_Extraction can be obtained. Otherwise the
        /// current logger stays in place and nothing signals the failure. numLogFiles defaults to
        /// 10 and is passed to the logger.
        /// </summary>
        public void ConfigureLogging(string logDir, string logLevel, int numLogFiles = 10)
        {
            LoggingLevel level = LogUtils.ToLoggingLevel(logLevel);
            if (LogDirChecker.Check(logDir))
            {
                String exclusiveFilename = LogDirChecker.GetExclusiveFilename(logDir, "IPA_Extraction", false);
                if (exclusiveFilename != null)
                {
                    var logger = new Log4netLogger(exclusiveFilename, level, numLogFiles, true, "IPA");
                    ConfigureLogging(logger);
                    logger.Info("Started ExtractionProcess");
                }
            }
        }

        /// <summary>
        /// A connection string recognised as encrypted is decrypted with AesCryptoProvider before
        /// the database logger is built; a plain one is used as given.
        /// </summary>
        public void ConfigureSQLLogging(string connectionString, string logLevel)
        {
            LoggingLevel level = LogUtils.ToLoggingLevel(logLevel);
            if (DBUtils.IsConnectionStringEncrypted(connectionString))
            {
                connectionString = AesCryptoProvider.Decrypt(connectionString);
            }
            var logger = new Log4netLogger(connectionString, level, "IPA");
            ConfigureLogging(logger);
            logger.Info("Started ExtractionProcess");
        }

        /// <summary>
        /// Called once after document classification.
        /// </summary>
        public void DocumentAfterClassify(IWorkdoc doc)
        {
            // The user exit is optional; when none is set, this step does nothing.
            if (ctx.UserExits.PostClassify != null)
            {
                ctx.UserExits.PostClassify(doc);
            }
        }

        /// <summary>
        /// The country comes from the first vendor address found, falling back to the VND
        /// DefaultCountry setting when there is no address or it has no country. The result is true
        /// only for a non-empty country found in the DAT MMDDCountries list. Example: an address
        /// with Country "US" and a list containing US gives true; no address and an empty default
        /// give false.
        /// </summary>
        public bool IsMMDDVendor(IWorkdoc wdoc)
        {
            InvoiceDocument document = new InvoiceDocument(ctx, wdoc);
            IAddressSearchField addressSearchField;
            addressSearchField = ctx.VendorAddressFieldFactory.GetAddressSearchField(wdoc);
            VendorAddress vendorAddress = ((addressSearchField != null) && (addressSearchField.Count > 0)) ? addressSearchField.GetAddress(0) : null;
            string vendorCountry = ((vendorAddress != null) && (!String.IsNullOrEmpty(vendorAddress.Country))) ? vendorAddress.Country : Settings.GetStringSetting("VND", "DefaultCountry");

            return (!String.IsNullOrEmpty(vendorCountry)) && (StringUtils.IsValueInList(ctx.Settings.GetStringSetting("DAT","MMDDCountries"), vendorCountry));
        }
    }
}
