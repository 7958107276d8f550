/*
 * Presents one engine field alternative as a candidate by passing each property read and write
 * straight through to it. Nothing is cached, so the base class's word and text operations change
 * the engine alternative itself.
 */
using Kofax.Cascade.XDoc;

namespace ICAL.CascadeAccess
{
    /// <summary>
    /// Candidate over one alternative of a locator or field.
    /// </summary>
    public class Alternative : AlternativeCandidate
    {
        /// <summary>
        /// Must be set before any other member is used, since each one dereferences it.
        /// </summary>
        public CscXDocFieldAlternative CscXDocFieldAlternative { get; set; }

        public override string Text { get { return CscXDocFieldAlternative.Text; } set { CscXDocFieldAlternative.Text = value; } }
        public override double Weight { get { return CscXDocFieldAlternative.Confidence; } set { CscXDocFieldAlternative.Confidence = value; } }
        public override int Left { get { return CscXDocFieldAlternative.Left; } set { CscXDocFieldAlternative.Left = value; } }
        public override int Top { get { return CscXDocFieldAlternative.Top; } set { CscXDocFieldAlternative.Top = value; } }
        public override int Width { get { return CscXDocFieldAlternative.Width; } set { CscXDocFieldAlternative.Width = value; } }
        public override int Height { get { return CscXDocFieldAlternative.Height; } set { CscXDocFieldAlternative.Height = value; } }
        public override int PageIndex { get { return CscXDocFieldAlternative.PageIndex; } set { CscXDocFieldAlternative.PageIndex = value; } }
        protected override CscXDocWords Words { get { return CscXDocFieldAlternative.Words; } }

        public override T unwrap<T>()
        {
            // The cast through object succeeds only when T is the alternative's engine type or one
            // it implements.
            return (T)(object)CscXDocFieldAlternative;
        }
    }
}
