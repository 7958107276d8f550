/*
 * Builds FieldSettings objects for invoice fields from the FLD section of a project settings store
 * and caches them by upper-cased field name. A field's ExtractionProfileID is resolved into an
 * extraction profile, which in turn pulls in analysis and evaluation profiles by id from their own
 * sections. Each profile kind has its own id-keyed cache, so a profile shared by several fields is
 * built once until the caches are cleared. An optional name mapping translates between internal
 * and external field names, and constraint checks can switch some fields off based on TAX and NUM
 * flags or on the VendorID field. All four caches are emptied together whenever the store raises
 * SettingsLoaded.
 */
using System;
using System.Collections.Generic;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.ComponentAccess;
using ICAL.Framework.Util.Mapping;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Retrieves field settings from project settings.
	/// </summary>
	public class FieldSettingsLookup : IFieldSettingsLookup
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ICAL.Invoices.Component.FieldSettingsLookup"/> class.
		/// </summary>
		/// <param name="settings">Reference to the project settings.</param>
		/// <param name="projectData">Reference to an instance of <see cref="ICAL.Invoices.Data.ProjectData"/></param>
		/// <param name="fieldNameMapping">Field name mapping.</param>
		/// <param name="deactivateByConstraints">If set to <c>true</c> deactivate fields according to constraints.</param>
		public FieldSettingsLookup(IProjectSettingStore settings, ProjectData projectData, FieldNameMapping fieldNameMapping = null, bool deactivateByConstraints = true)
		{
			this.settings = settings;
			// Subscribing here makes every reload of the store drop all cached fields and
			// profiles, so later lookups rebuild them from the new values.
			settings.SettingsLoaded += ClearCache;
			this.fieldNameMapping = fieldNameMapping;
			this.deactivateByConstraints = deactivateByConstraints;

			cache = new Dictionary<string, FieldSettings>();
			extractionProfiles = new Dictionary<int, ExtractionProfile>();
			analysisProfiles = new Dictionary<int, ICAL.Invoices.Data.AnalysisProfile>();
			evaluationProfiles = new Dictionary<int, EvaluationProfile>();
		}

		#region Private methods

		/// <summary>
		/// Returns null for an absent key; the typed readers below rely on this to tell a missing
		/// setting from a present one.
		/// </summary>
		ISettingSimple GetProperty(IDictionary<string, ISettingSimple> dict, string property)
		{
			ISettingSimple value = null;
			if (dict.TryGetValue(property, out value))
				return value;
			return null;
		}

		/// <summary>
		/// Missing or empty values become null, while any other value is trimmed, so a value of
		/// only spaces comes back as an empty string rather than null.
		/// </summary>
		string GetFieldValue(IDictionary<string, ISettingSimple> dict, string property)
		{
			var value = GetProperty(dict, property);
			if (value == null || String.IsNullOrEmpty(value.GetStringValue()))
				return null;
			return value.GetStringValue().Trim();
		}

		/// <summary>
		/// Same as GetFieldValue but upper-cased with the current culture, for settings compared as
		/// codes.
		/// </summary>
		string GetUpperFieldValue(IDictionary<string, ISettingSimple> dict, string property)
		{
			var value = GetProperty(dict, property);
			if (value == null || String.IsNullOrEmpty(value.GetStringValue()))
				return null;
			return value.GetStringValue().Trim().ToUpper();
		}

		/// <summary>
		/// The default applies only when the key is absent; a key that is present is always
		/// converted by GetBooleanValue, whatever its content.
		/// </summary>
		bool GetBooleanFieldValue(IDictionary<string, ISettingSimple> dict, string property, bool defaultValue)
		{
			var value = GetProperty(dict, property);
			if (value == null)
				return defaultValue;
			return value.GetBooleanValue();
		}

		int GetIntFieldValue(IDictionary<string, ISettingSimple> dict, string property, int defaultValue)
		{
			var value = GetProperty(dict, property);
			if (value == null)
				return defaultValue;
			return value.GetIntValue();
		}

		/// <summary>
		/// The float default is widened to double on return.
		/// </summary>
		double GetDoubleFieldValue(IDictionary<string, ISettingSimple> dict, string property, float defaultValue)
		{
			var value = GetProperty(dict, property);
			if (value == null)
				return defaultValue;
			return value.GetDoubleValue();
		}

		ExtractionProfile GetExtractionProfile(IDictionary<string, ISettingSimple> dict, int extractionProfileId)
		{
			// An id of 0 means the field has no extraction profile.
			if (extractionProfileId == 0)
				return null;
			ExtractionProfile profile;
			if (extractionProfiles.TryGetValue(extractionProfileId, out profile))
				return profile;

			var extractionProfileDict = settings.GetDictionarySetting("EXTRACTIONPROFILE", extractionProfileId.ToString());
			// An id with no or an empty EXTRACTIONPROFILE section yields null and is not cached,
			// so it is looked up again on each call.
			if (extractionProfileDict == null || extractionProfileDict.Count < 1)
				return null;
			profile = new ExtractionProfile();
			var analysisProfileId = GetIntFieldValue(extractionProfileDict, "AnalysisProfileID", 0);
			// Nested profiles go through their own caches, so two extraction profiles naming the
			// same analysis or evaluation id share one object.
			profile.AnalysisProfile = GetAnalysisProfile(extractionProfileDict, analysisProfileId);
			profile.BaseWeighting = GetDoubleFieldValue(extractionProfileDict, "BaseWeighting", 0);
			profile.CaseSensitive = GetBooleanFieldValue(extractionProfileDict, "CaseSensitive", false);
			profile.Description = GetFieldValue(extractionProfileDict, "Description");
			profile.Distance = GetDoubleFieldValue(extractionProfileDict, "Distance", 0);
			profile.EvaluationDistance = GetDoubleFieldValue(extractionProfileDict, "EvaluationDistance", 0);
			var evaluationProfileId = GetIntFieldValue(extractionProfileDict, "EvaluationProfileID", 0);
			profile.EvaluationProfile = GetEvaluationProfile(extractionProfileDict, evaluationProfileId);
			profile.ExtractionProfileID = extractionProfileId;
			profile.FirstBottom = GetIntFieldValue(extractionProfileDict, "FirstBottom", 0);
			profile.FirstLeft = GetIntFieldValue(extractionProfileDict, "FirstLeft", 0);
			profile.FirstRight = GetIntFieldValue(extractionProfileDict, "FirstRight", 0);
			profile.FirstTop = GetIntFieldValue(extractionProfileDict, "FirstTop", 0);
			profile.KeepSpaces = GetBooleanFieldValue(extractionProfileDict, "KeepSpaces", false);
			profile.LastBottom = GetIntFieldValue(extractionProfileDict, "LastBottom", 0);
			profile.LastLeft = GetIntFieldValue(extractionProfileDict, "LastLeft", 0);
			profile.LastRight = GetIntFieldValue(extractionProfileDict, "LastRight", 0);
			profile.LastTop = GetIntFieldValue(extractionProfileDict, "LastTop", 0);
			profile.MaxWordCount = GetIntFieldValue(extractionProfileDict, "MaxWordCount", 0);
			profile.MaxWordGap = GetIntFieldValue(extractionProfileDict, "MaxWordGap", 0);
			profile.MaxWordLen = GetIntFieldValue(extractionProfileDict, "MaxWordLen", 0);
			profile.OverwriteWithSearchString = GetBooleanFieldValue(extractionProfileDict, "OverwriteWithSearchString", false);
			profile.RemoveNoNumberCandidates = GetBooleanFieldValue(extractionProfileDict, "RemoveNoNumberCandidates", false);
			profile.SubsequentBottom = GetIntFieldValue(extractionProfileDict, "SubsequentBottom", 0);
			profile.SubsequentLeft = GetIntFieldValue(extractionProfileDict, "SubsequentLeft", 0);
			profile.SubsequentRight = GetIntFieldValue(extractionProfileDict, "SubsequentRight", 0);
			profile.SubsequentTop = GetIntFieldValue(extractionProfileDict, "SubsequentTop", 0);
			profile.UseFirstPage = GetBooleanFieldValue(extractionProfileDict, "UseFirstPage", false);
			profile.UseLastPage = GetBooleanFieldValue(extractionProfileDict, "UseLastPage", false);
			profile.UseRegions = GetBooleanFieldValue(extractionProfileDict, "UseRegions", false);
			profile.UseSubseqPage = GetBooleanFieldValue(extractionProfileDict, "UseSubseqPage", false);

			// Only reached after the TryGetValue miss above, so the id is not yet a key here.
			extractionProfiles.Add(extractionProfileId, profile);
			return profile;
		}

		ICAL.Invoices.Data.AnalysisProfile GetAnalysisProfile(IDictionary<string, ISettingSimple> dict, int analysisProfileId)
		{
			// An id of 0 means no analysis profile.
			if (analysisProfileId == 0)
				return null;

			ICAL.Invoices.Data.AnalysisProfile profile;
			if (analysisProfiles.TryGetValue(analysisProfileId, out profile))
				return profile;

			var analysisProfileDict = settings.GetDictionarySetting("ANALYSISPROFILE", analysisProfileId.ToString());
			if (analysisProfileDict == null || analysisProfileDict.Count < 1)
				return null;

			profile = new ICAL.Invoices.Data.AnalysisProfile();
			profile.AnalysisProfileID = analysisProfileId;
			
			// Format definitions are numbered from 1 and must be contiguous.
			int formatCount = 1;
			string compareType;
			// Get all defined compare types from the settings file.
			while ((compareType = GetFieldValue(analysisProfileDict, "CompareType" + formatCount)) != null)
			{
				ICAL.ComponentAccess.FormatDefinition format = new ICAL.ComponentAccess.FormatDefinition();
				try {
					// The short names are matched case-insensitively; any other text goes to
					// Enum.Parse, which needs the exact enum member name or a numeric value.
					switch(compareType.ToUpper()) {
					case "SIMPLE":
						format.CompareType = FormatAnalysisCompareType.SimpleExpression;
						break;
					case "REGULAR":
						format.CompareType = FormatAnalysisCompareType.RegularExpression;
						break;
					case "LEVEN":
						format.CompareType = FormatAnalysisCompareType.Levenshtein;
						break;
					case "STRINGCOMPARE":
						format.CompareType = FormatAnalysisCompareType.StringCompare;
						break;
					case "TRIGRAM":
						format.CompareType = FormatAnalysisCompareType.Trigram;
						break;
					default:
						format.CompareType = (FormatAnalysisCompareType)Enum.Parse(typeof(FormatAnalysisCompareType), compareType);
						break;
					}
				} catch(Exception) {
					// Any parse failure, such as an unknown name, leaves the definition as a
					// simple expression instead of aborting the profile.
					format.CompareType = FormatAnalysisCompareType.SimpleExpression;	// fallback - SIMPLE should always work, even if the parsing has failed
				}
				// Format and IgnoreCharacters with the same index may be missing and then stay
				// null.
				format.Expression = GetFieldValue(analysisProfileDict, "Format" + formatCount);
				format.IgnoreChars = GetFieldValue(analysisProfileDict, "IgnoreCharacters" + formatCount);
				profile.FormatDefinitions.Add(format);
				formatCount++;
			}

			analysisProfiles.Add(analysisProfileId, profile);
			return profile;
		}

		EvaluationProfile GetEvaluationProfile(IDictionary<string, ISettingSimple> dict, int evaluationProfileId)
		{
			// An id of 0 means no evaluation profile.
			if (evaluationProfileId == 0)
				return null;

			EvaluationProfile profile;
			if (evaluationProfiles.TryGetValue(evaluationProfileId, out profile))
				return profile;

			var evaluationProfileDict = settings.GetDictionarySetting("EVALUATIONPROFILE", evaluationProfileId.ToString());
			if (evaluationProfileDict == null || evaluationProfileDict.Count < 1)
				return null;

			profile = new EvaluationProfile();
			profile.EvaluationProfileID = evaluationProfileId;
			
			int formatCount = 1;
			string context;
			// Get all defined contexts from the settings file.
			while ((context = GetFieldValue(evaluationProfileDict, "Context" + formatCount)) != null)
			{
				EvaluationProfileFormatDefinition format = new EvaluationProfileFormatDefinition();
				format.Context = context;
				format.IgnoreCharacters = GetFieldValue(evaluationProfileDict, "IgnoreCharacters" + formatCount);
				// Strong defaults to false when StrongN is absent.
				format.Strong = GetBooleanFieldValue(evaluationProfileDict, "Strong" + formatCount, false);

				profile.FormatDefinitions.Add(format);
				formatCount++;
			}

			evaluationProfiles.Add(evaluationProfileId, profile);
			return profile;
		}

		#endregion

		/// <summary>
		/// Keyed by the upper-cased name used for the FLD lookup, which is the external name when
		/// mapping is in effect.
		/// </summary>
		Dictionary<string,FieldSettings> cache;
		Dictionary<int, ExtractionProfile> extractionProfiles;
		Dictionary<int, ICAL.Invoices.Data.AnalysisProfile> analysisProfiles;
		Dictionary<int, EvaluationProfile> evaluationProfiles;

		/// <summary>
		/// Gets the field settings.
		/// </summary>
		/// <returns>The field settings.</returns>
		/// <param name="fieldName">Field name.</param>
		public virtual FieldSettings GetFieldSettings(string fieldName)
		{
			FieldSettings setting = null;

			// map the field name, if needed
			if (fieldNameMapping != null && settings.GetDictionarySetting("FLD", "NetAmount1") != null)
			{
				fieldName = fieldNameMapping.GetExternalName(fieldName);
			}

			// try to find it from cache (internal field name)
			if (cache.TryGetValue(fieldName.ToUpper (), out setting))
				return setting;

			var dict = settings.GetDictionarySetting("FLD", fieldName);
			// A field with no FLD entry returns null and is not cached.
			if (dict == null)
				return null;

			setting = new FieldSettings();
			setting.FieldName = GetFieldValue(dict, "FieldName");
			// FieldNameInternal is mapped back from the stored FieldName, so constraint checks
			// work on internal names either way.
			setting.FieldNameInternal = (fieldNameMapping != null) ? fieldNameMapping.GetInternalName(setting.FieldName) : setting.FieldName;
			setting.VerifierLabel = GetFieldValue(dict, "VerifierLabel");
			// Active defaults to true when the setting is absent.
			setting.Active = GetBooleanFieldValue(dict, "Active", true);
			if (setting.Active)
			{
				// The two Required flags are read only for active fields; inactive ones keep
				// whatever FieldSettings initialises them to.
				setting.RequiredInRTS = GetBooleanFieldValue(dict, "RequiredInRTS", true);
				setting.RequiredInVerifier = GetBooleanFieldValue(dict, "RequiredInVerifier", true);
			}
			// RequiredInVerifier cannot be set without RequiredInRTS: with Active true,
			// RequiredInRTS false and RequiredInVerifier true, the field ends up not required in
			// the verifier.
			if (!setting.RequiredInRTS)
				setting.RequiredInVerifier = false;
			setting.DefaultValue = GetFieldValue(dict, "DefaultValue");
			setting.CountryFilter = GetFieldValue(dict, "CountryFilter");
			setting.DateOnlyInCurrentMonth = GetBooleanFieldValue(dict, "DateOnlyInCurrentMonth", false);
			setting.DecimalPlaces = GetIntFieldValue(dict, "DecimalPlaces", 0);
			setting.DefaultIfNothingExtr = GetFieldValue(dict, "DefaultIfNothingExtr");
			// Each field entry needs a non-empty FieldType, because the null returned for a
			// missing one is upper-cased directly.
			setting.FieldType = GetFieldValue(dict, "FieldType").ToUpper();
			setting.ForceVerify = GetBooleanFieldValue(dict, "ForceVerify", false);
			setting.FutureDays = GetIntFieldValue(dict, "FutureDays", 0);
			setting.KeepCertainSpecials = GetUpperFieldValue(dict, "KeepCertainSpecials");
			setting.NegativeType = GetIntFieldValue(dict, "NegativeType", 0);
			setting.MinLength = GetIntFieldValue(dict, "MinLength", 0);
			setting.MaxLength = GetIntFieldValue(dict, "MaxLength", 0);
			setting.NoDaysInPast = GetIntFieldValue(dict, "NoDaysInPast", 0);
			setting.OutputForZero = GetUpperFieldValue(dict, "OutputForZero");
			setting.PadChar = GetUpperFieldValue(dict, "PadChar");
			setting.RemoveAllSpecials = GetBooleanFieldValue(dict, "RemoveAllSpecials", false);
			setting.RemoveBlanks = GetBooleanFieldValue(dict, "RemoveBlanks", false);
			setting.RemoveLeadingZeros = GetBooleanFieldValue(dict, "RemoveLeadingZeros", false);
			setting.RemoveStartEnd = GetBooleanFieldValue(dict, "RemoveStartEnd", false);
			setting.RightJustify = GetBooleanFieldValue(dict, "RightJustify", false);
			// Substitution rule
			int subRule = GetIntFieldValue(dict, "SubRule", 0);
			// A SubRule of 0 or less means no substitution; for SubRule 3, key "3" is read from
			// both SBR/Original and SBR/Replace.
			if (subRule > 0)
			{
				var subGroupDict = settings.GetDictionarySetting("SBR", "Original");
				var original = GetFieldValue(subGroupDict, subRule.ToString());
				var subGroupDictReplace = settings.GetDictionarySetting("SBR", "Replace");
				var replace = GetFieldValue(subGroupDictReplace, subRule.ToString());
				// The rule is created only when an original text exists; the replacement may be
				// null.
				if (original != null)
					setting.SubstitutionRule = new SubstitutionRule(subRule, original, replace);
			}

			setting.SubstituteValueIfOver0 = GetUpperFieldValue(dict, "SubstituteValueIfOver0");
			setting.SubstringLength = GetIntFieldValue(dict, "SubstringLength", 0);
			setting.SubstringStartPos = GetIntFieldValue(dict, "SubstringStartPos", 0);
			setting.FieldMask = GetUpperFieldValue(dict, "FieldMask");

			var extractionProfileId = GetIntFieldValue(dict, "ExtractionProfileID", 0);
			// Only the extraction profile id is read here; the profile and its nested profiles
			// come from the id caches.
			setting.ExtractionProfile = GetExtractionProfile(dict, extractionProfileId);

			// check constraints
			CheckConstraints(setting);

			// Entries without a FieldName are returned but not cached, so they are rebuilt on
			// every request.
			if (setting.FieldName != null)
				cache[fieldName.ToUpper ()] = setting;
			return setting;
		}

		/// <summary>
		/// Checks the constraints from the settings (settings may vary).
		/// </summary>
		/// <param name="fs">Field Settings.</param>
		protected virtual void CheckConstraints(FieldSettings fs)
		{
			if (deactivateByConstraints)
			{
				// Matching uses the upper-cased internal name, and a null name is matched as an
				// empty string so it hits no case.
				switch((fs.FieldNameInternal ?? String.Empty).ToUpper())
				{
				case "GST":
				case "HST":
				case "PST":
				case "ICMS":
				case "AMOUNTSUBTOTAL":
				case "AMOUNTTAX":
					// deactivate VAT fields according to settings
					if (settings.GetSetting("TAX", "ExtractTaxIntoVATTable").GetBooleanValue())
						fs.Active = false;
					break;
				case "DELIVERYNOTE":
					// deactivate DeliveryNote field according to settings
					if (settings.GetSetting("NUM", "ExtractDeliveryNotesIntoTable").GetBooleanValue())
						fs.Active = false;
					break;
				case "ALTERNATEPAYEE":
					// deactivate AlternatePayee field if there is no VendorID
					var vendorIdSettings = GetFieldSettings("VendorID");
					if (vendorIdSettings == null || !vendorIdSettings.Active)
						fs.Active = false;
					break;
				}
			}
		}

		/// <summary>
		/// Clears the field settings cache.
		/// </summary>
		public void ClearCache()
		{
			// The profile caches are cleared too, so no field can be rebuilt against stale
			// profiles after a reload.
			cache.Clear();
			analysisProfiles.Clear();
			evaluationProfiles.Clear();
			extractionProfiles.Clear();
		}

		/// <summary>
		/// Gets all field settings.
		/// </summary>
		/// <returns>The all field settings.</returns>
		public List<FieldSettings> GetAllFieldSettings()
		{
			List<FieldSettings> list = new List<FieldSettings>();
			// Each FLD key is turned into an internal name, and GetFieldSettings maps it back to
			// the external name when mapping is in effect.
			IEnumerable<string> keys = settings.GetKeys("FLD");
			foreach (string key in keys)
			{
				var field = GetFieldSettings((fieldNameMapping != null) ? fieldNameMapping.GetInternalName(key) : key);
				// An entry is null where GetFieldSettings finds no FLD dictionary for the
				// resulting name.
				list.Add(field);
			}
			return list;
		}

		IProjectSettingStore settings;
		/// <summary>
		/// When null, field names are used unchanged in both directions.
		/// </summary>
		FieldNameMapping fieldNameMapping = null;
		/// <summary>
		/// When false, CheckConstraints leaves every field's Active flag as read from the settings.
		/// </summary>
		bool deactivateByConstraints = true;
	}
}
