using Agility.Sdk.Model.Capture;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Settings;
using ICAL.Framework.Util.Events;
using ICAL.Invoices.Event.Field.Invoices;
using ICAL.Invoices.Export;
using ICAL.Invoices.KTA.Export;
using ICAL.Invoices.KTA.Validation.Field;
using ICAL.Invoices.Util;
using ICAL.KTAAccess;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.KTA {
  using LinePairing = ICAL.Invoices.Export.LinePairing;
  /// <remarks>
  /// This class contains configuration that is dependent on the process that uses it. Since we may potentially
  /// have different processes using this component (the regular documents and configuration are independent
  /// of the process) there can be multiple environments and trigger actions created with different KTAClient
  /// objects.  While it's the same document instance it will maintain the document instance and its properties' instances.
  /// </remarks> 
  public class InvoicesClient {
    private const string Any = "*";
    private LinePairing linePairing;
    private PrepareDocumentExport documentPrepareExport;
    private DocumentExportHandler exporter;
    private CoreDocument lastDocument; // Track the last document we've been processing to ease performace
    private TextMessageLookup infoMesssageLookup;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first variant lookup always clears the cache and sets
    /// the timestamp.
    /// </summary>
    private DateTime documentTypeVariantsTs; // used for caching document type checks to allow a timeout (force recheck after certain amount of time)
    private Dictionary<string, bool> documentTypeVariants = new Dictionary<string, bool>();

    /// <summary>
    /// Constructs a new client for environment and project properties
    /// <param name="ctx">Project context that stores the client setup</param>
    /// <param name="clientId">name to be associated with the the context</param>
    /// </summary>
    public InvoicesClient(ProjectContext ctx, string clientId) {
      ProjectContext = ctx;
      ClientID = clientId;
      LastUsage = new DateTime();
      // Handlers are registered on the shared ProjectContext registry, which FieldValidateHandlers
      // also exposes.
      RegisterEventHandlers();
      // Starts with the very old timestamp so the first use loads the settings.
      UnsetConfigTimestamp();
    }

    // Fields/Properties
    public FieldEventHandlerRegistry<IFieldValidateEventHandler> FieldValidateHandlers {
      get { return ProjectContext.FieldValidateHandlers; }
    }
    public ProjectContext ProjectContext {
      get; private set;
    }
    public string ClientID {
      get; private set;
    }
    internal LinePairing LinePairing {
      get {
        // Lazily created on first use and then kept for the life of this client; the same holds
        // for PrepareExport, Exporter and InfoMessageLookup.
        if (linePairing == null) {
          linePairing = new LinePairing(ProjectContext);
        }
        return linePairing;
      }
    }
    internal PrepareDocumentExport PrepareExport {
      get {
        if (documentPrepareExport == null) {
          documentPrepareExport = new PrepareDocumentExport(ProjectContext);
        }
        return documentPrepareExport;
      }
    }
    internal DocumentExportHandler Exporter {
      get {
        if (exporter == null) {
          exporter = new DocumentExportHandler(ProjectContext);
        }
        return exporter;
      }
    }
    internal string ConfigHash {
      get; set;
    } // For settings fingerprinting
    internal DateTime ConfigTimestamp {
      get; set;
    } // For settings fingerprinting
    internal DateTime LastUsage {
      get; set;
    } // Last Time it was used
    public TextMessageLookup InfoMessageLookup {
      get {
        if (infoMesssageLookup == null) {
          infoMesssageLookup = new TextMessageLookup(ProjectContext.Settings, "INF", ProjectContext.ProjectData, true);
        }
        return infoMesssageLookup;
      }
    }

    /// <summary>
    /// Registers Field Validation Event Handlers
    /// </summary>
    private void RegisterEventHandlers() {
      ProjectContext ctx = ProjectContext;
      var reg = ctx.FieldValidateHandlers;
      reg.Register("AccountNumber", new AccountNumberValidate(ctx));
      reg.Register("AlternatePayee", new AlternatePayeeValidate(ctx));
      reg.Register("AmountDiscount", new AmountDiscountValidate(ctx));
      reg.Register("AmountFreightPrepaidAndAdded", new AmountFreightPrepaidAndAddedValidate(ctx));
      reg.Register("AmountMisc", new AmountMiscValidate(ctx));
      reg.Register("AmountTotal", new AmountTotalValidate(ctx));
      reg.Register("AmountWithholdingTax", new AmountWithholdingTaxValidate(ctx));
      reg.Register("BankAccount", new BankAccountValidate(ctx));
      reg.Register("BIC", new BICValidate(ctx));
      reg.Register("BillToName", new BillToNameValidate(ctx));
      reg.Register("BillToVATRegNo", new BillToVATRegNoValidate(ctx));
      reg.Register("CompanyCode", new CompanyCodeValidate(ctx));
      reg.Register("Currency", new CurrencyValidate(ctx));
      // The five custom fields each get their own CustomValidate instance.
      reg.Register("Custom1", new CustomValidate(ctx));
      reg.Register("Custom2", new CustomValidate(ctx));
      reg.Register("Custom3", new CustomValidate(ctx));
      reg.Register("Custom4", new CustomValidate(ctx));
      reg.Register("Custom5", new CustomValidate(ctx));
      reg.Register("DeliveryDate", new DeliveryDateValidate(ctx));
      reg.Register("DeliveryNote", new DeliveryNoteValidate(ctx));
      reg.Register("DocumentType", new DocumentTypeValidate(ctx));
      reg.Register("DueDate", new DueDateValidate(ctx));
      reg.Register("EmployeeID", new EmployeeIDValidate(ctx));
      reg.Register("ExchangeRate", new ExchangeRateValidate(ctx));
      reg.Register("HST", new HSTValidate(ctx));
      reg.Register("IBAN", new IBANValidate(ctx));
      reg.Register("ICMS", new ICMSValidate(ctx));
      reg.Register("InvalidReason", new KTAInvalidReasonValidate(ctx));
      reg.Register("InvoiceDate", new InvoiceDateValidate(ctx));
      reg.Register("InvoiceNumber", new InvoiceNumberValidate(ctx));
      reg.Register("InvoiceType", new InvoiceTypeValidate(ctx));
      reg.Register("ISRRetention", new ISRRetentionValidate(ctx));
      reg.Register("LineItems", new LineItemsValidate(ctx));
      reg.Register("LocalVATAmount", new LocalVATAmountValidate(ctx));
      reg.Register("MexicanUUID", new MexicanUUIDValidate(ctx));
      reg.Register("PaymentReference", new PaymentReferenceValidate(ctx));
      reg.Register("POExtension", new POExtensionValidate(ctx));
      reg.Register("PONumber", new PONumberValidate(ctx));
      reg.Register("PORNumber", new PORNumberValidate(ctx));
      reg.Register("PORSubscriberNo", new PORSubscriberNoValidate(ctx));
      reg.Register("POType", new POTypeValidate(ctx));
      reg.Register("PST", new PSTValidate(ctx));
      reg.Register("VendorID", new VendorIDValidate(ctx));
      reg.Register("VendorVATRegNo", new VendorVATRegNoValidate(ctx));
      reg.Register("YourRef", new YourRefValidate(ctx));
      reg.Register("InvoiceCodeCN", new InvoiceCodeCNValidate(ctx));
      reg.Register("PasswordCN", new PasswordCNValidate(ctx));
      // Tax Fields
      reg.Register("NetAmount0", new NetAmountValidate(ctx, true) { CrossValidateTaxFields = false });
      // The subtotal acts as the net amount of the first tax row and is built with false, like
      // AmountTax below, while rows 2 to 4 use true.
      reg.Register("AmountSubtotal", new NetAmountValidate(ctx, false));
      reg.Register("NetAmount2", new NetAmountValidate(ctx, true));
      reg.Register("NetAmount3", new NetAmountValidate(ctx, true));
      reg.Register("NetAmount4", new NetAmountValidate(ctx, true));
      reg.Register("TaxRate1", new TaxRateValidate(ctx));
      reg.Register("TaxRate2", new TaxRateValidate(ctx));
      reg.Register("TaxRate3", new TaxRateValidate(ctx));
      reg.Register("TaxRate4", new TaxRateValidate(ctx));
      reg.Register("AmountTax", new TaxAmountValidate(ctx, false));
      reg.Register("TaxAmount2", new TaxAmountValidate(ctx, true));
      reg.Register("TaxAmount3", new TaxAmountValidate(ctx, true));
      reg.Register("TaxAmount4", new TaxAmountValidate(ctx, true));
      // Index Fields
      reg.Register("VendorIndexID", new VendorIndexIDValidate(ctx));
      reg.Register("EmployeeIndexID", new EmployeeIndexIDValidate(ctx));
    }

    /// <summary>
    /// Attaches the given <see cref="KTAAccess.Document">KTA Document</see> to this client.  During
    /// the time that it's attached it will use it for evaludation and validation. Caching the lookups
    /// to the database.
    /// </summary>
    /// <param name="doc">the document to be utilized</param>
    internal void AttachDocument(KTAAccess.Document doc) {
      // Reuse the cached CoreDocument only when both the document id and the session id match; the
      // same id in a new session starts a fresh cache.
      if (lastDocument != null && lastDocument.DocumentID == doc.Id && lastDocument.SessionId == doc.SessionId) {
        // Hands the cached instance back to the incoming document so lookups made earlier for it
        // are reused instead of repeated.
        doc.CoreDocument = lastDocument;
        return;
      }
      // A different document replaces the cache with its own CoreDocument, so only one document is
      // held per client at a time.
      lastDocument = doc.CoreDocument;
    }

    /// <summary>
    /// If configuration has changed externally, then this will cause it to reload.
    /// </summary>
    internal void UnsetConfigTimestamp() {
      // An old timestamp makes any recorded settings time newer than this, which forces a reload
      // on the next check.
      ConfigTimestamp = new DateTime(1970, 1, 1); // make very old
    }

    /// <summary>
    /// Application language for messages (non-localized but could be translated).
    ///
    /// Can be set to a 2-letter language code or to 'EN' or empty string to use development settings as a fallback.
    /// </summary>
    public string Language {
      get { return ProjectContext.ProjectData.Language; }
      set { ProjectContext.ProjectData.Language = NormalizeLanguage(value); }
    }

    // Case must be upper for the database lookup to work.
    private static string NormalizeLanguage(string language) {
      // "EN" is returned unchanged. Anything else is cut to its first two letters when a hyphen
      // comes after them, then upper-cased, e.g. "de-ch" becomes "DE" and "fr" becomes "FR". The
      // value must not be null.
      if (language != "EN") {
        int indexOfHyphen = language.IndexOf('-');
        // A hyphen at index 0 or 1 leaves the string uncut, so "a-b" becomes "A-B".
        if (indexOfHyphen > 1) {
          language = language.Substring(0, 2);
        }
        language = language.ToUpper();
      }
      return language;
    }

    /// <summary>
    /// <para>
    /// Returns the applicable document type variant for the given <paramref name="doc"/>
    /// (assumed to be of class configured in Invoices.Document.Class).
    ///
    /// !! Speed is crucial as this method will be called very often !!  Therefore reduce the complexity to a minimum.
    /// </para>
    /// </summary>
    /// <param name="doc">A document of class 'Invoices'.</param>
    /// <returns>
    /// The variant to use (or nothing).
    /// </returns>
    public string GetDocumentVariant(KTAAccess.Document doc) {
      // The default variant name, made of the Invoices class name and the profile id.
      string invoicesVariant = "IPAVariant_" + DocumentClassNames.Invoices + "_" + ProjectContext.Settings.ClientData.ProfileID; // Should match DocumentClassVariant setting value
      string OCDocClass = doc.GetStorageFieldValue("OriginalClass");
      // A document with no stored original class, or one already of the Invoices class, takes the
      // Invoices variant without touching the cache or the services.
      if (string.IsNullOrEmpty(OCDocClass) || OCDocClass == DocumentClassNames.Invoices) {
        return invoicesVariant;
      }
      #region Variants selection caching
      // This code caches if a document type variant selection does actually exist
      // to avoid having to call the API for every document (costly to resources) if we do not need it
      // as in most cases we don't (there are no variants for most doc types)
      DateTime now = DateTime.Now;
      // Cached variant answers live at most about 60 seconds. After that the whole dictionary is
      // cleared, so a variant selection added in the service shows up within a minute.
      if ((now - documentTypeVariantsTs).TotalSeconds > 60) {
        // Clear this every minute, just in case so that we are not plagued by not adding a document type variant selection
        // which is arguably the biggest fail when introducing it and you only see it
        // after a long time due to caching.
        documentTypeVariants.Clear();
        documentTypeVariantsTs = now;
      }
      // Built the same way as invoicesVariant but from the stored original class, e.g. class
      // "Credit" with profile 7 gives "IPAVariant_Credit_7". This string is both the cache key and
      // the variant name asked for.
      string docType = "IPAVariant_" + doc.GetStorageFieldValue("OriginalClass") + "_" + ProjectContext.Settings.ClientData.ProfileID;
      // Only a cache miss reaches the document service and the variant service; hits are answered
      // from the dictionary.
      if (!documentTypeVariants.ContainsKey(docType)) {
        // get document info from database
        Agility.Sdk.Model.Capture.Document docInfo = doc.CoreDocument.DocumentService.GetDocument(doc.SessionId, null, doc.Id);
        #region Document Type Variant Info Lookup
        TotalAgility.Sdk.DocumentTypeVariantService variantService = new TotalAgility.Sdk.DocumentTypeVariantService();
        try {
          Agility.Sdk.Model.Capture.Variant.DocumentVariantInfo selection =
              variantService.GetDocumentTypeVariant(doc.SessionId, docInfo.DocumentType.Identity.Id, docType);
          // A null selection is cached as false, so the lookup is not repeated until the next
          // clear.
          documentTypeVariants[docType] = selection != null;
          this.ProjectContext.Log.Debug("Variant found: " + docType);
        } catch (Exception) {
          this.ProjectContext.Log.Debug("Variant not found: " + docType);
          documentTypeVariants[docType] = false;
        }
        #endregion
      }
      // A false entry falls back to the Invoices variant, so a variant name is always returned.
      if (documentTypeVariants[docType]) {
        return docType;
      } else {
        return invoicesVariant;
      }
      #endregion
    }
  }
}
