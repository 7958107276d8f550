/*
 * Shared base for the Custom1 to Custom5 post-analysis handlers: AutoExtractPostAnalysis looks up
 * the field settings by name and, only when the extraction profile sets RemoveNoNumberCandidates,
 * calls the inherited method of that name on the list.
 */
using System;

using ICAL.Framework.Event.Field;
using ICAL.ComponentAccess;
using ICAL.Framework.Event;

namespace ICAL.Invoices.Event.Field.Generic
{
    public class CustomFieldPostAnalysisEventHandler : FieldPostAnalysisEventHandler
    {
        public CustomFieldPostAnalysisEventHandler(ProjectContext ctx)
            : base(ctx)
        { }

        #region Methods

        public void AutoExtractPostAnalysis(string fieldName, ICandidateList candidateList)
        {
            //FieldSettings definition
            var fieldSettings = !String.IsNullOrEmpty(fieldName) ? ctx.FieldSettingsLookup.GetFieldSettings(fieldName) : null;

            // A null or empty field name, missing settings or a missing extraction profile all
            // leave the candidate list unchanged.
            if (fieldSettings != null && fieldSettings.ExtractionProfile != null)
            {
                if (fieldSettings.ExtractionProfile.RemoveNoNumberCandidates)
                {
                    RemoveNoNumberCandidates(candidateList);
                }
            }

        }

        #endregion //Methods

    }
}
