/*
 * Exposes a workdoc's VAT data as a table of five rows. The factory wraps each workdoc in a
 * VATFields. Each getter reads a row by appending the row index to a fixed field-name prefix and
 * returns an empty string when that field is absent.
 */
using System.Collections.Generic;
using ICAL.ComponentAccess;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.KTA.Data
{
    public class VATFieldsFactory : IVATTableFactory
    {
        public IVATTable GetVATTable(IWorkdoc doc)
        {
            return new VATFields(doc);
        }
    }

    public class VATFields : IVATTable
    {
        private IWorkdoc doc;
        public VATFields(IWorkdoc doc)
        {
            this.doc = doc;
        }

        private static readonly string[] amountFieldNames = new string[] { 
            "NetAmount0", 
            "AmountSubtotal", 
            "NetAmount1", 
            "NetAmount2",
            "NetAmount3",
            "NetAmount4",
            "AmountTax",
            "TaxAmount2",
            "TaxAmount3",
            "TaxAmount4" };
        #region IVATTable Members

        public List<string> AmountFieldNames
        {
            get 
            {
                // A new list is copied from the static array on each read, so callers can change
                // the result without altering the shared names.
                return new List<string>(amountFieldNames);
            }
        }

        public int RowCount
        {
            // Fixed at five, so callers iterate row indexes 0 to 4.
            get { return 5; }
        }

        public string GetTaxableAmount(int rowIndex)
        {
            // Row 2 reads the field NetAmount2; a missing field yields an empty string instead of
            // a failed lookup.
            if (!doc.FieldExists("NetAmount" + rowIndex)) { return string.Empty; }
            return doc.GetField("NetAmount" + rowIndex).Text;
        }

        public string GetTaxAmount(int rowIndex)
        {
            if (!doc.FieldExists("TaxAmount" + rowIndex)) { return string.Empty; }
            return doc.GetField("TaxAmount" + rowIndex).Text;
        }

        public string GetTaxRate(int rowIndex)
        {
            if (!doc.FieldExists("TaxRate" + rowIndex)) { return string.Empty; }
            return doc.GetField("TaxRate" + rowIndex).Text;
        }

        #endregion
    }
}
