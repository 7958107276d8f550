using System;using ICAL.Invoices.Event.Document.PostExtract;
using System.Globalization;
using ICAL.Invoices;using ICAL.Invoices.Data;using ICAL.ComponentAccess;
namespace ICAL.Invoices.TD.Event.Document{public class KTADataCollector:DocumentPostExtractRule{public KTADataCollector(ProjectContext ctx):base(ctx){}public override void Execute(PostExtractDocument doc,ref VendorAddress vendorAddress)
{IWorkdoc workdoc=doc.Workdoc;TDFieldNames fieldNames=new TDFieldNames();if(string.IsNullOrEmpty(workdoc.GetStorageFieldValue(fieldNames.Filename)))
{workdoc.SetStorageFieldValue(fieldNames.Filename,workdoc.FileName);}for(int i=0;i<workdoc.PageCount;i++)
{string pageFileName=workdoc.GetPage(i).OriginalDocumentFileName;workdoc.SetStorageFieldValue("PageFileName."+i,pageFileName);}workdoc.SetStorageFieldValue("VendorASSA.MinThreshold",doc.VendorAddressField.MinThreshold.ToString(CultureInfo.InstalledUICulture));workdoc.SetStorageFieldValue("EmployeeASSA.MinThreshold",doc.EmployeeAddressField.MinThreshold.ToString(CultureInfo.InstalledUICulture));}}}
