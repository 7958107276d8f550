/*
 * Runs the post-extraction rule chain for one document, sharing one PostExtractDocument and a
 * vendor address passed by ref, so a rule can replace the address seen by later rules. The
 * constructor builds two ordered lists. PostExtract picks the PIX list or the standard one and
 * times each rule separately by starting and resetting a stopwatch around it. After the rules, the
 * candidate weights of every mapped locator are normalized. Then the optional user exit runs and
 * the document's images are unloaded.
 */
using System;using System.Collections.Generic;using System.Diagnostics;using System.Globalization;using ICAL.ComponentAccess;using ICAL.Framework.Event.Document;using ICAL.Invoices.Data;using ICAL.Invoices.Engine.LineItems;using ICAL.Invoices.Event.Document;using ICAL.Invoices.Event.Document.PostExtract;using ICAL.Invoices.Event.Util;using Kofax.Cascade.XDoc;
namespace ICAL.Invoices.TD.Event.Document{public class DocumentPostExtractHandler:DocumentEventHandler,IDocumentPostExtractEventHandler{private List<DocumentPostExtractRule> rules=new List<DocumentPostExtractRule>();private List<DocumentPostExtractRule> rulesPix=new List<DocumentPostExtractRule>();
/// <summary>
/// List order is execution order; both lists end with InvoiceTypePostExtract,
/// InvalidReasonPostExtract, KTADataCollector and SettingsWriter in the same sequence.
/// </summary>
public DocumentPostExtractHandler(ProjectContext ctx):base(ctx)
{rules.Add(new BillToBasedVendorExtraction(ctx));
// The same rule type runs twice, first with false and then with true; the PIX list runs only the
// false variant.
rules.Add(new TDSearchFieldCandidateCheck(ctx,false));
rules.Add(new TDSearchFieldCandidateCheck(ctx,true));
rules.Add(new CreditNoteCheck(ctx));
rules.Add(new CurrencyResolver(ctx));
rules.Add(new CountryFieldChecks(ctx));
rules.Add(new AmountChecks(ctx));
rules.Add(new LineItemsChecks(ctx,new LineItemsExtractor(ctx)){CheckQuantityAndUnitPriceAgainstGeneric=false});
rules.Add(new InvoiceNumberAndDateChecks(ctx));
rules.Add(new CustomFieldsResultCheck(ctx));
rules.Add(new TaxRateExtractor(ctx));
rules.Add(new InvoiceTypePostExtract(ctx));
rules.Add(new InvalidReasonPostExtract(ctx));
rules.Add(new KTADataCollector(ctx));
rules.Add(new SettingsWriter(ctx));
rulesPix.Add(new PIXFieldCopy(ctx));
rulesPix.Add(new PIXVATFieldsCorrection(ctx));
rulesPix.Add(new PIXVendorSearch(ctx));
rulesPix.Add(new PIXCompanyCodeSearch(ctx));
rulesPix.Add(new TDSearchFieldCandidateCheck(ctx,false));
rulesPix.Add(new InvoiceTypePostExtract(ctx));
rulesPix.Add(new InvalidReasonPostExtract(ctx));
rulesPix.Add(new KTADataCollector(ctx));
rulesPix.Add(new SettingsWriter(ctx));}private bool IsPixDocument(IWorkdoc workdoc)
{
	string pixValue=workdoc.GetStorageFieldValue("PIXDOCUMENT");
	// The null check comes before ToUpper, so a missing field falls back to the standard rules,
	// while "true" or "True" select the PIX rules.
	return (pixValue!=null && pixValue.ToUpper() == "TRUE");}public void PostExtract(IWorkdoc workdoc)
{PostExtractDocument doc=new PostExtractDocument(ctx,workdoc);workdoc.SetStorageFieldValue("ClientID",ctx.Settings.ClientData.ClientID.ToString(CultureInfo.InvariantCulture));VendorAddress vendorAddress=doc.VendorAddressField.Count>0?doc.VendorAddressField.GetAddress(0):null;Stopwatch watch=new Stopwatch();foreach(DocumentPostExtractRule rule in (IsPixDocument(workdoc)?rulesPix:rules))
{watch.Start();rule.Execute(doc,ref vendorAddress);ctx.Log.Debug(rule.GetType().Name + " " + watch.ElapsedMilliseconds + " ms");watch.Reset();}
// Normalization runs before the user exit, so the exit sees the rescaled, sorted weights.
NormalizeAlternatives(workdoc);if(UserExits.PostExtract!=null)UserExits.PostExtract(workdoc);
workdoc.unwrap<CscXDocument>().CDoc.UnloadImages();Log.Info("Extraction of "+workdoc.FileName+" completed");}public void NormalizeAlternatives(IWorkdoc workdoc)
{foreach(string locatorName in ctx.FieldNameMapping.GetLocatorNames())
{NormalizeAlternatives(workdoc.GetCandidateList(locatorName));}}private void NormalizeAlternatives(ICandidateList candidates)
{bool sorted=true;List<ICandidate> candidateList = new List<ICandidate>();double maxWeight=0;double lastWeight=1000;
// Records the largest weight and flags the list as unsorted whenever a weight exceeds its
// predecessor; lastWeight starts at 1000 so the first candidate never trips the flag.
for(int i=0;i<candidates.Count;i++)
{ICandidate candidate=candidates[i];if(candidate.Weight>maxWeight)
{maxWeight=candidate.Weight;}if(candidate.Weight>lastWeight)
{sorted=false;}candidateList.Add(candidate);lastWeight=candidate.Weight;}
if(maxWeight>1)
{double factor=1/maxWeight;candidateList.ForEach(delegate(ICandidate c) {c.Weight=c.Weight*factor;});}
// Sorting is skipped when the loop found the weights never rising, e.g. 0.9, 0.5 stays as is while
// 0.5, 0.9 is re-sorted.
if(!sorted)
{candidates.SortByWeight(true);}}public void DumpLocator(InvoiceDocument doc,string name){ctx.Log.Info(name + " alternatives");
ICandidateList candidateList=doc.GetCandidateList(name,true);for(int altIndex=0;altIndex<candidateList.Count;altIndex++)
{ctx.Log.Info(candidateList[altIndex].Text + "\t" + candidateList[altIndex].Weight);}}}}
