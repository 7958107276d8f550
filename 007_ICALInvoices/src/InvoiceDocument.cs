using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using System.IO;
using ICAL.Framework.Util.Numbers;
using ICAL.Invoices.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Component;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.Invoices.Util.AmountAccess;

namespace ICAL.Invoices
{
	/// <summary>
	/// Captiva image processing document for invoices.
	/// Provides utility functions for validation of and marker insertion in invoice documents.
	/// Constructor passes invoice image document to base class.
	/// </summary>
	///<remarks>New in version 1.1 beta (April 2011).</remarks>
	public class InvoiceDocument : InvoicesBase
	{
		private IWorkdoc doc;
		private double? sumMiscHeaderCharges = null;
		private bool? multiLineLimits = null;
		private bool? chinese = null;
		private bool? japenese = null;
		private bool? korean = null;
		private Data.Tolerance tolerance = null;
		private Data.DocumentFlags flags = null;
		private Data.DocumentConditions conditions = null;
		private Data.InvalidReasonType invalidReason = null;
		private string textUpperCase;
		private double[] xResolutionFactors;
		private double[] yResolutionFactors;
		private IAddressSearchField vendorAddressField;
		private IAddressSearchField employeeAddressField;
		private string vendorKey;
		private string employeeKey;
		private PositionComparator positionComparator;
		private Dictionary<string, IFieldAccessor> fieldAccessorCache;
		private IVATTable vatTable;
		private IAmountFieldAccessor amountFieldAccesor;

		#region Invoice Document Properties

		/// <summary>
		/// The invoice image document this instance works with.
		/// </summary>
		public IWorkdoc Workdoc
		{
			get { return doc; }
		}

		/// <summary>
		/// Uppercase version of full document text.
		/// </summary>
		/// <remarks>Offers notable performance advantage when called repeatedly,
		///  so this property should be preferably used in favor of IWorkdoc.Text.</remarks>
		public string TextUpperCase
		{
			get
			{
				if (textUpperCase == null)
				{
					// Cached on first read; later changes to the document text are not picked up
					// until a new instance is made.
					textUpperCase = Workdoc.Text.ToUpper();
				}
				return textUpperCase;
			}
		}

		/// <summary>
		/// Type-safe access to invalid reason.
		/// </summary>
		public Data.InvalidReasonType InvalidReason
		{
			get
			{
				if (invalidReason == null)
				{
					// A null result is not cached, so with no matching reason the lookup runs
					// again on every read.
					invalidReason = ResolveInvalidReason();
				}
				return invalidReason;
			}
		}

		/// <summary>
		/// Sum of tax fields.
		/// </summary>
		/// <param name="export">Whether sum is required for export</param>
		/// <returns>Tax amount sum</returns>
		public double SumTax(bool export)
		{
			double sumTax = 0d;

			// With VAT table extraction on, only the table rows count and the separate tax header
			// fields are ignored.
			if (Settings.GetBooleanSetting("TAX", "ExtractTaxIntoVATTable") && VATTable != null)
			{ 
				var table = VATTable;
				for (int i = 0; i < table.RowCount; i++)
				{
					sumTax += AmountUtils.Convert(table.GetTaxAmount(i), Workdoc.Id);
				}
			}
			else
			{
				double icmsTax = 0;
				double pstTax = 0;
				double hstTax = 0;

				if (export)
				{
					// ICMS tax for Brazil export
					icmsTax = GetFieldValueAsAmount(FieldNames.ICMS, true);
				}
				// PST tax for Canada
				pstTax = GetFieldValueAsAmount(FieldNames.PST, true);
				hstTax = GetFieldValueAsAmount(FieldNames.HST, true);

				// Without an AmountTax field the result is zero even if PST, HST or ICMS hold
				// values.
				if (FieldExists(FieldNames.AmountTax))
				{
					sumTax = pstTax + icmsTax + hstTax + GetFieldValueAsAmount(FieldNames.AmountTax, true);
				}
			}
			return sumTax;
		}

		/// <summary>
		/// Sum of miscelleanous charges across document header fields sharing the same configured prefix.
		/// Values are expected in local amounts format with no decimal places.
		/// </summary>
		public double SumMiscHeaderCharges
		{
			get
			{
				if (sumMiscHeaderCharges == null)
				{
					sumMiscHeaderCharges = 0.0d;
					for (int i = 0; i < Workdoc.FieldCount; i++)
					{
						// Matching is by prefix and case-insensitive, so "AmountMisc",
						// "AmountMisc2" and "amountmiscX" all add up.
						if (Workdoc.GetField(i).Name.ToUpper().StartsWith(FieldNames.AmountMisc.ToUpper()))
						{
							// Tolerance is read first, so the no-decimal-places setting of the
							// document's tolerance group decides how each value is parsed.
							sumMiscHeaderCharges += AmountUtils.Convert(Workdoc.GetField(i).Text, Workdoc.Id, Tolerance.NoDecimalPlaces);
						}
					}
				}
				return sumMiscHeaderCharges.Value;
			}
		}

		/// <summary>
		/// Gets tolerance taking settings TOL and currency detection into account.
		/// </summary>
		public Tolerance Tolerance
		{
			get
			{
				if (tolerance == null)
				{
					tolerance = new Tolerance();
					string toleranceGroup = "1";
					// Only the first invoice page is read, so a currency given on later pages does
					// not pick the tolerance group.
					string currency = GetFieldValue(FieldNames.Currency); // page 1 only

					if (string.IsNullOrEmpty(currency))
					{
						// Group 2 is used only when no currency was read, the class is not a
						// Chinese one, and Japanese or Korean text was found; otherwise group 1.
						if (Workdoc.DocClassName == null || Workdoc.DocClassName.ToUpper().Left(10) != "INVOICE_CN")
						{
							if (Japanese || Korean)
							{
								toleranceGroup = "2";
							}
						}
					}

					// This default is kept unless a currency read from the document has an exact
					// ISO code match in the lookup.
					tolerance = GetToleranceForGroup(toleranceGroup);

					// detect currency if available
					if (!string.IsNullOrEmpty(currency))
					{
						// get tolerance group for currency
						var matchingCurrencies = ctx.CurrencyLookup.GetCurrencies().Where(cur => cur.ISOCode == currency);
						if (matchingCurrencies.Any())
						{
							toleranceGroup = matchingCurrencies.First().ToleranceGroup.ToString();
							tolerance = GetToleranceForGroup(toleranceGroup);
						}
					}

					// Zero tolerances are raised to 0.0001 so comparisons still allow for floating
					// point rounding; the user exit below may still overwrite them.
					if(tolerance.HeaderTolerance == 0.0d)
					{
						tolerance.HeaderTolerance = 0.0001;
					}

					if (tolerance.TableRowTolerance == 0.0d)
					{
						tolerance.TableRowTolerance = 0.0001;
					}

					if (tolerance.TaxTolerance == 0.0d)
					{
						tolerance.TaxTolerance = 0.0001;
					}

					if (ctx.UserExits.SetTolerance != null) // user exit may set tolerances based on arbitrary document features
					{
						ctx.UserExits.SetTolerance(tolerance, Workdoc);
					}
				}
				return tolerance;
			}
		}

		private Tolerance GetToleranceForGroup(string group)
		{
			Tolerance tolerance = new Tolerance();
			var setting = Settings.GetDictionarySetting("TOL", "HeaderTolerance");
			if (setting != null && setting.ContainsKey(group))
			{
				// Only the HeaderTolerance dictionary is checked for the group; the other three
				// dictionaries must also contain it or the indexer fails.
				tolerance.HeaderTolerance = Settings.GetDictionarySetting("TOL", "HeaderTolerance")[group].GetDoubleValue();
				tolerance.TableRowTolerance = Settings.GetDictionarySetting("TOL", "TableRowTolerance")[group].GetDoubleValue();
				tolerance.TaxTolerance = Settings.GetDictionarySetting("TOL", "TaxTolerance")[group].GetDoubleValue();
				tolerance.NoDecimalPlaces = Settings.GetDictionarySetting("TOL", "NoDecimalPlaces")[group].GetBooleanValue();
			}
			return tolerance;
		}

		/// <summary>
		/// Document conditions resolved from document text.
		/// </summary>
		public Data.DocumentConditions Conditions
		{
			get
			{
				if (conditions == null)
				{
					conditions = new Data.DocumentConditions();

					conditions.Bulgarian = false;
					conditions.Russian = false;
					conditions.NotaFiscal = false;
					// Yen here means Japanese or Korean cues were found, not that the currency is
					// yen.
					conditions.Yen = Japanese || Korean;

					// Only text lines of the first page are joined; the loop stops at the first
					// line on a later page, assuming lines are ordered by page.
					if (Workdoc.PageCount > 0)
					{
						var builder = new StringBuilder();
						for (int i = 0; i < Workdoc.TextLineCount; i++)
						{
							ITextBlock line = Workdoc.GetTextLine(i);
							if (line.PageIndex > 0)
							{
								break;
							}

							builder.Append(" " + line.Text);
						}

						if (builder.Length > 0)
						{
							string text = builder.ToString().ToUpper();

							conditions.NotaFiscal = text.Contains("NOTA") && text.Contains("FISCAL");
							conditions.Bulgarian = text.Contains("FAKTURA") && text.Contains("DDS");
							conditions.Russian = text.Contains("STOIMOSTJ");
						}
					}
				}

				return conditions;
			}
		}

		/// <summary>
		/// Document flags such as reasons for whether verification suites should be skipped.
		/// PO based.
		/// </summary>
		public Data.DocumentFlags Flags
		{
			get
			{
				if (flags == null)
				{
					flags = new Data.DocumentFlags();
					// InvalidReason is resolved before any flag, and the user exit at the end runs
					// last so it can override every flag set here.
					string ruleId = InvalidReason == null ? null : InvalidReason.RuleID;

					// determine whether document skips verification
					flags.FI = GetFieldValue(FieldNames.InvoiceType) == "NON-PO" && Settings.GetBooleanSetting("TAB", "SKIPFORNOPO");
					flags.Service = !MultiLineLimits && GetFieldValue(FieldNames.POType) == "SERVICE" && Settings.GetBooleanSetting("TAB", "SKIPFORSERVICE");
					flags.Credit = GetFieldValue(FieldNames.DocumentType) == "CREDIT" && Settings.GetBooleanSetting("TAB", "SKIPFORCREDIT");
					flags.Invalid = ruleId == "SETAMOUNTSTOVALID";
					flags.MIRA = Workdoc.GetStorageFieldValue("MIRA") == "YES" && Settings.GetBooleanSetting("TAB", "SKIPFORMIRA");
					flags.PONotReleased = !string.IsNullOrEmpty(Workdoc.GetStorageFieldValue("POReleaseFlag")) && Settings.GetBooleanSetting("TAB", "SkipForUnreleasedPO");
					flags.NoVendor = ruleId == "SETVENDORANDPOTOVALID" || ruleId == "SETVENDORTOVALID";
					flags.NoPO = ruleId == "SETVENDORANDPOTOVALID" || ruleId == "SETPOTOVALID";
					// line item validation is skipped unless all of the following conditions are met
					flags.NoLineItems = !(Settings.GetBooleanSetting("TAB", "ExtractLineItems") 
						&& !(ruleId == "SETVENDORANDPOTOVALID")
						&& ((!FieldExists(FieldNames.LineItems) || ctx.FieldSettingsLookup.GetFieldSettings(FieldNames.LineItems).Active))
						&& !Settings.GetBooleanSetting("TAB", "NeverValidateLineItems") 
						&& !(ruleId == "SETPOTOVALID" && Settings.GetBooleanSetting("TAB", "SkipForInvalidPO"))
						&& !(ruleId == "SETVENDORTOVALID" && Settings.GetBooleanSetting("TAB", "SkipForInvalidVendor"))
						&& !(Workdoc.GetStorageFieldValue("UtilityFlag") == "YES" && Settings.GetBooleanSetting("TAB", "SkipForUtilityVendor")));
					// TPF checks
					flags.ThirdPartyFreight = Workdoc.GetStorageFieldValue("ThirdPartyFreight") == "YES" || ruleId == "THIRDPARTYFREIGHT";

					if (ctx.UserExits.SetDocFlags != null) // user exit may set flags based on arbitrary document features
					{
						ctx.UserExits.SetDocFlags(Workdoc, flags);
					}
				}
				return flags;
			}
		}

		/// <summary>
		/// Specifies whether multiline limits are in use.
		/// </summary>
		public bool MultiLineLimits
		{
			get
			{
				if (multiLineLimits == null)
				{
					// Cached after first read, and Reset clears it, so storage changes to
					// tmpLimits are seen only after Reset.
					multiLineLimits = Workdoc.GetStorageFieldValue("tmpLimits") == "YES" && !Settings.GetBooleanSetting("TAB", "SkipForMultiLineLimits");
				}
				return multiLineLimits.Value;
			}
		}

		/// <summary>
		/// Gets whether the document seems to be Chinese.
		/// </summary>
		public bool Chinese
		{
			get
			{
				if (chinese == null)
				{
					CheckCJK();
				}
				return chinese.Value;
			}
		}

		/// <summary>
		/// Gets whether the document seems to be Japanese, yen currency or JJJJGGGGAAAAAAAA found.
		/// </summary>
		public bool Japanese
		{
			get
			{
				if (japenese == null)
				{
					CheckCJK();
				}
				return japenese.Value;
			}
		}

		/// <summary>
		/// Gets whether the document seems to be Korean or won currency found.
		/// </summary>
		public bool Korean
		{
			get
			{
				if (korean == null)
				{
					CheckCJK();
				}
				return korean.Value;
			}
		}

		/// <summary>
		/// Gets whether the document is based on the Chinese invoice document class.
		/// </summary>
		public bool ChineseClass
		{
			// True either by class name prefix, ignoring case, or when the class was changed but
			// the storage field OriginalClass still names the Chinese class.
			get { return
					(Workdoc.DocClassName != null && Workdoc.DocClassName.StartsWith(DocumentClassNames.INVOICES_CN, StringComparison.InvariantCultureIgnoreCase)) ||
					Workdoc.GetStorageFieldValue("OriginalClass") == DocumentClassNames.INVOICES_CN;
			}
		}

		/// <summary>
		/// Gets the average height of the words on the first page below its top tenth.
		/// </summary>
		public double AvgFontSize
		{
			get
			{
				var dd = ctx.GetDocumentData(Workdoc);
				if (!dd.AvgFontSize.HasValue)
				{
					int count = 0;
					int sum = 0;
					IImage page0 = Workdoc.PageCount > 0 ? Workdoc.GetImage(0) : null;
					// Words in the top tenth of page 1 are skipped; with no pages the limit is 0,
					// so only words touching the very top are excluded.
					int limit = page0 != null ? page0.Height / 10 : 0;
					for(int i = 0; i< Workdoc.WordCount; i++)
					{
						IWord word = Workdoc.GetWord(i);
						if(word.PageIndex > 0)
						{
							break;
						}
						if(word.Top > limit)
						{
							count++;
							sum += word.Height;
						}
					}
					// The result is cached in shared document data, so it is computed once per
					// document, not per instance. Example: heights 20 and 30 give 25.0.
					dd.AvgFontSize = count > 0 ? (double)sum / (double)count : 0.0d;
				}
				return dd.AvgFontSize.Value;
			}
		}

		/// <summary>
		/// Provides access to the document's vendor address.
		/// Requires configuration in '_AddressSearch_VendorAddress'.
		/// </summary>
		public IAddressSearchField VendorAddressField
		{
			get
			{
				if (vendorAddressField == null)
				{
					if (ctx.VendorAddressFieldFactory != null)
					{
						vendorAddressField = ctx.VendorAddressFieldFactory.GetAddressSearchField(Workdoc);
					}
				}
				return vendorAddressField;
			}
		}

		/// <summary>
		/// Provides access to the document's employee address (Also NonPO line items).
		/// Requires configuration in '_AddressSearch_EmployeeAddress'.
		/// </summary>
		public IAddressSearchField EmployeeAddressField
		{
			get
			{
				if (employeeAddressField == null)
				{
					if (ctx.EmployeeAddressFieldFactory != null)
					{
						employeeAddressField = ctx.EmployeeAddressFieldFactory.GetAddressSearchField(Workdoc);
					}
				}
				return employeeAddressField;
			}
		}

		/// <summary>
		/// Composite vendor key compatible with BestReview configuration which requires specified columns to be read from table 'VendorMaster' in SQL.
		/// </summary>
		public string VendorKey
		{
			get
			{
				if (vendorKey == null)
				{
					var utility = new VendorUtils(ctx.Settings);
					vendorKey = utility.BuildVendorKey(GetFieldValue(FieldNames.VendorID), GetFieldValue(FieldNames.SiteID), Workdoc.GetStorageFieldValue("InternalVendorID"));
				}
				return vendorKey;
			}
		}

		/// <summary>
		/// Clears the stored vendor key causing it to be recalculated on next use.
		/// </summary>
		public void ResetVendorKey()
		{
			vendorKey = null;
		}

		/// <summary>
		/// Composite employee key compatible with BestReview configuration which requires "CompleteEmployeeID" to be read from table 'PCard_EmployeeMaster' in SQL.
		/// </summary>
		public string EmployeeKey
		{
			get
			{
				if (employeeKey == null)
				{
					var utility = new VendorUtils(ctx.Settings);
					employeeKey = utility.AdjustEmployeeID(GetFieldValue(FieldNames.EmployeeID), true);
				}
				return employeeKey;
			}
		}

		/// <summary>
		/// Provides access to a position comparator capable of comparing positions in tests resolved at 300 dpi.
		/// </summary>
		public PositionComparator PositionComparator
		{
			get
			{
				if (positionComparator == null)
				{
					if (yResolutionFactors == null)
					{
						InitResolutionFactors();
					}
					positionComparator = new PositionComparator(xResolutionFactors, yResolutionFactors);
				}

				return positionComparator;
			}
		}

		/// <summary>
		/// Indicates whether global decimal notation of document is comma or period.
		/// </summary>
		public DecimalNotation DecimalNotation{get;set;}

		/// <summary>
		/// Returns an initialized instance of a <code>IVATTable</code>.
		/// </summary>
		public IVATTable VATTable
		{
			get
			{
				if (vatTable == null)
				{
					if (ctx.VATTableFactory != null)
					{
						vatTable = ctx.VATTableFactory.GetVATTable(Workdoc);
					}
				}
				return vatTable;
			}
		}

		#endregion

		/// <summary>
		/// Constructs the invoice document.
		/// </summary>
		/// <param name="ctx">Context to use</param>
		/// <param name="doc">invoice image document to work with</param>
		public InvoiceDocument(ProjectContext ctx, IWorkdoc doc) : base(ctx)
		{
			this.doc = doc;
		}

		/// <summary>
		/// Apply language conversion to the string if possible, else return string.
		/// </summary>
		/// <param name="mode">Conversion mode</param>
		/// <param name="str">String to be converted</param>
		/// <returns></returns>
		private string ApplyLanguageConversion(LanguageTranslationMode mode, string str)
		{
			if (ctx.ComponentUtils == null)
			{
				return str;
			}
			return ctx.ComponentUtils.ApplyLanguageConversion(mode, str, true);
		}

		/// <summary>
		/// Checks whether current document contains CJK text.
		/// </summary>
		private void CheckCJK()
		{
			var text = TextUpperCase;
			// All three flags are set together on the first read of any of them, and stay fixed
			// until a new instance is made, as Reset does not clear them.
			chinese = text.Contains(ApplyLanguageConversion(LanguageTranslationMode.CJKT, "票"));
			japenese = text.Contains("IN JPY")      // English
				// yen currency markers
				|| text.Contains("￥")     // full width yen
				|| text.Contains("¥")     // narrow yen
				// Japanese terms
				|| text.Contains("請")
				|| text.Contains("求")
				|| text.Contains(ApplyLanguageConversion(LanguageTranslationMode.CJKT, "円"))
				|| text.Contains(ApplyLanguageConversion(LanguageTranslationMode.CJKT, "￥"))
				|| text.Contains(ApplyLanguageConversion(LanguageTranslationMode.CJKT, "請"))
				|| text.Contains(ApplyLanguageConversion(LanguageTranslationMode.CJKT, "求"))
				|| text.Contains("JJJJGGGGAAAAAAAA"); // characters in a row used as placeholders for yen currency
			korean = text.Contains("거")
				|| text.Contains("액")
				|| text.Contains(ApplyLanguageConversion(LanguageTranslationMode.CJKT, "거"))
				|| text.Contains(ApplyLanguageConversion(LanguageTranslationMode.CJKT, "액"));
		}

		/// <summary>
		/// Retrieves the value of the specified field as it appears in the image.
		/// </summary>
		/// <param name="fieldName">Name of the field in the internal naming scheme.</param>
		/// <param name="emptyValue">Value to return if value is null or empty.</param>
		/// <returns>Value as string or <paramref name="emptyValue"/> if value is null or empty.</returns>
		public string GetFieldValue(string fieldName, string emptyValue = null)
		{
			fieldName = ctx.FieldNameMapping.GetExternalName(fieldName, false);
			if (Workdoc.FieldExists(fieldName))
			{
				string fieldValue = Workdoc.GetField(fieldName).Text; // first invoice page only
				return !string.IsNullOrEmpty(fieldValue) ? fieldValue : emptyValue;
			}
			return emptyValue;
		}

		/// <summary>
		/// Retrieves the value of the specified field as it appears in the image, canonicalized as amount.
		/// </summary>
		/// <param name="fieldName">Name of the field in the internal naming scheme.</param>
		/// <param name="checkIfActive">Whether to check whether the field is configured as active, else return zero if field cannot be found or cannot be converted.</param>
		/// <returns>Value as amount or 0.00d if value is null or empty.</returns>
		public double GetFieldValueAsAmount(string fieldName, bool checkIfActive = false)
		{
			fieldName = ctx.FieldNameMapping.GetExternalName(fieldName, false);
			Data.FieldSettings config = checkIfActive ? ctx.FieldSettingsLookup.GetFieldSettings(fieldName) : null;

			if (Workdoc.FieldExists(fieldName))
			{
				if (config == null || config.Active)
				{
					string stringValue = Workdoc.GetField(fieldName).Text;
					return AmountUtils.Parse(stringValue, new NumberParsingSettings(Tolerance.NoDecimalPlaces ? ParserType.NoDecimals : ParserType.Amount, Workdoc.Id, Tolerance.NoDecimalPlaces)).ValueOrZero;
				}
			}
			return 0.0d;
		}

		/// <summary>
		/// Gets the candidate list from the designated marker field, correctly identified by the name mapping service.
		/// </summary>
		/// <param name="name">Internal field name</param>
		/// <param name="locator">Whether the search should be limited to fields of type locator</param>
		/// <returns>A <code>ICandidateList</code> or null if type or name mismatch</returns>
		public ICandidateList GetCandidateList(string name, bool locator = true)
		{
			return Workdoc.GetCandidateList(ctx.FieldNameMapping.GetExternalName(name, locator));
		}

		/// <summary>
		/// Checks whether a field represented by an internal name exists in the document.
		/// </summary>
		/// <param name="name">Name of the field in internal naming scheme</param>
		/// <returns>Whether the field exists</returns>
		public bool FieldExists(string name)
		{
			return Workdoc.FieldExists(ctx.FieldNameMapping.GetExternalName(name, false));
		}

		/// <summary>
		/// Returns the field with the specified name from the current invoice image.
		/// </summary>
		/// <param name="name">Internal name of the field</param>
		/// <returns>Field or null if not found</returns>
		public IField GetField(string name)
		{
			return Workdoc.GetField(ctx.FieldNameMapping.GetExternalName(name, false));
		}

		/// <summary>
		/// Returns the correct field accessor for the field with the specified name.
		/// </summary>
		/// <param name="name">Internal name of the field</param>
		/// <param name="cacheInstances">Whether the accessor instances should be cached. Cached instances are reused. Instance caching is specific to the requested document. Defaults to true.</param>
		/// <returns>Accessor</returns>
		public IFieldAccessor GetFieldAccessor(string name, bool cacheInstances = true)
		{
			IFieldAccessor result;
			// The non-short-circuit & is used; on the first cached call the cache is created empty
			// and the lookup is skipped, so the accessor is built.
			if (fieldAccessorCache == null & cacheInstances) // cache for this document
			{
				fieldAccessorCache = new Dictionary<string, IFieldAccessor>();
			}
			else if (cacheInstances && fieldAccessorCache.TryGetValue(name, out result))
			{
				return result;
			}
			// Accessors are keyed by internal name but built with the locator-mapped external
			// name.
			result = ctx.FieldAccessorFactory.Create(ctx, this.Workdoc, ctx.FieldNameMapping.GetExternalName(name, true));
			if (cacheInstances)
			{
				fieldAccessorCache[name] = result;
			}
			return result;
		}

		/// <summary>
		/// Returns the correct amount accesser for the document based on tolerance.
		/// </summary>
		public IAmountFieldAccessor AmountFieldAccessor
		{
			get
			{
				if (amountFieldAccesor == null)
				{
					amountFieldAccesor = ctx.AmountAccesorFactory.Create(ctx, Workdoc, Tolerance.NoDecimalPlaces);
				}

				return amountFieldAccesor;
			}
		}

		/// <summary>
		/// Resolves invalid reason from invalid reason field.
		/// </summary>
		/// <returns>Invalid reason or null if not found</returns>
		private InvalidReasonType ResolveInvalidReason()
		{
			if (!FieldExists(FieldNames.InvalidReason))
			{
				return null;
			}
			string invReason = GetField(FieldNames.InvalidReason).Text;
			if (string.IsNullOrEmpty(invReason))
			{
				return null;
			}
			invReason = invReason.Trim().ToUpper();
			var verifierDisplay = ctx.Settings.GetDictionarySetting("IVR", "VERIFIERDISPLAY");
			if (verifierDisplay == null)
			{
				return null;
			}
			// Keys of the setting are expected to be "1" to Count without gaps; RULEID and
			// EXPORTCODE must hold the same keys.
			for (int i = 1; i <= verifierDisplay.Count; i++)
			{
				string idx = i.ToString();
				string code = verifierDisplay[idx].GetStringValue();
				if (code == invReason)
				{
					return new InvalidReasonType
					{
						RuleID = Settings.GetDictionarySetting("IVR", "RULEID")[idx].GetStringValue(),
						VerifierDisplay = code,
						ExportCode = Settings.GetDictionarySetting("IVR", "EXPORTCODE")[idx].GetStringValue()
					};
				}
			}
			return null;
		}

		/// <summary>
		/// Updates the storage field MIRA (Match in Retro active) to YES or NO based on comparison with the configured field offering PO value and import-supplied amount components.
		/// </summary>
		/// <remarks>Source field is not protected in contrast to EHPO.</remarks>
		public void UpdateMiraFlag()
		{
			bool isExactMatchMRA = false;
			if (!Settings.GetBooleanSetting("LPR", "EnforceLineLevelPairing"))
			{
				double totalAmount = GetFieldValueAsAmount(FieldNames.AmountTotal);
				double whtAmnt = GetFieldValueAsAmount(FieldNames.AmountWithholdingTax);
				// Withholding tax is added back so the total compares with gross PO values.
				// Example: total 100, withholding 10 gives 110.
				double inclWhtAmnt = totalAmount + whtAmnt;
				string poValue = Workdoc.GetStorageFieldValue("tmpPOValue");
				if (inclWhtAmnt > 0 && !string.IsNullOrEmpty(poValue))
				{
					double taxAmount = SumTax(true);
					double freightAmount = GetFieldValueAsAmount(FieldNames.AmountFreightPrepaidAndAdded);
					if (FieldExists(FieldNames.ISRRetention))
					{
						double isrRetentionAmount = GetFieldValueAsAmount(FieldNames.ISRRetention);
						inclWhtAmnt = inclWhtAmnt + isrRetentionAmount;
					}
					// Net amount example: 110 gross, 20 tax gives 90; with 5 freight and 5 misc
					// charges the version without freight is 80.
					double netAmount = inclWhtAmnt - taxAmount;
					double netAmountWF = netAmount - freightAmount - SumMiscHeaderCharges;
					if (Settings.GetBooleanSetting("LPR", "ExcludeFreightFromMIRAProcess"))
					{
						netAmount = netAmountWF;
					}
					// The storage value is expected as "total:mira"; any other number of parts
					// leaves the flag NO.
					string[] poComponents = poValue.Split(':');
					if (poComponents.Length == 2)
					{
						double totalPOAmount = StringUtils.ToDouble(poComponents[0]);
						double miraAmnt = StringUtils.ToDouble(poComponents[1]);
						if (totalPOAmount > 0 && netAmount > 0)
						{
							if (AmountUtils.AreEqual(netAmount, miraAmnt)
								|| AmountUtils.AreEqual(netAmount, totalPOAmount)
								|| AmountUtils.AreEqual(netAmountWF, miraAmnt)
								|| AmountUtils.AreEqual(netAmountWF, totalPOAmount))
							{
								isExactMatchMRA = true;
							}
						}
					}
				}
			}
			// The flag is always written, NO whenever line-level pairing is enforced or no match
			// is found.
			Workdoc.SetStorageFieldValue("MIRA", isExactMatchMRA ? "YES" : "NO");

			if (flags != null)
			{
				// Flags are dropped so the MIRA skip flag is recomputed from the new storage value
				// on next read.
				flags = null;
			}
		}

		#region Workdoc

		/// <summary>
		/// Determines whether the work item document has words matching the specified 
		/// pattern within the specified distance (in pixels). A fuzzy match is made 
		/// on individual words.  For example searching for "(account, number)" with a distance 
		/// of 7 matches instances of "account number", "account" or "number", which 
		/// are within 7 pixels of each other. 
		/// </summary>
		/// <param name="expression">Pattern of words to search for</param>
		/// <param name="wordCount">Maximum number of adjacent words to group</param>
		/// <param name="distance">Maximum distance between matched words</param>
		/// <param name="isList">True if expression is a list, false if expression is an ordered sequence</param>
		/// <param name="ignore">String containing characters to ignore</param>
		/// <param name="separator">String containing characters to treat as separators</param>
		/// <returns>True if matching words are found</returns>
		public virtual bool ContainsWords(string expression, int wordCount, double distance, bool isList = false, string ignore = null, string separator = null)
		{
			return ctx.ComponentUtils.ContainsWords(doc, expression, wordCount, distance, isList, ignore, separator);
		}

		/// <summary>
		/// Returns locations of matching expressions in the specified work item with at least 50% coincidence rate.
		/// </summary>
		/// <param name="expression">Pattern of words to search for</param>
		/// <param name="wordCount">Maximum number of adjacent words to group</param>
		/// <param name="distance">Maximum distance between matched words</param>
		/// <param name="isList">True if param is a list, false if param is an ordered sequence</param>
		/// <param name="ignore">String containing characters to ignore</param>
		/// <param name="separator">String containing characters to treat as separators</param>
		/// <returns>List of matches, empty if none has been found.</returns>
		public virtual List<WordMatch> FindMatchingWords(string expression, int wordCount, double distance, bool isList, string ignore = null, string separator = null)
		{
			return ctx.ComponentUtils.FindMatchingWords(doc, expression, wordCount, distance, isList, ignore, separator);
		}

		/// <summary>
		/// Returns the word line where the first element of specified candidate is located.
		/// </summary>
		/// <param name="candidate">Offset in project recognition or validation result</param>
		/// <returns>Word line or null if no matching word could be found</returns>
		public ITextBlock GetTextLine(ICandidate candidate)
		{
			if(candidate.WordCount > 0)
			{
				int wordID = candidate.GetWordID(0);
				if(wordID > -1)
				{
					IWord word = Workdoc.GetWord(wordID);
					if( word == null || word.LineIndex <= -1)
					{
						return null;
					}
					else
					{
						return Workdoc.GetTextLine(word.LineIndex);
					}
				}
			}
			return null;
		}

		#endregion

		private void InitResolutionFactors()
		{
			xResolutionFactors = new double[doc.PageCount];
			yResolutionFactors = new double[doc.PageCount];
			// Factors are relative to 300 dpi, so a 200 dpi page gives about 0.667 and positions
			// can be compared across pages of different resolution.
			for (int i = 0; i < doc.PageCount; i++)
			{
				IImage image = doc.GetImage(i);
				// 300 dpi = 11.8 pixels/mm
				xResolutionFactors[i] = image.XResolution / 300f;
				yResolutionFactors[i] = image.YResolution / 300f;
			}
		}

		/// <summary>
		/// Converts a horizontal distance measured in pixels of the specified page to the resolution of the largest document page.
		/// </summary>
		/// <param name="page">Page index to convert distance from</param>
		/// <param name="pixels">Distance in pixels to convert</param>
		/// <returns>Distance in pixels for the largest 300 dpi page</returns>
		public int ConvertXDistance(int page, int pixels)
		{
			return PositionComparator.ConvertX(page, pixels);
		}

		/// <summary>
		/// Converts a vertical distance measured in pixels of the specified page to the resolution of the largest document page.
		/// </summary>
		/// <param name="page">Page index to convert distance from</param>
		/// <param name="pixels">Distance in pixels to convert</param>
		/// <returns>Distance in pixels for the largest 300 dpi page</returns>
		public int ConvertYDistance(int page, int pixels)
		{
			return PositionComparator.ConvertY(page, pixels);
		}

		/// <summary>
		/// Retrieved base class name from Captiva using the initial document's class name.
		/// </summary>
		public virtual string BaseClass
		{
			get
			{
				if (ctx.Project != null)
				{
					var type = ctx.Project.GetDocClassByName(Workdoc.DocClassName);
					if (type == null)
					{
						// An unknown class name falls back to the configured Invoices class name.
						return DocumentClassNames.Invoices;
					}

					// Walks up the parent chain to the root class; a parent name that is not found
					// would leave type null.
					while (!string.IsNullOrEmpty(type.Parent))
					{
						type = ctx.Project.GetDocClassByName(type.Parent);
					}

					return type.Name;
				}
				return Workdoc.DocClassName;
			}
		}

		/// <summary>
		/// Specifies whether vendor has been rejected by import and needs to be set to valid.
		/// </summary>
		public bool IsSetVendorToValid
		{
			get
			{
				string ruleId = InvalidReason == null ? null : InvalidReason.RuleID;
				return ruleId == "SETVENDORANDPOTOVALID" || ruleId == "SETVENDORTOVALID";
			}
		}

		/// <summary>
		/// Resets tolerance, document conditions, invalid reason and document flags.
		/// </summary>
		public void Reset()
		{
			// Language flags, cached text, accessors, the VAT table and address fields are not
			// cleared here.
			ResetVendorKey();
			multiLineLimits = null;
			flags = null;
			conditions = null;
			tolerance = null;
			invalidReason = null;
			sumMiscHeaderCharges = null;
		}
	}
}
