/*
 * Extends the vendor candidate check. For non-employee documents it runs the base check, stores an
 * adjusted internal vendor ID for the resulting address, and records the IDs of every vendor
 * address candidate. For employee documents it runs only the base check and discards the address
 * it yields. SetVendorFields reads the address that base.Execute leaves in vendorAddress, so it
 * must run after that call.
 */
using System;
using System.Linq;
using System.Text;

using ICAL.Invoices.Data;
using ICAL.Invoices.Event;
using ICAL.Invoices.Event.Document;
using ICAL.Invoices.Event.Document.PostExtract;
using ICAL.Invoices.Util;
using ICAL.Framework.Settings;
using ICAL.ComponentAccess;


namespace ICAL.Invoices.TD.Event.Document
{
    public class TDSearchFieldCandidateCheck : SearchFieldCandidateCheck
    {
        public TDSearchFieldCandidateCheck(ProjectContext ctx, bool employee = false) : base(ctx, employee)
        {

        }

        #region Methods

        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {

            if (!this.employee)
            {
                // The base call can replace vendorAddress through the ref, and the fields below
                // are set from that updated value.
                base.Execute(doc, ref vendorAddress);
                SetVendorFields(doc, vendorAddress);

                // Each candidate ID is followed by CRLF, so IDs A and B give "A\r\nB\r\n" with a
                // trailing separator. No candidates give an empty string.
                StringBuilder idString = new StringBuilder();
                for (int i = 0; i < doc.VendorAddressField.Count; i++)
                {
                    VendorAddress address = doc.VendorAddressField.GetAddress(i);
                    idString.Append(address.ID);
                    idString.Append("\r\n");
                }

                doc.Workdoc.SetStorageFieldValue("VendorASSA.IndexIds", idString.ToString());
            }

            if (this.employee)
            {
                // A throwaway variable satisfies the ref parameter, so the caller's vendorAddress
                // is left unchanged for employees.
                VendorAddress notused = null;
                base.Execute(doc, ref notused);
            }

        }
        public void SetVendorFields(PostExtractDocument doc, VendorAddress address)
        {

            if (address == null)
            {
                doc.Workdoc.SetStorageFieldValue("InternalVendorID", String.Empty);
                return;
            }

            else
            {
                string vendorID = new VendorUtils(this.Settings).AdjustVendorID(address.ID, false, false);
                // A vendor with no ExternalID gets an empty InternalVendorID even though vendorID
                // was computed.
                if (String.IsNullOrEmpty(address.ExternalID))
                {
                    doc.Workdoc.SetStorageFieldValue("InternalVendorID", String.Empty);
                    return;
                }
                else
                {
                    if (!String.IsNullOrEmpty(address.SiteID))
                    {

                        string splitter = ((ISettingStore)Settings).GetStringSetting("VND", "AlphNumSiteSeparator", null);
                        // The site part is cut off only when the separator occurs exactly once and
                        // not at position 0. With "-", "1234-01" becomes "1234", while "12-3-4" is
                        // stored whole.
                        if (splitter != null && vendorID.IndexOf(splitter) > 0 && vendorID.IndexOf(splitter) == vendorID.LastIndexOf(splitter))
                        {
                            doc.Workdoc.SetStorageFieldValue("InternalVendorID", vendorID.Substring(0, vendorID.IndexOf(splitter)));
                        }
                        else
                        {
                            doc.Workdoc.SetStorageFieldValue("InternalVendorID", vendorID);
                        }
                    }
                    else
                    {
                        doc.Workdoc.SetStorageFieldValue("InternalVendorID", vendorID);
                    }
                }
            }

        }


        #endregion
    }
}
