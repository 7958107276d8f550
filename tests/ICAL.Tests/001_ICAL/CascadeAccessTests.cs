/*
 * Tests the document wrapper that ComponentFactory builds over a loaded invoice document. The
 * tests read words, lines, blocks and pages, locator and sub-field candidate lists, tables,
 * storage tables, fuzzy word search, language conversion, and project classes with locator
 * regions. xUnit creates a new instance for each test, so the constructor loads a fresh document
 * every time, and a test that changes fields, tables or alternatives can't affect another. Every
 * position and word index asserted here is taken from the loaded invoice.json.
 */
using System.Collections.Generic;
using System.IO;
using CaptureEngine;
using ICAL.CascadeAccess;
using ICAL.CascadeAccess.Data;
using ICAL.CascadeAccess.Exceptions;
using ICAL.ComponentAccess;
using Kofax.Cascade.Project;
using Kofax.Cascade.XDoc;
using Xunit;

namespace ICAL.Tests.CascadeAccess
{
    /// <summary>
    /// Part 001 as 010 uses it: documents the capture engine stand-in loads, read through
    /// ComponentFactory.
    /// </summary>
    public class CascadeAccessTests
    {
        /// <summary>
        /// The same factory builds doc and, in later tests, the component utilities and the project
        /// wrapper.
        /// </summary>
        readonly ComponentFactory factory = new ComponentFactory();
        readonly IWorkdoc doc;

        public CascadeAccessTests()
        {
            doc = factory.GetWorkdoc(Loader.LoadDocument(Path.Combine("001_ICAL", "invoice.json")));
        }

        [Fact]
        public void WordsLinesBlocksAndPagesReadBackWithTheirPositions()
        {
            Assert.Equal(1, doc.PageCount);
            Assert.Equal(2480, doc.GetPage(0).Width);
            Assert.Equal(300, doc.GetImage(0).XResolution);
            Assert.Equal(12, doc.WordCount);
            IWord word = doc.GetWord(9);
            // Word 9 sits on line index 3 at left 1800, top 300, width 220, and the same word
            // backs the first InvoiceNumber candidate below.
            Assert.Equal(new object[] { "INV-4711", 1800, 300, 220, 3 }, new object[] { word.Text, word.Left, word.Top, word.Width, word.LineIndex });

            ITextBlock line = doc.GetTextLine(0);
            Assert.Equal("ACME Trading GmbH INVOICE", line.Text);
            Assert.Equal(new[] { 100, 100, 1700, 50 }, new[] { line.Left, line.Top, line.Width, line.Height });
            Assert.Equal(6, line.GetWordID(3));

            ITextBlock address = doc.GetTextBlock(0);
            // A block joins its lines with newline characters, while a line joins its words with
            // spaces.
            Assert.Equal("ACME Trading GmbH\nHauptstrasse 12\nBerlin", address.Text);
            Assert.Equal(new[] { 100, 100, 530, 160 }, new[] { address.Left, address.Top, address.Width, address.Height });
        }

        [Fact]
        public void LocatorAndSubFieldCandidateLists()
        {
            ICandidateList numbers = doc.GetCandidateList("InvoiceNumber");
            Assert.Equal(2, numbers.Count);
            // The first candidate is built from word 9, the word read in the previous test.
            Assert.Equal(new object[] { "INV-4711", 0.4, 1800, 9 }, new object[] { numbers[0].Text, numbers[0].Weight, numbers[0].Left, numbers[0].GetWordID(0) });

            ICandidateList net = doc.GetCandidateList("Amount.Net");
            // A dotted name ("Amount.Net") yields a SubFieldAlternatives list instead of a plain
            // one.
            Assert.IsType<SubFieldAlternatives>(net);
            Assert.Equal(new object[] { "100,00", 0.7 }, new object[] { net[0].Text, net[0].Weight });
            // A candidate's words can be reached as IWord objects; here the first word of the
            // total's candidate is read.
            Assert.Equal("119,00", doc.GetCandidateList("Amount.Total")[0].GetWord(0).Text);
        }

        [Fact]
        public void CopyingACandidateIntoAFieldTakesItsTextPlaceAndWords()
        {
            IField field = doc.GetField("InvoiceNumber");
            Assert.False(field.IsOCRConfident);

            // CopyToField takes the candidate's text, position and words into the field, which
            // also changes its confidence.
            factory.GetComponentUtils().CopyToField(doc, field, field.Candidates[0]);

            // unwrap exposes the engine object under the wrapper, so the raw confidence of 0.9 can
            // be read.
            Assert.Equal(new object[] { "INV-4711", 1800, 300, 0, 0.9 }, new object[] { field.Text, field.Left, field.Top, field.PageIndex, field.unwrap<CscXDocField>().Confidence });
            Assert.True(field.IsOCRConfident);
        }

        [Fact]
        public void TableRowsCellsAndColumnValidity()
        {
            ITable table = doc.GetCandidateList("LineItems").Table;
            // The table has two rows and three columns, and a column can be addressed by name or
            // by index (index 2 is "Total").
            Assert.Equal(new[] { 2, 3 }, new[] { table.RowCount, table.ColumnCount });
            Assert.Equal("Total", table.GetColumnName(2));
            Assert.Equal("20,00", table.GetCellText("Total", 0));
            Assert.Equal("10", table.GetCellText(1, 1));
            BoundingBox cell = table.GetCellLocation("Total", 0);
            // A cell location carries a page index and edges: Right 1950 less Left 1800 gives a
            // width of 150, and Bottom 1040 less Top 1000 gives a height of 40.
            Assert.Equal(new[] { 0, 1800, 1000, 1950, 1040 }, new[] { cell.PageIndex, cell.Left, cell.Top, cell.Right, cell.Bottom });
            Assert.Equal(0, table.GetRowLocation(0).PageIndex);

            // One invalid cell makes its whole column invalid; setting the column valid afterwards
            // resets that cell to valid as well.
            table.SetCellValidState("Quantity", 1, false);
            Assert.False(table.IsColumnValid("Quantity"));
            Assert.True(table.IsColumnValid(2));
            table.SetColumnValid("Quantity", true);
            Assert.True(table.GetCellValidState("Quantity", 1));
            Assert.Equal(3, table.AddRow());
        }

        [Fact]
        public void SettingACellErrorByColumnNameKeepsTheCellInPlace()
        {
            ITable table = doc.GetCandidateList("LineItems").Table;

            // Addressing the cell by column name must not move or replace it, so its Top stays at
            // the 1000 read in the previous test.
            table.SetCellErrorDescription("Total", 0, "Total differs");

            Assert.Equal("Total differs", table.GetCellErrorDescription("Total", 0));
            Assert.Equal(1000, table.GetCellLocation("Total", 0).Top);
        }

        [Fact]
        public void WordSearchToleratesAnOcrSlip()
        {
            IComponentUtils utils = factory.GetComponentUtils();

            // With these settings the two-word phrase is found at exactly one place, starting at
            // word 7.
            List<WordMatch> matches = utils.FindMatchingWords(doc, "Invoice No", 2, 0.2);

            Assert.Equal(7, Assert.Single(matches).WordId);
            // "Berlim" differs from "Berlin" by one letter and is still found; "Hamburg" does not
            // appear anywhere in the document.
            Assert.True(utils.ContainsWords(doc, "Berlim", 1, 0.2));
            Assert.False(utils.ContainsWords(doc, "Hamburg", 1, 0.2));
        }

        [Fact]
        public void ALocatorWithoutAlternativesHasNoCandidatesNoTableAndNoSubFieldsToAddTo()
        {
            // A locator with no alternatives gives an empty list and a null Table, with no
            // exception.
            ICandidateList list = doc.GetCandidateList("VendorASSA");
            Assert.Equal(0, list.Count);
            Assert.Null(list.Table);

            ICandidateList subFields = doc.GetCandidateList("VendorASSA.Name");
            // Adding to a sub-field list that has no alternative to copy its sub-fields from
            // throws NoSubFieldAlternativesException.
            Assert.Throws<NoSubFieldAlternativesException>(() => subFields.Add(new List<IWord> { doc.GetWord(0) }));
        }

        [Fact]
        public void AddedSubFieldCandidateGetsTheSubFieldsOfTheFirstAlternative()
        {
            var list = (SubFieldAlternatives)doc.GetCandidateList("Amount.Net");

            // Word 11 is the "119,00" word read through Amount.Total; Add returns the new
            // candidate's index, which is 1 after the single existing alternative.
            int index = list.Add(new List<IWord> { doc.GetWord(11) });

            Assert.Equal(1, index);
            Assert.Equal("119,00", list[1].Text);
            // The new alternative receives the sub-field set of alternative 0, so "Total" exists
            // on it.
            Assert.True(list.unwrap<CscXDocFieldAlternatives>()[1].SubFields.Exists["Total"]);
        }

        [Fact]
        public void ListCountsAlternativesAddedBehindItOnlyAfterSourceChanged()
        {
            var list = (Alternatives)doc.GetCandidateList("InvoiceNumber");
            Assert.Equal(2, list.Count);

            // An alternative created directly on the engine list can already be reached by index,
            // but Count keeps its earlier value until SourceChanged is called.
            list.unwrap<CscXDocFieldAlternatives>().Create().Text = "4712";
            Assert.Equal(2, list.Count);
            Assert.Equal("4712", list[2].Text);

            list.SourceChanged();
            Assert.Equal(3, list.Count);
        }

        [Fact]
        public void SortByWeightReordersTheEngineAlternatives()
        {
            // Sorting reorders the engine's own alternatives, so reading them straight from the
            // unwrapped document shows the new order.
            doc.GetCandidateList("InvoiceNumber").SortByWeight();

            CscXDocFieldAlternatives alternatives = doc.unwrap<CscXDocument>().Locators.ItemByName["InvoiceNumber"].Alternatives;
            Assert.Equal(new[] { "4711", "INV-4711" }, new[] { alternatives[0].Text, alternatives[1].Text });
            // The moved alternative keeps its word: its first word is still document word 9.
            Assert.Equal(9, alternatives[1].Words[0].IndexOnDocument);
        }

        [Fact]
        public void StorageTableRowsReachTheStoredValueOnCommit()
        {
            IStorageTable table = doc.GetStorageTable("tmpSettings");
            // Rows set through the wrapper aren't visible in a freshly read table until Commit;
            // row 1 is never set, so after the commit it is stored empty and the count is 3.
            table[0] = new[] { "GRL", "KEY", "1", "Setting", "" };
            table[2] = new[] { "TAB", "ROWS", "2", "Setting", "" };
            Assert.Equal(0, doc.GetStorageTable("tmpSettings").RowCount);

            table.Commit();

            IStorageTable stored = doc.GetStorageTable("tmpSettings");
            Assert.Equal(3, stored.RowCount);
            Assert.Empty(stored[1]);
            Assert.Equal("ROWS", stored[2][1]);
            // Reading past the last row and opening a storage table that doesn't exist both give
            // null.
            Assert.Null(stored[3]);
            Assert.Null(doc.GetStorageTable("missing"));
        }

        [Fact]
        public void LanguageConversionFoldsOtherScriptsUnlessModeIsNone()
        {
            IComponentUtils utils = factory.GetComponentUtils();
            // The Cyrillic mode transliterates to uppercase Latin, and the None mode returns the
            // text unchanged.
            Assert.Equal("MOSKVA", utils.ApplyLanguageConversion(LanguageTranslationMode.Cyrillic, "Москва"));
            Assert.Equal("Москва", utils.ApplyLanguageConversion(LanguageTranslationMode.None, "Москва", false));
        }

        [Fact]
        public void LanguageConversionFoldsAccentedLatinLettersToTheirOwnBaseLetter()
        {
            IComponentUtils utils = factory.GetComponentUtils();
            // Accented Latin letters fold to their own base letter (ł to L, ó to O, ı to I) even
            // under the Cyrillic mode.
            Assert.Equal("RAZEM DO ZAPLATY", utils.ApplyLanguageConversion(LanguageTranslationMode.Cyrillic, "Razem do zapłaty"));
            Assert.Equal("RESOLUCION", utils.ApplyLanguageConversion(LanguageTranslationMode.Cyrillic, "Resolución"));
            Assert.Equal("FATURA TUTARI", utils.ApplyLanguageConversion(LanguageTranslationMode.Cyrillic, "Fatura tutarı"));
        }

        [Fact]
        public void ProjectClassesAndDatabaseLocatorRegions()
        {
            XProject engineProject = Loader.LoadProject(Path.Combine("001_ICAL", "project.json"));
            var project = (Project)factory.GetProject(engineProject);

            // A class's Parent is the name of its parent class, and an unknown class name throws
            // ClassDoesNotExistException.
            Assert.Equal("Invoices", project.GetDocClassByName("InvoicesDE").Parent);
            Assert.Throws<ClassDoesNotExistException>(() => project.GetDocClassByName("Orders"));

            var settings = new AseSettings { FirstPageOnly = true };
            // Zone sizes are given in percent: 50 and 25 become region fractions of 0.5 and 0.25,
            // FirstPageOnly limits ActivePages to 1, and the region's percent-unit flag ends up
            // true.
            settings.PageZoneA.Width = 50;
            settings.PageZoneA.Height = 25;
            project.UpdateDatabaseLocatorRegions(engineProject["Invoices"].Locators["DB_Vendor"], settings);

            XRegion region = ((XRegions)engineProject["Invoices"].Locators["DB_Vendor"].LocatorRegions).Regions[0];
            Assert.Equal(new object[] { 0.5, 0.25, 1, true }, new object[] { region.Width, region.Height, region.ActivePages, region[CscLocatorRegionUnitPercent.CscLocRegionUnitPercentAll] });
        }
    }
}
