using System;using System.Collections.Generic;using System.Diagnostics;using ICAL.ComponentAccess;using ICAL.Framework.Event.Field;using ICAL.Invoices.Event.Field;using ICAL.Invoices.Event.Util;using Kofax.Cascade.XDoc;
namespace ICAL.Invoices.TD.Event.Field{public class BillToNamePostEvaluate:FieldPostEvaluateEventHandler,IFieldPostEvaluateEventHandler{public BillToNamePostEvaluate(ProjectContext ctx):base(ctx){}public void PostEvaluate(IWorkdoc workdoc,ICandidateList candidateList){if(candidateList.Count>0)
{workdoc.AnalyzeBlocks(3,3);IImage image=workdoc.GetImage(0);for(int i=0;i<candidateList.Count;i++)
{ICandidate billToCandidate=candidateList[i];Enhance(workdoc,billToCandidate);if(image!=null&&image.Width>0&&image.Height>0)
{double fromBottom=(double)(image.Height-billToCandidate.Top)/image.Height;double fromRight=(double)(image.Width-billToCandidate.Left)/image.Width;billToCandidate.Weight=fromBottom*0.8+fromRight*0.2;}}}}private void Enhance(IWorkdoc doc,ICandidate billToCandidate)
{if(billToCandidate.WordCount<1)
return;int wordWidth=(int)((float)billToCandidate.Width/(float)billToCandidate.Text.Length)*5;for(int i=0;i<doc.TextBlockCount;i++)
{ITextBlock textBlock=doc.GetTextBlock(i);if(billToCandidate.PageIndex==textBlock.PageIndex&&
billToCandidate.Top>=textBlock.Top&&billToCandidate.Top<=textBlock.Top+textBlock.Height&&
billToCandidate.Left>=textBlock.Left&&billToCandidate.Left<textBlock.Left+textBlock.Width)
{CscXDocWords words=doc.unwrap<ICscXDocument>().GetWordsInRect(billToCandidate.PageIndex,billToCandidate.Left,billToCandidate.Top,textBlock.Width,textBlock.Height);CscXDocFieldAlternative alternative=billToCandidate.unwrap<CscXDocFieldAlternative>();CscXDocWord fWord=alternative.Words[0];List<CscXDocWord> fWords=new List<CscXDocWord>();int fRight=billToCandidate.Left+billToCandidate.Width;for(int j=0;j<words.Count;j++)
{CscXDocWord candWord=words[j];int candBottom=candWord.Top+candWord.Height/2;if(candBottom>fWord.Top&&candBottom<fWord.Top+fWord.Height)
{if((candWord.Left-fRight)<wordWidth)
{fWords.Add(candWord);fRight=candWord.Left+candWord.Width;}}}if(fWords.Count>1)
{for(int j=alternative.Words.Count-1;j>=0;j--)
alternative.Words.Remove(0);foreach(CscXDocWord word in fWords)
alternative.Words.Append(word);}}}}}}
