/*
 * Validates and normalizes an invoice's line-item table, one row at a time. Validate first loads
 * per-column settings keyed by column name and wraps them with the document in a
 * ValidationContext. It then takes one of two paths. If the document's flags make line items
 * optional, it only normalizes the price unit, amount cells and category. Otherwise each cell goes
 * through FormatTableCell, and each row goes through an arithmetic cross-check in ValidateRow.
 * Cell text is read through per-column amount parsers, and any failing cell sets a shared invalid
 * flag. If no cell fails, every cell, row and column is reset to valid at the end.
 */
namespace ICAL.Invoices.Event.Field.Invoices
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using ICAL.ComponentAccess;
    using ICAL.Framework.UserInteraction;
    using Framework.Event.Field;
    using Framework.Util.Numbers;
    using Framework.Util;
    using Data;

    public class LineItemsValidate : FieldValidateEventHandler, IFieldValidateEventHandler
    {
        /// <summary>
        /// Maps each line-item column key to the name used to look up that column's settings, in
        /// the form "LineItems.&lt;Column&gt;". GetFieldSettings walks this map.
        /// </summary>
        private readonly IDictionary<string, string> columnNamesMapping;
        /// <summary>
        /// Column-specific parsers take the cell text, the no-decimals flag, the workdoc id and a
        /// lazy sample-text provider. Columns not listed here use defaultAmountParser.
        /// </summary>
        private readonly IDictionary<string, Func<string, bool, string, Func<string>, Amount>> amountParsers;
        private readonly Func<string, bool, string, Func<string>, Amount> defaultAmountParser;

        public LineItemsValidate(ProjectContext ctx) : base(ctx)
        {
            this.columnNamesMapping = new Dictionary<string, string>
            {
                { LineItemColumnNames.PO, "LineItems.PO" },
                { LineItemColumnNames.Line, "LineItems.Line" },
                { LineItemColumnNames.MaterialNo, "LineItems.MaterialNo" },
                { LineItemColumnNames.UnitPrice, "LineItems.UnitPrice" },
                { LineItemColumnNames.Quantity, "LineItems.Quantity" },
                { LineItemColumnNames.PriceUnit, "LineItems.PriceUnit" },
                { LineItemColumnNames.UOM, "LineItems.UOM" },
                { LineItemColumnNames.Discount, "LineItems.Discount" },
                { LineItemColumnNames.Total, "LineItems.Total" },
                { LineItemColumnNames.VATRate, "LineItems.VATRate" },
                { LineItemColumnNames.Description, "LineItems.Description" },
                { LineItemColumnNames.VATAmount, "LineItems.VATAmount" },
                { LineItemColumnNames.Category, "LineItems.Category" }
            };

            // Fallback parser. It uses the Amount parser type, or NoDecimals when the flag is set,
            // and ignores the sample provider.
            this.defaultAmountParser = (text, noDecimals, docId, s) =>
                AmountUtils.Parse(text,
                    new NumberParsingSettings(noDecimals ? ParserType.NoDecimals : ParserType.Amount, docId, noDecimals));

            // Quantity is the only parser that calls the sample provider; GetCellTextAsAmount
            // supplies the same row's Total text as that sample. PriceUnit text first goes through
            // FormatPriceUnit, so a value such as "THOUSAND" is parsed as "1000". Discount and
            // VATRate use other AmountUtils.Parse overloads.
            this.amountParsers = new Dictionary<string, Func<string, bool, string, Func<string>, Amount>>()
            {{
                LineItemColumnNames.Quantity,
                (text, noDecimals, docId, sample)
                    => AmountUtils.Parse(text,
                        new NumberParsingSettings(noDecimals ? ParserType.NoDecimals : ParserType.Quantity, docId, noDecimals,
                            Sample: sample()))
            },
            {
                LineItemColumnNames.PriceUnit,
                (text, noDecimals, docId, sample)
                    => AmountUtils.Parse(this.FormatPriceUnit(docId, text),
                        new NumberParsingSettings(noDecimals ? ParserType.NoDecimals : ParserType.Amount, docId))
            },
            {
                LineItemColumnNames.Discount,
                (text, noDecimals, docId, sample)
                    => AmountUtils.Parse(text, docId)
            },
            {
                LineItemColumnNames.VATRate,
                (text, noDecimals, docId, sample)
                    => AmountUtils.Parse(text, noDecimals, docId)
            }};
        }

        private Func<string, bool, string, Func<string>, Amount> GetParser(string columnName)
        {
            if (this.amountParsers.ContainsKey(columnName))
            {
                return this.amountParsers[columnName];
            }
            return this.defaultAmountParser;
        }

        /// <summary>
        /// Runs before Validate. It clears the valid state and error text of every cell, so that
        /// FormatTableCell, which starts from the stored cell state, does not carry over results
        /// from an earlier pass.
        /// </summary>
        public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
        {
            ITable lineItems = field.Table;

            for (var row = 0; row < lineItems.RowCount; row++)
            {
                for (var col = 0; col < lineItems.ColumnCount; col++)
                {
                    lineItems.SetCellValidState(col, row, true);
                    lineItems.SetCellErrorDescription(col, row, "");
                }
            }
        }
        
        /// <summary>
        /// Formats one cell through FormatTableCell and writes its state back only when the result
        /// is invalid. A valid result leaves the stored cell state unchanged, and invalidRowFound
        /// is only ever set to true here, never reset. This method throws if the column has no
        /// settings, because FormatTableCell rejects null settings.
        /// </summary>
        private void FormatAndValidateCell(ValidationContext context, string columnName, int row, ref bool invalidRowFound)
        {
            var invoiceDoc = context.InvoiceDocument;
            var lineItemsTable = context.LineItemsTable;
            var fieldsSettings = context.FieldsSettings[columnName];
            var country = context.Country;
            var fieldState = this.FormatTableCell(
                invoiceDoc,
                lineItemsTable.GetCellTextContainer(columnName, row),
                fieldsSettings,
                lineItemsTable,
                row,
                columnName,
                country,
                invoiceDoc.Tolerance.NoDecimalPlaces);

            if (fieldState.Valid == false)
            {
                invalidRowFound = true;
                SetCellState(lineItemsTable, row, columnName, fieldState.Message, fieldState.Valid);
            }
        }

        /// <summary>
        /// The returned state starts from the cell's stored valid flag and error text, found by a
        /// case-insensitive column-name match. If no column matches, it starts as valid with no
        /// message. Default values are written into the table before the checks run. The checks
        /// then depend on whether the field is active, whether the text is empty, and the field
        /// type.
        /// </summary>
        internal FieldState FormatTableCell(
            InvoiceDocument invoiceDoc,
            ITextContainer textContainer,
            FieldSettings fieldSettings,
            ITable table,
            int rowNumber,
            string columnName,
            string country,
            bool hasDecimals)
        {
            if (textContainer == null)
            {
                throw new ArgumentNullException(nameof(textContainer), "text container cannot be null");
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table), "table cannot be null");
            }
            if (fieldSettings == null)
            {
                throw new ArgumentNullException(nameof(fieldSettings), "field settings cannot be null");
            }

            var fieldState = new FieldState(true, string.Empty);
            var columnIndex = 0;
            var cellName = string.Empty;

            for (columnIndex = 0; columnIndex < table.ColumnCount; columnIndex++)
            {
                if (columnName.ToUpper() == table.GetColumnName(columnIndex).ToUpper())
                {
                    fieldState.Valid = table.GetCellValidState(columnIndex, rowNumber);
                    fieldState.Message = table.GetCellErrorDescription(columnIndex, rowNumber);
                    break;
                }
            }

            // The verifier label, when set, replaces the column name in error messages.
            if (string.IsNullOrEmpty(fieldSettings.VerifierLabel) == false)
            {
                cellName = fieldSettings.VerifierLabel;
            }
            else
            {
                cellName = columnName;
            }

            // A configured DefaultValue always overwrites the cell. DefaultIfNothingExtr is
            // written only when the container's text is empty.
            if (string.IsNullOrEmpty(fieldSettings.DefaultValue) == false)
            {
                ChangeCellText(table, columnName, rowNumber, fieldSettings.DefaultValue);
            }

            if (string.IsNullOrEmpty(textContainer.Text) && string.IsNullOrEmpty(fieldSettings.DefaultIfNothingExtr) == false)
            {
                ChangeCellText(table, columnName, rowNumber, fieldSettings.DefaultIfNothingExtr);
            }

            // An inactive field is always valid, whatever its text.
            if (fieldSettings.Active == false)
            {
                fieldState.Valid = true;
                fieldState.Message = "";
            }
            else
            {
                if (string.IsNullOrEmpty(textContainer.Text))
                {
                    if (fieldSettings.RequiredInVerifier)
                    {
                        fieldState.Valid = false;
                        fieldState.Message = this.GetFieldErrorMessage(162, cellName, "%FLD");
                    }
                    else if (fieldSettings.RequiredInRTS && this.ctx.ProjectData.IsVerifier == false)
                    {
                        fieldState.Valid = false;
                        fieldState.Message = this.GetErrorMessage(165);
                    }

                    // When a country filter is set and the vendor country is not in it, a missing
                    // value is accepted even if the field is required.
                    if (string.IsNullOrEmpty(fieldSettings.CountryFilter) == false && false == StringUtils.IsValueInList(fieldSettings.CountryFilter, country))
                    {
                        fieldState.Valid = true;
                        fieldState.Message = "";
                    }
                }
                else
                {
                    // The field type is matched in upper case. DATE makes no change, and a type
                    // not listed keeps the state read from the table.
                    var fieldType = fieldSettings.FieldType.ToUpper();
                    switch (fieldType)
                    {
                        case "DATE":
                            break;

                        case "TEXT":
                            fieldState = this.FieldTextFormatting(textContainer, cellName, fieldSettings, country);

                            // A configured user exit gets the text-formatting result by reference
                            // and may override both the flag and the message.
                            if (ctx.UserExits.CellTextFormatting != null)
                            {
                                var valid = fieldState.Valid;
                                var message = fieldState.Message;

                                ctx.UserExits.CellTextFormatting(invoiceDoc.Workdoc, textContainer, fieldSettings, table, rowNumber,
                                    columnName, Settings.ClientData, ref valid, ref message);

                                fieldState.Valid = valid;
                                fieldState.Message = message;
                            }
                            break;

                        // The cell is always overwritten with the parsed amount's string form.
                        // Error 167 is set when that string is not numeric.
                        case "AMOUNT":
                            var text = textContainer.Text;
                            var amount = GetCellTextAsAmount(invoiceDoc.Workdoc, table, columnName, rowNumber, hasDecimals, text);
                            if (false == StringUtils.IsNumeric(amount.ToString()))
                            {
                                fieldState.Valid = false;
                                fieldState.Message = GetFieldErrorMessage(167, cellName, "%FLD");
                            }
                            ChangeCellText(table, columnName, rowNumber, amount.ToString());
                            break;
                    }
                }
                // ForceVerify marks the cell invalid outside the verifier, even if it is empty or
                // already valid. This forces a person to confirm it.
                if (fieldSettings.ForceVerify && false == this.ctx.ProjectData.IsVerifier)
                {
                    fieldState.Valid = false;
                    fieldState.Message = GetFieldErrorMessage(166, cellName, "%FLD");
                }
            }
            return fieldState;
        }

        /// <summary>
        /// Maps price-unit text to an integer string. Empty text gives "1". Listed words and
        /// numbers give "1000" or "100", matched in upper case. Any other text is parsed and its
        /// absolute value truncated toward zero: if "-250.7" parses to -250.7, the result is "250".
        /// Text that does not parse, or that parses to zero, gives "1".
        /// </summary>
        internal string FormatPriceUnit(string docId, string priceUnit)
        {
            if (string.IsNullOrEmpty(priceUnit))
            {
                return "1";
            }

            var priceUnitFormatted = priceUnit;
            var priceUnitUpper = priceUnit.ToUpper();
            switch (priceUnitUpper)
            {
                case "M":
                case "TH":
                case "MLF":
                case "MT":
                case "1.000":
                case "1,000":
                case "1'000":
                case "THOUSAND":
                case "THOU":
                case "TST":
                case "TPC":
                case "MILLE":
                case "1000,0":
                case "1000.0":
                case "MFT":
                case "POUR1000":
                case "MI":
                case "MIL":
                case "DUIZEND":
                case "1.000M":
                case "1,000M":
                    priceUnitFormatted = "1000";
                    break;

                case "C":
                case "CENT":
                case "HP":
                case "HUNDRED":
                    priceUnitFormatted = "100";
                    break;

                default:
                    // The pattern matches text ending in '.', ',' or '-' followed by exactly one
                    // digit, as in "1.5". In that case a "0" is appended, giving "1.50", before
                    // parsing.
                    if (testSingleLastChar.Match(priceUnit).Success)
                    {
                        priceUnit = priceUnit + "0";
                    }

                    var amount = AmountUtils.Parse(priceUnit, true, docId);

                    if (amount.HasValue == false)
                    {
                        priceUnitFormatted = "1";
                    }
                    else
                    {
                        var amountValue = amount.ValueOrZero;

                        if (amountValue == 0)
                            priceUnitFormatted = "1";
                        else if (amountValue < 0)
                            priceUnitFormatted =  Math.Floor(Math.Abs(amountValue)).ToString();
                        else
                            priceUnitFormatted =  Math.Floor(amountValue).ToString();
                    }
                    break;
            }
            
            return priceUnitFormatted;
        }

        /// <summary>
        /// The UOM checker may rewrite the unit text through its ref argument. A known unit is
        /// stored in the rewritten form. An unknown unit keeps its original text and gets error
        /// 855. The cell is written back even when the text is empty, and then goes through the
        /// general cell formatting.
        /// </summary>
        private void FormatAndValidateUOMCell(ValidationContext context, int i, ref bool invalidRowFound)
        {
            var lineItemsTable = context.LineItemsTable;
            var uomText = lineItemsTable.GetCellText(LineItemColumnNames.UOM, i) ?? string.Empty;
            if (string.IsNullOrEmpty(uomText) == false)
            {
                var uomCopy = uomText;
                if (false == ctx.UOMChecker.Exists(ref uomCopy))
                {
                    invalidRowFound = true;
                    SetCellState(lineItemsTable, i, LineItemColumnNames.UOM, GetErrorMessage(855), false);
                }
                else
                {
                    uomText = uomCopy;
                }
            }

            ChangeCellText(lineItemsTable, LineItemColumnNames.UOM, i, uomText);
            this.FormatAndValidateCell(context, LineItemColumnNames.UOM, i, ref invalidRowFound);
        }

        /// <summary>
        /// Used on the optional-line-items path. Empty cells are skipped. A non-empty cell is
        /// rewritten with its parsed amount before the numeric check. The error names the column by
        /// its FieldName setting, or by the column key when that is empty.
        /// </summary>
        private void FormatCellAsAmount(InvoiceDocument doc, ITable lineItemsTable, string columnName, FieldSettings fieldSettings, int row, ref bool invalidRowFound)
        {
            var quantityText = lineItemsTable.GetCellText(columnName, row);
            if (false == string.IsNullOrEmpty(quantityText))
            {
                var quantity = GetCellTextAsAmount(doc.Workdoc, lineItemsTable, columnName, row, doc.Tolerance.NoDecimalPlaces, quantityText);
                ChangeCellText(lineItemsTable, columnName, row, quantity.ToString());
                if (false == StringUtils.IsNumeric(quantity.ToString()))
                {
                    invalidRowFound = true;
                    var cellName = !string.IsNullOrEmpty(fieldSettings.FieldName) ? fieldSettings.FieldName : columnName;
                    var message = this.GetFieldErrorMessage(167, cellName, "%FLD");
                    SetCellState(lineItemsTable, row, columnName, message, false);
                }
            }
        }

        private double GetCellTextAsDouble(IWorkdoc workdoc, ITable lineItemsTable, string columnName, int row, Tolerance tolerance)
        {
            return GetCellTextAsAmount(workdoc, lineItemsTable, columnName, row, tolerance.NoDecimalPlaces).ValueOrZero;
        }

        /// <summary>
        /// An explicit text argument takes precedence over the cell's current text. The sample
        /// lambda reads the Total cell of the same row only if a parser calls it.
        /// </summary>
        private Amount GetCellTextAsAmount(IWorkdoc workdoc, ITable lineItemsTable, string columnName, int row, bool noDecimals, string text = null)
        {
            return this.GetParser(columnName)(
                text ?? lineItemsTable.GetCellText(columnName, row),
                noDecimals,
                workdoc.Id,
                () => lineItemsTable.GetCellText(LineItemColumnNames.Total, row));
        }

        /// <summary>
        /// Flow: if the LineItems settings are missing or inactive, the field is valid and nothing
        /// else runs. When line items are optional, only normalization runs. Otherwise each row is
        /// checked cell by cell and cross-checked. Afterwards the result is published, an empty
        /// table may get a blank row, and in the verifier the amount and ICMS checks run.
        /// </summary>
        public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
        {
            var lineItemsSettings = ctx.FieldSettingsLookup.GetFieldSettings("LineItems");
            if (lineItemsSettings == null || lineItemsSettings.Active == false)
            {
                field.Valid = true;
                return;
            }

            var invalidRowFound = false;

            var lineItemsTable = field.Table;
            var doc = new InvoiceDocument(ctx, workdoc);
            var tolerance = doc.Tolerance;
            doc.UpdateMiraFlag();
            var flags = doc.Flags;
            var fieldsSettings = this.GetFieldSettings();
            var validationContext = new ValidationContext(doc, lineItemsTable, fieldsSettings);

            if (this.LineItemsIsNotMandatory(flags))
            {
                for (var i = 0; i < lineItemsTable.RowCount; i++)
                {
                    this.FormatPriceUnitCell(workdoc, lineItemsTable, i);
                    foreach (var fieldSetting in fieldsSettings)
                    {
                        // Exact, case-sensitive comparison, unlike the upper-cased switch in
                        // FormatTableCell.
                        if (fieldSetting.Value.FieldType.Equals("AMOUNT"))
                        {
                            this.FormatCellAsAmount(doc, lineItemsTable, fieldSetting.Key, fieldSetting.Value, i, ref invalidRowFound);
                        }
                    }
                    // The category is derived from the description on both paths, so it is
                    // refreshed on every pass.
                    this.SetCategoryDueDescription(lineItemsTable, i);
                }
            }
            else
            {
                // The vendor country is needed only here, where it feeds the country-filter rule
                // in FormatTableCell.
                validationContext.Country = GetVendorCountry(doc);

                for (var i = 0; i < lineItemsTable.RowCount; i++)
                {
                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.Line, i, ref invalidRowFound);
                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.MaterialNo, i, ref invalidRowFound);
                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.Description, i, ref invalidRowFound);
                    this.FormatAndValidateUOMCell(validationContext, i, ref invalidRowFound);
                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.PO, i, ref invalidRowFound);
                    // The category must be set before the check below, because a row whose
                    // description matches a misc charge gets a category and so skips the
                    // arithmetic cross-check.
                    this.SetCategoryDueDescription(lineItemsTable, i);
                    // The price unit is normalized before ValidateRow, which converts it to an
                    // integer.
                    var priceUnitText = this.FormatPriceUnitCell(workdoc, lineItemsTable, i);

                    // The arithmetic check runs only when all four conditions hold. The row has no
                    // category. The PO is not a service PO, or a service PO passes both
                    // LineTotalOnlyForService being false and SkipForMultiLineLimits being true.
                    // The document is outside the verifier, or cross-validation is not
                    // deactivated.
                    if (string.IsNullOrEmpty(lineItemsTable.GetCellText(LineItemColumnNames.Category, i))
                            && (doc.GetFieldValue("POType") != "SERVICE"
                                || Settings.GetBooleanSetting("TAB", "LineTotalOnlyForService", true) != true)
                            && (doc.GetFieldValue("POType") != "SERVICE"
                                || Settings.GetBooleanSetting("TAB", "SkipForMultiLineLimits", true) == true)
                            && (false == ctx.ProjectData.IsVerifier 
                                || Settings.GetBooleanSetting("AMT", "DeactivateCrossValidation", false) == false))
                    {
                        if (this.ValidateRow(workdoc, lineItemsTable, i, tolerance, priceUnitText) == false)
                        {
                            invalidRowFound = true;
                            var errorMessage = this.GetErrorMessage(17);
                            var invalidColumnNames
                                = new List<string>
                                  {
                                      LineItemColumnNames.Quantity,
                                      LineItemColumnNames.Total,
                                      LineItemColumnNames.UnitPrice,
                                      LineItemColumnNames.PriceUnit
                                  };

                            // Every column involved in the row arithmetic is flagged with the same
                            // message, because the check cannot tell which one is wrong.
                            invalidColumnNames.ForEach(c => SetCellState(lineItemsTable, i, c, errorMessage));

                            lineItemsTable.SetRowValid(i, false);
                            lineItemsTable.SetRowErrorDescription(i, errorMessage);
                        }
                    }
                    else if (string.IsNullOrEmpty(lineItemsTable.GetCellText(LineItemColumnNames.Category, i))
                             && doc.GetFieldValue("POType") == "SERVICE" && doc.MultiLineLimits
                             && string.IsNullOrEmpty(lineItemsTable.GetCellText(LineItemColumnNames.Description, i))
                             && fieldsSettings[LineItemColumnNames.Description].Active)
                    {
                        invalidRowFound = true;
                        SetCellState(lineItemsTable, i, LineItemColumnNames.Description, GetErrorMessage(213), false);
                    }

                    // The VAT rate is rewritten in its parsed form before its cell is formatted.
                    // Text whose parsed string is empty is left as it is.
                    var vatRateAmount = GetCellTextAsAmount(workdoc, lineItemsTable, LineItemColumnNames.VATRate, i, tolerance.NoDecimalPlaces);
                    if (string.IsNullOrEmpty(vatRateAmount.ToString()) == false)
                    {
                        ChangeCellText(lineItemsTable, LineItemColumnNames.VATRate, i, vatRateAmount.ToString());
                    }

                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.Quantity, i, ref invalidRowFound);
                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.UnitPrice, i, ref invalidRowFound);
                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.PriceUnit, i, ref invalidRowFound);
                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.Total, i, ref invalidRowFound);
                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.VATRate, i, ref invalidRowFound);
                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.VATAmount, i, ref invalidRowFound);
                    this.FormatAndValidateCell(validationContext, LineItemColumnNames.Discount, i, ref invalidRowFound);
                }
            }
            
            // The result is published both through the ref parameter and on the document's
            // LineItems field.
            valid = invalidRowFound == false;
            doc.GetField("LineItems").Valid = invalidRowFound == false;

            // Outside the verifier, an empty table can get one blank row. This happens after
            // validity is decided, so the added row plays no part in this pass.
            if (lineItemsTable.RowCount == 0 && ctx.AddRowToEmptyTable && !ctx.ProjectData.IsVerifier)
            {
                lineItemsTable.AddRow();
            }

            // Per-cell error states are cleared only when every row passed. If any row failed, all
            // the states set during this pass remain visible.
            if (invalidRowFound == false)
            {
                for (var i = 0; i < lineItemsTable.RowCount; i++)
                {
                    for (var k = 0; k < lineItemsTable.ColumnCount; k++)
                    {
                        lineItemsTable.SetColumnValid(k, true);
                        lineItemsTable.SetCellValidState(k, i, true);
                        lineItemsTable.SetCellErrorDescription(k, i, "");
                    }

                    lineItemsTable.SetRowValid(i, true);
                    lineItemsTable.SetRowErrorDescription(i, "");
                }

                lineItemsTable.Valid = true;
                lineItemsTable.TableErrorDescription = "";
            }

            if (ctx.ProjectData.IsVerifier)
            {
                this.ValidateAmount(field, doc);
                this.Validate(doc, "ICMS", uiContext, false);
            }
        }

        private static void SetCellState(ITable lineItemsTable, int row, string column, string errorMessage, bool state = false)
        {
            lineItemsTable.SetCellValidState(column, row, state);
            lineItemsTable.SetCellErrorDescription(column, row, errorMessage);
        }

        /// <summary>
        /// Checks that total equals unitPrice × quantity ÷ priceUnit within TableRowTolerance. If
        /// it does not, a discount is tried, first as a percentage and then as a flat amount per
        /// unit. With unit price 10, quantity 3, price unit 1 and total 27, a discount of 10
        /// matches as a percentage (10 − 1 = 9, 9 × 3 = 27). A discount of 1 fails as a percentage
        /// (9.9 × 3 = 29.7) but matches as a flat amount (9 × 3 = 27).
        /// </summary>
        private bool ValidateRow(IWorkdoc workdoc, ITable lineItemsTable, int i, Tolerance tolerance, string priceUnitText)
        {
            var isValidRow = true;
            var total = GetCellTextAsDouble(workdoc, lineItemsTable, LineItemColumnNames.Total, i, tolerance);
            var unitPrice = GetCellTextAsDouble(workdoc, lineItemsTable, LineItemColumnNames.UnitPrice, i, tolerance);
            var quantity = GetCellTextAsDouble(workdoc, lineItemsTable, LineItemColumnNames.Quantity, i, tolerance);
            // The price unit text comes from FormatPriceUnit and is converted with 1 as the
            // fallback argument.
            var priceUnit = StringUtils.ToInt(priceUnitText, 1);

            if (Math.Abs(total - ((unitPrice*quantity)/priceUnit)) > tolerance.TableRowTolerance)
            {
                var discountAmount = GetCellTextAsAmount(
                    workdoc,
                    lineItemsTable,
                    LineItemColumnNames.Discount,
                    i,
                    tolerance.NoDecimalPlaces);
                if (discountAmount.HasValue)
                {
                    // The discount's sign is dropped, so "-10" and "10" are treated the same.
                    var discount = Math.Abs(discountAmount.Value);
                    var discountValue = unitPrice - ((unitPrice*discount)/100);
                    if (Math.Abs(total - ((discountValue*quantity)/priceUnit)) > tolerance.TableRowTolerance)
                    {
                        discountValue = unitPrice - discount;
                        if (Math.Abs(total - ((discountValue*quantity)/priceUnit)) > tolerance.TableRowTolerance)
                        {
                            isValidRow = false;
                        }
                    }
                }
                else
                {
                    // A mismatch with no parseable discount fails the row.
                    isValidRow = false;
                }
            }
            return isValidRow;
        }

        /// <summary>
        /// Overwrites the Category cell with the code of the misc charge matched by the
        /// description. If nothing matches, the cell is cleared.
        /// </summary>
        private void SetCategoryDueDescription(ITable lineItemsTable, int i)
        {
            var miscCharges = this.GetMiscChargesByDescription(lineItemsTable.GetCellText(LineItemColumnNames.Description, i));
            var category = miscCharges != null ? miscCharges.Code : "";
            lineItemsTable.SetCellText(LineItemColumnNames.Category, i, category);
        }

        /// <summary>
        /// Line items are optional when any listed document flag is set or the LineItems settings
        /// are inactive.
        /// </summary>
        private bool LineItemsIsNotMandatory(DocumentFlags flags)
        {
            return flags.MIRA || flags.FI || flags.Credit || flags.Service || flags.Invalid || flags.PONotReleased ||
                       flags.NoLineItems || flags.ThirdPartyFreight ||
                       ctx.FieldSettingsLookup.GetFieldSettings("LineItems").Active == false;
        }

        private string FormatPriceUnitCell(IWorkdoc workdoc, ITable lineItemsTable, int i)
        {
            var unitPriceText = lineItemsTable.GetCellText(LineItemColumnNames.PriceUnit, i);
            unitPriceText = this.FormatPriceUnit(workdoc.Id, unitPriceText);
            ChangeCellText(lineItemsTable, LineItemColumnNames.PriceUnit, i, unitPriceText);
            return unitPriceText;
        }
	    
        /// <summary>
        /// The result is keyed by column key, so callers index it by LineItemColumnNames values. A
        /// lookup may store null for a column, and FormatTableCell would then throw for that
        /// column.
        /// </summary>
        private IDictionary<string, FieldSettings> GetFieldSettings() 
        {
		    IDictionary<string, FieldSettings> lineItemFieldsSettings = new Dictionary<string, FieldSettings>();
		    foreach (var columName in this.columnNamesMapping) {
			    lineItemFieldsSettings.Add(columName.Key, this.ctx.FieldSettingsLookup.GetFieldSettings(columName.Value));
            }
		    return lineItemFieldsSettings;
	    }

	    private static Regex testSingleLastChar = new Regex(@"\b.*[\.,-]\d\b");

        /// <summary>
        /// Holds the per-call state shared by the cell-formatting helpers for one Validate run.
        /// Country is filled only on the mandatory path.
        /// </summary>
        private class ValidationContext
        {
            public ValidationContext(InvoiceDocument invoiceDocument, ITable lineItemsTable, IDictionary<string, FieldSettings> fieldsSettings)
            {
                this.InvoiceDocument = invoiceDocument;
                this.LineItemsTable = lineItemsTable;
                this.FieldsSettings = fieldsSettings;
            }

            public InvoiceDocument InvoiceDocument { get; }
            public ITable LineItemsTable { get; }
            public IDictionary<string, FieldSettings> FieldsSettings { get; }
            public string Country { get; set; }
        }
    }
}
