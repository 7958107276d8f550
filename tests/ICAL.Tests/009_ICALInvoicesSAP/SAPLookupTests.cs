using System.Linq;
using ICAL.Invoices;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.SAP;
using ICAL.Tests.Invoices;
using Xunit;

namespace ICAL.Tests.InvoicesSAP
{
    /// <summary>
    /// The SAP lookups of 009, as ProjectContext loads them by name when the settings select SAP,
    /// over the stand-in SAP system QAS.json.
    /// </summary>
    [Collection("SAP connector")]
    public class SAPLookupTests
    {
        readonly ConfigDb db = SapConfigDb.Create();
        readonly ProjectContext ctx;
        readonly InvoiceDocument doc;

        public SAPLookupTests()
        {
            ctx = db.Context(1);
            doc = new InvoiceDocument(ctx, SapConfigDb.Document());
        }

        [Fact]
        public void APurchaseOrderAndItsGoodsReceiptsAreReadFromSAP()
        {
            IPurchaseOrderLookup lookup = ctx.PurchaseOrderLookupExport;
            PurchaseOrder po = lookup.GetPurchaseOrder(doc, new POKey { PONumber = "4500000001" });

            Assert.IsType<SAPPurchaseOrderLookup>(lookup);
            Assert.Equal(new[] { "4500000001", "1000", "EUR", "NB", "100000", "7-100000" }, new[] { po.PONumber, po.CompanyCode, po.Curr, po.DocType, po.VendorID, po.OrderVendor });
            Assert.Equal(new[] { "00010", "00020" }, po.POLines.Select(l => l.POLine));
            Assert.True(po.LineDeleted);
            POLine bolt = po.POLines[0], washer = po.POLines[1];
            Assert.Equal(new object[] { "Steel bolt M8", "M-1", 100f, 0.5f, 50f, 60f, 30f }, new object[] { bolt.Description, bolt.MaterialNo, bolt.POQuantity, bolt.UnitPrice, bolt.POTotal, bolt.QuantityRemaining, bolt.TotalRemaining });
            Assert.Empty(bolt.GRLines);
            // The first receipt less its reversal, then the second.
            Assert.Equal(new[] { "5000000001", "5000000002" }, washer.GRLines.Select(gr => gr.RefDocNo));
            Assert.Equal(new[] { 4f, 8f, 4f, 8f }, new[] { washer.GRLines[0].QuantityRemaining, washer.GRLines[0].TotalRemaining, washer.GRLines[1].QuantityRemaining, washer.GRLines[1].TotalRemaining });
        }

        [Fact]
        public void OnlyAnErrorThatSAPCodesW5107MeansThePurchaseOrderIsNotFound()
        {
            var missing = Assert.Throws<PONotFoundException>(() => ctx.PurchaseOrderLookupValidation.GetPurchaseOrder(doc, new POKey { PONumber = "4599999999" }));
            // ERR 267 of the database, with the PO number put in.
            Assert.Equal("Purchase order 4599999999 not found (EN267)", missing.Message);

            // A warning before it is passed over; any other error is SAP's own message.
            var locked = Assert.Throws<RepositoryLookupException>(() => ctx.PurchaseOrderLookupValidation.GetPurchaseOrder(doc, new POKey { PONumber = "4500000009" }));
            Assert.Equal("Purchase order 4500000009 is being processed by another user", locked.Message);
        }

        [Fact]
        public void CompanyAndPlantDataAndUOMConversionRulesAreReadFromSAP()
        {
            CompanyData company = ctx.CompanyDataLookup.GetCompanyData("1000");
            Assert.Equal(new[] { "DE", "EUR", "DE123456789" }, new[] { company.Country, company.Curr, company.VATRegNumbers });

            // T001W read with WERKS = '3000'; plant 1000 has no tax jurisdiction code.
            PlantData plant = ctx.PlantDataLookup.GetPlantData("3000");
            Assert.Equal(new[] { "3000", "US", "TX", "TX0000000" }, new[] { plant.Plant, plant.Country, plant.State, plant.TaxJurCode });
            Assert.Null(ctx.PlantDataLookup.GetPlantData("1000").TaxJurCode);

            // MARM read with MATNR = 'M-1' AND MEINH = 'KG', the ISO code of the alias KILO.
            UOMConversionRule rule = ctx.UOMConversionRuleSet.GetUOMConversionRule("M-1", "KILO");
            Assert.Equal(new object[] { "M-1", "KILO", 25f, 2f }, new object[] { rule.Material, rule.UOM, rule.Numerator, rule.Denominator });
        }

        [Fact]
        public void WhatSAPDoesntHoldIsNullOrItsError()
        {
            Assert.Null(ctx.PlantDataLookup.GetPlantData("9000"));
            Assert.Null(ctx.UOMConversionRuleSet.GetUOMConversionRule("M-2", "EA"));
            var e = Assert.Throws<RepositoryLookupException>(() => ctx.CompanyDataLookup.GetCompanyData("9999"));
            Assert.Equal("Company code 9999 is not defined", e.Message);
        }

        [Fact]
        public void TheValueCheckerAcceptsAValueOfItsSAPTableAndRefusesOthers()
        {
            string euro = "'EUR'", unknown = "XEU";

            Assert.True(ctx.CurrencyChecker.Exists(ref euro));
            Assert.False(ctx.CurrencyChecker.Exists(ref unknown));
            // Quotes are taken out of the value, which goes back to the caller.
            Assert.Equal("EUR", euro);
        }
    }
}
