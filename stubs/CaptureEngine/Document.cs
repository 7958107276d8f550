// Stand-in for the capture engine's document (Kofax.Cascade.XDoc as 001 declares it): the engine
// can't be had here, so this holds a document in memory, with its pages, OCR words, text lines
// and blocks, page images (size and resolution only) and stored values. Members are those that
// 001 declares, nothing more. Loader.cs builds it from a JSON file.
using System;
using System.Collections.Generic;
using System.Linq;
using Kofax.Cascade;
using Kofax.Cascade.Image;
using Kofax.Cascade.XDoc;

namespace CaptureEngine
{
    /// <summary>
    /// A list that the engine's callers count and read by position.
    /// </summary>
    public class Items<T> : List<T>, IndexedList<T>
    {
        public Items()
        {
        }

        public Items(IEnumerable<T> items) : base(items)
        {
        }
    }

    /// <summary>
    /// A property read with an index, over the function that reads it.
    /// </summary>
    public class Indexed<TIndex, TValue> : IndexedProperty<TIndex, TValue>
    {
        readonly Func<TIndex, TValue> read;

        public Indexed(Func<TIndex, TValue> read)
        {
            this.read = read;
        }

        public TValue this[TIndex index]
        {
            get { return read(index); }
        }
    }

    /// <summary>
    /// Text with a place on a page; page -1 means none.
    /// </summary>
    public class Element
    {
        public string Text { get; set; } = "";
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int PageIndex { get; set; } = -1;

        /// <summary>
        /// Sets the place to the box around the elements, on the page of the first.
        /// </summary>
        public void Cover(IEnumerable<Element> elements)
        {
            var list = elements.ToList();
            if (list.Count == 0)
                return;

            Left = list.Min(e => e.Left);
            Top = list.Min(e => e.Top);
            Width = list.Max(e => e.Left + e.Width) - Left;
            Height = list.Max(e => e.Top + e.Height) - Top;
            PageIndex = list[0].PageIndex;
        }
    }

    public class XWord : Element, CscXDocWord
    {
        public double Confidence { get; set; } = 1;
        public int IndexOnDocument { get; set; }
        public int LineIndex { get; set; } = -1;
    }

    public class XWords : List<CscXDocWord>, CscXDocWords
    {
        public XWords()
        {
        }

        public XWords(IEnumerable<CscXDocWord> words) : base(words)
        {
        }

        /// <summary>
        /// The words joined by blanks, with a line break where the next word is on another line.
        /// </summary>
        public string Text
        {
            get
            {
                return string.Concat(this.Select((word, i) =>
                    (i == 0 ? "" : this[i - 1].LineIndex != word.LineIndex ? "\n" : " ") + word.Text));
            }
        }

        public void Append(CscXDocWord word)
        {
            Add(word);
        }

        public void Remove(int index)
        {
            RemoveAt(index);
        }
    }

    /// <summary>
    /// A text line or block: the words it holds and the box around them.
    /// </summary>
    public class XTextRange : Element, CscXDocTextLine, CscXDocBlock
    {
        public XTextRange(IEnumerable<XWord> words)
        {
            Words = new XWords(words);
            Cover(words);
            Text = Words.Text;
        }

        public CscXDocWords Words { get; private set; }
    }

    public class XRepresentation : CscXDocRepresentation
    {
        readonly XWords words = new XWords();
        Items<CscXDocTextLine> lines = new Items<CscXDocTextLine>();
        Items<CscXDocBlock> blocks = new Items<CscXDocBlock>();

        public CscXDocWords Words { get { return words; } }
        public IndexedList<CscXDocTextLine> TextLines { get { return lines; } }
        public IndexedList<CscXDocBlock> Blocks { get { return blocks; } }

        public string Text
        {
            get { return string.Join("\n", lines.Select(line => line.Text)); }
        }

        /// <summary>
        /// Adds a word at the end, its index on the document being its position.
        /// </summary>
        public void AddWord(XWord word)
        {
            word.IndexOnDocument = words.Count;
            words.Add(word);
        }

        /// <summary>
        /// A word joins the line on its page whose height holds the word's middle; lines run top
        /// to bottom, their words left to right.
        /// </summary>
        public void AnalyzeLines()
        {
            var found = new List<List<XWord>>();
            foreach (XWord word in words.Cast<XWord>().OrderBy(w => w.PageIndex).ThenBy(w => w.Top))
            {
                int middle = word.Top + word.Height / 2;
                List<XWord> line = found.LastOrDefault(l => l[0].PageIndex == word.PageIndex
                    && l.Min(w => w.Top) <= middle && middle <= l.Max(w => w.Top + w.Height));
                if (line == null)
                    found.Add(line = new List<XWord>());
                line.Add(word);
            }

            lines = new Items<CscXDocTextLine>();
            foreach (List<XWord> line in found.OrderBy(l => l[0].PageIndex).ThenBy(l => l.Min(w => w.Top)))
            {
                line.ForEach(word => word.LineIndex = lines.Count);
                lines.Add(new XTextRange(line.OrderBy(w => w.Left)));
            }
        }

        /// <summary>
        /// Splits each line where a gap is wider than maxDistance, and joins a piece to the block
        /// on the same page that ends at most a line height above it and overlaps it across.
        /// </summary>
        public void AnalyzeBlocks(int maxDistance)
        {
            var found = new List<List<XWord>>();
            foreach (CscXDocTextLine line in lines)
            {
                var piece = new List<XWord>();
                for (int i = 0; i <= line.Words.Count; i++)
                {
                    var word = i < line.Words.Count ? (XWord)line.Words[i] : null;
                    if (piece.Count > 0 && (word == null || word.Left - (piece.Last().Left + piece.Last().Width) > maxDistance))
                    {
                        var box = new XTextRange(piece);
                        List<XWord> block = found.LastOrDefault(b => b[0].PageIndex == box.PageIndex
                            && box.Top - b.Max(w => w.Top + w.Height) <= box.Height
                            && b.Min(w => w.Left) <= box.Left + box.Width && box.Left <= b.Max(w => w.Left + w.Width));
                        if (block == null)
                            found.Add(block = new List<XWord>());
                        block.AddRange(piece);
                        piece = new List<XWord>();
                    }
                    if (word != null)
                        piece.Add(word);
                }
            }
            blocks = new Items<CscXDocBlock>(found.Select(block => new XTextRange(block)));
        }
    }

    /// <summary>
    /// A page, as the document and as the image it was read from.
    /// </summary>
    public class XPage : CscXDocPage, CscCDocPage
    {
        XImage image;

        public string SourceFileName { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int XRes { get; set; }
        public int YRes { get; set; }

        public ICscImage GetImage()
        {
            if (image == null)
                image = new XImage { Width = (int)Width, Height = (int)Height, XResolution = XRes, YResolution = YRes };
            return image;
        }

        public void UnloadImage()
        {
            image = null;
        }
    }

    /// <summary>
    /// A page image: its size and resolution; no pixels.
    /// </summary>
    public class XImage : CscImage
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public double XResolution { get; set; }
        public double YResolution { get; set; }
    }

    public class XCDoc : CscCDoc
    {
        public XCDoc(Items<XPage> pages)
        {
            Pages = new Items<CscCDocPage>(pages);
        }

        public IndexedList<CscCDocPage> Pages { get; private set; }

        public void UnloadImages()
        {
            foreach (XPage page in (Items<CscCDocPage>)Pages)
                page.UnloadImage();
        }
    }

    public class XValue : CscXValue
    {
        public string Value { get; set; }
        public bool MustSynchronize { get; set; }
        public bool Persistent { get; set; }
    }

    public class XValues : CscXValues
    {
        readonly Dictionary<string, XValue> values = new Dictionary<string, XValue>();

        public bool this[string key]
        {
            get { return values.ContainsKey(key); }
        }

        public IndexedProperty<string, CscXValue> ItemByName
        {
            get { return new Indexed<string, CscXValue>(get_ItemByName); }
        }

        public bool get_ItemExists(string key)
        {
            return values.ContainsKey(key);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name that isn't stored.
        /// </summary>
        public CscXValue get_ItemByName(string key)
        {
            return values[key];
        }

        public void Add(string key, string value, bool persistent)
        {
            values.Add(key, new XValue { Value = value, Persistent = persistent });
        }

        public void Delete(string key)
        {
            values.Remove(key);
        }
    }

    public class XDocument : CscXDocument
    {
        public XDocument(Items<XPage> pages)
        {
            Pages = new Items<CscXDocPage>(pages);
            CDoc = new XCDoc(pages);
        }

        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public string FileName { get; set; }
        public string ExtractionClass { get; set; }
        public string OriginalClassBeforeRedirection { get; set; }
        public IndexedList<CscXDocRepresentation> Representations { get; } = new Items<CscXDocRepresentation>();
        public IndexedList<CscXDocPage> Pages { get; private set; }
        public CscXDocFields Fields { get; } = new XFields();
        public CscXDocFields Locators { get; } = new XFields();
        public CscXValues XValues { get; } = new XValues();
        public CscCDoc CDoc { get; private set; }

        /// <summary>
        /// The words of the first representation whose middle lies in the area, as a new list.
        /// </summary>
        public CscXDocWords GetWordsInRect(int pageIndex, int left, int top, int width, int height)
        {
            var words = new XWords();
            if (Representations.Count == 0)
                return words;

            CscXDocWords all = Representations[0].Words;
            for (int i = 0; i < all.Count; i++)
            {
                CscXDocWord word = all[i];
                int x = word.Left + word.Width / 2;
                int y = word.Top + word.Height / 2;
                if (word.PageIndex == pageIndex && x >= left && x <= left + width && y >= top && y <= top + height)
                    words.Add(word);
            }
            return words;
        }

        /// <summary>
        /// Moves the document to the class; fields not marked Preserve lose their value and
        /// alternatives, as the new class extracts them anew.
        /// </summary>
        public void Reclassify(string className, double confidence)
        {
            ExtractionClass = className;
            for (int i = 0; i < Fields.Count; i++)
            {
                CscXDocField field = Fields[i];
                if (field.Preserve)
                    continue;

                field.Text = "";
                while (field.Alternatives.Count > 0)
                    field.Alternatives.Remove(0);
            }
        }
    }
}
