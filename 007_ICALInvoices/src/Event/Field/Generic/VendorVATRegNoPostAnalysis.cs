using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// Post-analysis for the vendor VAT registration number field. It drops candidates that contain
    /// no number.
    /// </summary>
    public class VendorVATRegNoPostAnalysis : FieldPostAnalysisEventHandler, IFieldPostAnalysisEventHandler
    {
        public VendorVATRegNoPostAnalysis(ProjectContext ctx) : base(ctx)
        {

        }

        public void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList)
        {
            RemoveNoNumberCandidates(candidateList);
        }
    }
}
