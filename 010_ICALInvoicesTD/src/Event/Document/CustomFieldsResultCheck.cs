/*
 * Snaps the best candidate of each custom field onto the closest configured format expression. The
 * snap happens only when the field's extraction profile has OverwriteWithSearchString set and has
 * an analysis profile. FindClosest returns the candidate's own text as soon as any expression
 * equals it, ignoring case. Otherwise it returns the Levenshtein-type expression at the smallest
 * distance from the upper-cased text, the first one winning ties. There is no maximum distance, so
 * "ACME LTD" against the single expression "Acme Ltd." (distance 1) becomes "Acme Ltd.". With no
 * Levenshtein expressions the result is null and the text stays.
 */
using System.Collections.Generic;using ICAL.ComponentAccess;using ICAL.Framework.Util;using ICAL.Invoices;using ICAL.Invoices.Data;using ICAL.Invoices.Event.Document.PostExtract;using ICAL.Invoices.Event.Field;using ICAL.Invoices.Util.FieldAccess;
namespace ICAL.Invoices.TD.Event.Document{public class CustomFieldsResultCheck:DocumentPostExtractRule{
public CustomFieldsResultCheck(ProjectContext ctx):base(ctx){}
/// <summary>
/// Each name in FieldNames.CustomFieldNames is checked on its own, and only that field's
/// BestCandidate text can change. A field that is not a candidate-list accessor or is not set is
/// skipped.
/// </summary>
public override void Execute(PostExtractDocument doc,ref VendorAddress vendorAddress)
{foreach(string fieldName in FieldNames.CustomFieldNames)
{CheckCustomField(doc,fieldName);}}private void CheckCustomField(InvoiceDocument doc,string fieldName)
{AbstractCandidateListAccessor fieldAccessor=GetField(doc,fieldName) as AbstractCandidateListAccessor;if(fieldAccessor!=null && fieldAccessor.IsSet())
{FieldSettings fieldSettings=ctx.FieldSettingsLookup.GetFieldSettings(fieldName);if(fieldSettings.ExtractionProfile==null||
!fieldSettings.ExtractionProfile.OverwriteWithSearchString||fieldSettings.ExtractionProfile.AnalysisProfile==null)
return;ICandidate candidateBest;candidateBest=candidateBest=fieldAccessor.BestCandidate;List<FormatDefinition> formatDefs=fieldSettings.ExtractionProfile.AnalysisProfile.FormatDefinitions;string text=FindClosest(formatDefs,candidateBest.Text);if(text!=null && text!=candidateBest.Text)
{candidateBest.Text=text;}}}private string FindClosest(List<FormatDefinition> formatDefs,string candidateText)
{string closestExpression=null;int closestDist=9999;string comparableText=candidateText.ToUpper();foreach(FormatDefinition formatDef in formatDefs)
{if(formatDef.Expression.Equals(candidateText,System.StringComparison.CurrentCultureIgnoreCase))
{return candidateText;}if(formatDef.CompareType==FormatAnalysisCompareType.Levenshtein)
{int dist=StringUtils.LevenshteinDistance(formatDef.Expression.ToUpper(),comparableText);if(closestExpression==null||dist<closestDist )
{closestExpression=formatDef.Expression;closestDist=dist;}}}return closestExpression;}}}
