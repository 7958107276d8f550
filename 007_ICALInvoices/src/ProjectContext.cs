/*
 * Holds the services one invoice project shares: settings, database connections, field name
 * mapping, field accessors, and a set of lookups and value checkers. The constructor builds the
 * fixed services and null-object checkers, registers the line-item field names, and finally
 * subscribes UpdateLookups to the settings store's SettingsLoaded event. Each time settings load,
 * UpdateLookups tries once to load the SAP component factory. Each Update method then reads
 * boolean settings and chooses a SAP, database, user-exit or null implementation, keeping the
 * current instance when it is already of the chosen kind. Property setters dispose a replaced
 * instance, so the context owns what is assigned to it.
 */
using System;
using ICAL.ComponentAccess;
using ICAL.Framework.Database;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Events;
using ICAL.Framework.Util.Mapping;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util.AmountAccess;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.Framework.Logger;
using ICAL.Framework.Event.Field;

using IVATTableFactory = ICAL.Invoices.Data.IVATTableFactory;
using DBConnectionTableColumnInfo = ICAL.Invoices.Util.DBConnectionTableColumnInfo;

namespace ICAL.Invoices
{
    public class ProjectContext
    {
        /// <summary>
        /// Assembly name that AssemblyUtils.GetSingletonInstance loads at run time, together with
        /// SAPComponentFactoryType, to create the SAP connector by name.
        /// </summary>
        public const string SAPAssembly = "ICAL.Invoices.SAP, Version=1.1.0.1, Culture=neutral, PublicKeyToken=0a00a7449ea4c480";
        public const string SAPComponentFactoryType = "ICAL.Invoices.SAP.SAPComponentFactory";
        /// <summary>
        /// Log and DatabaseConnectionFactory both hold this wrapper, not the logger inside it.
        /// ReplaceLogger can therefore swap the inner logger, and every holder sees the new one
        /// without being rebuilt.
        /// </summary>
        private LoggerWrapper log = new LoggerWrapper(new ConsoleLogger());
        /// <summary>
        /// A wrapper for the same reason as log: ReplacePasswordDecrypter changes the decrypter
        /// that the DatabaseConnectionFactory built in the constructor already uses.
        /// </summary>
        private PasswordDecrypterWrapper passwordDecrypter = new PasswordDecrypterWrapper();

        private ISAPComponentFactory sapComponentFactory;
        /// <summary>
        /// Set before the load is tried and never reset, so the SAP assembly is tried at most once
        /// per context. If it fails, later settings reloads do not try again.
        /// </summary>
        private bool sapInitialized;

        private ICompanyDataLookup companyDataLookup;
        private ICountryDataLookup countyDataLookup;
        private IISOCodeLookup isoCodeLookup;
        private IMiscChargesCategoryLookup miscChargesCategoryLookup;
        private IMiscAccDataLookup miscAccountDataLookup;
        private IPlantDataLookup plantDataLookup;
        /// <summary>
        /// Export and validation keep separate purchase order lookups; every constructor and
        /// factory call for this one passes true, and for the validation one false.
        /// </summary>
        private IPurchaseOrderLookup purchaseOrderLookupExport;
        private IPurchaseOrderLookup purchaseOrderLookupValidation;
        private ITaxInfoLookup taxInfoLookup;
        private ITaxJurisdictionCodeLookup taxJurisdictionCodeLookup;
        private IUOMConversionRulesSet uomConversionRuleSet;
        private IUserDataLookup userDataLookup;
        private IValueChecker companyCodeChecker;
        private IValueChecker currencyChecker;
        private IValueChecker uomChecker;
        private IERPUtils erpUtils;

        /// <summary>
        /// When true, GetDocumentData returns a new PersistentDocumentData for each workdoc over
        /// the shared documentData; when false it returns documentData itself.
        /// </summary>
        public bool UsePersistentDocumentData { get; set; }
        /// <summary>
        /// The single DocumentData instance behind every GetDocumentData result of this context.
        /// </summary>
        private DocumentData documentData = new DocumentData();
        /// <summary>
        /// Passed as the cache duration argument to the database UOM value checker in
        /// UpdateValueCheckers; the currency checker passes 0 there instead.
        /// </summary>
        private readonly int uomCacheDuration = 1000;
        public bool AddRowToEmptyTable { get; set; }

        /// <summary>
        /// Static, so it applies to every context; SAPAssemblyType.None stops
        /// InitializeSAPComponentFactory from loading the connector even when ConnectToSAP is on.
        /// </summary>
        public static SAPAssemblyType UseSAPAssemblyType { get; set; } = SAPAssemblyType.Net40;

        /// <summary>
        /// Read only when a context is constructed and handed by value to FieldSettingsLookup.
        /// Changing it later affects contexts created afterwards, not existing ones.
        /// </summary>
        public static bool DeactivateFieldSettingsByConstraints { get; set; } = true;


        /// <summary>
        /// With no store supplied, the other constructor creates a ProjectSettingStore that uses
        /// this context's own connection factory and logger.
        /// </summary>
        public ProjectContext() : this(null)
        {
        }

        public ProjectContext(IProjectSettingStore settings)
        {
            // ProjectData and DatabaseConnectionFactory are created first because the settings
            // store, the lookups and the invoice number history below all take them.
            ProjectData = new ProjectData();
            DatabaseConnectionFactory = new DatabaseConnectionFactory(Log)
                                        {
                                            PasswordDecrypter = PasswordDecrypter
                                        };
            FieldValidateHandlers = new FieldEventHandlerRegistry<IFieldValidateEventHandler>();

            // A supplied store is used as is; null falls back to a database-backed
            // ProjectSettingStore.
            Settings = settings ?? new ProjectSettingStore(DatabaseConnectionFactory, Log);
            UserExits = new UserExitRegistry();
            VendorAddressCache = new VendorAddressCache();

            FieldNameMapping = new FieldNameMapping();
            FieldAccessorFactory = new FieldAccessorFactory();
            AmountAccesorFactory = new AmountFieldAccessorFactory();
            // Needs Settings, ProjectData and FieldNameMapping, so it must come after all three
            // are assigned.
            FieldSettingsLookup = new FieldSettingsLookup(Settings, 
                            ProjectData, FieldNameMapping, DeactivateFieldSettingsByConstraints);
            // These lookups are built once here and never rebuilt by UpdateLookups. The UOM
            // conversion rule sets later receive ISOCodeLookup.
            CurrencyLookup = new CurrencyLookup(Settings);
            ISOCodeLookup = new ISOCodeLookup(Settings);
            MiscChargesCategoryLookup = new MiscChargesCategoryLookup(Settings, FieldNameMapping);
            TaxJurisdictionCodeLookup = new TaxJurisdictionCodeLookup(Settings);
            InvoiceNumberHistory = new DBInvoiceNumberHistory(Settings, DatabaseConnectionFactory, ProjectData, Log);

            // note: instantiation of Null objects instead of nulls is needed for field validation to be able to
            //       properly subscribe to value checker changes on page startups after the first
            CurrencyChecker = new NullValueChecker();
            CompanyCodeChecker = new NullValueChecker();
            UOMChecker = new NullValueChecker();

            // The line-item names must be in FieldNameMapping before any settings load triggers
            // lookups that read it.
            InitializeLineItemsFieldNameMapping();

            // Subscribed last, so UpdateLookups sees a fully built context. Until the first
            // SettingsLoaded event, lookups such as CompanyDataLookup, PlantDataLookup and
            // ERPUtils stay null.
            Settings.SettingsLoaded += UpdateLookups;

        }

        /// <summary>
        /// Registers the internal name of each of the 13 line-item columns against the column name
        /// in LineItemColumnNames, both under the "LineItems." prefix.
        /// </summary>
        private void InitializeLineItemsFieldNameMapping()
        {
            RegisterLineItemsFieldNameMapping("Category", LineItemColumnNames.Category);
            RegisterLineItemsFieldNameMapping("Description", LineItemColumnNames.Description);
            RegisterLineItemsFieldNameMapping("Discount", LineItemColumnNames.Discount);
            RegisterLineItemsFieldNameMapping("Line", LineItemColumnNames.Line);
            RegisterLineItemsFieldNameMapping("MaterialNo", LineItemColumnNames.MaterialNo);
            RegisterLineItemsFieldNameMapping("PO", LineItemColumnNames.PO);
            RegisterLineItemsFieldNameMapping("PriceUnit", LineItemColumnNames.PriceUnit);
            RegisterLineItemsFieldNameMapping("Quantity", LineItemColumnNames.Quantity);
            RegisterLineItemsFieldNameMapping("Total", LineItemColumnNames.Total);
            RegisterLineItemsFieldNameMapping("UnitPrice", LineItemColumnNames.UnitPrice);
            RegisterLineItemsFieldNameMapping("UOM", LineItemColumnNames.UOM);
            RegisterLineItemsFieldNameMapping("VATAmount", LineItemColumnNames.VATAmount);
            RegisterLineItemsFieldNameMapping("VATRate", LineItemColumnNames.VATRate);
        }

        /// <summary>
        /// Spaces are removed only from the external name. For example, ("UnitPrice", "Unit Price")
        /// would register "LineItems.UnitPrice" against "LineItems.UnitPrice".
        /// </summary>
        private void RegisterLineItemsFieldNameMapping(string internalName, string externalName)
        {
            FieldNameMapping.Register("LineItems." + internalName, 
                                      "LineItems." + externalName.Replace(" ", ""));
        }

        /// <summary>
        /// Only the wrapped logger changes, so components built with Log write to the new logger
        /// from then on.
        /// </summary>
        public void ReplaceLogger(ILogger logger)
        {
            log.Logger = logger;
        }

        /// <summary>
        /// Only the wrapped decrypter changes; the connection factory keeps its reference to the
        /// wrapper and picks up the new decrypter.
        /// </summary>
        public void ReplacePasswordDecrypter(IPasswordDecrypter decrypter)
        {
            passwordDecrypter.Decrypter = decrypter;
        }

        public ILogger Log => log;
        public IComponentUtils ComponentUtils { get; set; }
        public IProjectSettingStore Settings { get; private set; }
        public IProject Project { get; set; }
        public IPasswordDecrypter PasswordDecrypter => passwordDecrypter;
        public DatabaseConnectionFactory DatabaseConnectionFactory { get; set; }
        public ProjectData ProjectData { get; private set; }

        public UserExitRegistry UserExits { get; set; }

        
        public IFieldSettingsLookup FieldSettingsLookup { get; set; }

        public ICurrencyLookup CurrencyLookup { get; set; }

        public IVATTableFactory VATTableFactory { get; set; }

        public IAddressSearchFieldFactory VendorAddressFieldFactory { get; set; }
        public IAddressSearchFieldFactory EmployeeAddressFieldFactory { get; set; }
        public VendorAddressCache VendorAddressCache { get; set; }

        public FieldNameMapping FieldNameMapping { get; private set; }

        public IFieldAccessorFactory FieldAccessorFactory { get; set; }
        public IAmountFieldAccessorFactory AmountAccesorFactory { get; set; }

        /// <summary>
        /// Normally set by InitializeSAPComponentFactory. The internal setter lets code in this
        /// assembly replace it without disposing the old factory.
        /// </summary>
        public ISAPComponentFactory SAPComponentFactory
        {
            get { return sapComponentFactory; }
            internal set { sapComponentFactory = value; }
        }

        /// <summary>
        /// Like every lookup and checker property below, assigning disposes the previous value when
        /// it implements IDisposable. The Update methods check the current type first so they do
        /// not replace, and dispose, an instance of the kind they would create anyway.
        /// </summary>
        public ICompanyDataLookup CompanyDataLookup
        {
            get => companyDataLookup;
            set
            {
                Dispose(companyDataLookup as IDisposable);
                companyDataLookup = value;
            }
        }
        public ICountryDataLookup CountryDataLookup
        {
            get => countyDataLookup;
            set
            {
                Dispose(countyDataLookup as IDisposable);
                countyDataLookup = value;
            }
        }
        public IISOCodeLookup ISOCodeLookup
        {
            get => isoCodeLookup;
            set
            {
                Dispose(isoCodeLookup as IDisposable);
                isoCodeLookup = value;
            }
        }
        public IMiscChargesCategoryLookup MiscChargesCategoryLookup
        {
            get => miscChargesCategoryLookup;
            set
            {
                Dispose(miscChargesCategoryLookup as IDisposable);
                miscChargesCategoryLookup = value;
            }
        }
        public IMiscAccDataLookup MiscAccountDataLookup
        {
            get => miscAccountDataLookup;
            set
            {
                Dispose(miscAccountDataLookup as IDisposable);
                miscAccountDataLookup = value;
            }
        }
        public IPlantDataLookup PlantDataLookup
        {
            get => plantDataLookup;
            set
            {
                Dispose(plantDataLookup as IDisposable);
                plantDataLookup = value;
            }
        }
        public IPurchaseOrderLookup PurchaseOrderLookupExport
        {
            get => purchaseOrderLookupExport;
            set
            {
                Dispose(purchaseOrderLookupExport as IDisposable);
                purchaseOrderLookupExport = value;
            }
        }
        public IPurchaseOrderLookup PurchaseOrderLookupValidation
        {
            get => purchaseOrderLookupValidation;
            set
            {
                Dispose(purchaseOrderLookupValidation as IDisposable);
                purchaseOrderLookupValidation = value;
            }
        }
        public ITaxInfoLookup TaxInfoLookup
        {
            get => taxInfoLookup;
            set
            {
                Dispose(taxInfoLookup as IDisposable);
                taxInfoLookup = value;
            }
        }
        public ITaxJurisdictionCodeLookup TaxJurisdictionCodeLookup
        {
            get => taxJurisdictionCodeLookup;
            set
            {
                Dispose(taxJurisdictionCodeLookup as IDisposable);
                taxJurisdictionCodeLookup = value;
            }
        }
        public IUOMConversionRulesSet UOMConversionRuleSet
        {
            get => uomConversionRuleSet;
            set
            {
                Dispose(uomConversionRuleSet as IDisposable);
                uomConversionRuleSet = value;
            }
        }
        public IUserDataLookup UserDataLookup
        {
            get => userDataLookup;
            set
            {
                Dispose(userDataLookup as IDisposable);
                userDataLookup = value;
            }
        }

        public IValueChecker CompanyCodeChecker
        {
            get => companyCodeChecker;
            set
            {
                Dispose(companyCodeChecker as IDisposable);
                companyCodeChecker = value;
            }
        }

        public IValueChecker CurrencyChecker
        {
            get => currencyChecker;
            set
            {
                Dispose(currencyChecker as IDisposable);
                currencyChecker = value;
            }
        }

        public IValueChecker UOMChecker
        {
            get => uomChecker;
            set
            {
                Dispose(uomChecker as IDisposable);
                uomChecker = value;
            }
        }

        public IERPUtils ERPUtils
        {
            get => erpUtils;
            set
            {
                Dispose(erpUtils as IDisposable);
                erpUtils = value;
            }
        }
        /// <summary>
        /// Plain auto-properties, with no disposal on replacement.
        /// </summary>
        public IInvoiceNumberHistory InvoiceNumberHistory { get; set; }
        public FieldEventHandlerRegistry<IFieldValidateEventHandler> FieldValidateHandlers { get; set; }

        /// <summary>
        /// A persistent wrapper is created on every call, so two calls for the same workdoc return
        /// different wrappers over the same underlying documentData.
        /// </summary>
        public IDocumentData GetDocumentData(IWorkdoc workdoc)
        {
            if (UsePersistentDocumentData)
            {
                return new PersistentDocumentData(documentData, workdoc);
            }
            return documentData;
        }

        /// <summary>
        /// Runs on every SettingsLoaded event. The SAP factory is loaded first so the SAP branches
        /// below can use it. CompanyDataLookup is built before UpdateValueCheckers so a database
        /// company lookup can be reused as the company code checker.
        /// </summary>
        internal virtual void UpdateLookups()
        {
            InitializeSAPComponentFactory();

            UpdateCompanyDataLookup();
            UpdateCountryDataLookup();
            UpdatePlantDataLookup();
            UpdateTaxInfoLookup();
            UpdateUserDataLookup();
            UpdateMiscAccountDataLookup();

            UpdateUOMConversionRuleSet();

            UpdateValueCheckers();
            UpdatePurchaseOrderLookupExport();
            UpdatePurchaseOrderLookupValidation();
            UpdateERPUtils();
        }

        private void InitializeSAPComponentFactory()
        {
            // All three must hold: no earlier attempt, SAP/ConnectToSAP set, and an assembly type
            // other than None.
            if (!sapInitialized && Settings.GetBooleanSetting("SAP", "ConnectToSAP", false) && UseSAPAssemblyType!=SAPAssemblyType.None)
            {
                sapInitialized = true;
                var utils = new AssemblyUtils(Log);

                ISAPComponentFactory factory = utils.GetSingletonInstance<ISAPComponentFactory>(SAPAssembly, SAPComponentFactoryType, true);
                // If loading returns null, sapComponentFactory stays null. SAP branches in the
                // Update methods then either keep the current instance or, for purchase orders,
                // install a NullPurchaseOrderLookup.
                if (factory != null)
                {
                    sapComponentFactory = factory;
                    // Gives the factory a reference back to this context before any Create call.
                    sapComponentFactory.ProjectContext = this;
                    log.Info("SAP connector successfully loaded");
                }
            }
        }

        /// <summary>
        /// SAP validation takes priority over database validation. If SAP is selected but no
        /// factory exists, the current lookup is kept, which is null before the first successful
        /// assignment.
        /// </summary>
        private void UpdateCompanyDataLookup()
        {
            if (Settings.GetBooleanSetting("CCO", "ValidateFromSAP", false))
            {
                if (sapComponentFactory != null && !(CompanyDataLookup is ISAPComponent)) CompanyDataLookup = sapComponentFactory.CreateCompanyDataLookup();
            }
            else if (Settings.GetBooleanSetting("CCO", "ValidateFromDB", false))
            {
                if (!(CompanyDataLookup is DBCompanyDataLookup)) CompanyDataLookup = new DBCompanyDataLookup(Settings, DatabaseConnectionFactory, ProjectData);
            }
            else
            {
                // A new null lookup replaces the current one on every reload, even when the
                // current one is already a null lookup.
                CompanyDataLookup = new NullCompanyDataLookup();
            }
        }

        /// <summary>
        /// Unlike the company lookup, this one is recreated, and the old one disposed, on every
        /// settings load, whichever branch applies.
        /// </summary>
        private void UpdateCountryDataLookup()
        {
            if (Settings.GetBooleanSetting("CTR", "ValidateFromDB", false))
                CountryDataLookup = new CountryDataLookup(Settings, DatabaseConnectionFactory, ProjectData);
            else
                CountryDataLookup = new NullCountryDataLookup();
        }

        /// <summary>
        /// Rebuilt on every reload; the database lookup also receives UserExits.
        /// </summary>
        private void UpdateTaxInfoLookup()
        {
            if (Settings.GetBooleanSetting("TAX", "ValidateFromDB", false))
                TaxInfoLookup = new TaxInfoLookup(Settings, DatabaseConnectionFactory, ProjectData, UserExits);
            else
                TaxInfoLookup = new NullTaxInfoLookup();
        }

        /// <summary>
        /// Rebuilt on every reload, database or null lookup according to MSC/ValidateFromDB.
        /// </summary>
        private void UpdateMiscAccountDataLookup()
        {
            if (Settings.GetBooleanSetting("MSC", "ValidateFromDB", false))
                MiscAccountDataLookup = new MiscAccDataLookup(Settings, DatabaseConnectionFactory, ProjectData, Log);
            else
                MiscAccountDataLookup = new NullMiscAccountDataLookup();
        }

        /// <summary>
        /// SAP needs both ReadPlantFromSAP and ConnectToSAP. ReadPlantFromDB defaults to true, so
        /// with neither setting present the database lookup is used.
        /// </summary>
        private void UpdatePlantDataLookup()
        {
            if (Settings.GetBooleanSetting("TAX", "ReadPlantFromSAP", false) &&
                Settings.GetBooleanSetting("SAP", "ConnectToSAP", false))
            {
                if (sapComponentFactory != null && !(PlantDataLookup is ISAPComponent)) PlantDataLookup = sapComponentFactory.CreatePlantDataLookup();
            }
            else if (Settings.GetBooleanSetting("TAX", "ReadPlantFromDB", true))
            {
                if (!(PlantDataLookup is DBPlantDataLookup)) PlantDataLookup = new DBPlantDataLookup(Settings, DatabaseConnectionFactory, ProjectData);
            }
            else
            {
                if (!(PlantDataLookup is NullPlantDataLookup)) PlantDataLookup = new NullPlantDataLookup();
            }
        }

        /// <summary>
        /// ReadSettingsFromDB defaults to true, so user data is read from the database unless the
        /// setting is explicitly false.
        /// </summary>
        private void UpdateUserDataLookup()
        {
            if (Settings.GetBooleanSetting("GRL", "ReadSettingsFromDB", true))
            {
                if (!(UserDataLookup is UserDataLookup)) UserDataLookup = new UserDataLookup(Settings, DatabaseConnectionFactory, ProjectData);
            }
            else
            {
                if (!(UserDataLookup is NullUserDataLookup)) UserDataLookup = new NullUserDataLookup();
            }
        }

        /// <summary>
        /// Priority is user exit, then SAP (ConnectToSAP and GETPOLINESFROMSAP), then database.
        /// With none selected the property becomes null, so callers must handle a missing export
        /// lookup.
        /// </summary>
        private void UpdatePurchaseOrderLookupExport()
        {
            var sapSetting = Settings.GetBooleanSetting("SAP", "CONNECTTOSAP", false) 
                                && Settings.GetBooleanSetting("LPR", "GETPOLINESFROMSAP", false);
            var dbSetting = Settings.GetBooleanSetting("LPR", "GETPOLINESFROMDB", false);

            if (Settings.GetBooleanSetting("PON", "ReadPOHeaderViaUserExit", false))
            {
                if (!(PurchaseOrderLookupExport is CustomPurchaseOrderLookup)) PurchaseOrderLookupExport = new CustomPurchaseOrderLookup(this, ProjectData, Log, true);
            }
            else if(sapSetting)
            {
                if (sapComponentFactory != null && !(PurchaseOrderLookupExport is ISAPComponent)) PurchaseOrderLookupExport = sapComponentFactory.CreatePurchaseOrderLookup(true);
                else if (sapComponentFactory == null) PurchaseOrderLookupExport = new NullPurchaseOrderLookup("SAP support unavailable - unable to read purchase order. Please contact your administrator.");
            }
            else if (dbSetting)
            {
                if (!(PurchaseOrderLookupExport is DBPurchaseOrderLookup)) PurchaseOrderLookupExport = new DBPurchaseOrderLookup(this, DatabaseConnectionFactory, ProjectData, Log, true);
            }
            else PurchaseOrderLookupExport = null;
        }

        /// <summary>
        /// Same priority as the export lookup, but SAP is chosen by PON/ValidateFromSAP and the
        /// database by PON/VALIDATEFROMDB, and constructors receive false.
        /// </summary>
        private void UpdatePurchaseOrderLookupValidation()
        {
            var sapSetting = Settings.GetBooleanSetting("SAP", "CONNECTTOSAP", false)
                                && Settings.GetBooleanSetting("PON", "ValidateFromSAP", false);
            var dbSetting = Settings.GetBooleanSetting("PON", "VALIDATEFROMDB", false);

            if (Settings.GetBooleanSetting("PON", "ReadPOHeaderViaUserExit", false))
            {
                if (!(PurchaseOrderLookupValidation is CustomPurchaseOrderLookup)) PurchaseOrderLookupValidation = new CustomPurchaseOrderLookup(this, ProjectData, Log, false);
            }
            else if (sapSetting)
            {
                if (sapComponentFactory != null && !(PurchaseOrderLookupValidation is ISAPComponent)) PurchaseOrderLookupValidation = sapComponentFactory.CreatePurchaseOrderLookup(false);
                else if (sapComponentFactory == null) PurchaseOrderLookupValidation = new NullPurchaseOrderLookup("SAP support unavailable - unable to read purchase order. Please contact your administrator.");
            }
            else if (dbSetting)
            {
                if (!(PurchaseOrderLookupValidation is DBPurchaseOrderLookup)) PurchaseOrderLookupValidation = new DBPurchaseOrderLookup(this, DatabaseConnectionFactory, ProjectData, Log, false);
            }
            else PurchaseOrderLookupValidation = null;
        }

        /// <summary>
        /// Chooses SAP only when both ConnectToSAP and ConvertQuantityFromSAP are set, then the
        /// database; both implementations receive ISOCodeLookup built in the constructor.
        /// </summary>
        private void UpdateUOMConversionRuleSet()
        {
            if (Settings.GetBooleanSetting("SAP", "ConnectToSAP", false) &&
                Settings.GetBooleanSetting("LPR", "ConvertQuantityFromSAP", false))
            {
                if (sapComponentFactory != null && !(UOMConversionRuleSet is ISAPComponent)) UOMConversionRuleSet = sapComponentFactory.CreateUOMConversionRuleSet(ISOCodeLookup);
            }
            else if (Settings.GetBooleanSetting("LPR", "ConvertQuantityFromDB", false))
            {
                if (!(UOMConversionRuleSet is DBUOMConversionRulesSet)) UOMConversionRuleSet = new DBUOMConversionRulesSet(Settings, DatabaseConnectionFactory, ProjectData, Log, ISOCodeLookup);
            }
            else
            {
                if (!(UOMConversionRuleSet is NullUOMConversionRuleSet)) UOMConversionRuleSet = new NullUOMConversionRuleSet();
            }
        }

        /// <summary>
        /// Sets the company code, currency and UOM checkers independently. For company codes the
        /// database is checked before SAP, the reverse of UpdateCompanyDataLookup. For example,
        /// with both CCO settings true, the lookup comes from SAP and the checker from the
        /// database.
        /// </summary>
        private void UpdateValueCheckers()
        {
            if (Settings.GetBooleanSetting("CCO", "ValidateFromDB", false))
            {
                if (!(CompanyCodeChecker is DBCompanyDataLookup))
                {
                    // Reuses the database company lookup already held, so one instance serves as
                    // both lookup and checker.
                    if (CompanyDataLookup is DBCompanyDataLookup)
                        CompanyCodeChecker = CompanyDataLookup as DBCompanyDataLookup;
                    else
                        CompanyCodeChecker = new DBCompanyDataLookup(Settings, DatabaseConnectionFactory, ProjectData);
                }
            }
            else if (Settings.GetBooleanSetting("CCO", "ValidateFromSAP", false) &&
                     Settings.GetBooleanSetting("SAP", "ConnectToSAP", false))
            {
                if (sapComponentFactory != null && !(companyCodeChecker is ISAPComponent)) CompanyCodeChecker = (sapComponentFactory.CreateValueChecker("CCO", "T001", "BUKRS"));
            }
            else
            {
                CompanyCodeChecker = new NullValueChecker();
            }

            if (Settings.GetBooleanSetting("CUR", "ValidateFromDB", false))
            {
                if (!(CurrencyChecker is DBValueChecker))
                    CurrencyChecker = new DBValueChecker(Settings, DatabaseConnectionFactory, ProjectData, "CUR", null, DbValueCoincidence.CaseInsensitive, 0, null);
            }
            else if (Settings.GetBooleanSetting("CUR", "ValidateFromSAP", false) &&
                     Settings.GetBooleanSetting("SAP", "ConnectToSAP", false))
            {
                if (sapComponentFactory != null && !(CurrencyChecker is ISAPComponent)) CurrencyChecker = (sapComponentFactory.CreateValueChecker("CUR", "TCURC", "WAERS"));
            }
            else
            {
                CurrencyChecker = new NullValueChecker();
            }

            // Checked in order: MarkView view, then database table, then a null checker.
            if (Settings.GetBooleanSetting("TAB", "ValidateUOMFromMarkView", false))
            {
                if (!(UOMChecker is DBValueChecker))
                    UOMChecker = new MV_UoM_ValueChecker(Settings, DatabaseConnectionFactory, ProjectData, "TAB", null);
            }
            else if (Settings.GetBooleanSetting("TAB", "ValidateUOMFromDB", false))
            {
                if (!(UOMChecker is DBValueChecker))
                    UOMChecker = new DBValueChecker(Settings, DatabaseConnectionFactory, ProjectData, "TAB",
                        new DBConnectionTableColumnInfo
                        {
                            ConnectionGroup = "UOMSqlConnectionGroup",
                            TableColumn = "DBUOMTableName",
                            FieldColumn = "DBUOMColumnName"
                        }, DbValueCoincidence.WeakCaseSensitive, uomCacheDuration, null);
            }
            else
            {
                // The null checker gets a function that upper-cases non-empty values, for example
                // "kg" to "KG", while null and "" pass through unchanged.
                UOMChecker = new NullValueChecker(s => string.IsNullOrEmpty(s) ? s : s.ToUpper());
            }
        }

        /// <summary>
        /// Public, unlike the other Update methods. With SAP off ERPUtils becomes null. With SAP on
        /// but no factory it is left unchanged.
        /// </summary>
        public void UpdateERPUtils()
        {
            if (Settings.GetBooleanSetting("SAP", "ConnectToSAP", false))
            {
                if (sapComponentFactory != null && !(ERPUtils is ISAPComponent)) ERPUtils = sapComponentFactory.CreateERPUtils();
            }
            else ERPUtils = null;
        }

        /// <summary>
        /// The setters pass "as IDisposable", which yields null for a null or non-disposable value.
        /// The null-conditional call turns both cases into a no-op.
        /// </summary>
        private static void Dispose(IDisposable disposable)
        {
            disposable?.Dispose();
        }

    }
}
