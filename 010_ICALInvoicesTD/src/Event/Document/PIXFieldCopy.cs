/*
 * Parses the pipe-separated PIXFIELDS storage value and writes its texts and positions into the
 * document's fields and line-item table. Each token reads Name=Text^Left^Top^Width^Height^Page.
 * Header tokens go to the same-named fields, and from the first "Line" token on, every token fills
 * a cell of the current row. Bill-to address parts are appended to BillToName with ';', which
 * matches the split in PIXCompanyCodeSearch. After parsing, the PO flag is set and Total is
 * adjusted by the prepaid and rounding amounts. Unless the TAX setting ExtractTaxIntoVATTable is
 * on, the net and tax buckets are then merged.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;
using Kofax.Cascade.XDoc;
using ICAL.CascadeAccess;
using ICAL.Invoices.Event.Document;
using ICAL.Invoices.Event.Document.PostExtract;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.Invoices.Data;
using ICAL.Framework.Util;

namespace ICAL.Invoices.TD.Event.Document
{
    /// <summary>
    /// This rule copies extraction results from PIX to the .NET invoicing application.
    /// </summary>
    public class PIXFieldCopy : DocumentPostExtractRule
    {
        public PIXFieldCopy(ProjectContext ctx)
        : base(ctx)
        {
        }

        /// <summary>
        /// Translates a logical name such as "LineItems" into the document's field name through the
        /// project's field-name mapping.
        /// </summary>
        private string GetFieldName(string fieldName)
        {
            return ctx.FieldNameMapping.GetExternalName(fieldName, false);
        }

        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            var workdoc = doc.Workdoc;

            // Transfer the field extraction results from PIX into the invoice document.
            var fieldValues = workdoc.GetStorageFieldValue("PIXFIELDS");

            // Without a PIXFIELDS value nothing was delivered, and the document is left unchanged.
            if (string.IsNullOrEmpty(fieldValues))
            {
                return;
            }

            var xdoc = ((ICAL.CascadeAccess.Document)workdoc).CscXDocument;
            // This flag is set once and never reset, so header tokens must come before the first
            // Line token; every later token is written into a line cell.
            bool fillingLine = false;

            // Holds the row most recently appended for a Line token; the following non-Line tokens
            // add their words to this row.
            CscXDocTableRow line = null;

            var pixLineItemTable = xdoc.Fields[GetFieldName("LineItems")].Table;

            // These two values are kept aside and applied to Total after every token has been
            // read, so their order relative to the Total token does not matter.
            string prepaidAmountText = null;
            string roundingAmountText = null;

            foreach (var token in fieldValues.Split('|'))
            {
                // Tokens with neither '^' nor '=', such as the empty piece after a trailing '|',
                // are skipped.
                if (token.IndexOf('^') < 0 && token.IndexOf('=') < 0)
                {
                    continue;
                }

                var parts = token.Split('=');
                var fieldName = parts[0];

                // Country codes are not taken over from PIX.
                if (fieldName.Contains("CountryCode")) continue;

                // valueParts[0] is the text, parts 1 to 4 are Left, Top, Width and Height, and
                // part 5 is a one-based page number.
                var valueParts = parts[1].Split('^');

                if (fieldName == "PrepaidAmount")
                {
                    prepaidAmountText = valueParts[0];
                }
                else if (fieldName == "PayableRoundingAmount")
                {
                    roundingAmountText = valueParts[0];
                }
                else 
                {
                    // SubTotal is stored in the first net-amount bucket, so MergeTaxFields sums it
                    // with NetAmount0, 2, 3 and 4.
                    if (fieldName == "SubTotal") {
                        fieldName = "NetAmount1";
                    }

                    // Address parts are appended in the order they arrive, e.g. "Name" then
                    // BillToCity "Oslo" gives "Name;Oslo". If a BillToName token comes later, its
                    // own assignment below replaces the joined text.
                    if (fieldName == "BillToAddress1" || fieldName == "BillToAddress2" || fieldName == "BillToCity" || fieldName == "BillToZIP")
                    {
                        var billToName = xdoc.Fields["BillToName"];
                        billToName.Text = billToName.Text + ";" + valueParts[0];
                    }

                    // The first occurence of a "Line" indicates that we need to move
                    // some values into the line item table.
                    if (fieldName == "Line")
                    {
                        fillingLine = true;
                    }

                    if (fillingLine)
                    {
                        if (fieldName == "Line")
                        {
                            // Each Line token starts a new row, and the row's PriceUnit cell
                            // defaults to "1".
                            line = pixLineItemTable.Rows.Append();
                            line.Cells[LineItemColumnNames.PriceUnit].Text = "1";
                            // A word object is created through COM from a class ID and given the
                            // token's text and box. PageIndex is zero-based, so page 1 becomes 0.
                            var word = (CscXDocWord)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("32DF8A8A-6928-4FED-A4AF-2E88B263727A")));
                            word.Text = valueParts[0];
                            word.Left = int.Parse(valueParts[1]);
                            word.Top = int.Parse(valueParts[2]);
                            word.Width = int.Parse(valueParts[3]);
                            word.Height = int.Parse(valueParts[4]);
                            word.PageIndex = int.Parse(valueParts[5]) - 1;
                            line.Cells[LineItemColumnNames.Line].AddWordData(word);
                            line.Cells[LineItemColumnNames.Line].ExtractionConfident = true;
                        }
                        else
                        {
                            // Only PO, UOM and Quantity are renamed to their column names; any
                            // other token name is used directly as the cell's column name.
                            if (fieldName == "PO") fieldName = LineItemColumnNames.PO;
                            if (fieldName == "UOM") fieldName = LineItemColumnNames.UOM;
                            if (fieldName == "Quantity") fieldName = LineItemColumnNames.Quantity;

                            var word = (CscXDocWord)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("32DF8A8A-6928-4FED-A4AF-2E88B263727A")));
                            word.Text = valueParts[0];
                            word.Left = int.Parse(valueParts[1]);
                            word.Top = int.Parse(valueParts[2]);
                            word.Width = int.Parse(valueParts[3]);
                            word.Height = int.Parse(valueParts[4]);
                            word.PageIndex = int.Parse(valueParts[5]) - 1;
                            line.Cells[fieldName].AddWordData(word);
                            line.Cells[fieldName].ExtractionConfident = true;
                        }
                    }
                    else if (xdoc.Fields.Exists[fieldName])
                    {
                        var field = xdoc.Fields[fieldName];
                        field.Text = valueParts[0];
                        if (fieldName == GetFieldName("DocumentType"))
                        {
                            // The document-type text is upper-cased after it is copied.
                            field.Text = field.Text.ToUpper();
                        }
                        field.Left = int.Parse(valueParts[1]);
                        field.Top = int.Parse(valueParts[2]);
                        field.Width = int.Parse(valueParts[3]);
                        field.Height = int.Parse(valueParts[4]);
                        field.PageIndex = int.Parse(valueParts[5]) - 1;
                        // Every copied header field gets the same fixed confidence of 0.9.
                        field.Confidence = 0.9;
                        field.ExtractionConfident = true;
                    }
                }
            }

            // Any non-empty PO number marks the invoice type as "PO".
            if (!string.IsNullOrEmpty(xdoc.Fields[GetFieldName("PONumber")].Text))
            {
                xdoc.Fields[GetFieldName("InvoiceType")].Text = "PO";
            }

            //Add prepaid to total
            if (!string.IsNullOrEmpty(prepaidAmountText) || !string.IsNullOrEmpty(roundingAmountText)) {
                var cscField = xdoc.Fields["Total"];
                var total = AmountUtils.Convert(cscField.Text, doc.Workdoc.Id, false);
                if (!string.IsNullOrEmpty(prepaidAmountText))
                {
                    var prepaid = AmountUtils.Convert(prepaidAmountText, doc.Workdoc.Id, false);
                    total += prepaid;
                }
                if (!string.IsNullOrEmpty(roundingAmountText))
                {
                    var rounding = AmountUtils.Convert(roundingAmountText, doc.Workdoc.Id, false);
                    total -= rounding;
                }
                cscField.Text = total.ToString("0.00", CultureInfo.InvariantCulture);
                UnsetPosition(cscField);
            }

            // With this setting on, the tax buckets stay separate for TaxRateExtractor's VAT table
            // handling; otherwise they are merged below.
            var pixExtractTaxFields = Settings.GetBooleanSetting("TAX", "ExtractTaxIntoVATTable", false);

            if (!pixExtractTaxFields)
                MergeTaxFields(xdoc);
        }

        /// <summary>
        /// Sums NetAmount0 to 4 into NetAmount1 and TaxAmount1 to 4 into TaxAmount1, and clears the
        /// other buckets and every non-empty TaxRate field. NetAmount1 and TaxAmount1 are rewritten
        /// only if another bucket contributed: NetAmount1 80 plus NetAmount2 20 gives "100.00" with
        /// NetAmount2 cleared, while a lone NetAmount1 keeps its extracted text and position.
        /// </summary>
        private static void MergeTaxFields(CscXDocument xdoc)
        {
            // Merge the additional tax fields into a bigger field
            var subTotal = 0.0;
            var subTotalFieldsMerged = false;
            var taxTotal = 0.0;
            var taxFieldsMerged = false;

            // Net buckets start at index 0, but tax amount and rate buckets exist only for 1 to 4,
            // hence the i > 0 check.
            for (var i = 0; i <= 4; ++i)
            {
                var netAmountField = xdoc.Fields["NetAmount" + i];

                if (!string.IsNullOrEmpty(netAmountField.Text))
                {

                    subTotal += AmountUtils.Convert(netAmountField.Text, xdoc.GUID, false);
                    if (i != 1)
                    {
                        subTotalFieldsMerged = true;
                        Unset(netAmountField);
                    }
                }

                if (i > 0)
                {
                    var amountTaxField = xdoc.Fields["TaxAmount" + i];

                    if (!string.IsNullOrEmpty(amountTaxField.Text))
                    {
                        taxTotal += AmountUtils.Convert(amountTaxField.Text, xdoc.GUID, false);
                        if (i != 1)
                        {
                            taxFieldsMerged = true;
                            Unset(amountTaxField);
                        }
                    }

                    var vatRateField = xdoc.Fields["TaxRate" + i];

                    if (!string.IsNullOrEmpty(vatRateField.Text))
                    {
                        Unset(vatRateField);
                    }
                }
            }

            if (subTotalFieldsMerged)
            {
                var netAmount1Field = xdoc.Fields["NetAmount1"];
                netAmount1Field.Text = subTotal.ToString("0.00", CultureInfo.InvariantCulture);
                UnsetPosition(netAmount1Field);
            }

            if (taxFieldsMerged)
            {
                var taxAmount1Field = xdoc.Fields["TaxAmount1"];
                taxAmount1Field.Text = taxTotal.ToString("0.00", CultureInfo.InvariantCulture);
                UnsetPosition(taxAmount1Field);
            }
        }

        /// <summary>
        /// Empties the field but keeps it marked as confidently extracted at 0.9, and clears its
        /// position.
        /// </summary>
        private static void Unset(CscXDocField field)
        {
            field.Text = String.Empty;
            field.Confidence = 0.9;
            field.ExtractionConfident = true;
            UnsetPosition(field);
        }

        /// <summary>
        /// A value of -1 for every coordinate and the page index marks the field as having no
        /// location on the page.
        /// </summary>
        private static void UnsetPosition(CscXDocField field)
        {
            field.Left = -1;
            field.Top = -1;
            field.Width = -1;
            field.Height = -1;
            field.PageIndex = -1;
        }
    }
}
