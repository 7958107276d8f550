/*
 * Prepares a workdoc for extraction by resetting its per-document data, loading the settings for
 * the workdoc and then rebuilding the format-analysis settings of the invoice document class field
 * by field. Each builder creates a FormatAnalysisSettings and fills in its page flags, distance,
 * word limits and first-page bounds. It then adds format definitions taken from settings
 * dictionaries, the currency lookup, unit-of-measure lists or field extraction profiles. Every
 * result goes to one helper, which maps the internal field name to its external name and stores
 * the settings on the project. PreExtract runs the reset and the settings load before any builder.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.Event.Document.Invoices
{
    public class Invoices_Document_PreExtract : DocumentEventHandler, Framework.Event.Document.IDocumentPreExtractEventHandler
    {
        public Invoices_Document_PreExtract(ProjectContext ctx) : base(ctx)
        {
        }

        /// <summary>
        /// Runs once per workdoc. The per-document data is reset first and the workdoc's settings
        /// are loaded next. Only then are the format-analysis settings rebuilt; the builders read
        /// their formats, distances and word counts through Settings.
        /// </summary>
        public virtual void PreExtract(IWorkdoc workdoc)
        {
            // Create invoice document from workdoc
            InvoiceDocument doc = new InvoiceDocument(ctx, workdoc);

            // Reset for each document
            ctx.GetDocumentData(workdoc).Reset();

            ctx.Settings.LoadSettings(workdoc);

            UpdateFormatAnalysisSettings();

        }

        /// <summary>
        /// Rebuilds the settings for the PO number, bill-to name, document type, material number,
        /// amount and unit-of-measure fields, then for each custom field. Each call builds and
        /// stores its own settings object, and none depends on another's result.
        /// </summary>
        internal virtual void UpdateFormatAnalysisSettings()
        {
            UpdateFormatAnalysisPONumber();
            UpdateFormatAnalysisBillToName();
            UpdateFormatAnalysisDocumentType();
            UpdateFormatAnalysisMaterialNo();
            UpdateFormatAnalysisAmounts();
            UpdateFormatAnalysisUOM();
            UpdateFormatAnalysisCustom();
        }

        /// <summary>
        /// Turns the FORMAT dictionary of one settings section into format definitions, all with
        /// the given compare type, which is a regular expression unless the caller passes another.
        /// Entries are read by the keys "1", "2", … up to the dictionary's count, so definitions
        /// are added in key order. With keys "1" and "3" (count 2), the entry under "3" is never
        /// looked up. A blank value skips its key, and a missing FORMAT dictionary gives an empty
        /// settings object.
        /// </summary>
        private FormatAnalysisSettings GetFormatAnalysisSettings(string name, FormatAnalysisCompareType compareType = FormatAnalysisCompareType.RegularExpression)
        {
            FormatAnalysisSettings settings = new FormatAnalysisSettings();

            IDictionary<string, ISettingSimple> formatDefinitions = Settings.GetDictionarySetting(name, "FORMAT");
            IDictionary<string, ISettingSimple> ignoreCharacters = Settings.GetDictionarySetting(name, "IGNORECHARACTERS");

            if (formatDefinitions != null)
            {
                for (int i = 0; i < formatDefinitions.Count; i++)
                {
                    ISettingSimple setting;
                    string key = (i + 1).ToString();

                    if (formatDefinitions.TryGetValue(key, out setting) && !string.IsNullOrEmpty(setting.GetStringValue()))
                    {
                        FormatDefinition formatDefinition = new FormatDefinition()
                        {
                            Expression = setting.GetStringValue()
                        };

                        // The IGNORECHARACTERS setting is optional; without it no ignore characters
                        // are set for the definition.
                        if (ignoreCharacters != null && ignoreCharacters.ContainsKey(key))
                        {
                            // Ignore characters are paired with a definition by the same numeric
                            // key, so IGNORECHARACTERS "2" applies to FORMAT "2".
                            formatDefinition.IgnoreChars = ignoreCharacters[key].GetStringValue();
                        }

                        formatDefinition.CompareType = compareType;
                        settings.Add(formatDefinition);
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Stores settings for one field of the invoice document class. The field is addressed by
        /// the external name from the context's field-name mapping, so callers pass internal names
        /// such as "PONumber".
        /// </summary>
        private void UpdateFormatAnalysisSettings(string fieldName, FormatAnalysisSettings settings)
        {
            string externalFieldName = ctx.FieldNameMapping.GetExternalName(fieldName, true);
            Project.UpdateFormatAnalysisSettings(DocumentClassNames.INVOICES, externalFieldName, settings);
        }

        private void UpdateFormatAnalysisPONumber()
        {
            // PO number formats come from the PON section and are compared as regular expressions.
            FormatAnalysisSettings settings = GetFormatAnalysisSettings("PON");

            // MAXWORDCOUNT defaults to 4, and only values from 1 to 10 are applied; a configured 0
            // or 12 leaves MaxWordCount as the new settings object has it.
            int maxWordCount = Settings.GetIntSetting("PON", "MAXWORDCOUNT", 4);

            if (maxWordCount > 0 && maxWordCount < 11)
            {
                settings.MaxWordCount = maxWordCount;
            }

            // Region and page restrictions are switched off, and the first-page bounds below span
            // 0 to 100 on both axes.
            settings.UseRegions = false;
            settings.UseFirstPage = false;
            settings.UseSubsequentPage = false;
            settings.UseLastPage = false;

            settings.MaxDistance = 0.1;
            settings.MaxWordGap = 4;

            settings.MaxWordLength = 100;

            settings.BottomFirst = 100;
            settings.TopFirst = 0;
            settings.LeftFirst = 0;
            settings.RightFirst = 100;

            settings.KeepSpaces = false;
            settings.CaseSensitive = false;

            UpdateFormatAnalysisSettings("PONumber", settings);
        }

        private void UpdateFormatAnalysisBillToName()
        {
            // Bill-to names are compared by Levenshtein distance instead of as regular
            // expressions, so each BTO FORMAT entry is text matched approximately. Distance
            // defaults to 0.14.
            FormatAnalysisSettings settings = GetFormatAnalysisSettings("BTO", FormatAnalysisCompareType.Levenshtein);

            // Unlike the PO number, this field uses regions and is limited to the first page.
            settings.UseRegions = true;
            settings.UseFirstPage = true;
            settings.UseSubsequentPage = false;
            settings.UseLastPage = false;

            settings.MaxDistance = Settings.GetDoubleSetting("BTO", "Distance", 0.14);
            settings.MaxWordCount = 3;
            settings.MaxWordGap = 3;

            settings.MaxWordLength = 100;

            settings.BottomFirst = 100;
            settings.TopFirst = 0;
            settings.LeftFirst = 0;
            settings.RightFirst = 100;

            settings.KeepSpaces = false;
            settings.CaseSensitive = false;

            UpdateFormatAnalysisSettings("BillToName", settings);
        }

        private void UpdateFormatAnalysisDocumentType()
        {
            // Document type texts from the DTY section are also compared by Levenshtein distance,
            // with a default Distance of 0.10.
            FormatAnalysisSettings settings = GetFormatAnalysisSettings("DTY", FormatAnalysisCompareType.Levenshtein);

            settings.UseRegions = true;
            settings.UseFirstPage = true;
            settings.UseSubsequentPage = false;
            settings.UseLastPage = false;

            settings.MaxDistance = Settings.GetDoubleSetting("DTY", "Distance", 0.10);
            settings.MaxWordCount = 3;
            settings.MaxWordGap = 3;

            settings.MaxWordLength = 100;

            // BottomFirst is 50 here, whereas the other fixed fields built in this handler use
            // 100.
            settings.BottomFirst = 50;
            settings.TopFirst = 0;
            settings.LeftFirst = 0;
            settings.RightFirst = 100;

            settings.KeepSpaces = false;
            settings.CaseSensitive = false;

            UpdateFormatAnalysisSettings("DocumentType", settings);
        }

        private void UpdateFormatAnalysisMaterialNo()
        {
            // Material number formats come from the MAT section as regular expressions, with a
            // fixed word count of 3 and no region or page restriction.
            FormatAnalysisSettings settings = GetFormatAnalysisSettings("MAT");

            settings.UseRegions = false;
            settings.UseFirstPage = false;
            settings.UseSubsequentPage = false;
            settings.UseLastPage = false;

            settings.MaxDistance = 0.1;
            settings.MaxWordCount = 3;
            settings.MaxWordGap = 3;

            settings.MaxWordLength = 100;

            settings.BottomFirst = 100;
            settings.TopFirst = 0;
            settings.LeftFirst = 0;
            settings.RightFirst = 100;

            settings.KeepSpaces = false;
            settings.CaseSensitive = false;

            UpdateFormatAnalysisSettings("MaterialNo", settings);
        }

        private void UpdateFormatAnalysisAmounts()
        {
            // Amount definitions are not read from a FORMAT dictionary; they are generated from
            // one Format string combined with the currency lookup.
            FormatAnalysisSettings settings = new FormatAnalysisSettings();

            // Only a null setting triggers the built-in value, so a configured empty Format or
            // IgnoreCharacters string is kept as given.
            string format = Settings.GetStringSetting("AMT", "Format");
            if (format == null)
            {
                format = "#[2-10]";
            }

            string ignoreCharacters = Settings.GetStringSetting("AMT", "IgnoreCharacters");
            if (ignoreCharacters == null)
            {
                ignoreCharacters = ",.'-_$";
            }

            settings.UseRegions = false;
            settings.UseFirstPage = false;
            settings.UseSubsequentPage = false;
            settings.UseLastPage = false;

            settings.MaxDistance = 0.30;
            settings.MaxWordCount = 6;
            settings.MaxWordGap = 3;

            settings.MaxWordLength = 100;

            settings.BottomFirst = 100;
            settings.TopFirst = 0;
            settings.LeftFirst = 0;
            settings.RightFirst = 100;

            settings.KeepSpaces = false;
            settings.CaseSensitive = false;

            // These three limits are assigned a second time, and the values in effect are 3 words,
            // a distance of 0.30 and a gap of 3.
            settings.MaxWordCount = 3;

            settings.MaxDistance = 0.30;
            settings.MaxWordGap = 3;

            // The plain and negative forms come first, then two definitions per currency and two
            // per amount prefix. With three currencies that each have one prefix, the list holds 2
            // + 3 × 4 = 14 definitions.
            settings.Add(new FormatDefinition()
            {
                Expression = format,
                IgnoreChars = ignoreCharacters,
                CompareType = FormatAnalysisCompareType.RegularExpression
            });

            // In the negative form the minus sign is part of the expression, so it is removed from
            // the ignore characters. The defaults ",.'-_$" become ",.'_$" for this definition
            // only.
            settings.Add(new FormatDefinition()
            {
                Expression = "-" + format,
                IgnoreChars = ignoreCharacters.Replace("-", ""),
                CompareType = FormatAnalysisCompareType.RegularExpression
            });

            // Each currency's ISO code is accepted after or before the amount, giving format +
            // "EUR" and "EUR" + format for one currency.
            foreach (Currency currency in ctx.CurrencyLookup.GetCurrencies())
            {
                settings.Add(new FormatDefinition()
                {
                    Expression = format + currency.ISOCode,
                    IgnoreChars = ignoreCharacters,
                    CompareType = FormatAnalysisCompareType.RegularExpression
                });

                settings.Add(new FormatDefinition()
                {
                    Expression = currency.ISOCode + format,
                    IgnoreChars = ignoreCharacters,
                    CompareType = FormatAnalysisCompareType.RegularExpression
                });

                // When AmountPrefix is null, only the ISO-code forms are added. Otherwise each
                // listed prefix is also accepted on both sides of the amount.
                if (currency.AmountPrefix != null)
                {
                    foreach (string prefix in currency.AmountPrefix)
                    {
                        settings.Add(new FormatDefinition()
                        {
                            Expression = format + prefix,
                            IgnoreChars = ignoreCharacters,
                            CompareType = FormatAnalysisCompareType.RegularExpression
                        });

                        settings.Add(new FormatDefinition()
                        {
                            Expression = prefix + format,
                            IgnoreChars = ignoreCharacters,
                            CompareType = FormatAnalysisCompareType.RegularExpression
                        });
                    }
                }
            }

            UpdateFormatAnalysisSettings("FL_Amount", settings);
        }

        private void UpdateFormatAnalysisUOM()
        {
            // Unit-of-measure definitions are expressions from the UOM ISOCODE and ALIAS
            // dictionaries, and no ignore characters are set on them.
            FormatAnalysisSettings settings = new FormatAnalysisSettings();

            settings.UseRegions = false;
            settings.UseFirstPage = false;
            settings.UseSubsequentPage = false;
            settings.UseLastPage = false;

            settings.MaxDistance = 0.30;
            settings.MaxWordCount = 6;
            settings.MaxWordGap = 3;

            settings.MaxWordLength = 100;

            settings.BottomFirst = 100;
            settings.TopFirst = 0;
            settings.LeftFirst = 0;
            settings.RightFirst = 100;

            // Among the fixed fields built here, KeepSpaces is true only for this one.
            settings.KeepSpaces = true;
            settings.CaseSensitive = false;

            IDictionary<string, ISettingSimple> uomISOCodes = Settings.GetDictionarySetting("UOM", "ISOCODE");
            IDictionary<string, ISettingSimple> uomAliases = Settings.GetDictionarySetting("UOM", "ALIAS");

            if (uomISOCodes != null)
            {
                foreach (ISettingSimple setting in uomISOCodes.Values)
                {
                    if (setting.HasValue)
                    {
                        settings.Add(new FormatDefinition()
                        {
                            Expression = setting.GetStringValue(),
                            CompareType = FormatAnalysisCompareType.RegularExpression
                        });
                    }
                }
            }

            if (uomAliases != null)
            {
                foreach (ISettingSimple setting in uomAliases.Values)
                {
                    if (setting.HasValue)
                    {
                        // One alias entry holds a comma-separated list, so "PC,PCS" adds two
                        // definitions, one per alias.
                        List<string> aliases = StringUtils.Split(setting.GetStringValue(), ',', false);

                        foreach (string alias in aliases)
                        {
                            // Split already trims the aliases and drops empty ones.
                            if (alias.Trim().Length > 0)
                            {
                                settings.Add(new FormatDefinition()
                                {
                                    Expression = alias,
                                    CompareType = FormatAnalysisCompareType.RegularExpression
                                });
                            }
                        }
                    }
                }
            }

            UpdateFormatAnalysisSettings("UOM", settings);
        }

        public void UpdateFormatAnalysisCustom()
        {
            // Custom fields are recognised only by a name starting with "Custom". Each one gets
            // two settings objects: one stored under its own name and one under "Eval" plus its
            // name.
            foreach (FieldSettings fieldSettings in ctx.FieldSettingsLookup.GetAllFieldSettings())
            {
                if (fieldSettings.FieldName.StartsWith("Custom"))
                {
                    // Both objects stay empty when the field is inactive or has no extraction
                    // profile, and they are still stored below.
                    FormatAnalysisSettings analysisSettings = new FormatAnalysisSettings();
                    FormatAnalysisSettings evaluationSettings = new FormatAnalysisSettings();

                    if (fieldSettings.Active && fieldSettings.ExtractionProfile != null)
                    {
                        ExtractionProfile extractionProfile = fieldSettings.ExtractionProfile;

                        // Every value, including the subsequent-page and last-page bounds that the
                        // fixed fields leave unset, is copied from the extraction profile.
                        analysisSettings.UseRegions = extractionProfile.UseRegions;
                        analysisSettings.UseFirstPage = extractionProfile.UseFirstPage;
                        analysisSettings.UseSubsequentPage = extractionProfile.UseSubseqPage;
                        analysisSettings.UseLastPage = extractionProfile.UseLastPage;

                        analysisSettings.MaxDistance = extractionProfile.Distance;
                        analysisSettings.MaxWordCount = extractionProfile.MaxWordCount;
                        analysisSettings.MaxWordGap = extractionProfile.MaxWordGap;

                        analysisSettings.MaxWordLength = extractionProfile.MaxWordLen;

                        analysisSettings.BottomFirst = extractionProfile.FirstBottom;
                        analysisSettings.TopFirst = extractionProfile.FirstTop;
                        analysisSettings.LeftFirst = extractionProfile.FirstLeft;
                        analysisSettings.RightFirst = extractionProfile.FirstRight;

                        analysisSettings.BottomSubsequent = extractionProfile.SubsequentBottom;
                        analysisSettings.TopSubsequent = extractionProfile.SubsequentTop;
                        analysisSettings.LeftSubsequent = extractionProfile.SubsequentLeft;
                        analysisSettings.RightSubsequent = extractionProfile.SubsequentRight;

                        analysisSettings.BottomLast = extractionProfile.LastBottom;
                        analysisSettings.TopLast = extractionProfile.LastTop;
                        analysisSettings.LeftLast = extractionProfile.LastLeft;
                        analysisSettings.RightLast = extractionProfile.LastRight;

                        analysisSettings.KeepSpaces = extractionProfile.KeepSpaces;
                        analysisSettings.CaseSensitive = extractionProfile.CaseSensitive;

                        if (extractionProfile.AnalysisProfile != null)
                        {
                            // Analysis definitions are added as the profile holds them, keeping
                            // their own compare type and ignore characters.
                            foreach (FormatDefinition formatDefinition in extractionProfile.AnalysisProfile.FormatDefinitions)
                            {
                                analysisSettings.Add(formatDefinition);
                            }
                        }

                        if (extractionProfile.EvaluationProfile != null)
                        {
                            evaluationSettings.UseRegions = false; // Ignore regions for evaluation profiles
                            // An EvaluationDistance of 1.5 or -0.2 falls back to 0.3, while 0 and
                            // 1 themselves are kept.
                            double distance = extractionProfile.EvaluationDistance;
                            // Use specific distance for evaluation profiles if it is between 0 and 1, 0.3 otherwise
                            evaluationSettings.MaxDistance = distance >= 0 && distance <= 1 ? distance : 0.3;
                            evaluationSettings.MaxWordCount = 6; // Match up to 6 words
                            evaluationSettings.MaxWordGap = 5;

                            evaluationSettings.MaxWordLength = 100;

                            evaluationSettings.KeepSpaces = false;
                            evaluationSettings.CaseSensitive = false;

                            // Each evaluation context becomes a Levenshtein definition. Page flags
                            // and bounds are not set on the evaluation settings.
                            foreach (EvaluationProfileFormatDefinition formatDefinition in extractionProfile.EvaluationProfile.FormatDefinitions)
                            {
                                evaluationSettings.Add(new FormatDefinition()
                                {
                                    Expression = formatDefinition.Context,
                                    IgnoreChars = formatDefinition.IgnoreCharacters,
                                    CompareType = FormatAnalysisCompareType.Levenshtein
                                });
                            }
                        }
                    }

                    // Also update disabled extraction fields to make sure the settings become active as soon as extraction is re-enabled
                    UpdateFormatAnalysisSettings(fieldSettings.FieldName, analysisSettings);
                    // For a field named "Custom1" these settings are stored under "EvalCustom1",
                    // resolved through the same external-name mapping.
                    UpdateFormatAnalysisSettings("Eval" + fieldSettings.FieldName, evaluationSettings);
                }
            }
        }
    }
}
