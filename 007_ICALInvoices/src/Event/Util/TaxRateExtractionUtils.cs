using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Numbers;
using ICAL.Invoices.Component;
using ICAL.Invoices.Util.FieldAccess;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ICAL.Invoices.Event.Util
{
    /// <summary>
    /// Locates tax rates in line-item tables and near tax amounts on the document, using the TAX
    /// PrimaryRates and SecondaryRates settings.
    /// </summary>
    public class TaxRateExtractionUtils : InvoicesBase
    {
        private const string KeyPrimaryTaxRates = "PrimaryRates";
        private const string KeySecondaryTaxRates = "SecondaryRates";

        public TaxRateExtractionUtils(ProjectContext ctx) : base(ctx)
        {
        }

        /// <summary>
        /// Goes through lines in the table and looks for tax rate based on whether the rate has been identified as 0 by Derive Line Items (empty line and zero was identified in tax amount) or if it isnt 0
        /// </summary>
        public int FindTaxRateInTable(InvoiceDocument doc, ITable lineItems, string taxAmount)
        {
            // Any exception ends the search with -1, the same as when no row is found.
            try
            {
                for (int i = 0; i < lineItems.RowCount; i++)
                {
                    string taxRate = lineItems.GetCellText(LineItemColumnNames.VATRate, i);
                    if (!string.IsNullOrEmpty(taxRate))
                    {
                        Amount amount = AmountUtils.Parse(taxRate, true, doc.Workdoc.Id);

                        if (amount.HasValue)
                        {
                            double taxValue = amount.Value;

                            // A zero rate row is accepted only when the tax amount is zero too.
                            if (taxValue > 0.0 || (taxValue == 0.0 && StringUtils.ToDouble(taxAmount) == 0.0))
                            {
                                return i;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return -1;
        }

        private bool ContainsRate(string key, ref double taxRate)
        {
            foreach (string rateString in StringUtils.Split(Settings.GetStringSetting("TAX", key, ""), ','))
            {
                // A configured rate matches within 0.1, so 19 matches 19.05 as well; the
                // configured rate is then the one searched for.
                double configuredRate = StringUtils.ToDouble(rateString);
                if (Math.Abs(configuredRate - taxRate) <= 0.1)
                {
                    taxRate = configuredRate;
                    return true;
                }
            }
            return false;
        }
        public int FindTaxRateOnDocument(InvoiceDocument doc, IFieldAccessor taxField, double taxRate)
        {
            // A zero rate, or one not configured in either list, is never searched for.
            if (taxRate == 0.0 || (!ContainsRate(KeyPrimaryTaxRates, ref taxRate) && !ContainsRate(KeySecondaryTaxRates, ref taxRate)))
            {
                return -1;
            }
            
            string delimString = "~";
            StringBuilder sb = new StringBuilder();

            // Written with up to two decimal places, so 7.5 stays "7.5"; for 8 the variants "8",
            // "8.0", "8.00", "8,0" and "8,00" are searched, for 7.5 "7.5", "7.50", "7,5" and
            // "7,50", each delimited by "~".
            string taxRateText = taxRate.ToString("0.##", CultureInfo.InvariantCulture);
            string oneDecimalText = taxRate.ToString("0.0#", CultureInfo.InvariantCulture);
            string twoDecimalsText = taxRate.ToString("0.00", CultureInfo.InvariantCulture);
            sb.Append(taxRateText);
            sb.Append(delimString);
            sb.Append(oneDecimalText);
            sb.Append(delimString);
            sb.Append(twoDecimalsText);
            sb.Append(delimString);
            sb.Append(oneDecimalText.Replace('.', ','));
            sb.Append(delimString);
            sb.Append(twoDecimalsText.Replace('.', ','));
            sb.Append(delimString);

            List<WordMatch> matches = doc.FindMatchingWords(sb.ToString(), 2, 0.13, true, "%", delimString);
            int matchWordId = -1;
            int prevTaxFieldDistance = int.MaxValue;
            for (int index = 0; index < matches.Count; index++)
            {
                IWord word = doc.Workdoc.GetWord(matches[index].WordId);
                if (word.PageIndex == taxField.PageIndex)
                {
                    int currTaxFieldDistance = Math.Abs(word.Top - taxField.Top);

                    // The first match on the tax field's page within 200 converted units
                    // vertically is taken; the loop stops there rather than looking for a nearer
                    // one.
                    if (currTaxFieldDistance <= doc.ConvertYDistance(word.PageIndex,200) && currTaxFieldDistance < prevTaxFieldDistance) 
                    {
                        matchWordId = matches[index].WordId;
                        prevTaxFieldDistance = currTaxFieldDistance;
                        break;
                    }
                }
            }

            return matchWordId;
        }

        private int FindTaxRateInLine(IWorkdoc doc, ITextBlock textLine, List<string> taxRates)
        {
            //for each word on line, search if word is tax rate - then return wordid
            for (int i = 0; i < textLine.WordCount; i++)
            {
                Amount taxRateAmount = AmountUtils.Parse(textLine.GetWord(i).Text, true, doc.Id);
                if (taxRateAmount.HasValue)
                {
                    double taxRate = taxRateAmount.Value;
                    //check if it is one of the entered tax rates
                    foreach (string rate in taxRates)
                    {
                        if (AmountUtils.AreEqual(taxRate, StringUtils.ToDouble(rate)))
                        {
                            return textLine.GetWordID(i);
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Method for looking for value field for rate
        /// widenSearch is used for derive line items
        /// </summary>
        public int FindTaxRateInTaxLine(IWorkdoc doc, ICandidate taxCandidate, bool widenSearch)
        {
            if (taxCandidate.WordCount == 0)
            {
                return -1;
            }

            List<string> primaryTaxRates = StringUtils.Split(Settings.GetStringSetting("TAX", KeyPrimaryTaxRates), ',');


            IWord firstMatchWord = doc.GetWord(taxCandidate.GetWordID(0));

            int matchWordId = FindTaxRateInLine(doc, doc.GetTextLine(firstMatchWord.LineIndex), primaryTaxRates);

            if (matchWordId == -1)
            {//not found on same line, check secondary rates, then check surrounding lines by expanding the search
                List<string> secondaryTaxRates = StringUtils.Split(Settings.GetStringSetting("TAX", KeySecondaryTaxRates), ',');
                matchWordId = FindTaxRateInLine(doc, doc.GetTextLine(firstMatchWord.LineIndex), secondaryTaxRates);

                // Widening needs the candidate to be below line 3; it checks up to 4 lines above
                // and only 2 lines below, with primary rates only.
                if (matchWordId == -1 && widenSearch && (firstMatchWord.LineIndex > 3))
                {
                    //FindTaxRateInLine() Also used in Derive Line Items, for the shape where a rate is on a separate line than the sum
                    //assuming the Sum is on bottom since taxrate comes after, search up a few text lines. 
                    //including down search halfway since Sum could be in beyond the VAT Rate, and not always in bottom of shape. 
                    for (int lineDistance = 0; lineDistance < 4 && matchWordId == -1;)
                    {
                        lineDistance++;

                        if (firstMatchWord.LineIndex - lineDistance >= 0)
                        {
                            matchWordId = FindTaxRateInLine(doc, doc.GetTextLine(firstMatchWord.LineIndex - lineDistance), primaryTaxRates);
                        }
                        if (matchWordId == -1 && firstMatchWord.LineIndex + lineDistance < doc.TextLineCount)
                        {
                            //primary rate not found
                            if (lineDistance < 3)
                            {
                                matchWordId = FindTaxRateInLine(doc, doc.GetTextLine(firstMatchWord.LineIndex + lineDistance), primaryTaxRates);
                            }
                            else
                            {
                                matchWordId = -1;
                            }
                        }
                    }
                }
            }

            return matchWordId;
        }
    }
}
