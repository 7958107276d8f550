using ICAL.ComponentAccess;
using ICAL.Framework;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Engine;
using ICAL.Invoices.Engine.LineItems;
using ICAL.Invoices.Event.Util;
using ICAL.Invoices.Util.FieldAccess;
using System;
using System.Linq;
using System.Text;

namespace ICAL.Invoices.Event.Document.PostExtract
{
    /// <summary>
    /// Document post extraction rule to trigger line items extraction and copy results.
    /// Apply checks for the extracted subtotal and tax amounts.
    /// </summary>
    public class LineItemsChecks : DocumentPostExtractRule
    {
        // flags to check extraction method
        public bool CheckQuantityAndUnitPriceAgainstGeneric { get; set; } = true;

        private LineItemsExtractor extractionEngine;
        private LineItemsScoring lineItemsScorer; 

        /// <summary>
        /// Initializes a new instance of the <see cref="LineItemsChecks"/> class.
        /// </summary>
        /// <param name="ctx">Project context object.</param>
        /// <param name="extractionEngine">Line item extractor engine (script)</param>
        public LineItemsChecks (ProjectContext ctx, LineItemsExtractor extractionEngine) : base(ctx)
        {
            this.extractionEngine = extractionEngine;
            lineItemsScorer = new LineItemsScoring(ctx);
        }

        /// <summary>
        /// Executes the extraction of line items, sets various flags for other rules and checks
        /// the amount and subtotal values.
        /// </summary>
        /// <param name="doc">Extracted document object.</param>
        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            // The script and generic tables are the two sources; "LineItems" is the output table
            // that gets filled from one of them.
            ITable scriptTable = GetField(doc, "ScriptLineItems").Candidates.Table;
            ITable genericTable = GetField(doc, "LineItemsGeneric").Candidates.Table;
            ITable table = GetField(doc, "LineItems").Candidates.Table;
            if (table == null)
                return;

            if (GetField(doc, "ScriptLineItems").Candidates.Count > 0)
            {
                GetField(doc, "ScriptLineItems").Candidates[0].Weight = 1;
            }
            if (GetField(doc, "LineItems").Candidates.Count > 0)
            {
                GetField(doc, "LineItems").Candidates[0].Weight = 1;
            }

            IFieldAccessor fieldTotal = GetField(doc, "AmountTotal");
            IFieldAccessor fieldSubtotal = GetField(doc, "AmountSubtotal");
            IFieldAccessor fieldTax = GetField(doc, "AmountTax");
            // Extract and copy line items if required
            table.RemoveAllRows();

            // Utility vendors skip scripted extraction only when the skip setting is on and the
            // vendor's utility flag is in the alias list.
            bool isUtilityVendor = Settings.GetBooleanSetting("TAB", "SkipForUtilityVendor", true) &&
                vendorAddress != null && StringUtils.IsValueInList(Settings.GetStringSetting("NUM", "UTILITYALIAS", null),
                vendorAddress.UtilityFlag);
            if (Settings.GetBooleanSetting("TAB", "ExtractLineItems", true) && !isUtilityVendor)
            {
                extractionEngine.ExtractLineItems(doc, scriptTable);
            }
            else
            {
                if (isUtilityVendor && vendorAddress != null)
                {
                    Log.Debug("Skipping scripted line items extraction for utility vendor, vendor id = " + vendorAddress.ID);
                }
                if (scriptTable != null && scriptTable.RowCount > 0)
                {
                    // remove scripted table if present
                    scriptTable.RemoveAllRows();
                }
            }
            // select the better of the two candidate tables
            Log.Debug("Line Items for " + doc.Workdoc.FileName);
            if (!string.IsNullOrEmpty(doc.Workdoc.GetStorageFieldValue("Filename")))
            {
                Log.Debug("File: " + doc.Workdoc.GetStorageFieldValue("Filename"));
            }
            Log.Debug("Scripted: " + (scriptTable != null ? scriptTable.RowCount + " rows" : "not available"));
            Log.Debug("Generic: " + (genericTable != null ? genericTable.RowCount + " rows" : "not available"));

            bool useGeneric = UseGenericTable(doc, vendorAddress, scriptTable, genericTable);

            // firstPageStart, firstPageEnd reference to the first page of the line item bounding box
            // use for revalidating the invoice number and invoice date fields
            int firstPageStart = -1;
            int firstPageEnd = -1;
            int lastRowPos = -1;
            int lastRowPageNr = -1;
            // The scripted table is used only when it is not rejected and its first row has a
            // total, unit price or quantity.
            if (!useGeneric && IsTableExtracted(scriptTable))
            {
                Log.Debug("Copy scripted table to LineItems");
                doc.Workdoc.SetStorageFieldValue("LineItemsSource", "Script");
                CopyScriptTable(doc, table, scriptTable, genericTable);
                BoundingBox lastRowLoc = scriptTable.GetRowLocation(scriptTable.RowCount - 1);
                // The scripted table uses the bottom of the last row, the generic one its top;
                // later checks compare header fields against this position.
                lastRowPos = lastRowLoc.Bottom;
                lastRowPageNr = lastRowLoc.PageIndex;
                // CheckTable can delete rows from the output table after a page gap and fills the
                // first-page row span.
                CheckTable(table, ref firstPageStart, ref firstPageEnd);
            }
            else if (genericTable != null && genericTable.RowCount > 0)
            {
                Log.Debug("Copy generic table to LineItems");
                doc.Workdoc.SetStorageFieldValue("LineItemsSource", "Generic");
                CopyGenericTable(table, genericTable, ref firstPageStart, ref firstPageEnd);
                BoundingBox lastRowLoc = genericTable.GetRowLocation(genericTable.RowCount - 1);
                lastRowPos = lastRowLoc.Top;
                lastRowPageNr = lastRowLoc.PageIndex;
            }
            else
            {
                Log.Debug("No line items extracted");
            }

            // Mark the selected subtotal candidate with a weight of 1.
            // This candidate would have been searched for before the extrated values
            // were filled in above.
            if (doc.BestSubtotalCandidate != null)
            {
                // The candidate is cleared after selection so it is applied only once.
                doc.BestSubtotalCandidate.Weight = 1;
                fieldSubtotal.SelectCandidate(doc.BestSubtotalCandidate);
                doc.BestSubtotalCandidate = null;
            }
            // Check if the detected freight and insurance value is the correct one.
            // If not, we'll re-validate the subtotal value and remove this added amount.
            bool cleared = ClearIfCaptured(doc, "AmountFreightPrepaidAndAdded", table, lastRowPos, lastRowPageNr);
            // A date lying within the first-page row span of the table was read from a line item,
            // not from the header.
            ClearInvoiceDateIfCapture(doc, table, firstPageStart, firstPageEnd);
            // Check if the subtotal was confused with the tax amount, in this case clear the tax amount.
            if (table.RowCount > 0 && !doc.TaxExtracted && !doc.TaxConfident && !doc.Japanese)
            {
                // Check if the tax is found on a lower position than
                // the subtotal. We'll just rely on this check since we're mostly encountering invoices
                // which has small difference between subtotal and tax.
                if (!fieldSubtotal.IsSet() || fieldSubtotal.Top > fieldTax.Top || fieldSubtotal.PageIndex != fieldTax.PageIndex)
                {
                    ClearIfCaptured(doc, "AmountTax", table, lastRowPos, lastRowPageNr);
                }
            }

            // Check if the amount total field was overwritten by the subtotal value
            // and retrieve the subtotal value from line items if so.
            // =============
            // When the freight and insurance value is extracted we need to remark the correct subtotal
            // so we'll attempt to validate if this is really inside the line items table.
            IFieldAccessor totalField = GetField(doc, "AmountTotal");
            // The unrounded total is preferred, when present, for the subtotal evaluation below.
            string totalText = doc.AmountTotalNonRounded != null ? doc.AmountTotalNonRounded : totalField.Text;

            // A total on the last row's line, within 10 units, probably came from the table.
            if (totalField.PageIndex > -1 && totalField.PageIndex == lastRowPageNr && 
                Math.Abs(totalField.Top - lastRowPos) <= 10)
            {
                // In the upper half of the page it cannot be the invoice total. Lower down it is
                // cleared only when a one-row table has its line total on the same line.
                if (totalField.Top < doc.Workdoc.GetImage(totalField.PageIndex).Height / 2)
                {
                    totalField.ClearValue();
                    totalText = string.Empty;
                }
                else if (table.RowCount == 1 && Math.Abs(table.GetCellLocation(LineItemColumnNames.Total, 0).Top - totalField.Top) <= 10)
                {
                    totalField.ClearValue();
                    totalText = string.Empty;
                }
            }
            // Compute tax based on VAT rates and amounts and try to select the matching tax candidate.
            // If rate is present e.g. 19%, we'll just multiply it to the line amount and accumulate the result.
            // If VAT amount is present we'll just use it only if all lines have the same VAT amount.
            // Otherwise, we'll zero it out since there is not enough information to easily derive the tax.
            double calcTax = 0.0;
            bool taxSelected = false;
            bool rowsUseVATRate = false;
            bool rowsUseVATAmount = false;

            if ((table.RowCount > 0 && !fieldTax.IsSet()) || StringUtils.ToDouble(fieldTax.Text) == 0.0)
            {
                // Check if there are line entries which has no vat rates
                for (int i = 0; i < table.RowCount; i++)
                {
                    string rowVATRate = table.GetCellText(LineItemColumnNames.VATRate, i);
                    string rowVATAmt = table.GetCellText(LineItemColumnNames.VATAmount, i);
                    string rowLineAmt = table.GetCellText(LineItemColumnNames.Total, i);

                    if(!string.IsNullOrEmpty(rowVATRate) && !string.IsNullOrEmpty(rowLineAmt))
                    {
                        if (rowsUseVATAmount)
                        {
                            calcTax = 0.0;
                            break;
                        }
                        rowsUseVATRate = true;
                        // Example: line 200.00 at "19%" adds 38.00.
                        calcTax = calcTax + StringUtils.ToDouble(rowLineAmt) * (StringUtils.ToDouble(rowVATRate.Replace("%", "")) / 100.0);
                    }
                    else if (!string.IsNullOrEmpty(rowVATAmt))
                    {
                        double vatAmt = AmountUtils.Convert(rowVATAmt, doc.Workdoc.Id, doc.Tolerance.NoDecimalPlaces);
                        if(vatAmt > 0.0)
                        {
                            if (rowsUseVATRate || (rowsUseVATAmount && !AmountUtils.AreEqual(calcTax, vatAmt)))
                            {
                                calcTax = 0.0;
                                break;
                            }
                            calcTax = vatAmt;
                            rowsUseVATAmount = true;
                        }
                    }
                    else
                    {
                        // A row with neither rate nor amount makes the tax impossible to derive,
                        // so nothing is selected.
                        calcTax = 0.0;
                        break;
                    }
                }
                // If we have a computed and valid tax, try to match it against the tax candidates found
                if (calcTax > 0.0)
                {
                    for (int i = 0; i < fieldTax.Candidates.Count; i++)
                    {
                        ICandidate vatcand = fieldTax.Candidates[i];
                        double cValue = AmountUtils.Convert(vatcand.Text, doc.Workdoc.Id, doc.Tolerance.NoDecimalPlaces);
                        // Candidates with a weight of exactly 0.1 are never selected.
                        if (AmountUtils.AreEqual(calcTax, cValue) && vatcand.Weight != 0.1)
                        {
                            fieldTax.SelectCandidate(vatcand);
                            taxSelected = true;
                            break;
                        }
                    }
                }
            }
            // Revalidate header subtotal amount if we removed the reference subtotal
            // and subtotal field is not currently set.
            if (taxSelected || (cleared && !GetField(doc, "AmountSubtotal").IsSet()))
            {
                IFieldAccessor fillOut = GetField(doc, "AmountFreightPrepaidAndAdded");
                ICandidate sub = ReEvaluateSubtotal(doc.Workdoc, doc.Tolerance, doc.Japanese, fieldTotal, fieldTax,
                    fillOut, fieldSubtotal, totalText, doc.Tolerance.HeaderTolerance);
                if (sub != null)
                {
                    sub.Weight = 1;
                    fieldSubtotal.SelectCandidate(sub);
                }
            }
        }

        /// <summary>
        /// Check and clear field value if it has been captured in the line items table.
        /// </summary>
        /// <param name="doc">Extracted document object.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="table">Line Items table object.</param>
        /// <param name="lastRowPos">Vertical position of the last row in the table.</param>
        /// <param name="lastRowPageNr">Page index of the last row in the table.</param>
        /// <returns>True if value has been removed, false otherwise</returns>
        private bool ClearIfCaptured(InvoiceDocument doc, string fieldName, ITable table, int lastRowPos, int lastRowPageNr)
        {
            if (table.RowCount > 0)
            {
                IFieldAccessor accessor = GetField(doc, fieldName);
                // The field counts as captured when it lies above the last row plus 5 converted
                // units on the last page, or on any page from the table's first row page up to the
                // one before the last.
                if (accessor.IsSet() && ((accessor.PageIndex == lastRowPageNr &&
                    accessor.Top < lastRowPos + doc.ConvertYDistance(accessor.PageIndex, 5)) ||
                    (accessor.PageIndex < lastRowPageNr && accessor.PageIndex >= table.GetRowLocation(0).PageIndex))
                    )
                {
                    accessor.ClearValue();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clear invoice date captured by line items table.
        /// </summary>
        /// <param name="doc">Extracted document object.</param>
        /// <param name="table">Line Items table object.</param>
        /// <param name="firstPageStart">Position of the first row in the first page of the table.</param>
        /// <param name="firstPageEnd">Position of the last row in the first page of the table.</param>
        /// <returns>True if clear, else false.</returns>
        private bool ClearInvoiceDateIfCapture(InvoiceDocument doc, ITable table, int firstPageStart, int firstPageEnd)
        {
            if (table.RowCount > 0)
            {
                IFieldAccessor accessor = GetField(doc, "InvoiceDate");
                // The span is only filled from rows on page 0, so a date on another page with a
                // similar top can still be cleared.
                if (accessor.IsSet() && accessor.Top >= firstPageStart && accessor.Top <= firstPageEnd)
                {
                    accessor.ClearValue();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check that there are no mismatches on the table extracted.
        /// Remove items on the last page if there is a skip in the page sequence.
        /// </summary>
        /// <param name="table">Line Items table object.</param>
        /// <param name="firstPageStart">Position of the first row in the first page of the table.</param>
        /// <param name="firstPageEnd">Position of the last row in the first page of the table.</param>
        private void CheckTable(ITable table, ref int firstPageStart, ref int firstPageEnd)
        {
            if (table.RowCount > 0)
            {
                int rowPageIdx = -1;
                bool mismatch = false;

                for (int i = 0; i < table.RowCount; i++)
                {
                    BoundingBox rowLoc = table.GetRowLocation(i);
                    // The first row sets the starting page.
                    if (rowPageIdx == -1)
                        rowPageIdx = rowLoc.PageIndex;
                    // Rows on page 0 widen the first-page span and never count as a gap.
                    if (rowLoc.PageIndex == 0)
                    {
                        if (firstPageStart == -1)
                            firstPageStart = rowLoc.Top;
                        firstPageEnd = rowLoc.Bottom;
                    }
                    else
                    {
                        // A jump of more than two pages from the previous row counts as a break.
                        // Example: rows on pages 1 then 4.
                        if (rowLoc.PageIndex > rowPageIdx+2)
                        {
                            rowPageIdx = rowLoc.PageIndex;
                            mismatch = true;
                            break;
                        }
                        rowPageIdx = table.GetRowLocation(i).PageIndex;
                    }
                }
                //remove any positions on last page
                if (mismatch)
                {
                    for (int i = (table.RowCount - 1); i >= 0; i--)
                    {
                        // The page after the break is kept as rowPageIdx, so rows on that page
                        // and later pages are deleted.
                        if (table.GetRowLocation(i).PageIndex >= rowPageIdx)
                            table.DeleteRow(i);
                    }
                }
            }
        }

        /// <summary>
        /// Decides which table to use, generic or scripted.
        /// If it's a Chinese class, this always check the count of line items.
        /// If line items are a single entry, check with the subtotal, the table with matched is then used.
        /// Else if the scripted table has 8 or more rows, or as many rows as the generic one, use scripted.
        /// Otherwise use generic.
        /// For other classes, the table with the better score is used.
        /// </summary>
        /// <param name="doc">The docunment.</param>
        /// <param name="scriptTable">script table value.</param>
        /// <param name="genericTable">generic table value.</param>
        /// <returns>true to use the generic table, else false.</returns>
        private bool UseGenericTable(InvoiceDocument doc, VendorAddress vendorAddress, ITable scriptTable, ITable genericTable)
        {
            // For Chinese classes, rows are counted instead of scored, and the scripted table must
            // not be null here.
            if (doc.ChineseClass && genericTable != null && genericTable.RowCount > 0)
            {
                if (scriptTable.RowCount == 1)
                {
                    // A single scripted row is used only when its total equals the header
                    // subtotal.
                    bool useScriptTable = AmountUtils.AreEqual(doc.GetFieldValueAsAmount("AmountSubtotal"), StringUtils.ToDouble(scriptTable.GetCellText(LineItemColumnNames.Total, 0)));
                    if (useScriptTable)
                    {
                        Log.Debug("Chinese class: Single line amount from scripted table matches total amount, using scripted table");
                    }
                    else
                    {
                        Log.Debug("Chinese class: Single line amount from scripted table does not match total amount, using generic table");
                    }
                    return !useScriptTable;
                }

                if (scriptTable.RowCount >= 8 || (scriptTable.RowCount == genericTable.RowCount  && scriptTable.RowCount > 1))
                {
                    Log.Debug("Chinese class: Using scripted table due to row number conditions");
                    return false;
                }
                Log.Debug("Chinese class: Using generic table");
                return true;
            }
            else if(scriptTable != null && scriptTable.RowCount > 0 &&
                genericTable != null && genericTable.RowCount > 0)
            {
                double scriptScore = lineItemsScorer.GetScore(doc, scriptTable);
                double genericScore = lineItemsScorer.GetScore(doc, genericTable);
                // On a tie the generic table wins.
                return genericScore >= scriptScore;
            }
            // When either table is empty or missing, the scripted table is used; the caller still
            // falls back to generic if it has no values.
            return false;
        }

        /// <summary>
        /// Checks whether quantity and unit price of the scripted table appear swapped
        /// compared to the generic table. Rows with a zero quantity or unit price are never swapped.
        /// </summary>
        /// <param name="doc">Extracted document object.</param>
        /// <param name="sourceTable">Scripted table.</param>
        /// <param name="checkTable">Generic table used for the comparison.</param>
        /// <param name="row">Row index.</param>
        /// <returns>True if quantity and unit price should be swapped, else false.</returns>
        private bool FlipQuantityUnitPrice(PostExtractDocument doc, ITable sourceTable, ITable checkTable, int row)
        {
            // A swap is suspected when the generic quantity equals the scripted unit price in the
            // same row and the scripted quantity equals the generic unit price.
            if (row < checkTable.RowCount && checkTable.GetCellText(LineItemColumnNames.Quantity, row) == sourceTable.GetCellText(LineItemColumnNames.UnitPrice, row))
            {
                double sqty = AmountUtils.Convert(sourceTable.GetCellText(LineItemColumnNames.Quantity, row), doc.Workdoc.Id);
                double supr = AmountUtils.Convert(checkTable.GetCellText(LineItemColumnNames.UnitPrice, row), doc.Workdoc.Id);
                return sqty != 0 && supr != 0 && AmountUtils.AreEqual(sqty, supr);
            }
            return false;
        }

        /// <summary>
       /// Copy the line items table with the results from the line items script and the generic one.
       /// </summary>
       /// <param name="destTable">Destination table.</param>
       /// <param name="sourceTable">Source table.</param>
       private void CopyScriptTable(PostExtractDocument doc, ITable destTable, ITable sourceTable, ITable checkTable)
        {
            // A single row with a negative page index holds no location, so nothing is copied.
            if (sourceTable.RowCount == 0 || (sourceTable.RowCount == 1 && sourceTable.GetRowLocation(0).PageIndex < 0))
                return;

            string firstPriceUnit = null;
            for (int i = 0; i < sourceTable.RowCount; i++)
            {
                destTable.AddRow();
                CopyCell(destTable, sourceTable, LineItemColumnNames.Total, i);

                // The swap is done by reading each value from the other source column.
                if (CheckQuantityAndUnitPriceAgainstGeneric && FlipQuantityUnitPrice(doc, sourceTable, checkTable, i))
                {
                    CopyCell(destTable, sourceTable, LineItemColumnNames.Quantity, i, LineItemColumnNames.UnitPrice);
                    CopyCell(destTable, sourceTable, LineItemColumnNames.UnitPrice, i, LineItemColumnNames.Quantity);
                }
                else
                {
                    CopyCell(destTable, sourceTable, LineItemColumnNames.Quantity, i);
                    CopyCell(destTable, sourceTable, LineItemColumnNames.UnitPrice, i);
                }

                CopyCell(destTable, sourceTable, LineItemColumnNames.UOM, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.MaterialNo, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.Description, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.Discount, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.VATRate, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.VATAmount, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.PriceUnit, i);

                // Save the first priceUnit
                if (i == 0 && !string.IsNullOrEmpty(sourceTable.GetCellText(LineItemColumnNames.PriceUnit, i)))
                {
                    firstPriceUnit = sourceTable.GetCellText(LineItemColumnNames.PriceUnit, i);
                }

                if (string.IsNullOrEmpty(destTable.GetCellText(LineItemColumnNames.PriceUnit, i)) && firstPriceUnit != null)
                {
                    double quantity = StringUtils.ToDouble(destTable.GetCellText(LineItemColumnNames.Quantity, i));
                    double price = StringUtils.ToDouble(destTable.GetCellText(LineItemColumnNames.UnitPrice, i));
                    double total = StringUtils.ToDouble(destTable.GetCellText(LineItemColumnNames.Total, i));
                    // The first row's price unit is used when the amounts fit a price per 1000 or
                    // per 100, within 0.021. Example: 5 × 40 / 100 = 2.00.
                    if (Math.Abs(quantity * price / 1000 - total) <= 0.021 || Math.Abs(quantity * price / 100 - total) <= 0.021)
                    {
                        destTable.SetCellText(LineItemColumnNames.PriceUnit, i, firstPriceUnit);
                    }
                }

                if (string.IsNullOrEmpty(destTable.GetCellText(LineItemColumnNames.PriceUnit, i)))
                {
                    // Rows still without a price unit get "1".
                    destTable.SetCellText(LineItemColumnNames.PriceUnit, i, "1");
                }
            }

        }

        /// <summary>
        /// Copy the table with the results from the generic line items script.
        /// </summary>
        /// <param name="destTable">Destination table.</param>
        /// <param name="sourceTable">Source table.</param>
        /// <param name="firstPageStart">Position of the first row in the first page of the table.</param>
        /// <param name="firstPageEnd">Position of the last row in the first page of the table.</param>
        private void CopyGenericTable(ITable destTable, ITable sourceTable, ref int firstPageStart, ref int firstPageEnd)
        {
            // Unlike the scripted copy, a negative page index on the first row stops the whole
            // copy whatever the row count.
            if (sourceTable.RowCount == 0 || sourceTable.GetRowLocation(0).PageIndex < 0)
                return;

            for (int i = 0; i < sourceTable.RowCount; i++)
            {
                destTable.AddRow();
                CopyCell(destTable, sourceTable, LineItemColumnNames.Description, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.PO, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.MaterialNo, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.UnitPrice, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.Quantity, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.Total, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.UOM, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.Discount, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.Line, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.PriceUnit, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.VATRate, i);
                CopyCell(destTable, sourceTable, LineItemColumnNames.VATAmount, i);
                BoundingBox loc = sourceTable.GetRowLocation(i);
                // This builds the same first-page span as CheckTable, because the generic copy
                // does not call it.
                if (loc.PageIndex == 0)
                {
                    if (firstPageStart == -1)
                        firstPageStart = loc.Top;
                    firstPageEnd = loc.Bottom;
                }
            }
        }

        /// <summary>
        /// Copy value from source table to destination table including position.
        /// </summary>
        /// <param name="destTable">Destination table.</param>
        /// <param name="sourceTable">Source table.</param>
        /// <param name="columnName">Column name.</param>
        /// <param name="rowIdx">Row index.</param>
        /// <param name="sourceColumn">Source column name, the destination column name if not given.</param>
        private void CopyCell(ITable destTable, ITable sourceTable, string columnName, int rowIdx, string sourceColumn = null)
        {
            if (sourceColumn == null)
                sourceColumn = columnName;

            // Text and location are both copied so later position checks see where the source cell
            // was.
            destTable.SetCellTextContainer(columnName, rowIdx, sourceTable.GetCellTextContainer(sourceColumn, rowIdx));
            destTable.SetCellLocation(columnName, rowIdx, sourceTable.GetCellLocation(sourceColumn, rowIdx));
        }

        /// <summary>
        /// Checks if line items were extracted.
        /// </summary>
        private bool IsTableExtracted(ITable table)
        {
            return table.RowCount > 0 &&
                (!string.IsNullOrEmpty(table.GetCellText(LineItemColumnNames.Total, 0)) ||
                    !string.IsNullOrEmpty(table.GetCellText(LineItemColumnNames.UnitPrice, 0)) ||
                    !string.IsNullOrEmpty(table.GetCellText(LineItemColumnNames.Quantity, 0)));
        }
    }
}
