/*
 * Builds small purchase orders and invoice tables in memory and runs LinePairingService.PairLines
 * on them, with no database behind the environment. The Line and Row helpers derive each total
 * from quantity times price, and the default Pair overload sets the document total to the sum of
 * its rows so that header and table agree. Charges and Charged set up the misc-charge side: the
 * environment holds the categories, and the document carries each charge's amount on the header
 * field named after its category code. Each test then asserts only on the returned
 * LinePairingResult.
 */
using System.Collections.Generic;
using System.Linq;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;
using Xunit;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// The line pairing service on its own environment: invoice rows against the lines of one
    /// purchase order, each row by the first of the row approaches that finds its line.
    /// </summary>
    public class LinePairingTests
    {
        /// <summary>
        /// A fresh, fully open PO line: with PriceUnit 1 its total is quantity times price, and the
        /// remaining quantity and total equal the ordered ones. Line("10", "M-1", ..., 10, 5), for
        /// example, gives 50 ordered and 50 still open.
        /// </summary>
        static POLine Line(string line, string material, string description, float quantity, float price) => new POLine
        {
            PONumber = "4500001", POLine = line, MaterialNo = material, Description = description, UOM = "EA", ItemCategory = "0",
            POQuantity = quantity, UnitPrice = price, PriceUnit = 1, POTotal = quantity * price, QuantityRemaining = quantity, TotalRemaining = quantity * price,
            POKey = new POKey { PONumber = "4500001" }
        };

        static LineItemsTableRow Row(string material, string description, float quantity, float price) => new LineItemsTableRow
        {
            MaterialNo = material, Description = description, Quantity = quantity, UnitPrice = price, PriceUnit = 1, Total = quantity * price
        };

        /// <summary>
        /// The document's AmountTotal is the sum of the row totals. Rows of 50 and 8 give a header
        /// of 58, so the header never disagrees with the table.
        /// </summary>
        static LinePairingResult Pair(params LineItemsTableRow[] rows) =>
            Pair(new LinePairingEnv(), new Document { PONumber = "4500001", POType = "MATERIAL", AmountTotal = rows.Sum(r => r.Total) }, rows);

        static LinePairingResult Pair(LinePairingEnv env, Document doc, params LineItemsTableRow[] rows) => Pair(env, doc, null, rows);

        /// <summary>
        /// A null lines argument selects the default four PO lines, whose totals are 50, 21, 12 and
        /// 100.
        /// </summary>
        static LinePairingResult Pair(LinePairingEnv env, Document doc, List<POLine> lines, params LineItemsTableRow[] rows)
        {
            var table = new LineItemsTable();
            table.Rows.AddRange(rows);
            // The PO's fourth line is not invoiced, so the PO total can't pair the invoice whole.
            lines = lines ?? new List<POLine> { Line("10", "M-1", "STEEL BOLT M8", 10, 5), Line("20", "M-2", "FLAT WASHER", 3, 7), Line("30", "M-3", "HEX NUT ZINC PLATED M10", 4, 3), Line("40", "M-4", "SPRING LOCK", 10, 10) };
            return new LinePairingService(env).PairLines(new LinePairingJob(doc, table, lines));
        }

        /// <summary>An environment with these misc charge categories, each read from the header field of its code.</summary>
        static LinePairingEnv Charges(params MiscChargesCategory[] categories)
        {
            var env = new LinePairingEnv();
            ((Settings)env.Settings).Add("ReadSAPPOConditions", "1", "MSC");
            foreach (var cat in categories)
            {
                // Each category's type and its single header field take its code, so a charge set
                // with Charged under "FRT" is read as category FRT. Aliases start out empty.
                cat.Type = cat.Code;
                cat.Alias = new List<string>();
                cat.HeaderFieldNames = new List<string> { cat.Code };
            }
            ((MiscChargesCategoryLookup)env.MiscChargesCategoryLookup).MiscChargesCategories.AddRange(categories);
            return env;
        }

        /// <summary>A document for PO 4500001 with these amounts on its charge fields.</summary>
        static Document Charged(float total, params (string code, float amount)[] charges)
        {
            var doc = new Document { PONumber = "4500001", POType = "MATERIAL", AmountTotal = total };
            // Each charge amount goes on the document field named by its code, the field the
            // category created by Charges reads.
            foreach (var (code, amount) in charges) doc.SetFieldValue(code, amount);
            return doc;
        }

        static ConditionData Cond(string line, string type, float remaining) =>
            new ConditionData { PONumber = "4500001", POLine = line, ConditionType = type, POTotal = remaining, TotalRemaining = remaining };

        [Fact]
        public void ARowThatNoApproachPairsIsReportedUnpaired()
        {
            // The first row totals 50, the second 2 × 4 = 8, and the header totals 58.
            LinePairingResult result = Pair(Row("M-1", "Bolts", 10, 5), Row(null, "Gadget", 2, 4));

            Assert.Equal(ReasonCode.UnpairedMaterialInvoice, result.ReasonCode);
            Assert.Equal(ErrorCode.Unsuccessful, result.ErrorCode);
            Assert.Equal(1, result.PairedLines);
            // The unpaired row shows up as a line without a PO item, carrying its own 8.
            Assert.Contains(result.LineData, l => l.POItem == null && l.Item_Amount == 8);
        }

        [Fact]
        public void TheOneRowLeftIsPairedWithTheOnePOLineLeftOpen()
        {
            // No approach pairs the fourth row (other text, other price); it is the only row left.
            LinePairingResult result = Pair(Row("M-1", "Bolts", 10, 5), Row(null, "Washers", 3, 7), Row(null, "Hex nut zinc plated", 4, 3.1f), Row(null, "Gadget", 10, 9.5f));

            Assert.Equal(ReasonCode.LinePairingSuccessful, result.ReasonCode);
            Assert.Equal(new[] { "10", "20", "30", "40" }, result.LineData.Select(l => l.POItem));
            Assert.Equal(95f, result.LineData[3].Item_Amount);
        }

        [Fact]
        public void TwoRowsOfEqualAmountArePairedOneToOneWithTwoPOLinesOfThatAmount()
        {
            // No row approach pairs either row (no material, other price, other text).
            var table = new LineItemsTable();
            table.Rows.AddRange(new[] { Row(null, "Gadget", 2, 25), Row(null, "Gizmo", 4, 12.5f) });
            var lines = new List<POLine> { Line("10", "M-1", "STEEL BOLT M8", 10, 5), Line("20", "M-2", "FLAT WASHER", 25, 2), Line("40", "M-4", "SPRING LOCK", 10, 10) };
            var doc = new Document { PONumber = "4500001", POType = "MATERIAL", AmountTotal = 100 };

            LinePairingResult result = new LinePairingService(new LinePairingEnv()).PairLines(new LinePairingJob(doc, table, lines));

            Assert.Equal(new[] { "10", "20" }, result.LineData.Select(l => l.POItem));
            Assert.Equal(new[] { 50f, 50f }, result.LineData.Select(l => l.Item_Amount));
        }

        [Fact]
        public void AServicePOWithoutLinesIsReportedUnsuccessful()
        {
            var env = new LinePairingEnv();
            ((Settings)env.Settings).Add("DoLinePairingForService", "1", "LPR");
            var table = new LineItemsTable();
            table.Rows.Add(Row(null, "Consulting", 1, 500));
            var doc = new Document { PONumber = "4500001", POType = "SERVICE", AmountTotal = 500 };

            LinePairingResult result = new LinePairingService(env).PairLines(new LinePairingJob(doc, table, new List<POLine>()));

            Assert.Equal(ErrorCode.Unsuccessful, result.ErrorCode);
        }

        [Fact]
        public void AChargeForConditionsWhileReadingConditionsIsOffIsReportedUnpaired()
        {
            LinePairingEnv env = Charges(new MiscChargesCategory("FRT") { AlwaysBookToPlanned = true });
            ((Settings)env.Settings).Add("ReadSAPPOConditions", "0", "MSC");

            // The total 60 is the row's 50 plus the 10 of freight.
            LinePairingResult result = Pair(env, Charged(60, ("FRT", 10)), Row("M-1", "Bolts", 10, 5));

            Assert.Contains(result.LineData, l => l.Category == "FRT" && l.PairingResultType == "U" && l.Item_Amount == 10);
            Assert.True(result.CorrectionRequired);
        }

        [Fact]
        public void AChargeThatNoConditionTakesIsReportedUnpaired()
        {
            // Two conditions on the one line, neither of the charge's value.
            var lines = new List<POLine> { Line("10", "M-1", "STEEL BOLT M8", 10, 5) };
            // The conditions hold 3 and 4, and the charge is 10, which matches neither value.
            lines[0].Conditions.AddRange(new[] { Cond("10", "ZFR1", 3), Cond("10", "ZFR2", 4) });

            LinePairingResult result = Pair(Charges(new MiscChargesCategory("FRT") { AlwaysBookToPlanned = true, ValidConditions = new List<string> { "ZFR1", "ZFR2" } }),
                Charged(60, ("FRT", 10)), lines, Row("M-1", "Bolts", 10, 5));

            Assert.Contains(result.LineData, l => l.Category == "FRT" && l.PairingResultType == "U" && l.Item_Amount == 10);
            // Besides the unpaired charge line, the result's error code names the failed condition
            // lookup.
            Assert.Equal(ErrorCode.MiscChargesConditionLookupError, result.ErrorCode);
        }

        [Fact]
        public void RowsWithoutVATAreStillPairedWhenTheDocumentHasICMS()
        {
            // The total 71 is the rows' 50 and 21.
            Document doc = Charged(71);
            doc.ICMS = 5;

            LinePairingResult result = Pair(new LinePairingEnv(), doc, Row("M-1", "Bolts", 10, 5), Row("M-2", "Washers", 3, 7));

            Assert.Equal(new[] { "10", "20" }, result.LineData.Select(l => l.POItem));
        }

        [Fact]
        public void ThirdPartyFreightIsChargedNetOfTax()
        {
            LinePairingEnv env = Charges(new MiscChargesCategory("TPF") { AlwaysBookToUnplanned = true });
            ((Settings)env.Settings).Add("ThirdPartyFreightCode", "TPF", "MSC");
            Document doc = Charged(119);
            // The gross total is 119 with 19 of tax, so the freight charged net is 119 − 19 = 100.
            doc.AmountTax = 19;
            doc.ThirdPartyFreight = true;

            // No rows are passed, so the document is a freight charge alone.
            Assert.Equal(100f, Pair(env, doc).UnplannedDelCost);
        }

        [Fact]
        public void AChargeOnlyInvoiceGetsOneZeroValueLine()
        {
            // The first PO line is invoiced against its goods receipt.
            var lines = new List<POLine> { Line("10", "M-1", "STEEL BOLT M8", 10, 5), Line("20", "M-2", "FLAT WASHER", 3, 7) };
            lines[0].GRIVEnabled = true;
            // Its goods receipt carries the reference document that the single line is expected to
            // show.
            lines[0].AddGRLine(new GRLine { PONumber = "4500001", POLine = "10", RefDocNo = "5000001" });

            // The total 10 is all freight and there are no invoice rows. The result is still
            // expected to hold exactly one line.
            LinePairingResult result = Pair(Charges(new MiscChargesCategory("FRT") { AlwaysBookToUnplanned = true }), Charged(10, ("FRT", 10)), lines);

            Assert.Equal("5000001", Assert.Single(result.LineData).RefDoc);
        }

        [Fact]
        public void AProratedChargeIsSharedOverTheMaterialLinesAlone()
        {
            // MSC has no action and is left unpaired, PCK takes its condition whole, no condition holds FRT's value.
            var lines = new List<POLine> { Line("10", "M-1", "STEEL BOLT M8", 10, 5), Line("20", "M-2", "FLAT WASHER", 3, 7) };
            lines[0].Conditions.AddRange(new[] { Cond("10", "ZPK1", 2), Cond("10", "ZFR1", 3) });
            lines[1].Conditions.Add(Cond("20", "ZFR1", 4));
            LinePairingEnv env = Charges(new MiscChargesCategory("MSC"), new MiscChargesCategory("PCK") { AlwaysBookToPlanned = true, ValidConditions = new List<string> { "ZPK1" } },
                new MiscChargesCategory("FRT") { AlwaysBookToPlanned = true, ValidConditions = new List<string> { "ZFR1" } });

            // The total 88 is the rows' 50 and 21 plus the charges 5, 2 and 10. Each ZFR1 line is
            // expected to get 10 × 50 / 71 ≈ 7.042 and 10 × 21 / 71 ≈ 2.958, which are rounded to
            // three places before they are compared.
            LinePairingResult result = Pair(env, Charged(88, ("MSC", 5), ("PCK", 2), ("FRT", 10)), lines, Row("M-1", "Bolts", 10, 5), Row("M-2", "Washers", 3, 7));

            // 10 over the lines of 50 and 21
            Assert.Equal(new[] { 7.042f, 2.958f }, result.LineData.Where(l => l.CondType == "ZFR1").Select(l => (float)System.Math.Round(l.Item_Amount, 3)));
        }

        [Fact]
        public void AChargeIsPlacedWhenACategoryHasNoAliases()
        {
            var cat = new MiscChargesCategory("FRT") { AlwaysBookToUnplanned = true };
            LinePairingEnv env = Charges(cat);
            // Charges gave the category an empty alias list. Setting it to null afterwards checks
            // the alias lookup with no list at all.
            cat.Alias = null;

            // The open PO line of quantity one is looked up among the categories' aliases.
            var lines = new List<POLine> { Line("10", "M-1", "STEEL BOLT M8", 10, 5), Line("20", "M-9", "PACKING", 1, 7) };

            // The total 60 is the row's 50 plus the 10 of freight, and all of it is expected as
            // unplanned delivery cost.
            Assert.Equal(10f, Pair(env, Charged(60, ("FRT", 10)), lines, Row("M-1", "Bolts", 10, 5)).UnplannedDelCost);
        }
    }
}
