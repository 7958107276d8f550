/*
 * Wraps one engine word and copies its document index, rectangle, page index and text into fields
 * when the word is assigned. Those getters therefore keep the values read at that moment even if
 * the engine word changes later. LineIndex alone is read live from the wrapped word, and unwrap
 * hands that word back.
 */
using System;


using Kofax.Cascade.XDoc;
using ICAL.ComponentAccess;

namespace ICAL.CascadeAccess
{
    public class Word : IWord, IComponentWrapper, IPageElement
    {
        /// <summary>
        /// Snapshot fields filled by UpdateLocalData; they stay 0 or null until a non-null word is
        /// assigned.
        /// </summary>
        CscXDocWord cscXDocWord;
        int id;
        int top;
        int left;
        int width;
        int height;
        int pageIndex;
        string text;

        public CscXDocWord CscXDocWord
        {
            get
            {
                return cscXDocWord;
            }
            // Assigning null keeps the previous snapshot, because UpdateLocalData skips a null
            // word, but LineIndex then throws NullReferenceException.
            set
            {
                cscXDocWord = value;
                UpdateLocalData();
            }
        }

        public int ID
        {
            get { return id; }
        }

        public int Left
        {
            get
            {
                return left;
            }
        }

        public int Top
        {
            get
            {
                return top;
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
        }

        public int PageIndex
        {
            get { return pageIndex; }
        }

        /// <summary>
        /// Index of the line in the representation of the word
        /// </summary>
        public int LineIndex
        {
            get
            {
                return cscXDocWord.LineIndex; 
            }
        }

        private void UpdateLocalData()
        {
            if (cscXDocWord != null)
            {
                // ID takes the word's index on the whole document, the same index under which
                // Document.GetWord caches the wrapper.
                id = cscXDocWord.IndexOnDocument;
                top = cscXDocWord.Top;
                left = cscXDocWord.Left;
                width = cscXDocWord.Width;
                height = cscXDocWord.Height;
                pageIndex = cscXDocWord.PageIndex;
                text = cscXDocWord.Text;
            }
        }

        #region IComponentWrapper

        public T unwrap<T>()
        {
            return (T)(Object)this.CscXDocWord;
        }

        #endregion IComponentWrapper
    }
}
