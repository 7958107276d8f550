using System.Collections.Generic;
using ICAL.ComponentAccess;
using ICAL.CascadeAccess.Exceptions;
using Kofax.Cascade.XDoc;

namespace ICAL.CascadeAccess
{
    /// <summary>
    /// Candidate list over one sub-field of a locator's alternatives, such as "Net" of "Amount";
    /// candidate i is that sub-field of alternative i.
    /// </summary>
    public class SubFieldAlternatives : AlternativeList
    {
        public string SubFieldName { get; set; }

        public override ICandidate this[int index]
        {
            get
            {
                return new SubFieldAlternative { CscXDocSubField = CscXDocFieldAlternatives[index].SubFields.ItemByName[SubFieldName] };
            }
        }

        /// <summary>
        /// Sub-fields hold no table.
        /// </summary>
        public override ITable Table
        {
            get { return null; }
        }

        /// <summary>
        /// Adds an alternative with empty sub-fields named as those of the first alternative and
        /// gives this list's sub-field the words; with no alternative to take the names from, it
        /// throws NoSubFieldAlternativesException.
        /// </summary>
        public override int Add(List<IWord> words)
        {
            if (CscXDocFieldAlternatives.Count == 0)
                throw new NoSubFieldAlternativesException();

            CscXDocSubFields template = CscXDocFieldAlternatives[0].SubFields;
            CscXDocSubFields subFields = CscXDocFieldAlternatives.Create().SubFields;
            for (int i = 0; i < template.Count; i++)
                subFields.Create(template[i].Name);

            return AddWords((AlternativeCandidate)this[CscXDocFieldAlternatives.Count - 1], words);
        }
    }
}
