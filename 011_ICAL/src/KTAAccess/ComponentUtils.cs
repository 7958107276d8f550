using System;
using System.Collections.Generic;
using System.IO;
using ICAL.ComponentAccess;

namespace ICAL.KTAAccess
{
    /// <summary>
    /// Word search, language conversion and file output over server documents. The word search
    /// and the conversion work on any document and are those of ICAL.CascadeAccess; the files are
    /// the server's renderings of the document.
    /// </summary>
    public class ComponentUtils : IComponentUtils
    {
        private IComponentUtils textUtils = new ICAL.CascadeAccess.ComponentUtils();

        /// <summary>
        /// The name of the stored value that is "true" when the document's source file is a PDF
        /// with a text layer; such a file is exported as it is, not rendered again.
        /// </summary>
        public static string XValuePDFDetection { get; set; }

        /// <summary>
        /// The server gives the text as it was read; nothing converts it before.
        /// </summary>
        public bool TextIsTransliteratedInExtractionPhase
        {
            get { return false; }
        }

        public string ApplyLanguageConversion(LanguageTranslationMode mode, string str, bool upperCase = true)
        {
            return textUtils.ApplyLanguageConversion(mode, str, upperCase);
        }

        /// <summary>
        /// A server field holds a text only, so the candidate's text becomes the field's value.
        /// </summary>
        public void CopyToField(IWorkdoc doc, IField field, ICandidate candidate)
        {
            field.Text = candidate.Text;
        }

        public bool ContainsWords(IWorkdoc doc, string expression, int wordCount, double distance, bool isList = false, string ignore = null, string separator = null)
        {
            return textUtils.ContainsWords(doc, expression, wordCount, distance, isList, ignore, separator);
        }

        public List<WordMatch> FindMatchingWords(IWorkdoc doc, string expression, int wordCount, double distance, bool isList = false, string ignore = null, string separator = null)
        {
            return textUtils.FindMatchingWords(doc, expression, wordCount, distance, isList, ignore, separator);
        }

        /// <summary>
        /// Writes the source file when XValuePDFDetection marks it a PDF with a text layer and it
        /// is one; otherwise the server's PDF rendering of the document.
        /// </summary>
        public bool WriteToPDF(IWorkdoc doc, string filename)
        {
            Document document = (Document)doc;
            if (XValuePDFDetection != null && string.Equals(doc.GetStorageFieldValue(XValuePDFDetection), "true", StringComparison.OrdinalIgnoreCase))
            {
                SourceFile source = document.GetSourceFile();
                if (string.Equals(source.MimeType, "application/pdf", StringComparison.OrdinalIgnoreCase))
                {
                    File.WriteAllBytes(filename, source.Content);
                    return true;
                }
            }
            using (Stream pdf = GetRendering(document, "PDF"))
            using (FileStream file = File.Create(filename))
            {
                pdf.CopyTo(file);
            }
            return true;
        }

        /// <summary>
        /// The server's TIFF rendering of the document, one page a frame.
        /// </summary>
        public Stream GetTiff(IWorkdoc doc)
        {
            return GetRendering((Document)doc, "TIFF");
        }

        private static Stream GetRendering(Document document, string format)
        {
            return document.DocumentService.GetDocumentFile(document.SessionId, null, document.Id, format);
        }
    }
}
