using ICAL.ComponentAccess;using ICAL.Invoices;using ICAL.Invoices.Event.Document.PostExtract;
namespace ICAL.Invoices.TD.Event.Document{public class InvalidReasonPostExtract:DocumentPostExtractRule{public InvalidReasonPostExtract(ProjectContext ctx):base(ctx){}public override void Execute(PostExtractDocument doc,ref Data.VendorAddress vendorAddress)
{if(doc.Workdoc.DocClassName == DocumentClassNames.Invoices||doc.BaseClass == DocumentClassNames.Invoices)
{ICAL.Invoices.Util.FieldAccess.IFieldAccessor invalidReasonAccessor=doc.GetFieldAccessor("InvalidReason",true);if(!invalidReasonAccessor.IsSet())
invalidReasonAccessor.AssignText(InvalidReasonNone);
}}}}
