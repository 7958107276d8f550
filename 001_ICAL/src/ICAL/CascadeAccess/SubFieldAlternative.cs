/*
 * Presents one sub-field of an engine alternative as a candidate by passing each property read and
 * write straight through to it. The base class's word handling and CopyTo therefore act on the
 * sub-field itself.
 */
using Kofax.Cascade.XDoc;

namespace ICAL.CascadeAccess
{
    /// <summary>
    /// Candidate over one sub-field of an alternative.
    /// </summary>
    public class SubFieldAlternative : AlternativeCandidate
    {
        /// <summary>
        /// Must be set before use; SubFieldAlternatives fills it with the sub-field found by name.
        /// </summary>
        public CscXDocSubField CscXDocSubField { get; set; }

        public override string Text { get { return CscXDocSubField.Text; } set { CscXDocSubField.Text = value; } }
        public override double Weight { get { return CscXDocSubField.Confidence; } set { CscXDocSubField.Confidence = value; } }
        public override int Left { get { return CscXDocSubField.Left; } set { CscXDocSubField.Left = value; } }
        public override int Top { get { return CscXDocSubField.Top; } set { CscXDocSubField.Top = value; } }
        public override int Width { get { return CscXDocSubField.Width; } set { CscXDocSubField.Width = value; } }
        public override int Height { get { return CscXDocSubField.Height; } set { CscXDocSubField.Height = value; } }
        public override int PageIndex { get { return CscXDocSubField.PageIndex; } set { CscXDocSubField.PageIndex = value; } }
        protected override CscXDocWords Words { get { return CscXDocSubField.Words; } }

        public override T unwrap<T>()
        {
            // Any T other than the sub-field's engine type or one it implements throws at the
            // cast.
            return (T)(object)CscXDocSubField;
        }
    }
}
