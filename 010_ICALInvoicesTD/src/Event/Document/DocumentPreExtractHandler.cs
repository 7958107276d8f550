/*
 * Prepares a document before extraction. It first sets the logger to the level named in the
 * IPALoggingLevel storage field, so the following log line and the base pre-extraction already use
 * that level. After the base step, it clears and rebuilds the filters of the vendor and employee
 * ASSA address locators, each only when its factory exists and returns an AssaAddressLocator.
 * Finally it resets the MIRA, ThirdPartyFreight and UtilityFlag storage fields to "NO".
 */
using System;using System.Collections.Generic;using System.Diagnostics;using System.Globalization;using System.Linq;using System.Text;using ICAL.ComponentAccess;using ICAL.Framework.Logger;using ICAL.Framework.Util;using ICAL.Invoices.Event.Document.Invoices;using ICAL.Invoices.Event.Util;using ICAL.Invoices.TD.Component;using Kofax.Cascade.XDoc;
namespace ICAL.Invoices.TD.Event.Document{public class DocumentPreExtractHandler:Invoices_Document_PreExtract{private UpdateAddressSearchFilter addressSearchFilter;
/// <summary>
/// One filter helper is created per handler and reused for every document this handler processes.
/// </summary>
public DocumentPreExtractHandler(ProjectContext ctx):base(ctx)
{addressSearchFilter=new UpdateAddressSearchFilter(ctx);}public override void PreExtract(IWorkdoc workdoc)
{UpdateLogger(workdoc);base.Log.Info("Extracting " + workdoc.FileName + ", client " + workdoc.GetStorageFieldValue("ClientID"));base.PreExtract(workdoc);UpdateAddressSearchFilter(workdoc);InitializeStorageFields(workdoc);}private void UpdateLogger(IWorkdoc doc)
{LoggingLevel desiredlogLevel=LogUtils.ToLoggingLevel(doc.GetStorageFieldValue("IPALoggingLevel"));if(base.Log.LoggingLevel!=desiredlogLevel)
{base.Log.LoggingLevel=desiredlogLevel;}}private void UpdateAddressSearchFilter(IWorkdoc doc)
{AssaAddressLocator vendorLocator=(ctx.VendorAddressFieldFactory!=null)?(ctx.VendorAddressFieldFactory.GetAddressSearchField(doc) as AssaAddressLocator):null;if(vendorLocator!=null)
{vendorLocator.ClearFilters();addressSearchFilter.UpdateFilter(vendorLocator,ctx.FieldNameMapping.GetExternalName("VendorASSA",true),
"ActivateVendorFiltering", base.Settings.ClientData.VendorPartition);
// The InterCompany filter is "1" only when the class before redirection is exactly "Intercompany"
// (case-sensitive), otherwise "0". The cast requires the workdoc to be a CascadeAccess.Document.
CscXDocument cscXDocument=((CascadeAccess.Document)doc).CscXDocument;vendorLocator.AddFilter("InterCompany",
cscXDocument.OriginalClassBeforeRedirection=="Intercompany"?"1":"0");
}AssaAddressLocator employeeLocator=(ctx.EmployeeAddressFieldFactory!=null)?(ctx.EmployeeAddressFieldFactory.GetAddressSearchField(doc) as AssaAddressLocator):null;if(employeeLocator!=null)
{employeeLocator.ClearFilters();addressSearchFilter.UpdateFilter(employeeLocator,ctx.FieldNameMapping.GetExternalName("EmployeeASSA",true),
"ActivateEmployeeFiltering",base.Settings.ClientData.EmployeePartition);}}private void InitializeStorageFields(IWorkdoc doc)
{doc.SetStorageFieldValue("MIRA","NO");doc.SetStorageFieldValue("ThirdPartyFreight","NO");doc.SetStorageFieldValue("UtilityFlag","NO");}}}
