/*
 * Gathers and checks the candidate values that invoice line items are built from. It also holds
 * the header amounts and the per-column state used while rows are put together. The job's
 * constructor reads header amounts from the document, filters each table field's candidates
 * through wrappers that validate them, takes VAT-rate candidates from the discount candidates and
 * the configured rates, and scans early page text for column-order keywords. LineItem tracks the
 * vertical extent of one row's cells, so other candidates can be tested for belonging to that row.
 * LineItemsExtractionCandidate wraps a single candidate, looks up its text line and page image on
 * demand, and turns amount text into a number string with a dot as the decimal point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.Invoices.Event.Field;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Engine.LineItems
{
    /// <summary>
    /// All candidate collection happens in the constructor, so every candidate list is ready once
    /// the object exists; AddLineItems then collects rows one at a time.
    /// </summary>
    public class LineItemsExtractionJob
    {
        /// <summary>
        /// Shared by the unit-price, discount and VAT-rate columns, while the quantity column is
        /// created with 0 instead.
        /// </summary>
        private const int positionRight = 2400;

        private ProjectContext ctx;
        /// <summary>
        /// Both rate caches stay null until their property is first read; an empty list is cached
        /// too, so the settings are read at most once per job.
        /// </summary>
        private List<double> primaryVATRates;
        private List<double> secondaryVATRates;

        /// <summary>
        /// ClearTable empties this table by deleting its rows.
        /// </summary>
        public ITable Table { get; set; }

        private InvoiceDocument doc;
        public InvoiceDocument Document
        {
            get { return doc; }
        }
        public double Subtotal { get; set; }
        public double Total { get; set; }
        public double Tax { get; set; }
        public double Freight { get; set; }
        public double Pst { get; set; }
        public double Hst { get; set; }

        /// <summary>
        /// Takes the other charges out of the total: Total 119, Tax 19 and no freight, PST or HST
        /// gives 100. Charges whose fields are missing or unset count as 0 (see GetAmount).
        /// </summary>
        public double CalculatedSubtotal
        {
            get { return Total - Tax - Freight - Pst - Hst; }
        }

        /// <summary>
        /// Set only in the constructor, from the keyword scan of the first pages' text.
        /// </summary>
        public bool UnitPriceLeftOfQuantity { get; private set; }

        /// <summary>
        /// Each list is filled by InitializeCandidates; VATRateCandidates is drawn from
        /// DiscountCandidates, so one candidate can sit in both lists.
        /// </summary>
        public List<ICandidate> LineTotalCandidates { get; set; }
        public List<ICandidate> UnitPriceCandidates { get; set; }
        public List<ICandidate> QuantityCandidates { get; set; }
        public List<ICandidate> MaterialNoCandidates { get; set; }       
        public List<ICandidate> UOMCandidates { get; set; }
        public List<ICandidate> DiscountCandidates { get; set; }
        public List<ICandidate> PriceUnitCandidates { get; set; }
        public List<ICandidate> VATRateCandidates { get; set; }
        public List<double> PrimaryVATRates
        {
            get 
            {
                if (primaryVATRates == null)
                {
                    primaryVATRates = GetVatRates("PrimaryRates");
                }
                return primaryVATRates;
            }
        }
        public List<double> SecondaryVATRates
        {
            get
            {
                if (secondaryVATRates == null)
                {
                    secondaryVATRates = GetVatRates("SecondaryRates");
                }
                return secondaryVATRates;
            }
        }

        /// <summary>
        /// Rows should be added through AddLineItems so that the column objects and LineItemsTotal
        /// stay in step with this list.
        /// </summary>
        internal List<LineItem> LineItems { get; set; } = new List<LineItem>();

        internal ExtractedColumn QuantityCol { get; private set; } = new ExtractedColumn(0);
        internal ExtractedColumn UnitPriceCol { get; private set; } = new ExtractedColumn(positionRight);
        internal ExtractedColumn DiscountCol { get; private set; } = new ExtractedColumn(positionRight);
        internal ExtractedColumn VatRateCol { get; private set; } = new ExtractedColumn(positionRight);

        public LineItemsExtractionJob(ProjectContext ctx, InvoiceDocument doc, ITable table)
        {
            this.ctx = ctx;
            this.doc = doc;
            this.Table = table;
            
            // Amounts are read before candidates, and the column-order keyword scan runs last on
            // the raw work text.
            InitializeAmounts();
            InitializeCandidates();
            var worktext = GetWorktext(doc.Workdoc);
            // True only when none of the keywords appears. Lines are reduced by FormatTextToAZ09
            // and uppercased before matching, and they are joined with no separator, so a keyword
            // can also match across the end of one line and the start of the next.
            UnitPriceLeftOfQuantity = !StringUtils.ContainsAny(worktext,
                new string[] { "EGYSEGARMENNY", "PRISANTAL", "PREISANZAHL", "UNITPRICEQUANTITY" });
        }

        /// <summary>
        /// Parses a comma-separated setting from the TAX section, for example "19,7,0" gives [19,
        /// 7]. Values of zero or below are dropped, so a zero rate is matched separately by its
        /// text in GetCandidatesForVATRate. An empty setting yields an empty list.
        /// </summary>
        private List<double> GetVatRates(string key)
        {
            var temp = new List<double>();
            var str = ctx.Settings.GetStringSetting("TAX", key, "");
            var tokens = StringUtils.Split(str, ',');
            foreach (var token in tokens)
            {
                var number = StringUtils.ToDouble(token);
                if (number > 0)
                {
                    temp.Add(number);
                }
            }
            return temp;
        }


        public IFieldAccessor GetField(string fieldName)
        {
            // Every candidate list below comes from the accessor returned here, and the filters
            // delete rejected candidates from that accessor's own list, not just from the returned
            // copy.
            return doc.GetFieldAccessor(fieldName, true);
        }
        
        private double GetAmount(IFieldAccessor field)
        {
            // A missing or unset field yields 0, so absent charges don't change
            // CalculatedSubtotal.
            if (field != null && field.IsSet())
            {
                return AmountUtils.Convert(field.Text, doc.Workdoc.Id, doc.Tolerance.NoDecimalPlaces);
            }
            else
            {
                return 0;
            }
        }
        private void InitializeAmounts()
        {
            // Subtotal and Tax come already as numbers from the amount accessor, while the other
            // amounts are converted from field text using the document's decimal-places setting.
            Subtotal = doc.AmountFieldAccessor.NetAmount;
            Total = GetAmount(doc.AmountFieldAccessor.Total);
            Tax = doc.AmountFieldAccessor.TaxAmount;
            Freight = GetAmount(doc.AmountFieldAccessor.Freight);
            Pst = GetAmount(doc.AmountFieldAccessor.PST);
            Hst = GetAmount(doc.AmountFieldAccessor.HST);
        }

        private void InitializeCandidates()
        {
            LineTotalCandidates = GetCandidatesForTableAmount(GetField("LineTotal"), true);
            UnitPriceCandidates = GetCandidatesForTableAmount(GetField("UnitPrice"), false);
            QuantityCandidates = GetCandidatesForQuantity(GetField("Quantity"));
            MaterialNoCandidates = GetCandidatesForAdditionalField(GetField("MaterialNo"));
            UOMCandidates = GetCandidatesForAdditionalField(GetField("UOM"));
            DiscountCandidates = GetCandidatesForDiscount(GetField("Discount"));
            // Must follow the discount step: VAT rates are picked from the discount candidates
            // that have already been validated.
            VATRateCandidates = GetCandidatesForVATRate(DiscountCandidates);

            // Price-unit candidates are not validated; all are kept with their weight set to 0,
            // like the additional fields.
            var priceUnit = GetField("PriceUnit");
            PriceUnitCandidates = new List<ICandidate>();
            for (int i = 0; i < priceUnit.Candidates.Count; i++)
            {
                ICandidate priceUnitCandidate = priceUnit.Candidates[i];
                priceUnitCandidate.Weight = 0;
                PriceUnitCandidates.Add(priceUnitCandidate);
            }
        }

        /// <summary>
        /// Wraps each candidate as a table amount and keeps those that pass Validate. On a document
        /// that uses decimals, fewer than six survivors triggers a second pass with the last flag
        /// set. Line totals are then ordered by page and top; unit prices by text line and left
        /// edge.
        /// </summary>
        private List<ICandidate> GetCandidatesForTableAmount(IFieldAccessor field, bool lineTotal)
        {
            var candidates = new List<ICandidate>();
            RemoveCandidatesFromFapioOrBackingSheets(field);
            // First-pass rejects are only recorded here, so that a second pass can still see and
            // re-evaluate them.
            var remove = new List<int>();
            // Walks backwards and inserts at the front, so the result keeps the field's original
            // order.
            for (int i = field.Candidates.Count - 1; i >= 0; --i)
            {
                var amountCandidate = new TableAmountCandidate(ctx, doc, field.Candidates[i], lineTotal, false);
                if (!amountCandidate.Validate())
                {                   
                    remove.Add(i);
                }
                else
                {
                    candidates.Insert(0, amountCandidate.Candidate);
                }
            }
            // For example, with decimals allowed and only 4 valid candidates, all candidates are
            // checked again with the last flag true. Those failing this time are deleted at once,
            // and the first-pass list is cleared so earlier rejects that now pass survive.
            if (!doc.Tolerance.NoDecimalPlaces && candidates.Count < 6)
            {
                candidates.Clear();
                remove.Clear();
                for (int i = field.Candidates.Count - 1; i >= 0; --i)
                {
                    var amountCandidate = new TableAmountCandidate(ctx, doc, field.Candidates[i], lineTotal, true);
                    if (!amountCandidate.Validate())
                    {
                        field.Candidates.Remove(i);
                    }
                    else
                    {
                        candidates.Insert(0, amountCandidate.Candidate);
                    }
                }
            }
            // The indices were recorded from highest to lowest, so each deletion leaves the
            // remaining indices pointing at the right items.
            foreach (int idx in remove)
                field.Candidates.Remove(idx);
            if (lineTotal)
            {
                candidates.Sort((ICandidate c1, ICandidate c2) =>
                {
                    // Line totals run in reading order down the pages: first by page, then by
                    // vertical position.
                    if (c1.PageIndex != c2.PageIndex)
                        return c1.PageIndex.CompareTo(c2.PageIndex);
                    return c1.Top.CompareTo(c2.Top);
                });
            }
            else
            {
                candidates.Sort((ICandidate c1, ICandidate c2) =>
                {
                    // Unit prices are grouped by the text line of their first word and ordered
                    // left to right within a line.
                    if (doc.Workdoc.GetWord(c1.GetWordID(0)).LineIndex != doc.Workdoc.GetWord(c2.GetWordID(0)).LineIndex)
                        return doc.Workdoc.GetWord(c1.GetWordID(0)).LineIndex.CompareTo(doc.Workdoc.GetWord(c2.GetWordID(0)).LineIndex);
                    return c1.Left.CompareTo(c2.Left);
                });
            }
            return candidates;
        }
        /// <summary>
        /// Same page filtering and validation as the table amounts, but with no retry and no
        /// sorting; invalid candidates are deleted from the field straight away.
        /// </summary>
        private List<ICandidate> GetCandidatesForQuantity(IFieldAccessor field)
        {
            List<ICandidate> candidates = new List<ICandidate>();
            RemoveCandidatesFromFapioOrBackingSheets(field);

            for (int i = field.Candidates.Count - 1; i >= 0; --i)
            {
                var quantityCandidate = new QuantityCandidate(ctx, doc, field.Candidates[i]);
                if (!quantityCandidate.Validate())
                {
                    field.Candidates.Remove(i);
                }
                else
                {
                    candidates.Insert(0, quantityCandidate.Candidate);
                }
            }
            return candidates;
        }
        /// <summary>
        /// No validation: every candidate is kept, with its weight reset to 0.
        /// </summary>
        private static List<ICandidate> GetCandidatesForAdditionalField(IFieldAccessor field)
        {
            List<ICandidate> candidates = new List<ICandidate>();

            for (int i = 0; i < field.Candidates.Count; i++)
            {
                ICandidate candidate = field.Candidates[i];
                candidate.Weight = 0;
                candidates.Add(candidate);
            }
            return candidates;
        }
        /// <summary>
        /// Unlike amounts and quantities, discount candidates are not filtered by page before
        /// validation.
        /// </summary>
        private List<ICandidate> GetCandidatesForDiscount(IFieldAccessor field)
        {
            List<ICandidate> candidates = new List<ICandidate>();

            for (int i = field.Candidates.Count - 1; i >= 0; --i)
            {
                var discountCandidate = new DiscountCandidate(ctx, doc, field.Candidates[i]);
                if (!discountCandidate.Validate())
                {
                    field.Candidates.Remove(i);
                }
                else
                {
                    candidates.Insert(0, discountCandidate.Candidate);
                }
            }

            return candidates;
        }
        /// <summary>
        /// Returns nothing when no rates are configured. Otherwise it keeps a discount candidate
        /// whose converted value equals a primary rate, or else a secondary rate, or else whose
        /// text is written as a zero such as "0.00". With primary rates [19, 7], a candidate "7" is
        /// kept and "5" is not.
        /// </summary>
        private List<ICandidate> GetCandidatesForVATRate(List<ICandidate> discountCandidates)
        {
            var vatRateCandidates = new List<ICandidate>();
            if (PrimaryVATRates.Count == 0 && SecondaryVATRates.Count == 0)
            {
                return vatRateCandidates;
            }
            foreach (var candidate in discountCandidates)
            {
                // Converted with decimals allowed, whatever the document's tolerance, so "19.00"
                // can match a configured 19.
                var percentage = AmountUtils.Convert(candidate.Text, doc.Workdoc.Id, false);
                var found = false;
                foreach (var p in PrimaryVATRates)
                {
                    if (p == percentage)
                    {
                        vatRateCandidates.Add(candidate);
                        found = true;
                    }
                }
                if (!found)
                {
                    foreach (var s in SecondaryVATRates)
                    {
                        if (s == percentage)
                        {
                            vatRateCandidates.Add(candidate);
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        var innerText = candidate.Text;
                        // Zero needs this text check because GetVatRates never stores rates of
                        // zero or below.
                        if (innerText == "0" || innerText == "0.00" || innerText == "0,0" || innerText == "0.0")
                        {
                            vatRateCandidates.Add(candidate);
                        }
                    }
                }
            }
            return vatRateCandidates;
        }

        

        private void RemoveCandidatesFromFapioOrBackingSheets(IFieldAccessor field)
        {
            // Chinese-class documents drop first-page candidates; all others go through the
            // backing-sheet filter instead.
            if (doc.ChineseClass)
            {
                RemoveCandidatesFromFapio(doc.Workdoc, field.Candidates);
            }
            else
            {
                FieldPostEvaluateEventHandler.RemoveCandidatesFromBackingSheets(doc.Workdoc, field.Candidates);
            }
        }
        /// <summary>
        /// Single-page documents keep everything; otherwise every candidate on page index 0 is
        /// removed, walking backwards so the indices stay valid.
        /// </summary>
        private static void RemoveCandidatesFromFapio(IWorkdoc doc, ICandidateList candidates)
        {
            if (doc.PageCount == 1)
                return;
            for (int i = candidates.Count - 1; i >= 0; --i)
            {
                if (candidates[i].PageIndex == 0)
                {
                    candidates.Remove(i);
                }
            }
        }
        public void ClearTable()
        {
            // Deletes from the last row down, so deleting a row never shifts one that is still to
            // be deleted.
            for (int i = Table.RowCount - 1; i >= 0; i--)
            {
                Table.DeleteRow(i);
            }
        }
        /// <summary>
        /// Concatenates the reduced, uppercased text of the lines until the first line with a page
        /// index above 1; lines after that point are not read even if they sit on earlier pages.
        /// </summary>
        private static string GetWorktext(IWorkdoc doc)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < doc.TextLineCount; i++)
            {
                ITextBlock line = doc.GetTextLine(i);
                if (line.PageIndex > 1)
                    break;
                if (!string.IsNullOrEmpty(line.Text))
                {
                    sb.Append(StringUtils.FormatTextToAZ09(line.Text).ToUpper());
                }
            }
            return sb.ToString();
        }

        internal double LineItemsTotal { get; private set; }

        /// <summary>
        /// Adds the row and feeds its quantity, unit price, discount and VAT rate into the matching
        /// columns. The row's Total must be set, because its text is converted and added to
        /// LineItemsTotal with the same decimal setting as the header amounts.
        /// </summary>
        internal void AddLineItems(LineItem lineItem)
        {
            this.LineItems.Add(lineItem);
            this.QuantityCol.Add(lineItem.Quantity);
            this.UnitPriceCol.Add(lineItem.UnitPrice);
            this.DiscountCol.Add(lineItem.Discount);
            this.VatRateCol.Add(lineItem.VATRate);
            LineItemsTotal += AmountUtils.Convert(lineItem.Total.Text, doc.Workdoc.Id, doc.Tolerance.NoDecimalPlaces);
        }
    }

    /// <summary>
    /// Each setter stores the cell and widens the row's vertical limits. Replacing a cell later
    /// does not shrink the limits the old cell set.
    /// </summary>
    internal class LineItem
    {
        private ICandidate total;
        private ICandidate quantity;
        private ICandidate unitPrice;
        private ICandidate uom;
        private ICandidate materialNo;
        private ICandidate discount;
        private ICandidate priceUnit;
        private ICandidate vatRate;
        private ICandidate vatAmount;

        /// <summary>
        /// The cell lying highest and the cell lying lowest on the page so far; together they bound
        /// the row vertically.
        /// </summary>
        private ICandidate mostTop;
        private ICandidate mostBottom;
        private bool skewed = false;

        public ICandidate Total
        {
            get { return total; }
            set { total = value; UpdateLimits(value); }
        }
        public ICandidate Quantity
        {
            get { return quantity; }
            set { quantity = value; UpdateLimits(value); }
        }
        public ICandidate UnitPrice
        {
            get { return unitPrice; }
            set { unitPrice = value; UpdateLimits(value); }
        }
        public ICandidate UOM
        {
            get { return uom; }
            set { uom = value; UpdateLimits(value); }
        }
        public ICandidate MaterialNo
        {
            get { return materialNo; }
            set { materialNo = value; UpdateLimits(value); }
        }
        public ICandidate Discount
        {
            get { return discount; }
            set { discount = value; UpdateLimits(value); }
        }
        public ICandidate PriceUnit
        {
            get { return priceUnit; }
            set { priceUnit = value; UpdateLimits(value); }
        }
        public ICandidate VATRate
        {
            get { return vatRate; }
            set { vatRate = value; UpdateLimits(value); }
        }
        public ICandidate VATAmount
        {
            get { return vatAmount; }
            set { vatAmount = value; UpdateLimits(value); }
        }

        /// <summary>
        /// A cell becomes mostTop only if it lies entirely above the current one, and mostBottom
        /// only if it lies entirely below. For example, a total at Top 100 and Height 20 followed
        /// by a quantity at Top 125 makes the quantity mostBottom. The tops then differ by 25,
        /// which is more than 10, so the row is marked skewed.
        /// </summary>
        private void UpdateLimits(ICandidate candidate)
        {
            if (candidate != null)
            {
                if (mostTop == null || candidate.Top + candidate.Height < mostTop.Top)
                {
                    mostTop = candidate;
                }
                if (mostBottom == null || candidate.Top > mostBottom.Top + mostBottom.Height)
                {
                    mostBottom = candidate;
                }
                skewed = Math.Abs(mostTop.Top - mostBottom.Top) > 10; // tolerance
            }
        }
        public bool IntersectsVertically(ICandidate candidate)
        {
            // Page equality is checked against mostTop only.
            if ((mostTop == null) || (mostBottom == null) || (candidate.PageIndex != mostTop.PageIndex))
                return false;

            // Rejects a candidate lying wholly below the lowest cell or wholly above the highest
            // one.
            if (candidate.Top > mostBottom.Top + mostBottom.Height ||
                (candidate.Top + candidate.Height) < mostTop.Top)
            {
                return false;
            }

            // On a skewed row the whole band is too tall, so the candidate is instead compared
            // with the cell horizontally nearest to it. The discount and VAT-amount cells are not
            // considered.
            if (skewed)
            {
                // Find closest candidate
                var candidates = new ICandidate[] { total, quantity, unitPrice, priceUnit, uom, materialNo, vatRate };
                ICandidate closest = null;
                int minDist = int.MaxValue;
                foreach (var c in candidates)
                {
                    if (c != null)
                    {
                        // The horizontal gap between the two boxes; it goes negative when they
                        // overlap, so an overlapping cell wins over any separated one.
                        var dist = c.Left < candidate.Left ? candidate.Left - (c.Left + c.Width) : c.Left - (candidate.Left + candidate.Width);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            closest = c;
                        }
                    }
                }
                // Accepted only if the candidate starts above the closest cell's bottom. With the
                // closest cell at Top 100 and Height 20, Top 115 passes and Top 125 fails.
                return candidate.Top < closest.Top + closest.Height;
            }

            return true;
        }
    }
    
    /// <summary>
    /// Base wrapper for line-item candidates, holding the document and context plus cached line and
    /// image lookups.
    /// </summary>
    class LineItemsExtractionCandidate : CandidateWrapper
    {
        /// <summary>
        /// The vendor-country code that CleanAmount treats as English notation when the document's
        /// notation is undetected.
        /// </summary>
        public const String VendorCountry = "EN";

        protected ProjectContext ctx;
        protected InvoiceDocument doc;

        private IImage image;
        private ITextBlock line;

        protected long timeImage;

        public LineItemsExtractionCandidate(ProjectContext ctx, InvoiceDocument doc, ICandidate candidate)
             : base(candidate)
        {
            this.doc = doc;
            this.ctx = ctx;
        }

        /// <summary>
        /// Cached after the first lookup that returns a line; a null result is looked up again on
        /// the next access.
        /// </summary>
        public ITextBlock Line
        {
            get
            {
                if (line == null)
                {
                    line = doc.GetTextLine(this);
                }
                return line;
            }
        }

        /// <summary>
        /// Null when the candidate has no text line.
        /// </summary>
        public String LineText
        {
            get
            {
                return (Line != null) ? Line.Text : null;
            }


        }
        /// <summary>
        /// These helpers pass straight to the document's position comparator; the line and below
        /// checks default to a tolerance of 20.
        /// </summary>
        protected bool IsSamePosition(IFieldAccessor field)
        {
            return doc.PositionComparator.IsSamePosition(this, field, 0);
        }
        protected bool IsInSameLine(IFieldAccessor field, int tolerance = 20)
        {
            return doc.PositionComparator.IsInSameLine(this, field, tolerance);
        }
        protected bool IsBelow(IFieldAccessor field, int minDistance = 20)
        {
            return doc.PositionComparator.IsBelow(this, field, minDistance);
        }
        /// <summary>
        /// Rewrites the candidate's Text into digits with at most one '.' decimal point and an
        /// optional leading '-'. It decides, through the steps below, whether each separator groups
        /// thousands or marks decimals. noDecimals only affects the three-trailing-digits rule;
        /// decimalsInserted only stops the length-based notation check.
        /// </summary>
        internal void CleanAmount(bool isAmount /* <- `false` if it is UnitPrice */, string vendorCountry, bool noDecimals, bool decimalsInserted)
        {
            char decimalSeparator = '.';
            char thousandSeparator = ',';
            // Check if number is negative
            bool isNegative = Text.StartsWith("-") || Text.EndsWith("-") || (Text.StartsWith("(") && Text.EndsWith(")"));

            // The sign is read from the raw text before the character filter below drops '-' and
            // parentheses; it is put back at the end.
            var isGermanNotation = false;
            var isEnglishNotation = false;

            // A notation already detected on the document wins; otherwise the vendor country and
            // then the separator position decide.
            switch (doc.DecimalNotation)
            {
                case DecimalNotation.German: //detected as german notation
                    isGermanNotation = true; //tend towards german interpretation
                    isEnglishNotation = false;
                    break;
                case DecimalNotation.English: //detected as english notation
                    isEnglishNotation = true; //tend towards english interpretation
                    isGermanNotation = false;
                    break;
                default: // not detected
                    // "DE" tends to German notation, and the class's VendorCountry code to
                    // English.
                    isGermanNotation = vendorCountry == "DE";
                    isEnglishNotation = vendorCountry == LineItemsExtractionCandidate.VendorCountry;
                    if (isAmount && !decimalsInserted && Text.Length > 3)
                    {
                        // Second line of defense: it's detection based on length.
                        // Notation will be detected according to the separator used before the last 
                        // two (three if negative) numbers. 1,050.98 is english notation (1.050,98 german)
                        if (Text.CharIs(-3, '.'))
                        {
                            isEnglishNotation = true;
                            isGermanNotation = false;
                            // Storing the notation on the document makes later candidates of the
                            // same document take the first or second case above instead of
                            // guessing again.
                            doc.DecimalNotation = DecimalNotation.English;
                        }
                        else if (Text.CharIs(-3, ','))
                        {
                            isEnglishNotation = false;
                            isGermanNotation = true;
                            doc.DecimalNotation = DecimalNotation.German;
                        }
                    }
                    break;
            }
            // A single dash followed by two digits is used as decimal separator, e.g "12-50"
            if (StringUtils.CountCharacter(Text, '-') == 1)
            {
                // For example, "12-50" becomes "12.50". "382.99-" splits into "382.99" and an
                // empty part, so it is left to the sign handling instead.
                var array = this.Text.Split(new char[] { '-' });
                if (array.Length == 2 && array[1].Length == 2 &&
                    array[0].IsDigits() && array[1].IsDigits())
                {
                    Substitute(array[0].Length, 1, ".");
                }
            }
            // Without decimals, a separator before the last three digits is a thousands separator
            if (isAmount && noDecimals && (Text.Length > 3) && Text.Substring((Text.Length - 3)).IsDigits() && Text.CharIs(-4, ',', '.'))
            {
                // For example, with noDecimals set, "1.250" becomes "1250".
                RemoveAllChars((c) => c.Equals('.') || c.Equals(','));
            }
            // Remove all chars except digits, decimal and thousands separators
            RemoveAllChars((c) => !Char.IsDigit(c) && c != decimalSeparator && c != thousandSeparator);
            // Remove trailing decimal or thousand separators
            while (Text.CharIs(-1, ',', '.'))
            {
                // "12." becomes "12" before the separator positions are measured.
                Remove(Text.Length - 1, 1);
            }
            // From here '.' counts as the decimal point and ',' as grouping. The cases below swap,
            // remove or keep them, and any ',' still left is deleted at the end.
            int indexOfDecimal = Text.IndexOf(decimalSeparator);
            int indexOfThousands = Text.IndexOf(thousandSeparator);
            // Second case, commas only. If the first comma is followed by one or two characters,
            // or the value is an amount, or it is a German-notation unit price, the last comma
            // becomes the point and the other commas are dropped. So "4562001,43" becomes
            // "4562001.43", and the amount "550,000,000" becomes "550000.000". Otherwise the final
            // step removes every comma, so the same unit price in other notation becomes
            // "550000000".
            int lastIndexOfDecimal = Text.LastIndexOf(decimalSeparator);
            // Third case, dots only. One, two or four characters after the first dot keep it as a
            // decimal point, as in "12.5" or "80.0000". Otherwise, for amounts or English
            // notation, three or more characters after it remove every dot, so "370.000" becomes
            // "370000" and "1.234.567" becomes "1234567".
            int lastIndexOfThousands = Text.LastIndexOf(thousandSeparator);
            // First case, both separators. The roles are swapped (dots removed, first comma made
            // the point) when the first comma has one or two characters after it, when a single
            // dot sits four places before a single comma, or for German-notation amounts. So
            // "50.258,00" becomes "50258.00" and "1.234,567" becomes "1234.567". Otherwise the
            // commas are dropped, so "1,050.98" becomes "1050.98" when not German.
            if (indexOfDecimal > -1 && indexOfThousands > -1)
            {
                /** 
                   * 1. There are both decimal & thousands separators
                   * 1.1 Check first if thousands length is less than 3, if it is,
                       * then thousands separator should be considered as decimal separator. So swap it 
                       *   - tolerance of two chars for case of second case of1st defence when we don't want toconsider
                       * dot as decimal separator (eg: 258.00 should be 2580)
                   * 1.2 If not, thousands separator should be considered as thousands separator so do nothing             
                   **/
                if (Text.Length - indexOfThousands == 3 ||
                    Text.Length - indexOfThousands == 2 ||
                    (indexOfDecimal == lastIndexOfDecimal && // decimal same as last index of decimal
                    indexOfThousands == lastIndexOfThousands && // thousands same as last index of thousands
                    (indexOfThousands - lastIndexOfDecimal) == 4 &&
                    indexOfDecimal > 0) ||
                    (Text.Length - indexOfThousands == 2 && isGermanNotation && !isAmount) || // TWO decimal chars that can only be decimal and tend to german notation and is unitPrice
                    isGermanNotation && isAmount) // tend to german notation and is amount
                {
                    // i.e 258,00€ or 50.258,00€ or 1,050.98 ()

                    // swap decimal and thousands separator
                    RemoveAllChars((c) => c == decimalSeparator); // remove thousands separator chars
                    // decimal separator to thousands
                    Substitute(Text.IndexOf(thousandSeparator), 1, decimalSeparator.ToString());
                }
                else
                {
                    // i.e 258.00€ or 50,258.00€ or 52.308,09
                    // remove thousands separator
                    RemoveAllChars((c) => c == thousandSeparator);
                }
            }
            else if (indexOfDecimal < 0 && indexOfThousands > -1)
            {
                /**
                   * 2. There are thousands separators and no decimal separator   
                   * 2.1 If length is three or two chars it is considered decimal separator and is change by a point 
                   **/
                if (Text.Length - indexOfThousands == 3 ||
                    Text.Length - indexOfThousands == 2 ||
                    ((Text.Length - indexOfThousands) >= 4 && isGermanNotation && !isAmount) ||
                    isAmount)
                {

                    // i.e 4562001,43 or 550000,000

                    // remove thousand points, e.g 30.000,000
                    RemoveAllChars(c => c == decimalSeparator);
                    // thousands separator to point, e.g 30,000.000
                    Substitute(Text.LastIndexOf(thousandSeparator), 1, decimalSeparator.ToString());
                    // remove comma, e.g 30000.000
                    RemoveAllChars((c) => c == thousandSeparator);
                }
                /** 
                     * 2.2 Else if length is 3 or 5, keep both since they are obviously a thousands separators.
                     * i.e: 550,000.000 or 550,000,000
                     */
            }
            else if (indexOfDecimal > -1 && ((Text.Length - indexOfDecimal) != 3 && (Text.Length - indexOfDecimal) != 2 && (Text.Length - indexOfDecimal) != 5))
            {
                /** 
                     * 3. There are decimal separators and no thousands separator   
                     * 3.1 If length is not three or two or 5 chars it is considered thousands separator and removed 
                     * If it is EnglishNotation it is removed anyway no matter the length
                     **/
                if ((Text.Length - indexOfDecimal) >= 4 && (isEnglishNotation || isAmount))
                {
                    // i.e 370.000 or 1050.055 or 80.0000
                    RemoveAllChars((c) => c == decimalSeparator);
                }
            }

            // remove reminding thousands
            RemoveAllChars((c) => c == thousandSeparator);
            // Convert special negative amounts to normal amounts, e.g 382.99-, 54,287.73-, 22.643,81-, 7,249.00-
            if (isNegative)
            {
                // For example, "(54.20)" was stripped to "54.20" and becomes "-54.20" here.
                Insert(0, "-");
            }
        }

        protected void RemoveAllChars(Func<Char, bool> predicate)
        {
            // Walks backwards and re-reads Text after each removal, so deleting one character
            // never shifts a character that is still to be checked.
            for (int i = Text.Length - 1; i >= 0; i--)
            {
                if (predicate(Text[i]))
                {
                    Remove(i, 1);
                }
            }
        }
        protected IImage Image
        {
            get
            {
                // Loaded only on first access, for the candidate's own page; timeImage records how
                // long that single load took.
                if (image == null)
                {
                    DateTime t1 = DateTime.Now;
                    image = doc.Workdoc.GetImage(this.PageIndex);
                    timeImage = (DateTime.Now - t1).Milliseconds;
                }
                return image;
            }
        }

        internal void RemoveString(string str)
        {
            // Passes the work to CandidateCleaner, which edits this wrapper's candidate text.
            CandidateCleaner.RemoveStringFromCandidate(this, str);
        }
    }
}
