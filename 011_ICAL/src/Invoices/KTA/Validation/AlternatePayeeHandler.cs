/*
 * Supports choosing an alternate payee from the current vendor's permitted-payee list.
 * GetPermittedPayees builds entries of the form "id address" for each permitted payee that
 * resolves to an address, or a single localised no-candidates message.
 * SubmitSelectedPermittedPayee takes such an entry, keeps the text before the first space and, if
 * it is digits that resolve to an address, writes it to AlternatePayee and validates. Both methods
 * borrow a pooled client with the current thread's culture and release it in finally.
 */
using ICAL.Framework.Logger;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.KTA.Component;
using ICAL.Invoices.Util;
using ICAL.KTAAccess;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using TotalAgility.Sdk;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.KTA.Validation
{
    public class AlternatePayeeHandler
    {
        /// <summary>
        /// Id of the info message shown when no payee candidates exist; it fills an empty list and
        /// is compared against submitted text so that message is ignored.
        /// </summary>
        private const int NoCandidatesAvailableTextId = 10;

        public void SubmitSelectedPermittedPayee(string sessionId, string documentId, string value)
        {
            // Input that is null, empty or lacks a space is ignored, because valid entries always
            // start with an id followed by a space.
            if (!String.IsNullOrEmpty(value) && value.IndexOf(' ') > -1)
            {
                // Get the ID part of the address
                string vendorId = value.Substring(0, value.IndexOf(' '));
                // A prefix that IsDigits rejects ends the method without any change.
                if (ICAL.Framework.Util.StringUtils.IsDigits(vendorId, 0))
                {
                    Document doc = new Document(sessionId, documentId);
                    InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, Thread.CurrentThread.CurrentCulture.Name);
                    try
                    {
                        // Check it's not the "no address" message
                        string noAddressMessage = client.InfoMessageLookup.GetText(NoCandidatesAvailableTextId, null);
                        if (value != noAddressMessage)
                        {
                            // Lookup the full address
                            VendorUtils vendorUtils = new VendorUtils(client.ProjectContext.Settings);
                            InvoiceDocument invoice = new InvoiceDocument(client.ProjectContext, doc);
                            // The id is adjusted with (true, false) before the address lookup, as
                            // in GetPermittedPayees, while the field later receives the unadjusted
                            // id taken from the entry.
                            VendorAddress address = invoice.VendorAddressField.GetAddress(vendorUtils.AdjustVendorID(vendorId, true, false));
                            // Update the AlternatePayee field
                            IField field = doc.GetField("AlternatePayee");
                            // Nothing is written unless the address resolves and the document has
                            // an AlternatePayee field.
                            if (address != null && field != null)
                            {
                                field.Text = vendorId;
                                // The new text is submitted before both validation calls so that
                                // they see the chosen id.
                                doc.SubmitChanges();
                                // Now validate
                                DocumentFieldValidator.ValidateWithFieldValue(documentId, "AlternatePayee", vendorId);
                                doc.ValidateSingleField("AlternatePayee");
                            }
                        }
                    }
                    finally
                    {
                        InvoicesClientManager.Instance.ReleaseClient(client);
                    }
                }
            }
        }

        public List<String> GetPermittedPayees(string sessionId, string documentId)
        {
            List<String> results = new List<string>();
            Document doc = new Document(sessionId, documentId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, Thread.CurrentThread.CurrentCulture.Name);
            try
            {
                VendorUtils vendorUtils = new VendorUtils(client.ProjectContext.Settings);
                // Lookup vendor
                InvoiceDocument invoice = new InvoiceDocument(client.ProjectContext, doc);
                // The permitted-payee list comes from the address of the document's current vendor
                // key; with no address or an empty list, only the no-candidates message is
                // returned.
                VendorAddress vendorAddress = invoice.VendorAddressField.GetAddress(invoice.VendorKey);
                if (vendorAddress != null && !String.IsNullOrEmpty(vendorAddress.PermittedPayee))
                {
                    // Permitted payee list exists so build it
                    List<string> permittedPayees = StringUtils.Split(vendorAddress.PermittedPayee, ',', false);
                    foreach (String permittedPayee in permittedPayees)
                    {
                        // Lookup the possible payee
                        VendorAddress payeeAddress = invoice.VendorAddressField.GetAddress(
                            vendorUtils.AdjustVendorID(permittedPayee, true, false));
                        if (payeeAddress != null)
                        {
                            // The displayed id is adjusted with (false, false); this prefix up to
                            // the first space is what SubmitSelectedPermittedPayee reads back.
                            string id = vendorUtils.AdjustVendorID(payeeAddress.ID, false, false);
                            StringBuilder value = new StringBuilder();
                            value.Append(id);
                            value.Append(' ');
                            value.Append(VendorAddressSearchField.ToString(payeeAddress));
                            results.Add(value.ToString());
                        }
                    }
                }
                // The list is never returned empty, because the no-candidates message fills it
                // when no payee resolved.
                if (results.Count == 0)
                {
                    results.Add(client.InfoMessageLookup.GetText(NoCandidatesAvailableTextId, null));
                }
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
            return results;
        }
    }
}
