/*
 * Writes values into a table column stored as sub-fields of a field's alternatives. The
 * constructor derives the sub-field name from the list name. CreateSubField finds or creates the
 * alternative slot that receives the text. AssignText and CopyFrom then select the resulting
 * candidate and notify a SubFieldAlternatives wrapper.
 */
using System;
using ICAL.ComponentAccess;
using Kofax.Cascade.XDoc;
using ICAL.CascadeAccess.Exceptions;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.CascadeAccess;
using System.Collections.Generic;

namespace ICAL.Invoices.TD.Util
{
    public class SubFieldCandidateListAccessor : AbstractCandidateListAccessor
    {
        public string subFieldName;
        IWorkdoc doc;
        public SubFieldCandidateListAccessor(ICandidateList candidateList, IWorkdoc doc, double minWeight = 0.0) : base(candidateList, minWeight)
        {
            this.doc = doc;

            // A name with exactly one dot, such as "LineItems.Total", gives "Total"; a name with
            // no dot or several dots is used whole.
            string[] splitParts = candidateList.Name.Split('.');
            if (splitParts.Length == 2)
            {
                subFieldName = splitParts[1];
            }
            else
            {
                subFieldName = candidateList.Name;
            }
        }

        /// <summary>
        /// If the raw alternatives outnumber the wrapper's candidates, the first raw alternative
        /// the wrapper does not yet hold (index = wrapper Count) is reused, as long as it has the
        /// sub-field. Otherwise a new alternative is appended at index alternatives.Count, with one
        /// empty sub-field for each name in alternative 0. Example: wrapper Count 2 and raw Count 3
        /// reuses alternative 2, while both at 3 creates alternative 3. An empty raw list, or a
        /// reused alternative without the sub-field, throws NoSubFieldAlternativesException.
        /// </summary>
        CscXDocSubField CreateSubField(out int index)
        {
            int existing = candidateList.Count;
            CscXDocFieldAlternatives alternatives = candidateList.unwrap<CscXDocFieldAlternatives>();

            if (existing < alternatives.Count)
            {
                CscXDocFieldAlternative alternative = alternatives[existing];

                if (alternative.SubFields.Exists[subFieldName])
                {
                    index = existing;
                    return alternative.SubFields.ItemByName[subFieldName];
                }
                else
                {
                    throw new NoSubFieldAlternativesException();
                }
            }
            else if (alternatives.Count > 0)
            {
                // The index is read before Create, so it equals the position of the alternative
                // about to be appended.
                index = alternatives.Count;
                CscXDocFieldAlternative n = alternatives.Create();

                // initialize all subFields to be empty to avoid crash when accessing subFields.ItemByName
                CscXDocSubField subField = null;
                for (int i = 0; i < alternatives[0].SubFields.Count; i++)
                {
                    string name = alternatives[0].SubFields[i].Name;
                    CscXDocSubField newSubField = n.SubFields.Create(name);
                    if (name == subFieldName)
                        subField = newSubField;
                }

                return subField;
            }

            throw new NoSubFieldAlternativesException();
        }

        public override void AssignText(String value)
        {
            int index = -1;
            CreateSubField(out index).Text = value;

            SelectCandidate(candidateList[index]);
            SourceChanged();
        }

        public void SourceChanged()
        {
            SubFieldAlternatives alternativesWrapper = candidateList as SubFieldAlternatives;
            if (alternativesWrapper != null) // Only for ALTRENATIVES fields
            {
                alternativesWrapper.SourceChanged();
            }
        }

        /// <summary>
        /// Needs an AbstractCandidateListAccessor source. The words of its best candidate are
        /// resolved by ID in this document and added as a new candidate, whose index is returned by
        /// Add.
        /// </summary>
        public override void CopyFrom(IFieldAccessor source)
        {
            ICandidate candidate = (source as AbstractCandidateListAccessor).BestCandidate;

            List<IWord> wordIdList = new List<IWord>();
            for (int i = 0; i < candidate.WordCount; i++)
            {
                wordIdList.Add(doc.GetWord(candidate.GetWordID(i)));
            }
            int index = candidateList.Add(wordIdList);
            SelectCandidate(candidateList[index]);
            SourceChanged();
        }
    }
}
