using ICAL.ComponentAccess;
using Xunit;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// The post-extract rules of 007 on extraction.json, after the fields were evaluated; where a
    /// test sets a field first, it stands for what the evaluation got wrong.
    /// </summary>
    public class PostExtractTests
    {
        readonly Capture capture = new Capture();

        string Field(string name) => capture.Workdoc.GetField(name).Text;

        [Fact]
        public void TheRulesSettleVendorCurrencyAndAmounts()
        {
            capture.Extract();

            // Of the vendor search's candidates, the one whose zip, name, street and VAT number are
            // on the page.
            Assert.Equal("1001", capture.Rules.VendorAddress?.ID);
            Assert.Equal(new[] { "EUR", "119.00", "100.00", "19.00", "" }, new[] { Field("Currency"), Field("AmountTotal"), Field("AmountSubtotal"), Field("AmountTax"), Field("DocumentType") });
        }

        [Fact]
        public void TaxAndSubtotalAreFoundByTheTaxRateWhenTheEvaluationMixedThemUp()
        {
            capture.EvaluateFields();
            // The subtotal read as tax, the total as subtotal.
            capture.Workdoc.GetField("AmountTax").Text = "100.00";
            capture.Workdoc.GetField("AmountSubtotal").Text = "119.00";

            capture.Document_PostExtract(capture.Workdoc);

            // 19.00 is 19% of 119.00 gross; 119.00 - 19.00 leaves the subtotal 100.00.
            Assert.Equal(new[] { "19.00", "100.00" }, new[] { Field("AmountTax"), Field("AmountSubtotal") });
        }

        [Fact]
        public void ATaxClearedAsImplausibleIsDerivedFromTotalMinusSubtotal()
        {
            // 19% is no configured rate here, so no tax candidate is found by its rate.
            capture.Db.Exec("UPDATE BRWTAXCONFIG SET PrimaryRates = '7' WHERE ProfileID = 10");
            capture.EvaluateFields();
            // More than 75% of the total 119.00: the tax is cleared as implausible.
            capture.Workdoc.GetField("AmountTax").Text = "95.00";

            capture.Document_PostExtract(capture.Workdoc);

            // 119.00 - 100.00, the candidate on the VAT line.
            Assert.Equal("19.00", Field("AmountTax"));
        }

        [Fact]
        public void ANegativeTotalMakesACreditNote()
        {
            capture.EvaluateFields();
            capture.Workdoc.GetField("AmountTotal").Text = "-119.00";

            capture.Document_PostExtract(capture.Workdoc);

            Assert.Equal("CREDIT", Field("DocumentType"));
        }

        [Fact]
        public void AMissingInvoiceDateIsTakenFromTheInvoiceNumbersLine()
        {
            capture.EvaluateFields();
            capture.Workdoc.GetField("InvoiceDate").Text = "";

            capture.Document_PostExtract(capture.Workdoc);

            Assert.Equal("15.03.2024", Field("InvoiceDate"));
        }

        [Fact]
        public void TheVendorIsSearchedInTheTextAroundTheBillToName()
        {
            capture.Db.Exec("UPDATE BRWVND SET UseBillToBasedVendorExtraction = 1");
            capture.Extract();

            // The sender's header above the bill-to block and the footer, not the table.
            Assert.Contains("ACME Trading GmbH", capture.Vendors.SearchText);
            Assert.Contains("DE89370400440532013000", capture.Vendors.SearchText);
            Assert.DoesNotContain("Widgets", capture.Vendors.SearchText);
        }

        [Fact]
        public void TheCurrencyIsResolvedToItsISOCode()
        {
            capture.Db.Exec("INSERT INTO BRWCurrency (IndexID, ISOCode, Alias, AmountPrefix, Symbol, Country, ToleranceGroup) VALUES (3, 'USD', 'DOLLAR', 'US', '$', 'US', 1), (4, 'CAD', '', 'C', '$', 'CA', 1)");
            capture.EvaluateFields();
            capture.Workdoc.GetField("Currency").Text = "€";
            capture.Document_PostExtract(capture.Workdoc);
            Assert.Equal("EUR", Field("Currency"));

            // A dollar sign names two currencies: it decides nothing, the vendor's will.
            capture.Workdoc.GetField("Currency").Text = "$";
            capture.Workdoc.GetCandidateList("Currency").Clear();
            capture.Workdoc.GetField("Currency").Candidates.Clear();
            capture.Document_PostExtract(capture.Workdoc);
            Assert.Equal("", Field("Currency"));
            Assert.True(capture.Context.GetDocumentData(capture.Workdoc).DollarFound);
        }
    }
}
