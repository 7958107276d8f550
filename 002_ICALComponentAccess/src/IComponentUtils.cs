/*
 * Declares helpers that act on a workdoc: string conversion selected by LanguageTranslationMode,
 * copying a candidate into a field, matching word expressions, and exporting the document as PDF
 * or a TIFF stream.
 */
using System;
using System.Collections.Generic;

namespace ICAL.ComponentAccess
{
    public interface IComponentUtils
    {
        bool TextIsTransliteratedInExtractionPhase { get; }
        string ApplyLanguageConversion(LanguageTranslationMode mode, string str, bool upperCase = true);
        void CopyToField(IWorkdoc doc, IField field, ICandidate candidate);
        /// <summary>
        /// ContainsWords and FindMatchingWords take the same parameter list; the first answers only
        /// yes or no, while the second returns the matches as WordMatch items.
        /// </summary>
        bool ContainsWords(IWorkdoc doc, String expression, int wordCount, double distance, bool isList = false, string ignore = null, string separator = null);
        List<WordMatch> FindMatchingWords(IWorkdoc doc, String expression, int wordCount, double distance, bool isList = false, string ignore = null, string separator = null);
        /// <returns>true if successful</returns>
        bool WriteToPDF(IWorkdoc doc, string filename);
        System.IO.Stream GetTiff(IWorkdoc doc);
    }

    public enum LanguageTranslationMode
    {
        None,
        Cyrillic,
        CJKT,
        Greek
    }
}
