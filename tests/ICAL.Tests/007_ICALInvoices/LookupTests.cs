/*
 * Exercises each lookup and checker that ProjectContext exposes, against rows inserted into a
 * fresh configuration database. The tests show that the lookups normalise what they return: codes
 * and names are trimmed and upper-cased, yes/no columns become booleans and comma lists become
 * arrays, while a missing row gives null. A lookup whose table settings are gone throws
 * RepositoryLookupException with the EN008 text. The invoice number history tests show numbers
 * stored without spaces and the history cut to NUM.MaxRecords per vendor and type, with or without
 * a document type alias.
 */
using System.Linq;
using ICAL.Invoices;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using Xunit;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// The database lookups of ProjectContext, each on master data rows of the schema, for client
    /// 1 (profile 10).
    /// </summary>
    public class LookupTests
    {
        /// <summary>
        /// A fresh database per test; each test creates its context only after its own inserts.
        /// </summary>
        readonly ConfigDb db = new ConfigDb();

        [Fact]
        public void CompanyPlantAndCountryAreReadFromTheirTables()
        {
            db.Exec("INSERT INTO BRWCompany (CompanyCode, Country, Currency, VATRegNos) VALUES ('1000', 'DE', 'EUR', 'DE123456789')");
            db.Exec("INSERT INTO BRWPlant (Plant, Country, State, TaxJurCode) VALUES ('P100', ' us ', 'nj', 'NJ0001')");
            db.Exec("INSERT INTO BRWCountry (Country, Name, Currency, EUMember) VALUES ('DE', 'Germany', 'eur', 'x'), ('US', 'United States', 'USD', NULL)");
            // The context is created after the inserts, so its lookups see these rows.
            var ctx = db.Context(1);

            CompanyData company = ctx.CompanyDataLookup.GetCompanyData("1000");
            Assert.Equal(new[] { "DE", "EUR", "DE123456789" }, new[] { company.Country, company.Curr, company.VATRegNumbers });
            // An unknown company code gives null, not an exception.
            Assert.Null(ctx.CompanyDataLookup.GetCompanyData("9999"));
            string code = "1000", unknown = "2000";
            // Exists takes the code by ref, so a checker can rewrite it to its stored form; 1000
            // stays as it is.
            Assert.True(ctx.CompanyCodeChecker.Exists(ref code));
            Assert.False(ctx.CompanyCodeChecker.Exists(ref unknown));

            PlantData plant = ctx.PlantDataLookup.GetPlantData("P100");
            // The plant's padded, lower-case country and its lower-case state come back trimmed
            // and upper-cased.
            Assert.Equal(new[] { "P100", "US", "NJ", "NJ0001" }, new[] { plant.Plant, plant.Country, plant.State, plant.TaxJurCode });

            CountryData germany = ctx.CountryDataLookup.GetCountryData("DE");
            // EUMember is true for 'x' and false for NULL, and currency and name are upper-cased.
            Assert.Equal(new object[] { true, "EUR", "GERMANY" }, new object[] { germany.EUMember, germany.Currency, germany.Name });
            Assert.False(ctx.CountryDataLookup.GetCountryData("US").EUMember);
        }

        [Fact]
        public void ALookupWithoutItsTableSettingsReportsTheMissingSettings()
        {
            // Replacing BRWCTR with a row holding only ValidateFromDB removes the settings the
            // country lookup needs.
            db.Exec("DELETE FROM BRWCTR");
            db.Exec("INSERT INTO BRWCTR (ValidateFromDB) VALUES (1)");
            var ctx = db.Context(1);

            var e = Assert.Throws<RepositoryLookupException>(() => ctx.CountryDataLookup.GetCountryData("DE"));
            // The message is the error text followed by its code in brackets.
            Assert.Equal("Settings are missing (EN008)", e.Message);
        }

        [Fact]
        public void CurrenciesAndIsoCodesComeFromTheSettingsAndTheCheckerFromTheTable()
        {
            var ctx = db.Context(1);

            // JPY carries tolerance group 2, the group the invoice document tests rely on.
            Currency yen = ctx.CurrencyLookup.GetCurrencies().Single(c => c.ISOCode == "JPY");
            Assert.Equal(new object[] { 2, "JP", "YEN" }, new object[] { yen.ToleranceGroup, yen.Country, yen.Alias[0] });
            string currency = "eur";
            // A lower-case eur is found and written back through the ref as EUR.
            Assert.True(ctx.CurrencyChecker.Exists(ref currency));
            Assert.Equal("EUR", currency);
            string none = "XXX";
            // XXX matches no currency, so the checker answers false.
            Assert.False(ctx.CurrencyChecker.Exists(ref none));

            // GetISOCode trims the unit text and maps an alias to its ISO code; box maps to
            // itself, upper-cased.
            Assert.Equal("EA", ctx.ISOCodeLookup.GetISOCode(" pieces ", "UOM"));
            Assert.Equal("BOX", ctx.ISOCodeLookup.GetISOCode("box", "UOM"));
            // UOM validation is case sensitive but accepts a case-only variant, corrected.
            string uom = "kg";
            Assert.True(ctx.UOMChecker.Exists(ref uom));
            Assert.Equal("KG", uom);
        }

        [Fact]
        public void TaxInfoAndTaxJurisdictionCodes()
        {
            // Two DE rows with lower-case and null parts, and one FR row; IT has no rows at all.
            db.Exec("INSERT INTO BRWTaxDetermination (Country, VendorID, ShipTo, Service, Percentage, TaxCode) VALUES ('DE', NULL, 'de', 'X', 19, 'v1'), ('DE', NULL, NULL, NULL, 7, 'V2'), ('FR', NULL, NULL, NULL, 20, 'F1')");
            db.Exec("INSERT INTO BRWTXJCodes (ProfileID, IndexID, TaxCode, Country, IfTax, IfNoTax, VendorState, ShipToState, PayTaxAsBilled) VALUES (10, 1, 'I1', 'US', 'TX1', 'TX0', 'NJ,NY', 'CA', 1)");
            var ctx = db.Context(1);

            // The DE rows come back in insertion order with their tax codes upper-cased.
            var taxes = ctx.TaxInfoLookup.GetTaxTable("DE", null, ctx.Settings.ClientData);
            Assert.Equal(new[] { "V1", "V2" }, taxes.Select(t => t.TaxCode));
            // Service 'X' reads as true and ShipTo 'de' as DE.
            Assert.Equal(new object[] { 19f, true, "DE" }, new object[] { taxes[0].Percentage, taxes[0].Service, taxes[0].ShipTo });
            // A country without rows gives null rather than an empty list.
            Assert.Null(ctx.TaxInfoLookup.GetTaxTable("IT", null, ctx.Settings.ClientData));

            TaxJurisdictionCode code = ctx.TaxJurisdictionCodeLookup.GetTaxJurisdictionCodes().Single();
            Assert.Equal(new object[] { "I1", "US", "TX1", "TX0", true }, new object[] { code.TaxCode, code.Country, code.IfTax, code.IfNoTax, code.PayTaxAsBilled });
            // VendorStates is the comma list 'NJ,NY' split into its parts.
            Assert.Equal(new[] { "NJ", "NY" }, code.VendorStates);
        }

        [Fact]
        public void UsersMiscAccountsAndMiscChargeCategories()
        {
            // The lower-case group and the null language exercise normalising and the default
            // value.
            db.Exec("INSERT INTO BRWUSER (UserID, ClientGroup, RequiresReview, LanguageID) VALUES ('JDOE', 'g1', 1, 'DE'), ('ASMITH', 'G2', 0, NULL)");
            db.Exec("INSERT INTO BRWMiscAccounts (CompanyCode, Category, GLAccount, POPartition) VALUES ('1000', 'frt', '400100', NULL), ('1000', 'FRT', '400200', 3)");
            db.Exec("INSERT INTO BRWMSCCategory (ProfileID, IndexID, Code, Type, Alias, HeaderField, AlwaysBookToGLAccount, GLAccount) VALUES (10, 1, 'FRT', 'Freight', 'FREIGHT,SHIPPING', 'AmountFreightPrepaidAndAdded', 1, '400100')");
            var ctx = db.Context(1);

            UserData user = ctx.UserDataLookup.GetUserData("jdoe");
            // User IDs match regardless of case, and the group comes back upper-cased.
            Assert.Equal(new object[] { "JDOE", "G1", true, "DE" }, new object[] { user.UserID, user.ClientGroup, user.RequiresReview, user.LanguageID });
            // A null LanguageID defaults to EN.
            Assert.Equal("EN", ctx.UserDataLookup.GetUserData("asmith").LanguageID);
            Assert.Null(ctx.UserDataLookup.GetUserData("nobody"));

            // The row of another PO partition (client 1 has partition 0) is left out.
            MiscAccData account = ctx.MiscAccountDataLookup.GetMiscAccData().Single();
            // The kept row is the one without a partition, and its lower-case category comes back
            // upper-cased.
            Assert.Equal(new[] { "1000", "FRT", "400100" }, new[] { account.CompCode, account.Category, account.GLAccount });

            // Aliases come from the category's comma list and are matched regardless of case.
            MiscChargesCategory freight = ctx.MiscChargesCategoryLookup.GetMiscChargesCategoryByAlias("shipping");
            Assert.Equal(new object[] { "FRT", "Freight", true, "AmountFreightPrepaidAndAdded" }, new object[] { freight.Code, freight.Type, freight.AlwaysBookToGLAccount, freight.HeaderFieldNames[0] });
        }

        [Fact]
        public void UomConversionRuleOfAMaterialIsFoundByTheUnitsIsoCode()
        {
            // The conversion is stored under EA, the ISO code that pcs maps to.
            db.Exec("INSERT INTO BRWUOMConversion (MaterialNo, ExternalUOM, BaseUOM, Numerator, Denominator) VALUES ('M-1', 'EA', 'KG', 2.5, 1)");
            var ctx = db.Context(1);

            // pcs is mapped to EA through the ISO code lookup before the rule is searched.
            UOMConversionRule rule = ctx.UOMConversionRuleSet.GetUOMConversionRule("M-1", "pcs");
            Assert.Equal(new object[] { "KG", 2.5f, 1f }, new object[] { rule.BaseUOM, rule.Numerator, rule.Denominator });
            // A material without a rule gives null.
            Assert.Null(ctx.UOMConversionRuleSet.GetUOMConversionRule("M-2", "pcs"));
            // An empty material number throws instead of returning null.
            Assert.Throws<RepositoryLookupException>(() => ctx.UOMConversionRuleSet.GetUOMConversionRule("", "pcs"));
        }

        [Fact]
        public void InvoiceNumberHistoryFindsADuplicateAndKeepsTheNewestRecords()
        {
            var ctx = db.Context(1);
            // The history is backed by the database, so each Add is visible to the next read.
            IInvoiceNumberHistory history = ctx.InvoiceNumberHistory;

            // Numbers are stored with spaces removed, so INV 100 is found as INV100.
            history.Add("INV 100", "V1", "INVOICE");
            Assert.Contains("INV100", history.GetInvoiceNumbers("V1", "INVOICE", 10));
            // History is kept per vendor, so V2 sees none of V1's numbers.
            Assert.Empty(history.GetInvoiceNumbers("V2", "INVOICE", 10));

            // NUM.MaxRecords is 2: adding a third number drops the oldest.
            history.Add("INV 101", "V1", "INVOICE");
            history.Add("INV 102", "V1", "INVOICE");
            // After three adds with a maximum of 2, the oldest number is gone; sorting makes the
            // check depend only on which numbers remain.
            Assert.Equal(new[] { "INV101", "INV102" }, history.GetInvoiceNumbers("V1", "INVOICE", 10).OrderBy(n => n));
        }

        [Fact]
        public void InvoiceNumberHistoryKeepsTheNewestRecordsWhenTheDocumentTypeHasAnAlias()
        {
            // Every NUM row gets RE as its invoice alias.
            db.Exec("UPDATE BRWNUM SET INVOICEALIAS = 'RE'");
            var ctx = db.Context(1);
            IInvoiceNumberHistory history = ctx.InvoiceNumberHistory;

            // The numbers are stored under INVOICE; NUM.MaxRecords is 2.
            history.Add("INV 100", "V1", "INVOICE");
            history.Add("INV 101", "V1", "INVOICE");
            history.Add("INV 102", "V1", "INVOICE");
            // The alias does not stop the trimming: only the two newest numbers remain.
            Assert.Equal(new[] { "INV101", "INV102" }, history.GetInvoiceNumbers("V1", "INVOICE", 10).OrderBy(n => n));
        }
    }
}
