/*
 * Picks the accessor for a field from the kind of candidate list the document holds under the
 * field's external name, and sets a minimum weight for each field.
 */
using System;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.ComponentAccess;
using ICAL.CascadeAccess;

namespace ICAL.Invoices.TD.Util
{
    public class CandidateListAccessorFactory : IFieldAccessorFactory
    {
        public IFieldAccessor Create(ProjectContext ctx, IWorkdoc doc, string fieldName)
        {
            try
            {
                // The internal field name is first translated through FieldNameMapping. Any
                // exception during lookup or construction falls through to return null, and so
                // does a list of any other type.
                ICandidateList candidateList = doc.GetCandidateList(ctx.FieldNameMapping.GetExternalName(fieldName, true));

                if (candidateList is Alternatives)
                    return new CandidateListAccessor(candidateList, GetMinWeight(fieldName));
                else if (candidateList is SubFieldAlternatives)
                    return new SubFieldCandidateListAccessor(candidateList, doc, GetMinWeight(fieldName));
            }
            catch
            {
                // Continue as usual
            }

            return null;
        }


        /// <summary>
        /// InvoiceNumber, InvoiceDate and AmountTotal get 0.4 and every other field gets 0.5; the
        /// value is passed to the base accessor as minWeight.
        /// </summary>
        private double GetMinWeight(String fieldName)
        {
            if (fieldName == "InvoiceNumber" || fieldName == "InvoiceDate" || fieldName == "AmountTotal")
                return 0.4;
            return 0.5;
        }
    }
}
