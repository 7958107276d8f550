/*
 * Reads a VAT table by row index, returning each row's taxable amount, tax amount and rate as
 * text.
 */
using System.Collections.Generic;

namespace ICAL.Invoices.Data
{
    public interface IVATTable
    {
        int RowCount { get; }
        string GetTaxableAmount(int rowIndex);
        string GetTaxAmount(int rowIndex);
        string GetTaxRate(int rowIndex);
        List<string> AmountFieldNames
        {
            get;
        }
    }
}
