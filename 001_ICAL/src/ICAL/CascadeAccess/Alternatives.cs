using System.Collections.Generic;
using ICAL.ComponentAccess;
using Kofax.Cascade.XDoc;

namespace ICAL.CascadeAccess
{
    /// <summary>
    /// Candidate list over the alternatives of a locator or field, one candidate each.
    /// </summary>
    public class Alternatives : AlternativeList
    {
        /// <summary>
        /// The locator's name is the list's name.
        /// </summary>
        public string LocatorName
        {
            get { return Name; }
            set { Name = value; }
        }

        public override ICandidate this[int index]
        {
            get
            {
                return new Alternative { CscXDocFieldAlternative = CscXDocFieldAlternatives[index] };
            }
        }

        /// <summary>
        /// The table of the first alternative; null when there is none, as for a locator that
        /// finds no table.
        /// </summary>
        public override ITable Table
        {
            get
            {
                if (CscXDocFieldAlternatives.Count == 0 || CscXDocFieldAlternatives[0].Table == null)
                    return null;

                return new Table { CscXDocTable = CscXDocFieldAlternatives[0].Table };
            }
        }

        public override int Add(List<IWord> words)
        {
            return AddWords(new Alternative { CscXDocFieldAlternative = CscXDocFieldAlternatives.Create() }, words);
        }

        /// <summary>
        /// Copies one alternative into another: its text, confidence, place and words, and each of
        /// its sub-fields into the destination's sub-field of that name, created where missing.
        /// </summary>
        public static void CopySubField(CscXDocFieldAlternative source, CscXDocFieldAlternative destination)
        {
            new Alternative { CscXDocFieldAlternative = source }.CopyTo(new Alternative { CscXDocFieldAlternative = destination });
            for (int i = 0; i < source.SubFields.Count; i++)
            {
                CscXDocSubField subField = source.SubFields[i];
                CscXDocSubField target = destination.SubFields.Exists[subField.Name]
                    ? destination.SubFields.ItemByName[subField.Name]
                    : destination.SubFields.Create(subField.Name);
                new SubFieldAlternative { CscXDocSubField = subField }.CopyTo(new SubFieldAlternative { CscXDocSubField = target });
            }
        }
    }
}
