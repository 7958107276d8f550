/*
 * Wraps one engine document, held in CscXDocument, behind IWorkdoc, and reads its text, words,
 * lines, blocks, pages, images, fields, locator alternatives and stored named values through it.
 * Most text members read only the first OCR representation, and they return 0 or "" or throw when
 * there is none. Word, line and block wrappers are built lazily into arrays sized at first use.
 * AnalyzeLines and AnalyzeBlocks drop the line and block arrays so the next read rebuilds them,
 * while candidate lists stay cached by name. Members that read the document dereference
 * CscXDocument, so it must be set first.
 */
using System;
using System.Collections.Generic;
using ICAL.ComponentAccess;
using Kofax.Cascade.XDoc;
using Kofax.Cascade.Image;
using ICAL.CascadeAccess.Exceptions;

namespace ICAL.CascadeAccess
{
    public class Document : IWorkdoc, IComponentWrapper
    {

        /// <summary>
        /// Name of a stored value whose text replaces the engine file name in FileName. It is
        /// static, so setting it affects every Document at once, and null turns the substitution
        /// off.
        /// </summary>
        public static string ReadFileNameFromXValue
        {
            get;
            set;
        }

        public CscXDocument CscXDocument
        {
            get;
            set;
        }

        public string FileName
        {
            get
            {
                // The override applies only when a name is configured and this document stores a
                // value under it. Otherwise, for example when the name is set but absent here, the
                // engine's own FileName is returned.
                if (ReadFileNameFromXValue != null && CscXDocument.XValues[ReadFileNameFromXValue])
                {
                    return CscXDocument.XValues.ItemByName[ReadFileNameFromXValue].Value;
                }
                else
                {
                    return CscXDocument.FileName;
                }
            }
        }

        public string DocClassName
        {
            get
            {
                return CscXDocument.ExtractionClass;
            }
        }

        public int PageCount
        {
            get
            {
                // Reports zero whenever no OCR representation exists, even if Pages has entries,
                // matching the other counters that depend on representation 0.
                if (CscXDocument.Representations.Count > 0)
                {
                    return CscXDocument.Pages.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int FieldCount
        {
            get
            {
                return CscXDocument.Fields.Count;
            }
        }

        public string Text
        {
            get
            {
                if (CscXDocument.Representations.Count > 0)
                {
                    return CscXDocument.Representations[0].Text;
                }
                else
                {
                    return "";
                }
            }
        }

        public int TextLineCount
        {
            get
            {
                if (CscXDocument.Representations.Count > 0)
                {
                    return CscXDocument.Representations[0].TextLines.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int WordCount
        {
            get
            {
                if (CscXDocument.Representations.Count > 0)
                {
                    return CscXDocument.Representations[0].Words.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Per-index wrapper caches, each allocated on first access with the count at that moment
        /// and filled entry by entry on demand. AnalyzeLines clears the line and block caches and
        /// AnalyzeBlocks clears the block cache; nothing clears the word cache.
        /// </summary>
        ITextBlock[] textLines;
        ITextBlock[] textBlocks;
        IWord[] words;

        /// <summary>
        /// Repeated calls with one index return the same Word wrapper. The array size is fixed by
        /// the first call, so an index at or beyond that count throws IndexOutOfRangeException.
        /// With no representation it throws ArgumentException instead.
        /// </summary>
        public IWord GetWord(int indexOnDocument)
        {
            if (CscXDocument.Representations.Count > 0)
            {
                if (words == null)
                {
                    words = new IWord[CscXDocument.Representations[0].Words.Count];
                }
                if (words[indexOnDocument] == null)
                {
                    words[indexOnDocument] = new Word() { CscXDocWord = CscXDocument.Representations[0].Words[indexOnDocument] };
                }
                return words[indexOnDocument];
            }
            else
            {
                throw new ArgumentException("Index must be greater than 0");
            }
        }

        /// <summary>
        /// Keyed by the full requested name, including any dotted sub-field part, and never
        /// cleared, so later calls return the first wrapper built for that name.
        /// </summary>
        Dictionary<string, ICandidateList> candidateLists = new Dictionary<string, ICandidateList>();
        public ICandidateList GetCandidateList(string name)
        {
            ICandidateList candidateList = null;
            if (candidateLists.TryGetValue(name, out candidateList))
            {
                return candidateList;
            }
            // A dotted name selects a sub-field of a locator's alternatives. "A.B" reads locator A
            // with sub-field B, and for "A.B.C" only the first two parts are used.
            if (name.Contains("."))
            {
                string[] strs = name.Split('.');
                candidateList = new SubFieldAlternatives() { CscXDocFieldAlternatives = CscXDocument.Locators.ItemByName[strs[0]].Alternatives, SubFieldName = strs[1], Name = name };
            }
            else
            {
                // Without a dot, the whole name is the locator name and the list wraps that
                // locator's alternatives directly.
                candidateList = new Alternatives() { CscXDocFieldAlternatives = CscXDocument.Locators.ItemByName[name].Alternatives, LocatorName = name };
            }
            
            candidateLists[name] = candidateList;

            return candidateList;
        }

        public bool FieldExists(string fieldName)
        {
            return CscXDocument.Fields.Exists[fieldName];
        }

        public IDocPage GetPage(int pageIndex)
        {
            // Builds a new Page wrapper on every call, with no cache, unlike words, lines and
            // blocks.
            return new Page()
            {
                CscXDocPage = CscXDocument.Pages[pageIndex]
            };
        }

        public IImage GetImage(int pageNo)
        {
            // Reads the image through CDoc's page list, the page images, rather than through
            // Pages.
            return new Image() { CscImage = (CscImage)CscXDocument.CDoc.Pages[pageNo].GetImage() };
        }

        public void AnalyzeLines()
        {
            if (CscXDocument.Representations.Count > 0)
            {
                CscXDocument.Representations[0].AnalyzeLines();
            }
            // Both caches are dropped even when no representation exists, so the next GetTextLine
            // or GetTextBlock rebuilds its array at the current count.
            textLines = null;
            textBlocks = null;
        }

        public string GetTextForPageArea(int pageNumber, int left, int top, int width, int height, bool includePartial)
        {

            CscXDocWords resultWords = CscXDocument.GetWordsInRect(pageNumber, left, top, width, height);

            // Drops words more than twice as tall as the requested area. With height 40, a word 81
            // tall is removed and one 80 tall stays. Walking from the last index down keeps the
            // indexes not yet visited valid after each Remove.
            for (int i = resultWords.Count - 1; i >= 0; i--)
            {
                if (resultWords[i].Height > height * 2)
                {
                    resultWords.Remove(i);
                }
            }

            if (resultWords == null || resultWords.Text == null)
            {
                return String.Empty;
            }
            else
            {
                return resultWords.Text;
            }
        }

        public int TextBlockCount
        {
            get
            {
                if (CscXDocument.Representations.Count > 0)
                {
                    return CscXDocument.Representations[0].Blocks.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public ITextBlock GetTextBlock(int idx)
        {
            // Caches like GetWord, but with no representation it throws
            // RepresentationDoesNotExistException. The array takes the TextBlockCount seen at the
            // first call after construction or after AnalyzeBlocks.
            if (CscXDocument.Representations.Count > 0)
            {
                if (textBlocks == null)
                {
                    textBlocks = new ITextBlock[TextBlockCount];
                }
                if (textBlocks[idx] == null)
                {
                    textBlocks[idx] = new TextBlock() { CscXDocBlock = CscXDocument.Representations[0].Blocks[idx] };
                }
                return textBlocks[idx];
            }
            else
            {
                throw new RepresentationDoesNotExistException();
            }
        }

        public string GetDocFileName(int pageIndex)
        {
            return CscXDocument.CDoc.Pages[pageIndex].SourceFileName;
        }

        /// <param name="fieldIdentifier">CscXDocField Name or Index starting at 0</param>
        public IField GetField(object fieldIdentifier)
        {
            // Accepts only a boxed string or int. Any other type, null included, falls through to
            // ArgumentException. A new Field wrapper is built on every call.
            if (fieldIdentifier is string)
            {
                string fieldName = (string)fieldIdentifier;
                return new Field()
                {
                    CscXDocField = CscXDocument.Fields.ItemByName[fieldName]
                };
            }
            else if (fieldIdentifier is int)
            {
                int index = (int)fieldIdentifier;
                return new Field()
                {
                    CscXDocField = CscXDocument.Fields[index]
                };
            }
            else
            {
                throw new ArgumentException("Field identifier must be of type string or int");
            }
        }

        public string GetStorageFieldValue(string xValueName)
        {
            // Returns null rather than throwing when the document holds no value of that name.
            if (CscXDocument.XValues[xValueName])
            {
                return CscXDocument.XValues.ItemByName[xValueName].Value;
            }
            else
            {
                return null;
            }
        }

        public void SetStorageFieldValue(string xValueName, string value)
        {
            // A missing value is created as persistent, while an existing one is overwritten. In
            // both branches MustSynchronize is set to true after the value is written.
            if(!CscXDocument.XValues[xValueName])
            {
                CscXDocument.XValues.Add(xValueName, value, true);
                CscXDocument.XValues.ItemByName[xValueName].MustSynchronize = true;
            }
            else
            {
                CscXDocument.XValues.ItemByName[xValueName].Value = value;
                CscXDocument.XValues.ItemByName[xValueName].MustSynchronize = true;
            }
        }

        public ITextBlock GetTextLine(int lineIndex)
        {
            // No representation check here. With none, TextLineCount is 0, the array has length 0,
            // and any index throws IndexOutOfRangeException.
            if (textLines == null)
            {
                textLines = new ITextBlock[TextLineCount];
            }

            if (textLines[lineIndex] == null)
            {
                textLines[lineIndex] = new TextLine() { CscXDocTextLine = CscXDocument.Representations[0].TextLines[lineIndex] };
            }
            return textLines[lineIndex];
        }
        
        public string Id
        {
            get { return CscXDocument.GUID; }
        }

        public IStorageTable GetStorageTable(string name)
        {
            // Returns null when no value of that name exists; otherwise it wraps that stored value
            // in a CscStorageTable.
            if (CscXDocument.XValues[name])
            {
                return new CascadeAccess.CscStorageTable()
                {
                    XValue = CscXDocument.XValues.ItemByName[name]
                };
            }
            else
            {
                return null;
            }
        }

        #region IComponentWrapper

        public T unwrap<T>()
        {
            // Casting through object lets any T compile. At run time T must fit the wrapped
            // object, or the cast throws InvalidCastException.
            return (T)(Object)this.CscXDocument;
        }

        #endregion IComponentWrapper


        public void AnalyzeBlocks(double xDist, double yDist)
        {
            // Treats xDist as millimetres: it divides by 25.4 and multiplies by the first page's
            // XRes to get a pixel gap, so 5 at XRes 300 gives 59.06, rounded to 59. Without page
            // images or a representation nothing is analysed, but the block cache is still
            // dropped.
            if (CscXDocument.CDoc.Pages.Count > 0)
            {
                int xRes = CscXDocument.CDoc.Pages[0].XRes;
                if (CscXDocument.Representations.Count > 0)
                {
                    CscXDocument.Representations[0].AnalyzeBlocks(Convert.ToInt32(xDist / 25.4 * xRes));
                }
            }
            textBlocks = null;
        }

        #region Not Implemented

        public SourceFile GetSourceFile()
        {
            return null;
        }

        #endregion Not Implemented
    }
}
