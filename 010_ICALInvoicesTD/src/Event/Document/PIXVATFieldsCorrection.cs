/*
 * Normalises VAT registration numbers using the country codes in the PIXFIELDS storage value.
 * Execute first collects BillToCountryCode and VendorCountryCode from the tokens into
 * fieldsWithValues. It then strips "MVA" and "-" from three VAT fields and prefixes the matching
 * country code to a bill-to or vendor VAT number that starts with a digit. The dictionary is
 * instance state shared across documents, so it is reset before each parse.
 */
using System;
using System.Collections.Generic;

using ICAL.CascadeAccess;
using ICAL.Invoices.Event.Document;
using ICAL.Invoices.Event.Document.PostExtract;
using Kofax.Cascade.XDoc;

namespace ICAL.Invoices.TD.Event.Document
{
    public class PIXVATFieldsCorrection : DocumentPostExtractRule
    {
        /// <summary>
        /// Fields cleaned by CorrectFieldValues; VendorVAT is cleaned but never prefixed with a
        /// country code.
        /// </summary>
        private readonly List<string> fieldsToCorrection = new List<string> { "BillToVATRegNo", "VendorVATRegNo", "VendorVAT"};
        /// <summary>
        /// Every occurrence of these substrings is removed, wherever it appears in the text.
        /// </summary>
        private readonly List<string> stringsToRemove = new List<string> { "MVA", "-"};
        private readonly string vendorCountryCode = "VendorCountryCode";
        private readonly string billToCountryCode = "BillToCountryCode";
        private readonly string billToVATRegNo = "BillToVATRegNo";
        private readonly string vendorVATRegNo = "VendorVATRegNo";
        /// <summary>
        /// Holds only the two country-code keys, so the parse below ignores tokens with any other
        /// name.
        /// </summary>
        private readonly Dictionary<string, string> fieldsWithValues = new Dictionary<string, string>();

        public PIXVATFieldsCorrection(ProjectContext ctx) : base (ctx)
        {
            // Both keys are added once; their values are cleared for each document.
            fieldsWithValues.Add(billToCountryCode, string.Empty);
            fieldsWithValues.Add(vendorCountryCode, string.Empty);
        }

        public override void Execute(PostExtractDocument doc, ref Data.VendorAddress vendorAddress)
        {
            ctx.Log.Debug(GetType().Name + " execution");
            // Transfer the field extraction results from PIX into the invoice document.
            var fieldValues = doc.Workdoc.GetStorageFieldValue("PIXFIELDS");

            if (string.IsNullOrEmpty(fieldValues))
            {
                return;
            }

            try
            {
                // Logging failures are swallowed so they cannot stop the rule.
                ctx.Log.Debug(GetType().Name + " PIXFIELDS value: " + fieldValues);
            }
            catch (Exception) 
            {
            }

            // Reset so that a document without a country token does not reuse the previous
            // document's code.
            fieldsWithValues[billToCountryCode] = string.Empty;
            fieldsWithValues[vendorCountryCode] = string.Empty;

            foreach (var token in fieldValues.Split('|'))
            {
                if (token.IndexOf('^') < 0 && token.IndexOf('=') < 0)
                {
                    continue;
                }

                var parts = token.Split('=');
                var fieldName = parts[0];

                if (fieldsWithValues.ContainsKey(fieldName))
                {
                    // Only the text before the first '^' is kept; if a name repeats, the last
                    // token wins.
                    fieldsWithValues[fieldName] = parts[1].Split('^')[0];
                }
            }

            var xdoc = ((ICAL.CascadeAccess.Document)doc.Workdoc).CscXDocument;
            // Cleaning runs before prefixing, so "12-345" first becomes "12345" and then gets its
            // prefix.
            CorrectFieldValues(xdoc);
            CheckOrSetCountry(billToVATRegNo, billToCountryCode, xdoc);
            CheckOrSetCountry(vendorVATRegNo, vendorCountryCode, xdoc);
        }

        private void CheckOrSetCountry(string vatRegNoName, string countryCodeName, CscXDocument xdoc)
        {
            try
            {
                ctx.Log.Debug(GetType().Name + " CheckOrSetCountry: vatRegNoName = " + (vatRegNoName != null ? vatRegNoName : "null") + " countryCodeName: " + countryCodeName);
            }
            catch (Exception)
            {
            }
            if (!xdoc.Fields.Exists[vatRegNoName])
            {
                return;
            }

            var vatRegNoField = xdoc.Fields[vatRegNoName];
            var vatRegNo = vatRegNoField.Text;
            var vatCountryCode = fieldsWithValues[countryCodeName];

            // Without VAT text or a country code from PIX, the field is left as it is.
            if (string.IsNullOrEmpty(vatRegNo) || string.IsNullOrEmpty(vatCountryCode))
            {
                return;
            }

            // With code "NO", "123456789" becomes "NO123456789". A number that already starts with
            // the code followed by a digit is left alone. Any other shape, such as a different
            // letter prefix, only logs a warning.
            if (Char.IsDigit(vatRegNo[0]))
            {
                vatRegNoField.Text = vatCountryCode + vatRegNoField.Text;
                try
                {
                    ctx.Log.Debug(GetType().Name + " CheckOrSetCountry" + vatRegNoField.Text);
                }
                catch (Exception)
                {
                }
            }
            else if (vatRegNo.StartsWith(vatCountryCode) && vatRegNo.Length > vatCountryCode.Length && Char.IsDigit(vatRegNo[vatCountryCode.Length]))
            {
                return;
            }
            else
            {
                ctx.Log.Warn("There is a mismatch in the data, please check");
            }
        }

        private void CorrectFieldValues(CscXDocument xdoc)
        {
            foreach (var fieldName in fieldsToCorrection)
            {
                if (xdoc.Fields.Exists[fieldName])
                {
                    var field = xdoc.Fields[fieldName];
                    field.Text = CorrectField(field.Text);
                }
            }
        }

        /// <summary>
        /// Replacing with null deletes each occurrence; "MVA 123-456" becomes " 123456", and the
        /// leading space remains.
        /// </summary>
        private string CorrectField(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            foreach (var strToRemove in stringsToRemove)
            {
                text = text.Replace(strToRemove, null);
            }

            return text;
        }
    }
}
