using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Numbers;
using System;

namespace ICAL.Invoices.Event.Field.Generic
{

    /// <summary>
    /// Cleans up the extracted line-item table row by row, moving values into the right columns.
    /// Afterwards it deletes rows whose total is made of letters, and cuts Chinese tables back to
    /// their item rows.
    /// </summary>
    public class LineItemsGenericPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {

        public LineItemsGenericPostEvaluate(ProjectContext ctx) : base(ctx)
        {

        }

        public virtual void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            InvoiceDocument doc = new InvoiceDocument(base.ctx, workdoc);

            ITable table = candidateList.Table;
            if (table == null)
            {
                // Without a table there are no line items to clean, and the rules below would
                // dereference null.
                return;
            }

            //loop the table from bottom to top, we sometimes need to delete rows
            for (int row = table.RowCount - 1; row > -1; row--)
            {
                //each line separately
                CheckUnitPrice(table, row);
                // The order matters. Unit price and quantity are split first, so that later steps
                // such as ClearUnitPrice and DefaultPriceUnit see the values already moved.
                CheckQuantityOverlaps(table, row);
                ConvertPriceUnitToAlphaNumeric(table, row);
                // AnalyzeTotal may fill UnitPrice from the total. ClearUnitPrice runs after it, so
                // it only copies UOM into an empty UnitPrice that is still empty at that point.
                AnalyzeTotal(doc, table, row);

                ClearUnitPrice(table, row);
                CleanVATRate(table, row);
                CleanVATAmount(workdoc, table, row);
                // This runs last for the row, so that a PriceUnit taken from the unit price or
                // converted from C/M is kept. Only rows still without one default to 1.
                DefaultPriceUnit(table, row);
            }

            // This runs after the row loop, because the per-row fixes above may have moved the
            // amount out of Total. Only rows still holding letters are removed.
            ClearLinesWithAlphaTotal(table);

            if (doc.ChineseClass)
            {
                CleanUpChineseLineItems(table);
            }
        }

        /// <summary>
        /// Splits a space-separated unit price. For example, "19%" moves to VATRate, and "2 /
        /// 10,50" gives Quantity 2 and UnitPrice 10,50. For "10,50 / M" with three parts, the third
        /// part goes to PriceUnit or UOM.
        /// </summary>
        private void CheckUnitPrice(ITable table, int rowIndex)
        {
            string unitPrice = table.GetCellText(LineItemColumnNames.UnitPrice, rowIndex);
            if (unitPrice != null)
            {
                //split the unit price into parts, could contain more than one 
                string[] unitPriceParts = unitPrice.Split(' ');
                int numParts = unitPriceParts.Length;

                //get the extra information out and move it to the right column
                if (numParts == 1)
                {
                    // A single value ending in % is taken as a VAT rate, and the unit price is
                    // emptied.
                    if (unitPriceParts[0].EndsWith("%"))
                    {
                        //this is a VAT Rate, move it
                        table.SetCellText(LineItemColumnNames.VATRate, rowIndex, unitPriceParts[0]);
                        table.SetCellText(LineItemColumnNames.UnitPrice, rowIndex, "");
                    }
                }
                else if (numParts == 2 && unitPrice.Contains("/"))
                {
                    // Quantity is only filled when it is still empty and the first part is a plain
                    // number that is not an amount, so an existing quantity is never overwritten.
                    if (AmountUtils.IsAmount(unitPriceParts[1]) && !AmountUtils.IsAmount(unitPriceParts[0]) &&
                        StringUtils.IsNumeric(unitPriceParts[0], false) && //is number
                        String.IsNullOrEmpty(table.GetCellText(LineItemColumnNames.Quantity, rowIndex)))
                    {
                        //the first part is not an amount, so move it to quantity
                        table.SetCellText(LineItemColumnNames.Quantity, rowIndex, unitPriceParts[0]);
                        table.SetCellText(LineItemColumnNames.UnitPrice, rowIndex, unitPriceParts[1]);
                    }
                }
                else if (numParts == 3 && unitPrice.Contains("/"))
                {
                    //we also need to put this in the UOM, or PriceUnit
                    if (unitPriceParts[1] == "/" && AmountUtils.IsAmount(unitPriceParts[0]))
                    {
                        //this is priceUnit
                        string priceUnit = unitPriceParts[2].ToUpper();
                        // These price units are stored in PriceUnit, with KG dropped, for example
                        // "1000KG" becomes "1000". ConvertPriceUnitToAlphaNumeric later turns C
                        // and M into numbers.
                        if (priceUnit.Equals("M") || priceUnit.Equals("C") || priceUnit.Equals("1000KG") || priceUnit.Equals("1000"))
                        {
                            table.SetCellText(LineItemColumnNames.PriceUnit, rowIndex, unitPriceParts[2].Replace("KG", ""));
                        }
                        else
                        {
                            table.SetCellText(LineItemColumnNames.UOM, rowIndex, unitPriceParts[2]);
                        }
                        //the first part contains the unitprice
                        table.SetCellText(LineItemColumnNames.UnitPrice, rowIndex, unitPriceParts[0]);
                    }
                    else if (StringUtils.IsNumeric(unitPriceParts[2], false))
                    {
                        table.SetCellText(LineItemColumnNames.PriceUnit, rowIndex, unitPriceParts[2]);
                        //the middle part contains the unitprice
                        table.SetCellText(LineItemColumnNames.UnitPrice, rowIndex, unitPriceParts[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Splits combined quantity/UOM text, for example "25 KG", or flipped as "KG 25". If
        /// Quantity is still empty, the leading number of the material number or of the description
        /// is used as the quantity.
        /// </summary>
        private void CheckQuantityOverlaps(ITable table, int rowIndex)
        {
            string quantity = table.GetCellText(LineItemColumnNames.Quantity, rowIndex);
            if (quantity != null)
            {
                //check if there is more than one part in the quantity
                string[] quantityParts = quantity.Split(new char[] { ' ' });
                if (quantityParts.Length > 1 && StringUtils.IsNumeric(quantityParts[0], false))
                {
                    //set it as only quantity
                    if (table.GetCellText(LineItemColumnNames.Description, rowIndex) != null)
                    {
                        // The rest after the leading number is written into UOM here. The
                        // next statement then sets Quantity to the number alone.
                        table.SetCellText(LineItemColumnNames.UOM, rowIndex, quantity.Replace(quantityParts[0], "").Trim());
                    }
                    table.GetCellTextContainer(LineItemColumnNames.Quantity, rowIndex).Text = quantityParts[0];
                }
            }

            //Also loop the quantity on UOM
            quantity = table.GetCellText(LineItemColumnNames.Quantity, rowIndex);
            string UOM = table.GetCellText(LineItemColumnNames.UOM, rowIndex);
            if (quantity != null && UOM != null)
            {
                //remove / from the UOM
                UOM = UOM.Replace("/", "");
                table.SetCellText(LineItemColumnNames.UOM, rowIndex, UOM);

                //make sure the right information is in the right column
                string[] UOMParts = UOM.Split(' ');
                // Only two-part values are swapped. Longer text stays as it is, because its parts
                // cannot be assigned with certainty.
                if (UOMParts.Length == 2)
                {
                    if (StringUtils.IsNumeric(UOMParts[0], false) && !StringUtils.IsNumeric(UOMParts[1], false))
                    {
                        //set the quantity here
                        table.SetCellText(LineItemColumnNames.Quantity, rowIndex, UOMParts[0]);
                        table.SetCellText(LineItemColumnNames.UOM, rowIndex, UOMParts[1]);
                    }
                    else if (StringUtils.IsNumeric(UOMParts[1], false) && !StringUtils.IsNumeric(UOMParts[0], false))
                    {
                        //check the other way around, maybe quantity and uom are flipped. try swap them. i.e. KG 25
                        //set the quantity here
                        table.SetCellText(LineItemColumnNames.Quantity, rowIndex, UOMParts[1]);
                        table.SetCellText(LineItemColumnNames.UOM, rowIndex, UOMParts[0]);
                    }
                }
            }

            //Also check the quantity itself
            quantity = table.GetCellText(LineItemColumnNames.Quantity, rowIndex);
            UOM = table.GetCellText(LineItemColumnNames.UOM, rowIndex);
            if (quantity != null && UOM != null)
            {
                //remove / from the quantity
                quantity = quantity.Replace("/", "");
                table.SetCellText(LineItemColumnNames.Quantity, rowIndex, quantity);

                //make sure the right information is in the right column
                string[] UOMParts = quantity.Split(' ');
                if (UOMParts.Length == 2)
                {
                    if (StringUtils.IsNumeric(UOMParts[0], false) && !StringUtils.IsNumeric(UOMParts[1], false))
                    {
                        //set the quantity here
                        table.SetCellText(LineItemColumnNames.Quantity, rowIndex, UOMParts[0]);
                        table.SetCellText(LineItemColumnNames.UOM, rowIndex, UOMParts[1]);
                    }
                    else if (StringUtils.IsNumeric(UOMParts[1], false) && !StringUtils.IsNumeric(UOMParts[0], false))
                    {
                        //check the other way around, maybe quantity and uom are flipped. try swap them. i.e. KG 25
                        //set the quantity here
                        table.SetCellText(LineItemColumnNames.Quantity, rowIndex, UOMParts[1]);
                        table.SetCellText(LineItemColumnNames.UOM, rowIndex, UOMParts[0]);
                    }
                }
            }

            //if the quantity is still empty, fix by using the material number
            quantity = table.GetCellText(LineItemColumnNames.Quantity, rowIndex);
            string materialNumber = table.GetCellText(LineItemColumnNames.MaterialNo, rowIndex);

            // Material number and description are only read from, never changed, so the original
            // text stays intact.
            if (quantity == null && materialNumber != null)
            {
                //check if the material number starts with a number
                string[] materialNumberParts = materialNumber.Split(new char[] { ' ' });
                if (materialNumberParts.Length > 1 && StringUtils.IsNumeric(materialNumberParts[0], false) && !StringUtils.IsNumeric(materialNumberParts[1], false))
                {
                    //set as only quantity
                    table.SetCellText(LineItemColumnNames.Quantity, rowIndex, materialNumberParts[0]);
                }
            }

            //if the quantity is still empty, fix by using the description
            quantity = table.GetCellText(LineItemColumnNames.Quantity, rowIndex);
            string description = table.GetCellText(LineItemColumnNames.Description, rowIndex);

            if (quantity == null && description != null)
            {
                //check if the description starts with a number
                string[] descriptionParts = description.Split(new char[] { ' ' });
                if (descriptionParts.Length > 1 && StringUtils.IsNumeric(descriptionParts[0], false) && !StringUtils.IsNumeric(descriptionParts[1], false))
                {
                    //set as only quantity
                    table.SetCellText(LineItemColumnNames.Quantity, rowIndex, descriptionParts[0]);
                }
            }
        }

        /// <summary>
        /// Normalises the price unit. For example, "C" becomes 100 and "M" becomes 1000, and
        /// "1000KG" becomes "1000".
        /// </summary>
        private void ConvertPriceUnitToAlphaNumeric(ITable table, int rowIndex)
        {
            string priceUnit = table.GetCellText(LineItemColumnNames.PriceUnit, rowIndex);
            if (priceUnit != null)
            {
                priceUnit = priceUnit.Replace("KG", "");
                table.SetCellText(LineItemColumnNames.PriceUnit, rowIndex, priceUnit);
                string priceUnitUpper = priceUnit.ToUpper();
                if (priceUnitUpper == "C")
                { //Centum
                    table.SetCellText(LineItemColumnNames.PriceUnit, rowIndex, "100");
                }
                else if (priceUnitUpper == "M")
                { //Mille
                    table.SetCellText(LineItemColumnNames.PriceUnit, rowIndex, "1000");
                }
            }
        }

        /// <summary>
        /// Splits a combined total. For example, "7,34 51,54" gives UnitPrice 7,34 and Total 51,54
        /// when UnitPrice is empty. For longer text, the part before a %, a Chinese "17" or a
        /// pictogram is kept as the total, and its first two digits go to VATRate.
        /// </summary>
        private void AnalyzeTotal(InvoiceDocument doc, ITable table, int rowIndex)
        {
            string totalPriceAmount = table.GetCellText(LineItemColumnNames.Total, rowIndex);
            if (totalPriceAmount != null)
            {
                //split it up into two parts if needed
                string[] totalPriceAmountSplit = totalPriceAmount.Split(' ');
                int numParts = totalPriceAmountSplit.Length;
                if (numParts == 2)
                {
                    //check if the first one is the unit price, i.e. in this case 7,345 KG 51,54 EUR
                    if (AmountUtils.IsAmount(totalPriceAmountSplit[0]) && AmountUtils.IsAmount(totalPriceAmountSplit[1]))
                    {
                        //we need to move it to the right column
                        //we only do this if the other unitprice is not set already
                        if (table.GetCellText(LineItemColumnNames.UnitPrice, rowIndex) == null)
                        {
                            table.SetCellText(LineItemColumnNames.UnitPrice, rowIndex, totalPriceAmountSplit[0]);
                            table.SetCellText(LineItemColumnNames.Total, rowIndex, totalPriceAmountSplit[1]);
                        }
                        else
                        {
                            // UnitPrice is already set, so the second amount is kept as the total
                            // and the first amount is dropped.
                            table.SetCellText(LineItemColumnNames.Total, rowIndex, totalPriceAmountSplit[1]);
                        }
                    }
                    else if (AmountUtils.IsAmount(totalPriceAmountSplit[0]) && !AmountUtils.IsAmount(totalPriceAmountSplit[1]) && StringUtils.IsNumeric(totalPriceAmountSplit[1], false))
                    {
                        //if the second part is a number and the first a amount, the data is good
                        table.SetCellText(LineItemColumnNames.Total, rowIndex, totalPriceAmountSplit[0]);
                    }
                }
                else if (numParts > 1)
                {

                    //search for a vat point
                    for (int index = 1; index < numParts; index++)
                    {
                        //first sign of % or 17 for chinese documents
                        if (totalPriceAmountSplit[index].Contains("%") || (totalPriceAmountSplit[index].StartsWith("17") && doc.ChineseClass) || StringUtils.IsPictogram(totalPriceAmountSplit[index]))
                        {
                            //remove that part and all other parts from that one and set the rest as the total
                            if (index == 1)
                            {
                                table.SetCellText(LineItemColumnNames.Total, rowIndex, totalPriceAmountSplit[0]);
                            }
                            else if (index == 2)
                            {
                                table.SetCellText(LineItemColumnNames.Total, rowIndex, totalPriceAmountSplit[0] + " " + totalPriceAmountSplit[1]);
                            }

                            //also put this as VAT Point
                            if (totalPriceAmountSplit[index].Length > 1 && StringUtils.IsNumeric(totalPriceAmountSplit[index].Substring(0, 2), false)) // only if the first 2 letters are a number
                            {
                                //set the VAT Rate
                                table.SetCellText(LineItemColumnNames.VATRate, rowIndex, totalPriceAmountSplit[index].Substring(0, 2));
                            }
                        }
                    }

                    //also make sure the total is not really netamount + Vatamount
                    if (totalPriceAmountSplit[0].Length > 3 && totalPriceAmountSplit[0].LastIndexOf('.') == totalPriceAmountSplit[0].Length - 3)
                    {
                        //this is a potential netamount with vataamount
                        //last characters after the last point are numbers
                        if (StringUtils.IsNumeric(totalPriceAmountSplit[0].Substring(totalPriceAmountSplit[0].Length - 2), false))
                        {
                            table.SetCellText(LineItemColumnNames.Total, rowIndex, totalPriceAmountSplit[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies UOM into an empty unit price. It then moves a second part that ends in % or lies
        /// strictly between 0 and 100 into an empty Discount, for example "12,00 5%".
        /// </summary>
        private void ClearUnitPrice(ITable table, int rowIndex)
        {
            string unitPrice = table.GetCellText(LineItemColumnNames.UnitPrice, rowIndex);
            string UOM = table.GetCellText(LineItemColumnNames.UOM, rowIndex);
            if (unitPrice == null && UOM != null)
            {
                //move uom to unit price
                table.GetCellTextContainer(LineItemColumnNames.UnitPrice, rowIndex).Text = UOM;
            }


            //Also search for discount or discount % in unitprice
            unitPrice = table.GetCellText(LineItemColumnNames.UnitPrice, rowIndex);
            string discount = table.GetCellText(LineItemColumnNames.Discount, rowIndex);
            if (unitPrice != null && discount == null)
            {
                //check if we have UnitPrice and discount split
                string[] unitPriceParts = unitPrice.Split(' ');
                if (unitPriceParts.Length == 2)
                {
                    double unitpricePartNum = StringUtils.ToDouble(unitPriceParts[1], false);
                    if (unitPriceParts[1].EndsWith("%") || (unitpricePartNum > 0 && unitpricePartNum < 100))
                    {
                        //this is a discount, it has a percentage, move it
                        table.SetCellText(LineItemColumnNames.Discount, rowIndex, unitPriceParts[1]);
                        table.SetCellText(LineItemColumnNames.UnitPrice, rowIndex, unitPriceParts[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the first part of the VAT rate, for example "19% 3,80" becomes "19%". If the
        /// first part has no %, the value is left unchanged.
        /// </summary>
        private void CleanVATRate(ITable table, int rowIndex)
        {
            string vatRate = table.GetCellText(LineItemColumnNames.VATRate, rowIndex);
            if (vatRate != null)
            {
                //split it at the ' '
                string[] vatRateParts = vatRate.Split(' ');
                //the first part should always be a number and contain the %
                if (vatRateParts[0].Contains("%"))
                {
                    table.SetCellText(LineItemColumnNames.VATRate, rowIndex, vatRateParts[0]);
                }
            }
        }

        /// <summary>
        /// When two amounts share the cell, the smaller one is kept as the VAT amount. For example,
        /// "19,00 119,00" keeps 19,00. Values that do not parse count as zero.
        /// </summary>
        private void CleanVATAmount(IWorkdoc workdoc, ITable table, int rowIndex)
        {
            string vatAmount = table.GetCellText(LineItemColumnNames.VATAmount, rowIndex);
            if (vatAmount != null)
            {
                //split it at the ' '
                string[] vatAmountParts = vatAmount.Split(' ');
                if (vatAmountParts.Length == 2)
                {
                    //set the lesser of the two amounts
                    Amount amount1 = AmountUtils.Parse(vatAmountParts[0], workdoc.Id);
                    Amount amount2 = AmountUtils.Parse(vatAmountParts[1], workdoc.Id);
                    if (amount1.ValueOrZero < amount2.ValueOrZero)
                    {
                        table.SetCellText(LineItemColumnNames.VATAmount, rowIndex, vatAmountParts[0]);
                    }
                    else
                    {
                        table.SetCellText(LineItemColumnNames.VATAmount, rowIndex, vatAmountParts[1]);
                    }
                }
            }
        }

        private void DefaultPriceUnit(ITable table, int rowIndex)
        {
            //set the priceUnit of the line to 1
            string priceUnit = table.GetCellText(LineItemColumnNames.PriceUnit, rowIndex);
            if (priceUnit == null)
            {
                table.SetCellText(LineItemColumnNames.PriceUnit, rowIndex, "1");
            }
        }

        /// <summary>
        /// Walks the rows bottom-up, so deleting a row does not shift the rows that are still to be
        /// checked.
        /// </summary>
        private void ClearLinesWithAlphaTotal(ITable table)
        {
            //clear all lines that have a total price with letters in it now
            for (int row = table.RowCount-1; row > -1; row--)
            {
                var priceLetterRegex = StringUtils.FormatTextToAZ09(table.GetCellText(LineItemColumnNames.Total, row));
                if (StringUtils.IsAlpha(priceLetterRegex))
                {
                    //delete that row
                    table.DeleteRow(row);
                    continue;
                }
            }   
        }

        /// <summary>
        /// Finds the first row with no description and no amount as its total, and deletes it
        /// together with every row below it. Because idx must be greater than 0, a match in row 0
        /// deletes nothing. After that, a trailing summary line is removed.
        /// </summary>
        private void CleanUpChineseLineItems(ITable table)
        {
            if (table.RowCount > 1)
            {
                int idx = 0;
                for (int r = 0; r < table.RowCount; r++)
                {
                    //check if there is an invoice total or not, if there is no invoice total and a blank description, it is the chinese class, so remove these rows
                    string invoiceTotal = table.GetCellText(LineItemColumnNames.Total, r);
                    if (table.GetCellText(LineItemColumnNames.Description, r) == null && !AmountUtils.IsAmount(invoiceTotal))
                    {
                        idx = r;
                        break;
                    }
                }
                
                if (idx > 0)
                {
                    for (int dr = table.RowCount-1; dr >= idx; dr--)
                    {
                        table.DeleteRow(dr);
                    }
                }

                //sometimes there will be another line that concludes the chinese table, so remove that one too
                if (table.RowCount > 1)
                {
                    string description = table.GetCellText(LineItemColumnNames.Description, table.RowCount - 1);
                    // The description text is matched exactly as written in this code.
                    if (description != null && (description.Contains("KKKKVVVVFFFFBBBB") || description.Contains("合"))) // KKKKVVVVFFFFBBBB is a chinese total line
                    {
                        table.DeleteRow(table.RowCount -1);
                    }
                }
            }
        }
    }
}
