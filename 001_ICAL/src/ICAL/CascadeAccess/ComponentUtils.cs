using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICAL.ComponentAccess;
using Kofax.Cascade.XDoc;

namespace ICAL.CascadeAccess
{
    /// <summary>
    /// Word search, language conversion and file output over the engine's documents. One instance
    /// serves every document, so the matcher's line cache is kept while the same document is
    /// searched again.
    /// </summary>
    public class ComponentUtils : IComponentUtils
    {
        LevenshteinMatcher matcher = new LevenshteinMatcher();

        /// <summary>
        /// The scripts get the text as the engine read it; nothing converts it before.
        /// </summary>
        public bool TextIsTransliteratedInExtractionPhase
        {
            get { return false; }
        }

        /// <summary>
        /// Any mode but None folds letters of other scripts to the plain letters that the character
        /// mapping gives them, as the word search does; characters without one stay as they are.
        /// </summary>
        public string ApplyLanguageConversion(LanguageTranslationMode mode, string str, bool upperCase = true)
        {
            if (str == null)
                return null;

            var sb = new StringBuilder(str.Length);
            foreach (char ch in str)
            {
                char mapped = mode != LanguageTranslationMode.None && ch < CharMapping.Mapping.Length ? CharMapping.Mapping[ch] : '\0';
                sb.Append(mapped > 0 ? mapped : ch);
            }
            return upperCase ? sb.ToString().ToUpper() : sb.ToString();
        }

        /// <summary>
        /// Makes the candidate the field's value: its text, place, words and weight as confidence.
        /// </summary>
        public void CopyToField(IWorkdoc doc, IField field, ICandidate candidate)
        {
            CscXDocField cscField = field.unwrap<CscXDocField>();
            while (cscField.Words.Count > 0)
                cscField.Words.Remove(0);
            for (int i = 0; i < candidate.WordCount; i++)
                cscField.Words.Append(doc.GetWord(candidate.GetWordID(i)).unwrap<CscXDocWord>());

            cscField.Text = candidate.Text;
            cscField.Left = candidate.Left;
            cscField.Top = candidate.Top;
            cscField.Width = candidate.Width;
            cscField.Height = candidate.Height;
            cscField.PageIndex = candidate.PageIndex;
            cscField.Confidence = candidate.Weight;
        }

        public bool ContainsWords(IWorkdoc doc, string expression, int wordCount, double distance, bool isList = false, string ignore = null, string separator = null)
        {
            return matcher.FindMatchingWords(doc, expression, wordCount, distance, isList, ignore, separator, 1).Count > 0;
        }

        public List<WordMatch> FindMatchingWords(IWorkdoc doc, string expression, int wordCount, double distance, bool isList = false, string ignore = null, string separator = null)
        {
            return matcher.FindMatchingWords(doc, expression, wordCount, distance, isList, ignore, separator);
        }

        /// <summary>
        /// The engine keeps the file that the pages were read from: a document read from one PDF
        /// file is written as a copy of it. Any other document gives false and writes nothing.
        /// </summary>
        public bool WriteToPDF(IWorkdoc doc, string filename)
        {
            string file = GetSourceFile(doc, ".pdf");
            if (file == null)
                return false;

            File.Copy(file, filename, true);
            return true;
        }

        /// <summary>
        /// A document read from one TIFF file is that file; any other document gives null.
        /// </summary>
        public Stream GetTiff(IWorkdoc doc)
        {
            string file = GetSourceFile(doc, ".tif", ".tiff");
            return file == null ? null : File.OpenRead(file);
        }

        /// <summary>
        /// The one file that all pages were read from, when it has one of the extensions.
        /// </summary>
        static string GetSourceFile(IWorkdoc doc, params string[] extensions)
        {
            if (doc.PageCount == 0)
                return null;

            string file = doc.GetDocFileName(0);
            for (int i = 1; i < doc.PageCount; i++)
            {
                if (doc.GetDocFileName(i) != file)
                    return null;
            }
            return extensions.Contains(Path.GetExtension(file).ToLowerInvariant()) ? file : null;
        }
    }
}
