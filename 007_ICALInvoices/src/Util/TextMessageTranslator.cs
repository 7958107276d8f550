using System.Collections.Generic;
using System.Text.RegularExpressions;

using ICAL.ComponentAccess;

namespace ICAL.Invoices.Util
{
    /// <summary> Translation of error and info messages from one language to another
    /// using Text Message Server tables ERR.tsw, ERR??.tsw, INF.tsw with lookup
    /// using INFNAME/ERRNAME fields on the record. 2021-09-28</summary>
    public class TextMessageTranslator : InvoicesBase
    {
        private TextMessageLookup errMsgLookup;

        /// <summary>
        /// Captures text before the bracket, a two-character prefix, the error number and the
        /// trailing text. Example: "Bad total(EN175) 12.50" gives "Bad total", "EN", "175" and "
        /// 12.50". Greedy (.*) makes the last bracketed code win when several appear.
        /// </summary>
        private readonly Regex messagePattern = new Regex(@"(.*)\((\w{2})(\d+)\)(.*)", RegexOptions.Compiled);

        public TextMessageTranslator(ProjectContext ctx) :
            base(ctx)
        {
            // One lookup over the ERR tables serves every language; the language is chosen per
            // call to GetText.
            this.errMsgLookup = new TextMessageLookup(ctx.Settings, "ERR", ctx.ProjectData, 
                generateTextForMissingKey: true);
        }

        /// <summary> Gets the current language.</summary>
        /// <param name="doc">     The document.</param>
        /// <returns> The current language. Defaults to EN</returns>
        public string GetCurrentLanguage(IWorkdoc doc)
        {
            // The language the stored messages are currently in; an empty or unset value is read
            // as EN.
            string currentLanguage = doc.GetStorageFieldValue("MsgLanguage");
            if (string.IsNullOrEmpty(currentLanguage))
            {
                currentLanguage = "EN";
            }

            return currentLanguage;
        }

        /// <summary> Translates the messages that are not in the target language.
        /// Only translates fields with INFNAME and/or ERRNAME set.</summary>
        /// <param name="doc">     The document.</param>
        /// <param name="targetLanguage">The target language.</param>
        public void Translate(IWorkdoc doc, string targetLanguage)
        {
            string sourceLanguage = this.GetCurrentLanguage(doc);
            // Skipping the equal-language case means a document is never translated twice into the
            // language it already has.
            if (sourceLanguage != targetLanguage)
            {
                this.Translate(doc, sourceLanguage, targetLanguage);
                // Recorded only after every message is rewritten, so the next call treats the new
                // language as the source.
                doc.SetStorageFieldValue("MsgLanguage", targetLanguage);
            }
        }

        /// <summary>
        /// Walks every field and, for table fields, every cell; only invalid entries with a
        /// non-empty message are rewritten.
        /// </summary>
        protected virtual void Translate(IWorkdoc doc, string sourceLanguage, string targetLanguage)
        {
            for (int fld = 0; fld < doc.FieldCount; fld++)
            {
                IField field = doc.GetField(fld);

                // field error message
                if (field.Valid == false && string.IsNullOrEmpty(field.ErrorDescription) == false)
                {
                    field.ErrorDescription = TranslateErrorMessage(field.ErrorDescription, sourceLanguage, targetLanguage);
                }

                // table error message
                if (field.Table != null)
                {
                    ITable table = field.Table;
                    for (int row = 0; row < table.RowCount; row++)
                    {
                        for (int col = 0; col < table.ColumnCount; col++)
                        {
                            if (table.GetCellValidState(col, row) == false)
                            {
                                string message = table.GetCellErrorDescription(col, row);
                                if (!string.IsNullOrEmpty(message))
                                {
                                    table.SetCellErrorDescription(col, row, TranslateErrorMessage(message, sourceLanguage, targetLanguage));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary> Translate error messages only. Looks up the message from the TSW specified
        /// by the error number in brackets (kkNNN) that is always added to the final (non-translated) message.</summary>
        /// <param name="message">The message.</param>
        /// <param name="sourceLanguage">The source language.</param>
        /// <param name="targetLanguage">The target language.</param>
        private string TranslateErrorMessage(string message, string sourceLanguage, string targetLanguage)
        {
            // decode error number added to the message by the capture integration's validation (e.g. #Something not quite right(EN175))
            Match match = messagePattern.Match(message);
            // Messages without a bracketed code fall through to an exact text lookup in the SYSERR
            // settings section.
            if (match.Success)
            {
                string originalText = match.Groups[1].Value;
                // Group 3 matches only digits, so Parse fails only when the number exceeds the int
                // range.
                int errorNumber = int.Parse(match.Groups[3].Value);
                string originalParameters = match.Groups[4].Value;

                // Build the new message
                string translatedMessage = errMsgLookup.GetText(errorNumber, targetLanguage) + originalParameters;

                // Find out if the message from ERR.tsw contains parameters, that need filling in (percent format)
                string sourceTemplate = errMsgLookup.GetText(errorNumber, sourceLanguage); // get the sample in the original language

                // The message needs reconstruction
                if (sourceTemplate.IndexOf('%') > -1)
                {
                    // The source-language template locates where each % parameter sits in the
                    // original message, so its value can be copied into the translated text.
                    translatedMessage = ReplaceParameters(sourceTemplate, originalText, translatedMessage);
                }
                
                return translatedMessage;
            }
            else
            {
                // resolve from SYSERR section
                // - build text -> key dictionary
                Dictionary<string, string> strToMessageIdDictionary = new Dictionary<string, string>();
                // The reverse map is rebuilt on every call; with duplicate texts the last key read
                // wins.
                foreach (var key in ctx.Settings.GetKeys("SYSERR"))
                {
                    string text = ctx.Settings.GetStringSetting("SYSERR", key);

                    // to prevent collision when different settings read to the same message create it in lower case (enhanced 1.0.15)
                    strToMessageIdDictionary[text.ToLower().Trim()] = key;
                }

                // - lookup text
                if (strToMessageIdDictionary.TryGetValue(message.ToLower().Trim(), out var messageId))
                {
                    // Keys are assumed to end in a three-character id after the language prefix; a
                    // key of three characters or fewer is used whole. Example: "EN042" gives
                    // "042", and target "DE" looks up "DE042".
                    string messageLanguage = messageId.Length > 3 ? messageId.Substring(messageId.Length - 3) : messageId; // is the language suffix
                    string messageRequired = $"{targetLanguage}{messageLanguage}";

                    // Look up the message in the target language
                    return ctx.Settings.GetStringSetting("SYSERR", messageRequired, message);
                }
                else
                {
                    // send the source language message back as a default
                    return message;
                }
            }
        }

        /// <summary>
        /// Translates an info message by reverse lookup of its text in the INF section, first
        /// exactly, then by fuzzy match with bracketed parameters copied over.
        /// </summary>
        public string TranslateInfoMessage(string message, string language)
        {
            // resolve from INF section
            // - build text -> key dictionary
            Dictionary<string, string> strToMessageIdDictionary = new Dictionary<string, string>();
            foreach (var key in ctx.Settings.GetKeys("INF"))
            {
                string text = ctx.Settings.GetStringSetting("INF", key);

                // to prevent collision when different settings read to the same message create it in lower case (enhanced 1.0.15)
                strToMessageIdDictionary[text.ToLower().Trim()] = key;
            }

            // - lookup text
            string messageId = null;
            if (strToMessageIdDictionary.TryGetValue(message.ToLower().Trim(), out messageId))
            {
                string messageLanguage = messageId.Length > 3 ? messageId.Substring(messageId.Length - 3) : messageId; // is the language suffix
                string messageRequired = $"{language}{messageLanguage}";

                // Look up the message in the target language
                return ctx.Settings.GetStringSetting("INF", messageRequired, message);
            }
            else
            {
                // 14/12/2022 When there is no exact match, a simple text match is tried.
                MatchingUtils.SimpleTextMatcher matcher = new MatchingUtils.SimpleTextMatcher(message);
                // Returns on the first key scoring above 0.75, not the best-scoring one, so
                // dictionary order decides between several close texts.
                foreach (string sourceText in strToMessageIdDictionary.Keys)
                {
                    float score = matcher.GetScore(sourceText);

                    System.Console.WriteLine($"{score} {sourceText}");

                    if (score > 0.75)
                    {
                        messageId = strToMessageIdDictionary[sourceText];
                        string messageLanguage = messageId.Length > 3 ? messageId.Substring(messageId.Length - 3) : messageId; // is the language suffix
                        string messageRequired = $"{language}{messageLanguage}";

                        // The source template comes from the matched key, and its [name]
                        // placeholders are filled from the incoming message. If the target key is
                        // missing, the incoming message is both template and fallback.
                        return ReplaceParameters(ctx.Settings.GetStringSetting("INF", messageId), message, ctx.Settings.GetStringSetting("INF", messageRequired, message), '[', ']');
                    }
                }

                // send the source language message back as a default
                return message;
            }
        }

        /// <summary> Replaces the parameters (%) in the new message with the content of the original message.
        /// We assume that the order of the parameters is the same and the fixed part of the message in the target language
        /// is valid around the parameters too. </summary>
        /// <param name="sourceTemplate">The source language template.</param>
        /// <param name="originalMessage">The message to be translated.</param>
        /// <param name="translatedMessage">The translated message with parameters.</param>
        /// <param name="placeholderStart">The placeholder start character (default '%')</param>
        /// <param name="placeholderEnd">The placeholder end character (default '\0')</param>
        protected string ReplaceParameters(string sourceTemplate, string originalMessage, string translatedMessage,
            char placeholderStart = '%', char placeholderEnd = '\0')
        {
            // Segments alternate between literal text and placeholders starting with
            // placeholderStart. An empty string segment would fail the [0] check below, but
            // SplitIntoSegments never adds one.
            List<string> segments = SplitIntoSegments(sourceTemplate, placeholderStart, placeholderEnd);

            // Find the variable parts of the source template in the original message
            int[] previousIndex = new int[segments.Count];
            for (int i = 0; i < segments.Count; i++)
            {
                if (segments[i][0] == placeholderStart)
                {
                    // A placeholder starts where the previous segment ends. The first placeholder
                    // starts at 0 even when a later literal anchors it.
                    previousIndex[i] = i > 0 ? previousIndex[i - 1] + segments[i - 1].Length : 0;
                }
                else
                {
                    // Attempt to provide better results when identical messages are compared (Amount, VAT, other)
                    previousIndex[i] = originalMessage.IndexOf(segments[i], i > 0 ? previousIndex[i - 1] + 1 : 0);
                }
            }

            // For each parameter
            for (int i = 0; i < segments.Count; i++)
            {
                // if the segment is a parameter
                if (segments[i][0] == placeholderStart)
                {
                    int pstart = previousIndex[i];
                    // A placeholder ends where the next literal was found, or at the message end
                    // for the final segment. A literal that was not found gives -1 and the value
                    // is skipped by the check below.
                    int pend = i < segments.Count - 1 ? previousIndex[i + 1] : originalMessage.Length;

                    // Find the value after the point where the preceding segment is located
                    if (pstart > -1 && pend <= originalMessage.Length && pstart < pend)
                    {
                        // Replace swaps every occurrence of the placeholder name, so a name
                        // repeated in the translation gets the same value each time.
                        translatedMessage = translatedMessage.Replace(segments[i], originalMessage.Substring(pstart, pend - pstart));
                    }
                }
            }

            return translatedMessage;
        }

        /// <summary> Split the template with placeholder parameters into literal and placeholder segments.</summary>
        /// <param name="template">The template.</param>
        /// <param name="placeholderStart">The placeholder start character (default '%')</param>
        /// <param name="placeholderEnd">The placeholder end character (default '\0')</param>
        /// <returns>List of template and placeholder segments</returns>
        protected static List<string> SplitIntoSegments(string template, 
            char placeholderStart = '%', char placeholderEnd = '\0')
        {
            var segments = new List<string>();

            System.Text.StringBuilder builder = new System.Text.StringBuilder(template.Length);
            // While true, letters and digits, and placeholderEnd, extend the current placeholder
            // segment.
            bool inPlaceholder = false;

            for (int i = 0; i < template.Length; i++)
            {
                // If the start character is found, then placeholder started
                if (template[i] == placeholderStart)
                {
                    if (builder.Length > 0)
                    {
                        segments.Add(builder.ToString());
                        builder.Clear();
                    }
                    
                    // The start character itself opens the new segment, which lets
                    // ReplaceParameters spot placeholders by their first character.
                    inPlaceholder = true;
                }
                // If in placeholder && the character is not alphanumeric && it is not the end character, then placeholder ended
                else if (inPlaceholder 
                         && !char.IsLetterOrDigit(template[i]) 
                         && template[i] != placeholderEnd)
                {
                    if (builder.Length > 0)
                    {
                        segments.Add(builder.ToString());
                        builder.Clear();
                    }
                    
                    // The terminating character begins the next literal segment. Example: "Total
                    // %1 of %2" gives "Total ", "%1", " of ", "%2".
                    inPlaceholder = false;
                }

                // With placeholderEnd '[', ']' a placeholder such as "[amt]" keeps its closing ']'
                // because ']' is not treated as a terminator; the character after it ends it.
                builder.Append(template[i]);
            }

            if (builder.Length > 0)
            {
                segments.Add(builder.ToString());
            }

            return segments;
        }
    }
}
