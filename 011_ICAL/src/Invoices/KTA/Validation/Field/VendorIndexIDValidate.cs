/*
 * Resolves text typed into a vendor index field to a vendor address and fills VendorID, SiteID and
 * the InternalVendorID storage value from it. Lookup happens only when the index field has text
 * and at most one field is being validated. A failed lookup clears all three values and the
 * address field. VendorID is then validated through the inherited Validate and the index text is
 * emptied, while the handler itself always reports valid.
 */
using System;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Data;
using ICAL.Invoices.Event.Field;
using ICAL.Invoices.Util;
using ICAL.KTAAccess;

namespace ICAL.Invoices.KTA.Validation.Field
{
    public class VendorIndexIDValidate : FieldValidateEventHandler, IFieldValidateEventHandler
    {
        public VendorIndexIDValidate(ProjectContext ctx) : base(ctx)
        {

        }

        public void Validate(IWorkdoc doc, IField field, ref bool valid, IUIContext uiContext = null)
        {
            valid = true;

            if (!String.IsNullOrEmpty(field.Text))
            {
                // When several fields are validated together, nothing is looked up or cleared, and
                // the index text remains.
                if (uiContext != null && uiContext.FieldNames.Count > 1)
                    return;

                InvoiceDocument invoiceDoc = new InvoiceDocument(ctx, doc);
                VendorAddress vendor = invoiceDoc.VendorAddressField.GetAddress(field.Text);
                if (vendor != null)
                {
                    SetVendorID(doc, vendor);
                    invoiceDoc.VendorAddressField.SetAddress(vendor, null);
                }
                else
                {
                    doc.GetField("VendorID").Text = String.Empty;
                    doc.GetField("SiteID").Text = String.Empty;
                    doc.SetStorageFieldValue("InternalVendorID", String.Empty);
                    invoiceDoc.VendorAddressField.SetAddress(null, null);
                }
                Validate(invoiceDoc, "VendorID", uiContext, false);
                field.Text = String.Empty;
            }
        }

        /// <summary>
        /// Without an ExternalID, VendorID gets the formatted ID and InternalVendorID is blanked.
        /// With an ExternalID, VendorID shows the ExternalID and InternalVendorID keeps the
        /// formatted ID.
        /// </summary>
        private void SetVendorID(IWorkdoc doc, VendorAddress address)
        {
            string formattedID = new VendorUtils(Settings).AdjustVendorID(address.ID, false, false);
            if (String.IsNullOrEmpty(address.ExternalID))
            {
                doc.GetField("VendorID").Text = formattedID;
                doc.GetField("SiteID").Text = address.SiteID;
                doc.SetStorageFieldValue("InternalVendorID", "");
                return;
            }

            if (!String.IsNullOrEmpty(address.SiteID))
            {
                doc.GetField("VendorID").Text = address.ExternalID;
                doc.GetField("SiteID").Text = address.SiteID;
                string siteSeperator = Settings.GetStringSetting("VND", "AlphNumSiteSeparator");
                // The site part is cut off only when the separator occurs exactly once and not at
                // position 0. With separator "-", "1234-01" stores "1234", while "12-34-01" or a
                // null setting stores the whole ID.
                if ((siteSeperator != null) && (formattedID.IndexOf(siteSeperator) > 0) && (formattedID.IndexOf(siteSeperator) == formattedID.LastIndexOf(siteSeperator)))
                    doc.SetStorageFieldValue("InternalVendorID", formattedID.Substring(0, formattedID.IndexOf(siteSeperator)));
                else
                    doc.SetStorageFieldValue("InternalVendorID", formattedID);

            }
            else
            {
                // An ExternalID without a site leaves SiteID empty and stores the full formatted
                // ID.
                doc.GetField("VendorID").Text = address.ExternalID;
                doc.GetField("SiteID").Text = String.Empty;
                doc.SetStorageFieldValue("InternalVendorID", formattedID);
            }
        }
    }
}
