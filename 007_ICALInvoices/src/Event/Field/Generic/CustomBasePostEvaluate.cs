using System;
using System.Linq;

using ICAL.Framework.Event.Field;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;


using ICAL.Framework;
using ICAL.Invoices.Data;
using ICAL.Framework.Event;
using MatchingUtils;

namespace ICAL.Invoices.Event.Field.Generic
{
    public class CustomBasePostEvaluate : FieldPostEvaluateEventHandler
    {
        public CustomBasePostEvaluate(ProjectContext ctx)
            : base(ctx)
        { }

        /// <summary>
        /// Adds weight in two stages: a flat base weighting, then a context boost from
        /// "Eval"+fieldName candidates, either to the left on the same row or just above.
        /// </summary>
        public void AutoExtractPostEvaluate(string fieldName, ICandidateList candidateList, IWorkdoc workdoc)
        {
            FieldSettings fieldSettings = new FieldSettings();

            fieldSettings = ctx.FieldSettingsLookup.GetFieldSettings(fieldName);

            // A field without settings or an extraction profile keeps its weights unchanged.
            if (fieldSettings == null || fieldSettings.ExtractionProfile == null)
            {
                return;
            }
            //extraction profile basic level weighting
            if (fieldSettings.ExtractionProfile.BaseWeighting != 0)
            {
                for (int iCandidate = 0; iCandidate < candidateList.Count; iCandidate++ )
                {
                    var candidate = candidateList[iCandidate];
                    // Base weighting is added, not multiplied, so a negative value lowers every
                    // candidate by the same amount.
                    candidate.Weight = candidate.Weight + fieldSettings.ExtractionProfile.BaseWeighting;
                }
            }


            //if extraction profile is for candidate evaluation of other values.eg TaxValue
            if (fieldSettings.ExtractionProfile.EvaluationProfile != null)
            {
                InvoiceDocument invoiceDocument = new InvoiceDocument(ctx, workdoc);
                ICandidateList candidateListEval = invoiceDocument.GetCandidateList("Eval" + fieldName, true);

                //Eval candidates existing?

                if (candidateListEval != null && candidateListEval.Count > 0)
                {
                    //loop through all Candidates 
                    for (int iCandidate = 0; iCandidate < candidateList.Count; iCandidate++)
                    {
                        var candidate = candidateList[iCandidate];

                        // Boosts are scaled to the candidate's own page size.
                        var pageWidth = workdoc.GetImage(candidate.PageIndex).Width;
                        var pageHeight = workdoc.GetImage(candidate.PageIndex).Height;

                        var contextFound = false;

                        //loop through all context candidates to find candidate is located "rightside"
                        for (int ieval = 0; ieval < candidateListEval.Count; ieval++)
                        {
                            var evalCandidate = candidateListEval[ieval];                            

                            //same page && same row or near? && left from evalCandidate
                            if (evalCandidate.PageIndex == candidate.PageIndex && 
                                    Math.Abs(evalCandidate.Top - candidate.Top) <= 20 && //20 pixels vertical tolerance
                                    candidate.Left > (evalCandidate.Left + evalCandidate.Width))
                            {
                                var distLeft = candidate.Left - (evalCandidate.Left + evalCandidate.Width);

                                // Closer labels give more: on a 2000px wide page, a 100px gap adds
                                // (2000-100)/2000 = 0.95. Every matching label adds again, so
                                // boosts accumulate.
                                candidate.Weight += ((double)pageWidth - distLeft) / (double)pageWidth;

                                //Increase weighting if founded Eval context information is defined as stong
                                if (IsStrongContext(evalCandidate, fieldSettings.ExtractionProfile.EvaluationProfile))
                                {
                                    candidate.Weight += 0.2;
                                }

                                contextFound = true;
                            }

                        }

                        //evaluation candidate anywhere above (with some constraints: 
                        //horizontal overlap with the candidate, with 20px tolerance on both sides)
                        if (!contextFound)
                        {
                            for (int ieval = 0; ieval < candidateListEval.Count; ieval++)
                            {
                                var evalCandidate = candidateListEval[ieval];
                                                                
                                var pages = evalCandidate.PageIndex == candidate.PageIndex;
                                var evalAboveCandidate = evalCandidate.Top + evalCandidate.Height < candidate.Top;
                                var horizontalPos = (evalCandidate.Left >= candidate.Left) && (evalCandidate.Left <= (candidate.Left + candidate.Width));
                                // Overlap test with a 20px margin on each side; horizontalPos
                                // covers a label starting inside the candidate's span.
                                var horizontalPos2 = (evalCandidate.Left + evalCandidate.Width) > (candidate.Left - 20) && 
                                                        evalCandidate.Left < (candidate.Left + candidate.Width + 20);

                                if (pages && evalAboveCandidate && (horizontalPos || horizontalPos2))
                                {
                                    var distTop = candidate.Top - (evalCandidate.Top + evalCandidate.Height);

                                    // Only labels within three candidate heights count: with a
                                    // 30px candidate, the gap must be at most 90px.
                                    if(distTop <= candidate.Height * 3) //constaint, only increase if candidate is close to eval candidate
                                    { 
                                        // Scaled by 0.8 so a label above counts less than one on
                                        // the same row: on a 3000px high page, a 60px gap adds
                                        // 2940/3000*0.8 = 0.784.
                                        candidate.Weight += ((double)pageHeight - distTop) / (double)pageHeight * 0.8;

                                        //Increase weighting if founded Eval context information is defined as strong
                                        if (IsStrongContext(evalCandidate, fieldSettings.ExtractionProfile.EvaluationProfile))
                                        {
                                            candidate.Weight += 0.2;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// check if evalCandidate is a strong context candidate
        /// Search Context string in evaluation format definition to get strong-flag
        /// </summary>
        /// <param name="evalCandidate"></param>
        /// <returns></returns>
        private bool IsStrongContext(ICandidate evalCandidate, EvaluationProfile evaluationProfile)
        {
            EvaluationProfileFormatDefinition format = null;
            int distance = 9999;

            // Trimmed and upper-cased on both sides, so the comparison ignores case and outer
            // spaces.
            string text = evalCandidate.Text.Trim().ToUpper();

            foreach (var evalFormat in evaluationProfile.FormatDefinitions)
            {
                var context = evalFormat.Context.Trim().ToUpper();

                //compare candidate text with profile values
                int levDist = StringUtils.LevenshteinDistance(text, context);

                //take Value with best match (smallest Levensthein Distance)
                if (format == null || (levDist < distance) || (levDist == distance && evalFormat.Strong))
                {
                    format = evalFormat;
                    distance = levDist;
                }                
            }

            if (format != null)
            {
                return format.Strong;
            }

            // An evaluation profile with no format definitions never counts as strong.
            return false;
        }        
    }
}
