/*
 * Formats invoice data for export and drives a single export run for one document. Execute is the
 * entry point: it acts only when Enabled is true and the document's CheckExport accepts
 * ExportType, then calls Export. If that leaves ExportError set it throws; otherwise it records
 * the export status. The protected helpers serve overriding exporters. They check the target
 * folder, build the file name and extension, and turn field values into strings using field
 * settings and the EXP, DAT, AMT, IVR and PON settings. GetFieldValue maps a field name to its
 * internal name and dispatches to these formatters. The only state held by an instance is
 * ExportType and a lazily built line-key map.
 */
using System;
using ICAL.ComponentAccess;
using System.Collections.Generic;
using System.Globalization;
using ICAL.Framework.Util;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.Export
{
    /// <summary>
    /// Base exporter whose Execute is inert until a derived class returns true from Enabled and
    /// overrides Export; everything else is formatting support for that override.
    /// </summary>
    public class DocumentExporter : DocumentExportTask
    {
        /// <summary>
        /// Chosen at construction and used twice per run: CheckExport decides whether this document
        /// should be exported with it, and UpdateExportStatus records it once Export succeeds.
        /// </summary>
        public string ExportType { get; protected set; }
        /// <summary>
        /// Fallback file extension returned by GetExtension when no extension is configured for a
        /// file type.
        /// </summary>
        protected const string XML = "XML";

        /// <summary>
        /// Upper-cased line-item column names mapped to export keys. It stays null until the first
        /// GetLineDataKey call builds it, and is then reused for the lifetime of the instance.
        /// </summary>
        private Dictionary<string, string> lineDataKeyMapping;

        /// <summary>
        /// The export type string is stored as given, with no validation. An unknown value simply
        /// has to be accepted or rejected later by CheckExport.
        /// </summary>
        public DocumentExporter(ProjectContext ctx, string exportType)
            : base(ctx)
        {
            ExportType = exportType;
        }

        /// <summary>
        /// Validates and normalises an export folder before a file name is appended to it, so
        /// callers can build a full path by plain concatenation.
        /// </summary>
        protected void CheckPath(ExportDocument doc, ref string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ExportException(GetErrorMessage(85));
            }

            // The separator is appended only when it is missing, so the path never ends in a
            // doubled separator. For example, "C:\out" becomes "C:\out\" while "C:\out\" is left
            // as it is.
            if (!path.EndsWith(Path.DirectorySeparatorChar))
            {
                path = path + Path.DirectorySeparatorChar;
            }

            // The trailing separator added just above is removed before checking whether the
            // folder exists. A missing folder raises error 90, and a null or empty path raises
            // error 85. The normalised path, with a trailing separator ("\\" on Windows), is
            // handed back through ref.
            if (!Directory.Exists(path.Substring(0, path.Length - 1)))
            {
                throw new ExportException(GetErrorMessage(90));
            }
        }

        /// <summary>
        /// Picks the base file name in three tiers and appends the extension. The EXP setting under
        /// settingsKey must equal "URN" exactly (case-sensitive) to try the stored URN first. Any
        /// other value uses the work document's file name without its extension. The document id is
        /// the last resort when every earlier source is empty.
        /// </summary>
        protected string GetFilename(ExportDocument doc, string settingsKey, string extension)
        {
            string filename = null;

            if (Settings.GetStringSetting("EXP", settingsKey) == "URN")
            {
                // GetStorageFieldValue turns a missing URN into an empty string, so the
                // IsNullOrEmpty checks below cover both the absent and the blank case.
                filename = GetStorageFieldValue("URN", doc);

                if (string.IsNullOrEmpty(filename))
                {
                    // The file name is consulted for a URN only when no URN is stored on the
                    // document.
                    filename = ExtractFromFileName("URN", doc.Workdoc.FileName);
                }

                // If both URN sources fail, the original file name is used instead, with a warning
                // so the mismatch with the configuration is visible in the log.
                if (string.IsNullOrEmpty(filename))
                {
                    filename = Path.GetFileNameWithoutExtension(doc.Workdoc.FileName);

                    Log.Warn("No URN available - using original file name for export: " + filename);
                }
            }
            else
            {
                filename = Path.GetFileNameWithoutExtension(doc.Workdoc.FileName);
            }

            // Reached from either branch, for example when the work document has no file name, so
            // the id guarantees a name as long as the id itself is non-empty.
            if (string.IsNullOrEmpty(filename))
            {
                Log.Warn("Unable to construct file name as configured - using document id: " + doc.Workdoc.Id);

                filename = doc.Workdoc.Id;
            }

            // The extension is appended after a dot with no case change. For example,
            // "scan_001.tif" with extension "XML" yields "scan_001.XML".
            filename = filename + "." + extension;

            return filename;
        }

        /// <summary>
        /// Looks up the extension configured for fileType in the EXP section. A non-empty value is
        /// passed through StringUtils.FormatTextToAZ09 before use, and an empty or missing value
        /// falls back to "XML".
        /// </summary>
        protected string GetExtension(string fileType)
        {
            string extension = Settings.GetStringSetting("EXP", fileType);

            if (!string.IsNullOrEmpty(extension))
            {
                extension = StringUtils.FormatTextToAZ09(extension);
            }
            else
            {
                extension = XML;
            }

            return extension;
        }

        /// <summary>
        /// Re-formats a date string in two steps: first into the verifier's internal layout, then
        /// into the configured export layout and separator. Both formats default to "MMDDYYYY" and
        /// the export separator defaults to empty. A null or empty input is returned untouched, so
        /// no settings are read for it.
        /// </summary>
        public virtual string FormatDateForExport(string date)
        {
            string result = date;

            if (!string.IsNullOrEmpty(result))
            {
                string internalFormat = Settings.GetStringSetting("DAT", "VERIFIERFORMAT", "MMDDYYYY");
                string externalFormat = Settings.GetStringSetting("DAT", "EXPORTFORMAT", "MMDDYYYY");
                string externalSeparator = Settings.GetStringSetting("DAT", "EXPORTSEPARATOR", "");

                // '/' is the separator passed for the input side. The output of this call is the
                // only input to the external conversion on the next line, so their order matters.
                result = DateUtils.ConvertToInternalFormat(result, internalFormat, '/');
                result = DateUtils.ConvertToExternalFormat(result, externalFormat, externalSeparator);
            }

            return result;
        }

        /// <summary>
        /// Applies a whole-value substitution rule from the field settings found under fieldName
        /// exactly as given. The name is not retried through the external-name mapping used by
        /// GetFieldSettings.
        /// </summary>
        public virtual string FormatTextForExport(string text, string fieldName)
        {
            string result = text;
            Data.FieldSettings fs = ctx.FieldSettingsLookup.GetFieldSettings(fieldName);

            // The match ignores surrounding whitespace and letter case, but covers the entire
            // value. For example, with Original "n/a", the text " N/A " is replaced, while "n/a 2"
            // is returned unchanged and keeps its own whitespace.
            if (fs != null && fs.SubstitutionRule != null && fs.SubstitutionRule.Original != null &&
                !string.IsNullOrEmpty(result) && result.Trim().ToUpper() == fs.SubstitutionRule.Original.ToUpper())
            {
                result = fs.SubstitutionRule.Replace;
            }

            return result;
        }

        /// <summary>
        /// Formats a custom field according to the FieldType in its settings. A null field gives an
        /// empty string. A field without settings, or with a type other than TEXT, AMOUNT or DATE,
        /// gives its raw Text.
        /// </summary>
        public virtual string FormatCustomField(IField customField)
        {
            string result = "";

            if (customField != null)
            {
                result = customField.Text;

                Data.FieldSettings fs = new Data.FieldSettings();
                fs = ctx.FieldSettingsLookup.GetFieldSettings(customField.Name);

                if (fs == null)
                {
                    return result;
                }

                switch (fs.FieldType)
                {
                    case "TEXT":
                        result = FormatTextForExport(result, customField.Name);
                        break;

                    case "AMOUNT":
                        result = FormatAmountForExport(StringUtils.ToDouble(result), customField.Name);
                        break;

                    case "DATE":
                        result = FormatDateForExport(result);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Public entry point for amounts. It always uses the separators configured in the AMT
        /// section rather than ".", and defaults to the AMOUNTTOTAL field settings.
        /// </summary>
        public virtual string FormatAmountForExport(double amount, string fieldName = "AMOUNTTOTAL")
        {
            return FormatAmountForExport(amount, false, fieldName);
        }

        /// <summary>
        /// Turns an amount into text in a fixed order. It first resolves field settings and checks
        /// for a zero or positive substitute. It then formats the absolute value with the
        /// configured decimal places, swaps in separators, and finally re-applies the sign in the
        /// configured style. For example, -1234.5 with two decimals, a "," thousands separator, no
        /// decimal setting and NegativeType 3 becomes "(1,234.50)".
        /// </summary>
        protected string FormatAmountForExport(double amount, bool useStandardSeparators, string fieldName = "AMOUNTTOTAL")
        {
            // The sign is captured before Math.Abs strips it; only this flag carries it to the
            // final switch.
            bool isNegative = amount < 0;
            int exportType = 0;
            Data.FieldSettings fs = GetFieldSettings(fieldName);

            // Without settings the value is returned with two decimals, "." as separator and no
            // sign. For example, -12.5 gives "12.50".
            if (fs == null)
            {
                Log.Warn("No field settings for " + fieldName + " - leaving amount value unmodified");
                return Math.Abs(amount).ToString("F", CultureInfo.InvariantCulture);
            }

            // Zero is tested before the sign logic, so OutputForZero wins for an exact 0. Without
            // it, zero is formatted like any other value, for example "0.00".
            if (amount == 0 && !string.IsNullOrEmpty(fs.OutputForZero))
            {
                return fs.OutputForZero;
            }

            // Negative amounts only record the sign style, and a NegativeType of 0 or less leaves
            // exportType at 0, so no sign is written. Positive amounts can be replaced outright by
            // SubstituteValueIfOver0, which skips all formatting.
            if (amount < 0)
            {
                if (fs.NegativeType > 0)
                {
                    exportType = fs.NegativeType;
                }
            }
            else if (amount > 0 && !string.IsNullOrEmpty(fs.SubstituteValueIfOver0))
            {
                return fs.SubstituteValueIfOver0;
            }

            string formatExp = DetermineFormatExp(fs);

            // Invariant culture guarantees "." as the decimal point and no grouping, which is what
            // the IndexOf and the separator logic below rely on.
            string result = Math.Abs(amount).ToString(formatExp, CultureInfo.InvariantCulture);
            // The position is taken before any replacement. Characters to the left of the decimal
            // point never move, so the position stays valid for grouping even if the decimal
            // separator has a different length. With zero decimal places there is no point,
            // decimalPos is -1, and no grouping is done.
            int decimalPos = result.IndexOf(".");

            // Standard mode forces "." and makes the replacement a no-op. A missing AMT setting
            // returns null here and also keeps ".".
            string decimalSeparator = useStandardSeparators ? "." : Settings.GetStringSetting("AMT", "ExportDecimalSeparator");

            if (decimalSeparator != null)
            {
                result = result.Replace(".", decimalSeparator);
            }

            if (!useStandardSeparators)
            {
                string thousandsSeparator = Settings.GetStringSetting("AMT", "ExportThousandSeparator");

                if (thousandsSeparator != null)
                {
                    if (decimalPos > 3)
                    {
                        // Separators are inserted from right to left, at decimalPos-3, then -6 and
                        // so on, so each insertion leaves the earlier positions unshifted. For
                        // example, "1234567,89" with "." gives "1234.567,89" and then
                        // "1.234.567,89".
                        for (int i = decimalPos - 3; i >= 1; i += -3)
                        {
                            result = result.Substring(0, i) + thousandsSeparator +
                                     result.Substring(i, result.Length - i);
                        }
                    }
                }
            }

            if (isNegative)
            {
                // The styles are 1 for a trailing minus ("12.50-"), 2 for a leading minus
                // ("-12.50") and 3 for parentheses ("(12.50)"). Any other value leaves the
                // absolute value unsigned.
                switch (exportType)
                {
                    case 1:
                        result = result + "-";
                        break;

                    case 2:
                        result = "-" + result;
                        break;

                    case 3:
                        result = "(" + result + ")";
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a custom numeric format with exactly DecimalPlaces digits after the point. For
        /// example, 3 gives "0.000", and 0 or a negative count gives "0", so the value is rounded
        /// to a whole number.
        /// </summary>
        protected static string DetermineFormatExp(Data.FieldSettings fs)
        {
            string formatExp = "0";

            if (fs.DecimalPlaces > 0)
            {
                for (int i = 1; i <= fs.DecimalPlaces; i++)
                {
                    if (i == 1)
                    {
                        formatExp = formatExp + ".0";
                    }
                    else
                    {
                        formatExp = formatExp + "0";
                    }
                }
            }

            return formatExp;
        }

        /// <summary>
        /// Looks the name up as given first. If that fails, the lookup is retried with the external
        /// name from FieldNameMapping, so internal and external names both resolve. The result is
        /// null when neither has settings.
        /// </summary>
        protected Data.FieldSettings GetFieldSettings(string fieldName)
        {
            Data.FieldSettings fs;
            fs = ctx.FieldSettingsLookup.GetFieldSettings(fieldName);

            if (fs == null)
            {
                fs = ctx.FieldSettingsLookup.GetFieldSettings(ctx.FieldNameMapping.GetExternalName(fieldName, false));
            }

            return fs;
        }

        /// <summary>
        /// Normalises a missing storage value to an empty string, so callers can test with
        /// IsNullOrEmpty or concatenate without null checks.
        /// </summary>
        protected virtual string GetStorageFieldValue(string fieldName, ExportDocument doc)
        {
            string result = doc.Workdoc.GetStorageFieldValue(fieldName);

            if (result == null)
            {
                return string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Resolves one export column to its string value. nvc is set to true only for the
        /// name-like fields VENDORNAME, VENDORNAME1, BILLTONAME, EMPLOYEENAME, EMPLOYEEASSA,
        /// DOCUMENTLINK and CLIENTNAME. Unrecognised names return an empty string. Some branches
        /// can return null, for example when VendorAddress is null or a field value is null.
        /// </summary>
        protected virtual string GetFieldValue(string fieldName, ExportDocument exportdoc, out bool nvc)
        {
            string result = "";
            // nvc must be assigned on every path because it is an out parameter. Setting it first
            // gives every branch that does not flag it the value false.
            nvc = false;

            // Both GetInternalName and the ToUpper call rely on a non-null result. Every case
            // label below is upper-case to match; a value is read under its internal name.
            string internalName = ctx.FieldNameMapping.GetInternalName(fieldName);
            fieldName = internalName.ToUpper();

            // Several labels are aliases that share a source and settings key, such as PO and
            // PONUMBER, TAX and AMOUNTTAX, ISR and ISRRETENTION, or FREIGHT and UNPLANNEDFREIGHT.
            // A change to one usually has to be mirrored in its twin.
            switch (fieldName)
            {
                case "DOCUMENTTYPE":
                    result = FormatTextForExport(exportdoc.GetFieldValue("DocumentType"), "DocumentType");
                    break;

                case "INVOICETYPE":
                    result = FormatTextForExport(exportdoc.GetFieldValue("InvoiceType"), "InvoiceType");
                    break;

                case "POTYPE":
                    result = FormatTextForExport(exportdoc.GetFieldValue("POType"), "POType");
                    break;
                    
                case "ERPDOCTYPE":
                    // Taken from the document's SAPDocType property with no substitution rule
                    // applied.
                    result = exportdoc.SAPDocType;
                    break;

                case "COMPANYCODE":
                    result = FormatTextForExport(exportdoc.GetFieldValue("CompanyCode"), "CompanyCode");

                    break;
                case "INVOICENUMBER":
                    result = FormatTextForExport(exportdoc.GetFieldValue("InvoiceNumber"), "InvoiceNumber");
                    break;

                case "INVOICEDATE":
                    result = FormatDateForExport(exportdoc.GetFieldValue("InvoiceDate"));
                    break;

                case "VENDORID":
                    // When IsSetVendorToValid is true, the vendor identifiers are exported blank
                    // rather than taken from the document. The same rule governs the next three
                    // cases.
                    if (exportdoc.IsSetVendorToValid == false)
                        result = exportdoc.GetFieldValue("VendorID");
                    else
                        result = "";
                    break;

                case "INTERNALVENDORID":
                    if (exportdoc.IsSetVendorToValid == false)
                        result = GetStorageFieldValue("InternalVendorID", exportdoc);
                    else
                        result = "";
                    break;

                case "SITEID":
                    if (exportdoc.IsSetVendorToValid == false)
                        result = exportdoc.GetFieldValue("SiteID");
                    else
                        result = "";
                    break;

                case "VENDORACCOUNTGROUP":
                    if (exportdoc.IsSetVendorToValid == false)
                        result = exportdoc.VendorAddress?.AccountGroup;
                    else
                        result = "";
                    break;

                case "VENDORNAME":
                    // Vendor names are flagged through nvc. They fall back to the literal
                    // "UNKNOWN" instead of blank when the vendor was set to valid.
                    nvc = true;

                    if (exportdoc.IsSetVendorToValid == false)
                        result = exportdoc.VendorAddress?.Name;
                    else
                        result = "UNKNOWN";
                    break;

                case "VENDORNAME1":
                    nvc = true;

                    if (exportdoc.IsSetVendorToValid == false)
                        result = exportdoc.VendorAddress?.Name;
                    else
                        result = "UNKNOWN";
                    break;

                case "BILLTONAME":
                    nvc = true;
                    result = FormatTextForExport(exportdoc.GetFieldValue("BillToName"), "BillToName");
                    break;

                case "PO":
                    result =
                    FormatTextForExport(exportdoc.GetFieldValue("PONumber"), 
                        "PONumber");
                    break;

                case "PONUMBER":
                    result =
                    FormatTextForExport(exportdoc.GetFieldValue("PONumber"),
                        "PONumber");
                    break;

                case "POEXTENSION":
                    result =
                    FormatTextForExport(exportdoc.GetFieldValue("POExtension"),
                        "POExtension");
                    break;

                case "TAX":
                    result =
                    FormatAmountForExport(exportdoc.Tax,
                        "AmountTax");
                    break;

                case "AMOUNTTAX":
                    result =
                    FormatAmountForExport(exportdoc.Tax,
                        "AmountTax");
                    break;

                case "TAXRATE1":
                case "TAXRATE2":
                case "TAXRATE3":
                case "TAXRATE4":
                    // These cases use the mapped internal name, in its original casing, both to
                    // read the field and to find its settings. All other cases use fixed literal
                    // names.
                    result = FormatAmountForExport(StringUtils.ToDouble(exportdoc.GetFieldValue(internalName)), internalName);
                    break;

                case "TAXAMOUNT1":
                case "TAXAMOUNT2":
                case "TAXAMOUNT3":
                case "TAXAMOUNT4":
                    result = FormatAmountForExport(StringUtils.ToDouble(exportdoc.GetFieldValue(internalName)), internalName);
                    break;
                case "WITHHOLDINGTAX":
                    result =
                    FormatAmountForExport(exportdoc.WHTax,
                        "AmountWithholdingTax");
                    break;
                case "ISR":
                    result =
                    FormatAmountForExport(exportdoc.ISR,
                        "ISRRetention");
                    break;

                case "ISRRETENTION":
                    result =
                    FormatAmountForExport(exportdoc.ISR,
                        "ISRRetention");
                    break;
                    
                case "INVOICETOTAL":
                    result =
                    FormatAmountForExport(exportdoc.Total,
                        "AmountTotal");

                    break;

                case "AMOUNTTOTAL":
                    result =
                    FormatAmountForExport(exportdoc.Total,
                        "AmountTotal");
                    break;

                case "PST":
                    result =
                    FormatAmountForExport(exportdoc.PST,
                        "PST");
                    break;

                case "HST":
                    result =
                    FormatAmountForExport(exportdoc.HST,
                        "HST");
                    break;

                case "ICMS":
                    result =
                    FormatAmountForExport(exportdoc.ICMS,
                        "ICMS");
                    break;

                case "DISCOUNT":
                    result =
                    FormatAmountForExport(StringUtils.ToDouble(exportdoc.GetFieldValue("AmountDiscount")),
                        "AmountDiscount");
                    break;

                case "AMOUNTDISCOUNT":
                    result =
                    FormatAmountForExport(StringUtils.ToDouble(exportdoc.GetFieldValue("AmountDiscount")),
                        "AmountDiscount");

                    break;

                case "UNPLANNEDFREIGHT":
                    // When storage field MiscChargesProcessed is "X", the document's computed
                    // UnplannedDeliveryCost is exported. Otherwise the freight field is parsed
                    // from its text. Both are formatted with the AmountFreightPrepaidAndAdded
                    // settings.
                    if (exportdoc.Workdoc.GetStorageFieldValue("MiscChargesProcessed") == "X")
                        result = FormatAmountForExport(exportdoc.UnplannedDeliveryCost, "AmountFreightPrepaidAndAdded");
                    else
                        result = FormatAmountForExport(StringUtils.ToDouble(exportdoc.GetFieldValue("AmountFreightPrepaidAndAdded")), "AmountFreightPrepaidAndAdded");

                    break;

                case "FREIGHT":
                    if (exportdoc.Workdoc.GetStorageFieldValue("MiscChargesProcessed") == "X")
                        result = FormatAmountForExport(exportdoc.UnplannedDeliveryCost, "AmountFreightPrepaidAndAdded");
                    else
                        result = FormatAmountForExport(StringUtils.ToDouble(exportdoc.GetFieldValue("AmountFreightPrepaidAndAdded")), "AmountFreightPrepaidAndAdded");
                    break;

                case "MISC":
                    result =
                    FormatAmountForExport(StringUtils.ToDouble(exportdoc.GetFieldValue("AmountMisc")),
                        "AmountMisc");
                    break;

                case "AMOUNTMISC":
                    result =
                    FormatAmountForExport(StringUtils.ToDouble(exportdoc.GetFieldValue("AmountMisc")),
                        "AmountMisc");
                    break;

                case "CURRENCY":
                    result =
                    FormatTextForExport(exportdoc.GetFieldValue("Currency"),
                        "Currency");
                    break;

                case "PORNUMBER":
                    result =
                    FormatTextForExport(exportdoc.GetFieldValue("PORNumber"),
                        "PORNumber");
                    break;

                case "PORSUBSCRIBERNO":
                    result =
                    FormatTextForExport(exportdoc.PORSubNo,
                        "PORSubscriberNo");
                    break;

                case "PAYMENTREFERENCE":
                    result =
                    FormatTextForExport(exportdoc.GetFieldValue("PaymentReference"),
                        "PaymentReference");
                    break;

                case "BANKACCOUNT":
                    result =
                    FormatTextForExport(exportdoc.GetFieldValue("BankAccount"),
                        "BankAccount");
                    break;

                case "BANKACCOUNTCODE":
                    result =
                    exportdoc.GetFieldValue("BankAccountCode");
                    break;

                case "EMPLOYEEID":
                    result =
                    exportdoc.GetFieldValue("EmployeeID");
                    break;

                case "EMPLOYEENAME":
                    nvc = true;
                    // EMPLOYEENAME and EMPLOYEEASSA both read the EmployeeASSA field.
                    result =
                    exportdoc.GetFieldValue("EmployeeASSA");
                    break;

                case "EMPLOYEEASSA":
                    nvc = true;
                    result =
                    exportdoc.GetFieldValue("EmployeeASSA");
                    break;

                case "SCANDATE":
                    result =
                    FormatDateForExport(GetStorageFieldValue("ScanDate", exportdoc));
                    break;

                case "BATCHNAME":
                    result =
                    GetStorageFieldValue("BatchName", exportdoc);
                    break;

                case "DOCCLASS":
                    result =
                    exportdoc.Workdoc.DocClassName;
                    break;

                case "INVALIDREASON":
                    // A non-empty InvalidReason field on the document takes precedence over the
                    // document's Error text.
                    if (string.IsNullOrEmpty(exportdoc.GetFieldValue("InvalidReason")) == false)
                        result = exportdoc.GetFieldValue("InvalidReason");
                    else
                        result = exportdoc.Error;
                    break;

                case "INVALIDREASONCODE":
                    // Without an invalid reason, the code comes from IVR DefaultExportCode, which
                    // is "0" when unset.
                    if (exportdoc.InvalidReason == null)
                        result = Settings.GetStringSetting("IVR", "DefaultExportCode", "0");
                    else
                        result =
                        exportdoc.InvalidReason.ExportCode;
                    break;

                case "INVALIDREASONRULE":
                    if (exportdoc.InvalidReason != null)
                        result =
                        exportdoc.InvalidReason.RuleID;
                    else
                        result =
                        string.Empty;

                    break;

                case "ACCOUNTNUMBER":
                    result =
                    FormatTextForExport(
                        exportdoc.GetFieldValue("AccountNumber"),
                        "AccountNumber");
                    break;

                case "IBAN":
                    result =
                    FormatTextForExport(exportdoc.GetFieldValue("IBAN"),
                        "IBAN");
                    break;

                case "BIC":
                    // A missing BIC field leaves the result as the empty string set at the top.
                    // The break before the assignment means GetFieldValue is never called for it.
                    // YOURREF below works the same way.
                    if (exportdoc.FieldExists("BIC") == false)
                        break;
                    else
                        result =
                    FormatTextForExport(exportdoc.GetFieldValue("BIC"),
                        "BIC");
                    break;

                case "YOURREF":
                    if (exportdoc.FieldExists("YourRef") == false)
                        break;
                    else
                        result =
                    FormatTextForExport(exportdoc.GetFieldValue("YourRef"),
                        "YourRef");
                    break;

                case "URN":
                    result =
                    GetStorageFieldValue("URN", exportdoc);
                    break;

                case "EXCHANGERATE":
                    result =
                    FormatAmountForExport(exportdoc.ExchangeRate == null ? 0 : (double)exportdoc.ExchangeRate,
                        "ExchangeRate");
                    break;

                case "PAYMENTMETHOD":
                    // && binds tighter than ||, so this reads "no invalid reason, or a rule that
                    // is neither SETVENDORTOVALID nor SETVENDORANDPOTOVALID". When it fails, the
                    // result stays "". The next three cases repeat the same guard.
                    if (exportdoc.InvalidReason == null || exportdoc.InvalidReason.RuleID != "SETVENDORTOVALID" && exportdoc.InvalidReason.RuleID != "SETVENDORANDPOTOVALID")
                        result = exportdoc.VendorAddress?.PaymentMethods;
                    break;

                case "WITHHOLDINGTAXCODE":
                    if (exportdoc.InvalidReason == null || exportdoc.InvalidReason.RuleID != "SETVENDORTOVALID" && exportdoc.InvalidReason.RuleID != "SETVENDORANDPOTOVALID")
                        result = exportdoc.VendorAddress?.WHTaxDetails;
                    break;

                case "ALTERNATEPAYEE":
                    if (exportdoc.InvalidReason == null || exportdoc.InvalidReason.RuleID != "SETVENDORTOVALID" && exportdoc.InvalidReason.RuleID != "SETVENDORANDPOTOVALID")
                    {
                        // An alternate payee captured on the document wins over the one stored on
                        // the vendor address.
                        if (exportdoc.HasAlternativePayee)
                            result = exportdoc.GetFieldValue("AlternatePayee");
                        else
                            result = exportdoc.VendorAddress?.AlternatePayee;
                    }
                    break;

                case "PERMITTEDPAYEE":
                    if (exportdoc.InvalidReason == null || exportdoc.InvalidReason.RuleID != "SETVENDORTOVALID" && exportdoc.InvalidReason.RuleID != "SETVENDORANDPOTOVALID")
                        result = exportdoc.VendorAddress?.PermittedPayee;
                    break;

                case "STATUS":
                    // The value comes from the EXP DBStatusExported setting rather than from the
                    // document, so it is the same for every document.
                    result = Settings.GetStringSetting("EXP", "DBStatusExported");
                    break;

                case "DOCUMENTLINK":
                    nvc = true;
                    result =
                    exportdoc.DocLink;
                    break;

                case "ERPPOTYPE":
                    // ERPPOTYPE and BUSINESSUNIT both export POExtension. Each is gated by its own
                    // PON boolean setting, and the result stays "" otherwise.
                    if (exportdoc.FieldExists("POExtension") &&
                        Settings.GetBooleanSetting("PON", "JDEPO"))
                    {
                        result =
                        exportdoc.GetFieldValue("POExtension");
                    }
                    break;

                case "BUSINESSUNIT":
                    if (exportdoc.FieldExists("POExtension") && Settings.GetBooleanSetting("PON", "PeoplesoftPO"))
                    {
                        result =
                        exportdoc.GetFieldValue("POExtension");
                    }
                    break;

                case "DELIVERYNOTE":
                    result =
                    GetDeliveryNotes(exportdoc);
                    break;

                case "DUEDATE":
                    result =
                    FormatDateForExport(exportdoc.GetFieldValue("DueDate"));
                    break;

                case "DELIVERYDATE":
                    result =
                    FormatDateForExport(exportdoc.GetFieldValue("DeliveryDate"));
                    break;

                case "CUSTOM1":
                    // Custom fields are formatted according to the FieldType in their own
                    // settings, not as fixed text.
                    result =
                    FormatCustomField(exportdoc.GetField("Custom1"));
                    break;

                case "CUSTOM2":
                    result =
                    FormatCustomField(exportdoc.GetField("Custom2"));
                    break;

                case "CUSTOM3":
                    result =
                    FormatCustomField(exportdoc.GetField("Custom3"));
                    break;

                case "CUSTOM4":
                    result =
                    FormatCustomField(exportdoc.GetField("Custom4"));
                    break;

                case "CUSTOM5":
                    result =
                    FormatCustomField(exportdoc.GetField("Custom5"));
                    break;

                case "CLIENTID":
                    result =
                    GetStorageFieldValue("ClientID", exportdoc);
                    break;

                case "CLIENTNAME":
                    nvc = true;
                    result =
                    Settings.ClientData.ClientName;
                    break;

                case "INVOICECODECN":
                    result =
                    FormatTextForExport(
                        exportdoc.GetFieldValue("InvoiceCodeCN"),
                        "InvoiceCodeCN");
                    break;

                case "PASSWORDCN":
                    string password = exportdoc.GetFieldValue("PasswordCN");
                    // Spaces are removed; a null password passes through as null.
                    if (!string.IsNullOrEmpty(password))
                    {
                        password = password.Replace(" ", "");
                    }
                    result =
                    password;

                    break;

                case "VENDORVATREGNO":
                    result =
                    FormatTextForExport(exportdoc.GetFieldValue("VendorVATRegNo"),
                        "VendorVATRegNo");

                    break;

                case "BILLTOVATREGNO":
                    result =
                    FormatTextForExport(
                        exportdoc.GetFieldValue("BillToVATRegNo"),
                        "BillToVATRegNo");
                    break;


                case "MEXICANUUID":
                    result = FormatTextForExport(exportdoc.GetFieldValue("MexicanUUID"),
                        "MexicanUUID");
                    break;

                case "NETAMOUNT":
                // Both names export NetAmount with the AmountSubtotal settings.
                case "AMOUNTSUBTOTAL":
                    result =
                    FormatAmountForExport(exportdoc.NetAmount,
                        "AmountSubtotal");
                    break;

            }

            return result;
        }

        /// <summary>
        /// Maps a line-item column key to its export key, ignoring letter case. For example,
        /// "invoiceimageline" maps to "DistillerLine". An unmapped key is returned exactly as
        /// passed, in its original casing.
        /// </summary>
        protected string GetLineDataKey(string key)
        {
            string rekey = key.ToUpper();

            if(lineDataKeyMapping == null)
            {
                lineDataKeyMapping = new Dictionary<string, string>();
                lineDataKeyMapping["INVOICEIMAGELINE"] = "DistillerLine";
                // The column-name constants are upper-cased to match rekey. Indexer assignment
                // overwrites rather than throws, so if two constants upper-case to the same text,
                // the later mapping wins.
                lineDataKeyMapping[LineItemColumnNames.VATRate.ToUpper()] = "TaxRate";
                lineDataKeyMapping[LineItemColumnNames.Discount.ToUpper()] = "Discount";
                lineDataKeyMapping[LineItemColumnNames.Description.ToUpper()] = "Description";
                lineDataKeyMapping[LineItemColumnNames.MaterialNo.ToUpper()] = "MaterialNo";
                lineDataKeyMapping[LineItemColumnNames.PO.ToUpper()] = "PO";
                lineDataKeyMapping[LineItemColumnNames.PriceUnit.ToUpper()] = "PriceUnit";
                lineDataKeyMapping[LineItemColumnNames.Quantity.ToUpper()] = "Quantity";
                lineDataKeyMapping[LineItemColumnNames.UnitPrice.ToUpper()] = "UnitPrice";
                lineDataKeyMapping[LineItemColumnNames.UOM.ToUpper()] = "UOM";
                lineDataKeyMapping[LineItemColumnNames.Total.ToUpper()] = "Total";
                lineDataKeyMapping[LineItemColumnNames.VATAmount.ToUpper()] = "VATAmount";
            }
        
            if (!lineDataKeyMapping.ContainsKey(rekey))
            {
                return key;
            }

            return lineDataKeyMapping[rekey];
        }


        /// <summary>
        /// Returns the delivery note after its substitution rule is applied, or an empty string
        /// when the field does not exist on the document.
        /// </summary>
        protected string GetDeliveryNotes(ExportDocument doc)
        {
            string result = "";

            if (doc.FieldExists("DeliveryNote"))
            {
                result = doc.GetFieldValue("DeliveryNote");
                result = FormatTextForExport(result, "DeliveryNote");
            }

            return result;
        }

        /// <summary>
        /// Formats the exchange rate with five rounded decimals, or returns "" when there is none.
        /// For example, 1.23456789 gives "1.23457". The "#" drops a leading zero, so 0.5 gives
        /// ".50000".
        /// </summary>
        protected string CalculateExchangeRate(ExportDocument exportdoc)
        {
            string exchangeRate = "";

            double? dblExchangeRate = exportdoc.ExchangeRate;

            if (dblExchangeRate != null)
            {
                // string.Format uses the current culture, so a decimal comma can appear. Replacing
                // "," with "." yields a dot either way, and the format has no grouping that the
                // replacement could corrupt.
                exchangeRate = string.Format("{0:#.00000}", dblExchangeRate).Replace(",", ".");
            }

            return exchangeRate;
        }

        /// <summary>
        /// This base returns false, so Execute does nothing here. An exporter becomes active only
        /// by overriding this property.
        /// </summary>
        public virtual bool Enabled
        {
            get { return false; }
        }



        /// <summary>
        /// The order is fixed. Export runs first, then ExportError is checked. A non-empty error
        /// throws before UpdateExportStatus, so a failed document is never marked as exported with
        /// this type.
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

                doc.UpdateExportStatus(this.ExportType);
            }
        }

        /// <summary>
        /// The base implementation produces no output. An overriding exporter writes the document
        /// here and reports failure through doc.ExportError, which Execute turns into an
        /// ExportException.
        /// </summary>
        public virtual void Export(ExportDocument doc, string path)
        {

        }

    }
}
