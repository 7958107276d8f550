/*
 * Holds one cached cell's text, validity, error description, position, size and page index, and
 * records which of these have changed. Each setter stores a new value only when it differs from
 * the current one, and then ORs the matching Modification flag into a shared mask. The
 * text-editing methods pass the work to TextContainer and flag Text the same way. Callers read the
 * mask through Modified and clear it with MarkUnmodified once they have handled the changes.
 */
namespace ICAL.KTAAccess
{
    class CacheCell : ComponentAccess.ITextContainer, ComponentAccess.IComponentWrapper
    {
        /// <summary>
        /// Written directly by the constructor and the editing methods, bypassing the Text setter
        /// and its comparison.
        /// </summary>
        string text;
        bool valid;
        string errorDescription;
        int left;
        int top;
        int width;
        int height;
        int pageIndex;

        ////////////  Properties  ////////////

        public CacheCell(string text)
        {
            // Assigns the field rather than Text, so a new cell starts with no modification flags
            // set.
            this.text = text;
        }

        public string Text
        {
            get { return text; }
            set
            {
                // Assigning a value that Field.AreEqual treats as equal leaves the mask untouched,
                // so rewriting the same text does not mark the cell.
                if (!Field.AreEqual(this.text, value))
                {
                    this.text = value;
                    modified |= Modification.Text;
                }
            }
        }

        public bool Valid
        {
            get { return valid; }
            set
            {
                if (valid != value)
                {
                    this.valid = value;
                    modified |= Modification.Valid;
                }
            }
        }

        public string ErrorDescription
        {
            get { return errorDescription; }
            set
            {
                if (!Field.AreEqual(this.errorDescription, value))
                {
                    this.errorDescription = value;
                    modified |= Modification.ErrorDescription;
                }
            }
        }

        public int Left
        {
            get { return left; }
            set
            {
                if (left != value)
                {
                    this.left = value;
                    modified |= Modification.Left;
                }
            }
        }

        public int Top
        {
            get { return top; }
            set
            {
                if (top != value)
                {
                    this.top = value;
                    modified |= Modification.Top;
                }
            }
        }

        public int Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    this.width = value;
                    modified |= Modification.Width;
                }
            }
        }

        public int Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    this.height = value;
                    modified |= Modification.Height;
                }
            }
        }

        public int PageIndex
        {
            get { return pageIndex; }
            set
            {
                if (pageIndex != value)
                {
                    this.pageIndex = value;
                    modified |= Modification.PageIndex;
                }
            }
        }

        /// <summary>
        /// Flags build up here from setters and edits; zero means nothing has changed since
        /// construction or the last MarkUnmodified.
        /// </summary>
        Modification modified;

        internal Modification Modified
        {
            get { return modified; }
            set { this.modified = value; }
        }

        public int LineCount
        {
            // A cell reports a single line whatever its text contains.
            get { return 1; }
        }

        ////////////  ComponentAccess.ITextContainer  ////////////

        public void Insert(int charIndex, string value)
        {
            // Flags Text without comparing the old and new text, unlike Substitute.
            text = TextContainer.Insert(text, charIndex, value);
            modified |= Modification.Text;
        }

        public void Substitute(int charIndex, int length, string value)
        {
            string oldText = text;
            text = TextContainer.Substitute(text, charIndex, length, value);
            // A substitution whose result equals the previous text leaves the mask unchanged.
            if (!Field.AreEqual(oldText, text))
            {
                modified |= Modification.Text;
            }
        }

        public void Remove(int charIndex, int length = 1)
        {
            text = TextContainer.Remove(text, charIndex, length);
            // Like Insert, this marks Text unconditionally; the default length of 1 removes one
            // character.
            modified |= Modification.Text;
        }

        ////////////  Internal methods  ////////////

        internal void MarkUnmodified()
        {
            // Clears every flag at once, so later changes start a fresh record.
            modified = 0;
        }

        ////////////  Interface implementations  ////////////

        public T unwrap<T>()
        {
            return default(T);
        }
    }
}
