/*
 * Checks InvoiceDocument, built over a test document and a context from the configuration
 * database, and also DateUtils. The constructor seeds two invalid-reason types and the date
 * settings of profile 20. Each test then builds a fresh InvoiceDocument, so it reads whatever was
 * changed in the workdoc, database or user exits before construction. The tests cover amount
 * parsing and sums, currency tolerance groups, conditions and flags, the MIRA storage flag,
 * position comparison and date formatting.
 */
using ICAL.ComponentAccess;
using ICAL.Invoices;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using Xunit;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// InvoiceDocument over a document of the capture engine stand-in, with the settings of its
    /// client (2, from the file name) loaded as the capture script loads them.
    /// </summary>
    public class InvoiceDocumentTests
    {
        /// <summary>
        /// These are instance fields, so xUnit builds them anew for each test and changes made in
        /// one test never reach another.
        /// </summary>
        readonly ConfigDb db = new ConfigDb();
        readonly ProjectContext ctx;
        readonly IWorkdoc workdoc = ProjectContextTests.Document();

        public InvoiceDocumentTests()
        {
            db.Exec("INSERT INTO BRWIVRType (IndexID, RuleID, VerifierDisplay, ExportCode) VALUES (1, 'SETVENDORTOVALID', 'VENDOR UNKNOWN', 'V'), (2, 'SETPOTOVALID', 'PO UNKNOWN', 'P')");
            db.Exec("INSERT INTO BRWDAT (ProfileID, MMDDCountries, VERIFIERFORMAT) VALUES (20, 'US', 'YYYYMMDD')");
            // The context is created after the seeding, so its settings already hold the rows
            // above.
            ctx = db.Context(workdoc);
        }

        [Fact]
        public void AmountsAreReadAndSummedWithTheToleranceOfTheCurrency()
        {
            var doc = new InvoiceDocument(ctx, workdoc);

            // The document's currency gets header tolerance 0.01, table row tolerance 0.02 and tax
            // tolerance 0.5.
            Assert.Equal(new[] { 0.01, 0.02, 0.5 }, new[] { doc.Tolerance.HeaderTolerance, doc.Tolerance.TableRowTolerance, doc.Tolerance.TaxTolerance });
            Assert.Equal(1190.0, doc.GetFieldValueAsAmount(FieldNames.AmountTotal), 2);
            // Tax and PST; no HST field.
            Assert.Equal(200.0, doc.SumTax(false), 2);
            // Every field whose name starts with AmountMisc.
            Assert.Equal(7.5, doc.SumMiscHeaderCharges, 2);
        }

        [Fact]
        public void AnInactiveFieldCountsAsZero()
        {
            // The Active=0 row for PST takes effect only after LoadSettings, and the document must
            // be built after that.
            db.Exec("INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, FieldType, Active) VALUES (20, 'INVOICES', 'PST', 'Amount', 0)");
            ctx.Settings.LoadSettings(workdoc);
            var doc = new InvoiceDocument(ctx, workdoc);

            // With true as the second argument an inactive field reads as 0, and without it the
            // text's 10 is still returned. SumTax leaves the field out, so 200 becomes 190.
            Assert.Equal(0, doc.GetFieldValueAsAmount(FieldNames.PST, true));
            Assert.Equal(10.0, doc.GetFieldValueAsAmount(FieldNames.PST), 2);
            Assert.Equal(190.0, doc.SumTax(false), 2);
        }

        [Fact]
        public void ToleranceGroupComesFromTheCurrencyOrFromJapaneseText()
        {
            // JPY is in tolerance group 2: no decimals, and its zero tolerances are raised.
            workdoc.GetField("Currency").Text = "JPY";
            // In a group without decimal places, "1.190" reads as 1190, not 1.19.
            workdoc.GetField("AmountTotal").Text = "1.190";
            var yen = new InvoiceDocument(ctx, workdoc);
            Assert.True(yen.Tolerance.NoDecimalPlaces);
            Assert.Equal(0.0001, yen.Tolerance.HeaderTolerance);
            Assert.Equal(1190.0, yen.GetFieldValueAsAmount(FieldNames.AmountTotal), 2);

            // An unknown currency keeps group 1; without a currency, the document's Japanese text
            // picks group 2.
            workdoc.GetField("Currency").Text = "XYZ";
            Assert.False(new InvoiceDocument(ctx, workdoc).Tolerance.NoDecimalPlaces);
            // Each InvoiceDocument reads the currency when it is built, so the field is changed
            // before every construction.
            workdoc.GetField("Currency").Text = "";
            var japanese = new InvoiceDocument(ctx, workdoc);
            Assert.True(japanese.Japanese);
            Assert.True(japanese.Tolerance.NoDecimalPlaces);

            // A user exit has the last word.
            ctx.UserExits.SetTolerance = (tolerance, d) => tolerance.HeaderTolerance = 1;
            // The exit is set on the shared context, so every document built afterwards in this
            // test goes through it.
            Assert.Equal(1, new InvoiceDocument(ctx, workdoc).Tolerance.HeaderTolerance);
        }

        [Fact]
        public void ConditionsFlagsAndInvalidReasonComeFromTheDocument()
        {
            var doc = new InvoiceDocument(ctx, workdoc);

            Assert.True(doc.Conditions.NotaFiscal);
            Assert.False(doc.Conditions.Russian);
            // The first seeded type, rule SETVENDORTOVALID with export code V, becomes the invalid
            // reason, which fits NoVendor being true and NoPO false.
            Assert.Equal(new[] { "SETVENDORTOVALID", "V" }, new[] { doc.InvalidReason.RuleID, doc.InvalidReason.ExportCode });
            Assert.True(doc.IsSetVendorToValid);
            Assert.Equal(new[] { true, false }, new[] { doc.Flags.NoVendor, doc.Flags.NoPO });
        }

        [Fact]
        public void MiraFlagIsSetWhenTheNetAmountMatchesThePurchaseOrder()
        {
            var doc = new InvoiceDocument(ctx, workdoc);

            // Net: 1190 total less 200 tax is the PO's 990.
            doc.UpdateMiraFlag();
            Assert.Equal("YES", workdoc.GetStorageFieldValue("MIRA"));

            // A different PO value means the net of 990 no longer matches, and the flag is
            // rewritten to NO.
            workdoc.SetStorageFieldValue("tmpPOValue", "1000:500");
            doc.UpdateMiraFlag();
            Assert.Equal("NO", workdoc.GetStorageFieldValue("MIRA"));
        }

        [Fact]
        public void PositionsAreComparedAsOnA300DpiPage()
        {
            var doc = new InvoiceDocument(ctx, workdoc);
            // The words are taken by index from the test document.
            IWord nota = workdoc.GetWord(0), fiscal = workdoc.GetWord(1), total = workdoc.GetWord(3);

            // The page has 200 dpi.
            Assert.Equal(300, doc.ConvertXDistance(0, 200));
            // Words 0 and 1 lie on one line even with zero tolerance. At tolerance 20, word 3 is
            // below word 0 and word 1 is not.
            Assert.True(doc.PositionComparator.IsInSameLine(nota, fiscal, 0));
            Assert.True(doc.PositionComparator.IsBelow(total, nota, 20));
            Assert.False(doc.PositionComparator.IsBelow(fiscal, nota, 20));
            Assert.False(doc.PositionComparator.IsSamePosition(nota, fiscal, 20));
        }

        [Fact]
        public void DatesAreWrittenInTheVerifierFormat()
        {
            var dates = new DateUtils(ctx.Settings);

            // All three inputs come out as year-month-day with dashes. "05/03/24" is read day
            // first and the two-digit year becomes 2024. "31.02.2024" is reformatted without any
            // calendar check.
            Assert.Equal("2024-03-05", dates.FormatDate("5.3.2024"));
            Assert.Equal("2024-03-05", dates.FormatDate("05/03/24"));
            Assert.Equal("2024-02-31", dates.FormatDate("31.02.2024"));
        }

        [Fact]
        public void AnEnglishMonthAbbreviationAndAMisreadSeparatorAreConverted()
        {
            var dates = new DateUtils(ctx.Settings);

            // MAR maps to March and ABR to April. In "2024.03,05" the comma is accepted as a
            // separator.
            Assert.Equal("2024-03-05", dates.FormatDate("5 MAR 2024"));
            Assert.Equal("2024-03-05", dates.FormatDate("2024.03,05"));
            Assert.Equal("2024-04-05", dates.FormatDate("5 ABR 2024"));
        }
    }
}
