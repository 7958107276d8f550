/*
 * Wraps one extracted engine field behind the field interface. Position, text, validity and error
 * text are read and written straight through to the wrapped field. Text edits read the current
 * text, pass it to the TextContainer helpers and store the string they return. Candidates and
 * Table build a new wrapper on every read.
 */
using ICAL.ComponentAccess;
using ICAL.CascadeAccess.Exceptions;

namespace ICAL.CascadeAccess
{
    public class Field : IField
    {
        public Kofax.Cascade.XDoc.CscXDocField CscXDocField { get; set; }

        public int Top 
        {
            get
            {
                return CscXDocField.Top;
            }
        }

        public int Left 
        {
            get
            {
                return CscXDocField.Left;
            }
        }

        public int Width 
        {
            get
            {
                return CscXDocField.Width;
            }
        }

        public int Height 
        {
            get
            {
                return CscXDocField.Height;
            }
        }

        public int PageIndex 
        {
            get
            {
                return CscXDocField.PageIndex;
            }
        }

        public string Text 
        {
            get
            {
                return CscXDocField.Text;
            }
            set
            {
                CscXDocField.Text = value;
            }
        }

        public string Name 
        {
            get
            {
                return CscXDocField.Name;
            }
        }

        /// <summary>
        /// This is a read-modify-write: the whole text is replaced by what TextContainer.Insert
        /// returns. Substitute and Remove below work the same way.
        /// </summary>
        public void Insert(int startIndex, string value)
        {
            CscXDocField.Text = TextContainer.Insert(CscXDocField.Text, startIndex, value);
        }

        public void Substitute(int startIndex, int length, string value)
        {
            CscXDocField.Text = TextContainer.Substitute(CscXDocField.Text, startIndex, length, value);
        }

        public void Remove(int startIndex, int length = 1)
        {
            CscXDocField.Text = TextContainer.Remove(CscXDocField.Text, startIndex, length);
        }

        /// <summary>
        /// Each read wraps the field's alternatives anew, with no locator name set.
        /// </summary>
        public ICandidateList Candidates
        {
            get
            {
                return new Alternatives
                {
                    CscXDocFieldAlternatives = CscXDocField.Alternatives
                };
            }
        }

        public bool Valid
        {
            get
            {
                return CscXDocField.Valid;
            }
            set
            {
                CscXDocField.Valid = value;
            }
        }

        public string ErrorDescription
        {
            get
            {
                return CscXDocField.ErrorDescription;
            }
            set
            {
                CscXDocField.ErrorDescription = value;
            }
        }

        public ITable Table
        {
            get
            {
                // Only table-type fields have a table. Any other field type throws
                // FieldIsNotTypeTableException rather than returning null.
                if(CscXDocField.FieldType == Kofax.Cascade.XDoc.CscExtractionFieldType.CscFieldTypeTable)
                {
                    return new CascadeAccess.Table
                    {
                        CscXDocTable = CscXDocField.Table
                    };
                }
                else
                    throw new FieldIsNotTypeTableException();
            }
        }

        public bool IsOCRConfident
        {
            get
            {
                // The result is true only when every word's confidence is at least 1, so words
                // with confidences 1 and 0.8 give false. A field with no words counts as
                // confident.
                for (int i = 0; i < CscXDocField.Words.Count; i++)
                {
                    if (CscXDocField.Words[i].Confidence < 1)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Hands back the wrapped engine field. A T that the field cannot be cast to throws
        /// InvalidCastException.
        /// </summary>
        public T unwrap<T>()
        {
            return (T)(object)CscXDocField;
        }
    }
}
