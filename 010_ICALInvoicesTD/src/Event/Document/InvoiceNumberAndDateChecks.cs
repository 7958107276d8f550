/*
 * Sets InvoiceType for documents whose class or base class is Invoices, using the INVOICETYPE
 * component of the file name. A component matching the ITY POVALUE setting, ignoring case, gives
 * "PO", and one matching NPOVALUE gives "NON-PO". Any other or empty component falls back to the
 * ITY DEFAULTVALUE setting. The field is assigned even when it already holds a value.
 */
using ICAL.Invoices.Event.Document.PostExtract;using ICAL.Invoices.Event.Document;
namespace ICAL.Invoices.TD.Event.Document{public class InvoiceTypePostExtract:DocumentPostExtractRule{public InvoiceTypePostExtract(ProjectContext ctx):base(ctx){}public override void Execute(PostExtractDocument doc,ref Data.VendorAddress vendorAddress)
{if(doc.Workdoc.DocClassName == DocumentClassNames.Invoices||doc.BaseClass == DocumentClassNames.Invoices)
{ICAL.Invoices.Util.FieldAccess.IFieldAccessor invoiceTypeAccessor=doc.GetFieldAccessor("InvoiceType",true);string invoiceTypeFromFilename=ExtractFromFileName("INVOICETYPE",doc.Workdoc.FileName);if(!string.IsNullOrEmpty(invoiceTypeFromFilename))
{string poLabel=this.Settings.GetStringSetting("ITY","POVALUE",null);string nonPOLabel=this.Settings.GetStringSetting("ITY","NPOVALUE",null);if(poLabel!=null && 
invoiceTypeFromFilename.Equals(poLabel,System.StringComparison.InvariantCultureIgnoreCase))
{invoiceTypeAccessor.AssignText("PO");}else if (nonPOLabel!=null && 
		invoiceTypeFromFilename.Equals(nonPOLabel,System.StringComparison.InvariantCultureIgnoreCase))
{invoiceTypeAccessor.AssignText("NON-PO");}else{SetFromDefault(invoiceTypeAccessor, invoiceTypeFromFilename);}}else{SetFromDefault(invoiceTypeAccessor,"");}}}private void SetFromDefault(ICAL.Invoices.Util.FieldAccess.IFieldAccessor invoiceType, string extractedFromFilename)
{string configured = this.Settings.GetStringSetting("ITY", "DEFAULTVALUE", null);
// Only "PO" or "NPO" in any case are accepted, e.g. "npo" upper-cases to "NPO" and yields
// "NON-PO". A missing or other value logs an error and leaves InvoiceType as it was.
if(configured!=null)
{if(configured.ToUpper().Equals("PO"))
{invoiceType.AssignText("PO");}else if (configured.ToUpper().Equals("NPO"))
{invoiceType.AssignText("NON-PO");}else
{Log.Error("undefined file name component:'" + extractedFromFilename + "' Set to default value failed! Invalid DefaultValue configuration in BRWITY: '" + configured + "'");}}else{Log.Error("undefined file name component:'" + extractedFromFilename + "' Set to default value failed! No DefaultValue configuration in BRWITY");}}}}
