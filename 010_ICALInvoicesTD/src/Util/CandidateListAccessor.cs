/*
 * Writes values into a field's underlying alternatives list. AssignText and CopyFrom both append a
 * new alternative and select it through the wrapper. Both then notify an Alternatives wrapper that
 * its source changed.
 */
using System;
using ICAL.ComponentAccess;
using Kofax.Cascade.XDoc;
using ICAL.CascadeAccess;
using ICAL.Invoices.Util.FieldAccess;

namespace ICAL.Invoices.TD.Util
{
    public class CandidateListAccessor : AbstractCandidateListAccessor
    {
        public CandidateListAccessor(ICandidateList candidateList, double minWeight = 0.0) : base(candidateList, minWeight) { }

        public override void AssignText(String value)
        {
            CscXDocFieldAlternatives alternatives = candidateList.unwrap<CscXDocFieldAlternatives>();
            CscXDocFieldAlternative newAlternative = alternatives.Create();
            // The index is taken after Create, on the basis that the new alternative is appended
            // last; candidateList[index] below must address that same entry.
            int index = alternatives.Count - 1;

            newAlternative.Text = value;

            // A value of -1 for every coordinate and the page index gives the typed text no page
            // location.
            newAlternative.Top = -1;
            newAlternative.Left = -1;
            newAlternative.Height = -1;
            newAlternative.Width = -1;
            newAlternative.PageIndex = -1;

            SelectCandidate(candidateList[index]);
            SourceChanged();
        }

        /// <summary>
        /// Only an Alternatives wrapper is notified; any other list type is left untouched.
        /// </summary>
        public void SourceChanged()
        {
            Alternatives alternativesWrapper = candidateList as Alternatives;
            if (alternativesWrapper != null) // Only for ALTRENATIVES fields
            {
                alternativesWrapper.SourceChanged();
            }
        }

        public override void CopyFrom(IFieldAccessor source)
        {
            CscXDocFieldAlternatives alternatives = candidateList.unwrap<CscXDocFieldAlternatives>();
            CscXDocFieldAlternative newAlternative = alternatives.Create();
            int index = alternatives.Count - 1;

            newAlternative.Text = source.Text;
            // The source must also implement IPageElement, or these casts throw
            // InvalidCastException. Its geometry is copied so the new alternative keeps the
            // source's position on the page.
            newAlternative.Top = ((IPageElement)source).Top;
            newAlternative.Left = ((IPageElement)source).Left;
            newAlternative.Height = ((IPageElement)source).Height;
            newAlternative.Width = ((IPageElement)source).Width;
            newAlternative.PageIndex = ((IPageElement)source).PageIndex;
            SelectCandidate(candidateList[index]);
            SourceChanged();
        }
    }
}
