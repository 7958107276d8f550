using System;
using System.Collections.Generic;
using System.Text;

namespace ICAL.Invoices.LinePairing.Data
{
    /// <summary>
    /// A class in which all extracted information is stored.
    /// Each document has to comply with this interface.
    /// </summary>
    public class Document : IDocument
    {
        private readonly Dictionary<string, float> miscAmounts = new Dictionary<string, float>();

        private readonly List<string> textLines = new List<string>();

        public Document()
        {
            VATTable = new List<VATTableRow>();
            // Default tolerance of 0.011 for each of the three values, slightly above one cent so
            // float rounding of two-decimal amounts passes.
            Tolerance = new Invoices.Data.Tolerance(0.011f, 0.011f, 0.011f);
            PONumberCandidates = new List<IFieldCandidate>();
        }

        /// <summary>
        /// Rebuilt on every read; each line ends with "\n", including the last, so an empty
        /// document gives an empty string.
        /// </summary>
        public string Text
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var line in textLines)
                {
                    sb.Append(line);
                    sb.Append("\n");
                }

                return sb.ToString();
            }
        }

        public string PONumber { get; set; }
        public List<IFieldCandidate> PONumberCandidates { get; set; }

        public string CompanyCode { get; set; }

        public string InvoiceNumber { get; set; }

        public string POType { get; set; }

        public bool ThirdPartyFreight { get; set; }

        /// <summary>
        /// The reason code if the invoice is marked as invalid.
        /// </summary>
        public InvalidReasonCode InvalidReason { get; set; }

        public string VendorID { get; set; }

        public string DocumentType { get; set; }

        public float AmountTax { get; set; }

        public float? ICMS { get; set; }

        public float? ISRRetention { get; set; }

        public float AmountWithholdingTax { get; set; }

        public float AmountTotal { get; set; }

        public float PST { get; set; }

        public float? HST { get; set; }

        public List<VATTableRow> VATTable { get; set; }

        public Invoices.Data.Tolerance Tolerance { get; set; }

        public string POExtension { get; set; }

        /// <summary>
        /// Field controling if the limit value should be taken from PO colunm or calculated as a difference between
        /// previous and current line values. Not explicitly handled by the line pairing
        /// </summary>
        public bool MultiLineLimits { get; set; }

        /// <summary>
        /// Returns the zero-based index of the added line, which is what FieldCandidate.LineNo is
        /// expected to hold.
        /// </summary>
        public int AddTextLine(string line)
        {
            var lineno = textLines.Count;
            textLines.Add(line);
            return lineno;
        }

        public string GetTextLine(int idx)
        {
            return textLines[idx];
        }

        public void SetFieldValue(string fieldName, float amount)
        {
            miscAmounts[fieldName] = amount;
        }

        public float GetFieldValueAsAmount(string fieldName)
        {
            // A field that was never set reads as 0, so "absent" and "zero" cannot be told apart.
            return !miscAmounts.ContainsKey(fieldName) ? 0 : miscAmounts[fieldName];
        }

        /// <summary>
        /// Return potential line number based on position of the candidate.
        /// </summary>
        public string GetLineNo(IFieldCandidate candidate)
        {
            var text = candidate.Text;
            var candidateLine = candidate as FieldCandidate;
            // Only FieldCandidate carries a line number; other IFieldCandidate types, or a LineNo
            // past the end, give null.
            var src = candidateLine != null && candidateLine.LineNo < textLines.Count
                     ? textLines[candidateLine.LineNo]
                     : null;
            if (src != null)
            {
                var idx = text != null ? src.IndexOf(text) : -1;

                // Requires at least two characters after the candidate text, so a candidate at the
                // very end of its line yields null.
                if (idx > -1 && src.Length > idx + text.Length + 1)
                {
                    var tail = src.Substring(idx + text.Length).Trim().Split(new[] { ' ', '\t' });
                    var iO = -1;
                    var ii = 0;
                    foreach (var tf in tail)
                    {
                        // Returns the first integer token whose start lies within 25 characters of
                        // tokens after the candidate, e.g. "ABC 7" gives "7". ii counts token
                        // lengths only, not separators.
                        if (ii < 25 && int.TryParse(tf, out iO))
                            return iO.ToString();

                        ii += tf.Length;
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Candidate with all additional information required.
    /// </summary>
    public class FieldCandidate : IFieldCandidate
    {
        public FieldCandidate() 
        { 
            Location = new Location();
            PageNo = 1;
        }

        public Location Location { get; set; }

        /// <summary>
        /// If the PDF contains multiple pages, this tells us on which page we found the field.
        /// </summary>
        public int PageNo { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Line number in the Document.
        /// Only for extraction purposes (cannot be correctly set after keyword detection / filtering).
        /// </summary>
        public int LineNo { get; set; }
    }

    public class LineItemsTableRow
    {
        public LineItemsTableRow()
        {
            PageNo = 1;
            Location = new Location();
        }

        public string PO { get; set; }
        public string Line { get; set; }
        public string MaterialNo { get; set; } 
        public string Description { get; set; }
        public float Quantity { get; set; }
        public string UnitOfMeasurement { get; set; } 
        public float UnitPrice { get; set; }
        public float PriceUnit { get; set; }
        public float Discount { get; set; }
        public float Total { get; set; }
        public string Category { get; set; }
        public float? VATRate { get; set; }
        public float? VATAmount { get; set; }
        public string GLAccount { get; set; }
        public Location Location { get; set; }

        /// <summary>
        /// The literal "X" in Line marks a row that is excluded from matching.
        /// </summary>
        internal bool Match => Line != "X";

        /// <summary>
        /// If the PDF contains multiple pages, this tells us on which page we found the field.
        /// </summary>
        public int PageNo { get; set; }

        internal bool CopiedToLineData { get; set; }

        public override string ToString()
        {
            return PO + " " + Line + " " + MaterialNo + " " + Description + " "
                   + Quantity + " " + UnitOfMeasurement + " " + UnitPrice + " = " + Total;
        }
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(int top, int left, int bottom, int right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        /// <summary>
        /// TopLeft Corner has (0,0) coordinates, so the max doesn't have to be 0.
        /// We don't use the typical coordinate system.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// TopLeft Corner has (0,0) coordinates, so the max doesn't have to be 0.
        /// We don't use the typical coordinate system.
        /// </summary>
        public int Left { get; set; }

        public int Right { get; set; }

        /// <summary>
        /// TopLeft Corner has (0,0) coordinates, so the max doesn't have to be 0.
        /// We don't use the typical coordinate system.
        /// </summary>
        public int Bottom { get; set; }
    }

    public class VATTableRow
    {
        public VATTableRow(float taxAmout)
        {
            TaxAmount = taxAmout;
        }

        public float TaxAmount { get; set; }
    }
}
