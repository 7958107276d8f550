/*
 * Checks and normalises a candidate amount found in an invoice line-item table. Validate runs
 * context checks (date fragment, part of a longer digit run, phone label, separator-led value
 * before a slash) and stops at the first hit, then parses the amount and applies position rules in
 * IsInvalid. On success it rewrites Text to the parsed amount, records the decimal notation on the
 * shared document and resets Weight. ValidateOld is a separate, obsolete-marked path: it edits
 * Text in place step by step, then applies string rules in IsInvalidOld before calling
 * CleanAmount.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Numbers;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICAL.Invoices.Engine.LineItems
{
  internal class TableAmountCandidate : LineItemsExtractionCandidate
  {
    /// <summary>
    /// Fraction of image height: on the first page, a candidate whose Top is within this share is
    /// rejected, e.g. height 3000 gives a cut-off at Top 450.
    /// </summary>
    public const double ForbiddenAreaForAmount = 0.15;

    public const double ForbiddenAreaForLineTotal = 0.5;

    /// <summary>
    /// Set only by CheckForNoLeadingNumber or ValidateOld when a line-total text starts with a
    /// separator and is followed by '/' in the line.
    /// </summary>
    public bool NoLeadingNumber { get; private set; }

    public bool PartOfDate { get; private set; }

    public bool PartOfPhoneNo { get; private set; }

    public bool PartOfBiggerNumber { get; private set; }

    /// <summary>
    /// Passed to the amount parser as its fractional-part flag.
    /// </summary>
    internal bool NoFractionalAllowed { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ICAL.Invoices.Engine.LineItems.TableAmountCandidate"/> class.
    /// </summary>
    /// <param name="ctx">The CTX.</param>
    /// <param name="doc">The document.</param>
    /// <param name="candidate">The candidate.</param>
    /// <param name="lineTotal">if set to <c>true</c> [line total].</param>
    public TableAmountCandidate(ProjectContext ctx, InvoiceDocument doc, ICandidate candidate, bool lineTotal, bool noFractionAllowed = false)
      : base(ctx, doc, candidate)
    {
      this.lineTotal = lineTotal;
      // True when either the document tolerance or the caller forbids decimal places.
      this.NoFractionalAllowed = doc.Tolerance.NoDecimalPlaces | noFractionAllowed;
    }

    /// <summary>
    /// Marks a candidate for the line-total column; enables the leading-separator check and the
    /// left-half rejection.
    /// </summary>
    private bool lineTotal;

    /// <summary>
    /// Set in ValidateOld when PreClean added a '.' that the text did not have, and forwarded to
    /// CleanAmount.
    /// </summary>
    private bool decimalInserted;

    public bool Validate()
    {
      // Without line text the date, bigger-number and phone checks are skipped entirely; each
      // check that hits sets its flag and returns at once, so later flags stay false.
      if (this.LineText != null)
      {
        this.PartOfDate = CheckForPartOfDate();
        if (this.PartOfDate)
        {
          return false;
        }

        this.PartOfBiggerNumber = CheckForPartOfBiggerNumber();
        if (this.PartOfBiggerNumber)
        {
          return false;
        }

        this.PartOfPhoneNo = CheckForPartOfPhoneNo();
        if (this.PartOfPhoneNo)
        {
          return false;
        }
      }

      if (!CheckForNoLeadingNumber())
      {
        return false;
      }

      // Parses with the amount parser for this work document, honouring NoFractionalAllowed.
      var amount = AmountUtils.ParseCandidate(this, new NumberParsingSettings(ParserType.Amount, this.doc.Workdoc.Id, null, this.NoFractionalAllowed, null, null));

      bool invalid = this.IsInvalid(amount);
      if (!invalid)
      {
        // A valid candidate's text is replaced by the normalised amount; an invalid one gets back
        // the parser's original text.
        this.Text = amount.ToString();
        this.SetDecimalNotation(amount);
        this.Weight = 0;
      }
      else
      {
        this.Text = amount.Original;
      }
      return !invalid;
    }

    private void SetDecimalNotation(Amount amount)
    {
      // Only two or fewer fractional digits count as evidence: "12,50" sets German, while "1.234"
      // (three digits) may be a thousands group and leaves the notation unchanged. Later
      // candidates overwrite the document value.
      if (amount.HasValue && amount.FractionalPart.Length <= 2)
      {
        if (amount.DecimalSeparator == ".")
        {
          this.doc.DecimalNotation = DecimalNotation.English;
        }
        else if (amount.DecimalSeparator == ",")
        {
          this.doc.DecimalNotation = DecimalNotation.German;
        }
      }
    }

    private bool CheckForNoLeadingNumber()
    {
      // Only line totals are checked. Example: Text ".05" in line "12 .05/2020" becomes
      // "12.05/2020" without spaces, contains ".05/", so the candidate is rejected.
      if (this.lineTotal && this.Text.Length > 0)
      {
        if (this.Text[0] == '.' || this.Text[0] == ',')
        {
          if (this.LineText != null && this.LineText.Replace(" ", "").Contains(this.Text + "/"))
          {
            this.NoLeadingNumber = true;
            return false;
          }
        }
      }
      return true;
    }

    private bool CheckForPartOfDate()
    {
      // Spaces are removed from both sides before matching; candidate "05" in "01/ 05/2020"
      // matches "/05/".
      return this.LineText.Replace(" ", string.Empty).Contains("/" + this.Candidate.Text.Replace(" ", "") + "/");
    }

    private bool CheckForPartOfBiggerNumber()
    {
      // Applies only to multi-word candidates whose first and last words are pure digits.
      if (this.WordCount > 1)
      {
        var first = this.GetWord(0);
        var last = this.GetWord(this.WordCount - 1);
        var line = this.doc.GetTextLine(this);
        if (!StringUtils.IsDigits(first.Text)
          || !StringUtils.IsDigits(last.Text))
        {
          return false;
        }
        var indexFirst = -1;
        var indexLast = -1;
        // Finds the line positions of the first and last words; the loop ends as soon as the last
        // word is found.
        for (var i = 0; i < line.WordCount && indexLast < 0; i++)
        {
          var wordId = line.GetWordID(i);
          if (wordId == first.ID)
          {
            indexFirst = i;
          }
          else if (wordId == last.ID)
          {
            indexLast = i;
          }
        }

        var separators = new HashSet<string>();
        separators.Add("-");
        separators.Add("/");
        separators.Add(".");

        // Gap between the first word's right edge and the last word's left edge, used as the
        // expected word spacing.
        var avgWordSpace = last.Left - (first.Left + first.Width);

        //check for digit(s) before 1st
        if (indexFirst > 0)
        {
          // Each separator or empty word skipped widens the allowed distance by spacing plus that
          // word's width. Example: first.Left 200, width 40, last.Left 250 gives spacing 10 and
          // maxDist 20; a numeric word ending at 185 is 15 away, so the candidate counts as part
          // of a bigger number.
          var maxDist = avgWordSpace + 10;

          var index = indexFirst - 1;
          IWord lastword = line.GetWord(index);
          while (index > 0 && (separators.Contains(lastword.Text) || lastword.Text == string.Empty))
          {
            index--;
            maxDist += avgWordSpace + lastword.Width;
            lastword = line.GetWord(index);
          }
          Console.WriteLine(first.Left + " - " + (lastword.Left + lastword.Width) + " < " + maxDist);
          if (first.Left - (lastword.Left + lastword.Width) < maxDist && StringUtils.IsNumeric(lastword.Text))
          {
            return true;
          }
        }
        //check for digit(s) after 2nd
        if (indexLast < line.WordCount - 1)
        {
          // Mirror of the backward scan, looking for a numeric word just right of the last word.
          var maxDist = avgWordSpace + 10;

          var index = indexLast + 1;
          IWord nextword = line.GetWord(index);
          while (index < line.WordCount - 1 && (separators.Contains(nextword.Text) || nextword.Text == string.Empty))
          {
            index++;
            maxDist += avgWordSpace + nextword.Width;
            nextword = line.GetWord(index);
          }
          if (nextword.Left - (last.Left + last.Width) < maxDist && StringUtils.IsNumeric(nextword.Text))
          {
            return true;
          }
        }

      }
      return false;
    }

    private bool CheckForPartOfPhoneNo()
    {
      if (this.WordCount > 1)
      {
        var context = new CandidateContext(this.ctx, this, this.doc.Workdoc);
        // A multi-word candidate preceded by one of these fax, telephone or mobile labels is
        // treated as a phone number.
        return context.WordBeforeCandidate1 != null
          && context.WordBeforeCandidate1.Matches("FAX", "TEL", "TELEFON", "TELEFAX", "MOBIL");
      }
      return false;
    }

    /// <summary>
    /// Rules are tried in order and the first match rejects; a missing parsed value is tested only
    /// after the page-area and below-total rules.
    /// </summary>
    private bool IsInvalid(Amount amount)
    {
      var fa = this.doc.AmountFieldAccessor.Total;
      var fa0 = this.doc.AmountFieldAccessor.Subtotal;
      var fa2 = this.doc.GetFieldAccessor("InvoiceNumber", true);
      var ab = amount.ToString();

      if (this.NoLeadingNumber)
      {
        return true;
      }

      if (this.PartOfDate || this.PartOfPhoneNo)
      {
        return true;
      }

      // Amounts near the top of the first page are rejected.
      if (this.PageIndex == 0 && this.Top <= Image.Height * ForbiddenAreaForAmount)
      {
        return true;
      }

      // Subtotal and total are both tested with IsBelow margin 20; NotaFiscal and Yen documents
      // are exempt, and Chinese-class documents are also exempt for the total.
      if (this.IsBelow(fa0, 20) && !doc.Conditions.NotaFiscal && !doc.Conditions.Yen)
      {
        return true;
      }

      if (this.IsBelow(fa, 20) && !doc.Conditions.NotaFiscal && !doc.Conditions.Yen && !doc.ChineseClass)
      {
        return true;
      }

      if (!amount.HasValue)
      {
        return true;
      }

      // A candidate at the same position as the subtotal, total (except Chinese-class) or invoice
      // number field is rejected.
      if (this.IsSamePosition(fa0))
      {
        return true;
      }

      if (this.IsSamePosition(fa) && !this.doc.ChineseClass)
      {
        return true;
      }

      if (this.IsSamePosition(fa2))
      {
        return true;
      }

      // Line totals in the left half of the image are rejected unless the document is Russian,
      // e.g. width 2480 rejects Left below 1240.
      if (this.lineTotal && this.Left < Image.Width * 0.5 && !this.doc.Conditions.Russian)
      {
        return true;
      }

      return false;
    }

    [Obsolete]
    public bool ValidateOld()
    {
      bool manuallyHandled = false;

      if (LineText != null)
      {
        this.PartOfDate = this.LineText.Replace(" ", string.Empty).Contains("/" + this.Candidate.Text.Replace(" ", "") + "/");

        // Two-word case: a first word longer than five characters with a single '.' or ',' placed
        // two or four characters from its end, followed by a two-digit word from 5 to 24. Example
        // "1,234.56 19": the '.' is at index 5 of 8, so the last two characters are removed and
        // PreClean is skipped.
        if (this.Candidate.WordCount == 2)
        {
          var wordOne = this.GetWord(0).Text;
          var wordSecond = this.GetWord(1).Text;

          if (wordOne.Length > 5 && wordSecond.Length == 2 && StringUtils.IsDigits(wordSecond))
          {
            var toPay = int.Parse(wordSecond);

            if (toPay > 4 && toPay < 25)
            {
              var cDotIndex = StringUtils.CountCharacter(wordOne, '.') == 1 ? wordOne.IndexOf('.') : (StringUtils.CountCharacter(wordOne, ',') == 1 ? wordOne.IndexOf(',') : -1);

              if (cDotIndex > -1)
              {
                if (cDotIndex == wordOne.Length - 5 || cDotIndex == wordOne.Length - 3)
                {
                  this.Remove(this.Candidate.Text.Length - 1, 1);
                  this.Remove(this.Candidate.Text.Length - 1, 1);
                  manuallyHandled = true;
                }
              }
            }
          }
        }
      }

      this.CheckDotMinus();

      if (this.lineTotal && this.Text.Length > 0)
      {
        if (this.Text[0] == '.' || this.Text[0] == ',')
        {
          if (LineText != null && LineText.Replace(" ", "").Contains(this.Text + "/"))
          {
            this.NoLeadingNumber = true;
          }
        }
      }

      // Strips unit and currency tokens, then X, T and J suffixes on texts longer than three
      // characters, then semicolons.
      RemoveString("US$");
      RemoveString("CYL");
      RemoveString("LTR");
      RemoveString("EA");
      CandidateCleaner.RemoveCurrencySymbols(this);


      RemoveSuffix("X", 3);
      RemoveSuffix("T", 3);
      RemoveSuffix("J", 3);
      RemoveString(";");


      // Snapshot used to detect a decimal point added by PreClean, e.g. "12 50" becoming "12.50".
      string orignalText = Text;

      if (!manuallyHandled)
      {
        PreClean();
      }


      decimalInserted = !orignalText.Contains(".") && Text.Contains(".");

      // Any text ending in "E" loses that suffix, regardless of length.
      RemoveSuffix("E");


      CheckForDecimalsAtStart();
      RemoveDoubleDecimal();


      // CleanAmount and the weight reset run only for a valid candidate.
      bool isInvalid = IsInvalidOld();

      if (!isInvalid)
      {
        CleanAmount(true, VendorCountry, doc.Tolerance.NoDecimalPlaces, decimalInserted);
        this.Weight = 0;
      }

      return !isInvalid;
    }

    private void AddMissingDecimalPoint(List<IWord> words)
    {
      // Runs only when no '.' exists. Two numeric words such as "12" and "50" get a '.' inserted
      // at index 2, the first word's length; a leading "-" word shifts the position by one, and a
      // trailing "-" word uses the first word's length.
      if (Text.IndexOf('.') < 0)
      {
        if (WordCount == 2 && StringUtils.IsNumeric(words[0].Text) && StringUtils.IsNumeric(words[1].Text) && words[1].Text.Length > 1 && words[0].Text.Length < Text.Length)
        {
          {
            Insert(words[0].Text.Length, ".");
          }
        }
        else if (WordCount == 3)
        {
          if (words[0].Text == "-")
          {
            if (StringUtils.IsNumeric(words[1].Text) && StringUtils.IsNumeric(words[2].Text) && words[2].Text.Length > 1 && words[1].Text.Length < Text.Length)
            {
              {
                Insert(words[1].Text.Length + 1, ".");
              }
            }
          }
          else if (words[2].Text == "-" && StringUtils.IsNumeric(words[0].Text) && StringUtils.IsNumeric(words[1].Text) && words[1].Text.Length > 1 && words[0].Text.Length < Text.Length)
          {
            {
              Insert(words[0].Text.Length, ".");
            }
          }
        }
      }
    }

    private void FormatAmountText()
    {
      if (Text.Length > 3)
      {
        // Example "1,234.56": '.' third from the end with two digits after it, so the ',' is
        // handled as a grouping mark by RemoveChar; the second branch mirrors this for "1.234,56".
        if (Text[Candidate.Text.Length - 3] == '.' && StringUtils.IsDigits(StringUtils.Right(Candidate.Text, 2)) && Candidate.Text.Contains(','))
        {
          CandidateCleaner.RemoveChar(this, ',', Text.Length - 3);
        }
        else if (Text[Candidate.Text.Length - 3] == ',' && StringUtils.IsDigits(StringUtils.Right(Candidate.Text, 2)) && Candidate.Text.Contains('.'))
        {
          CandidateCleaner.RemoveChar(this, '.', Text.Length - 3);
        }
      }
    }

    private void RemoveForbiddenCharacters()
    {
      if (StringUtils.ContainsAny(Text, '*', '\'', '[', ']'))
      {
        // Walks backwards so removing a character does not shift the indexes still to be visited.
        for (int i = Text.Length - 1; i >= 0; i--)
        {
          char curChar = Text[i];
          if (curChar == '*' || curChar == '\'' || curChar == '[' || curChar == ']')
          {
            Candidate.Remove(i, 1);
          }
        }
      }
    }

    private void RemoveThousandSeparator()
    {
      // Requires the last two characters to be numeric and the decimal separator three from the
      // end; the other separator is removed through RemoveChar.
      if (Text.Length > 3 && StringUtils.IsNumeric(StringUtils.Right(Text, 2)))
      {
        if (StringUtils.CharIs(Text, -3, '.') && Text.IndexOf(',') > -1)
        {
          CandidateCleaner.RemoveChar(this, ',', Text.LastIndexOf('.'));
        }
        else if (StringUtils.CharIs(Text, -3, ',') && Text.IndexOf('.') > -1)
        {
          CandidateCleaner.RemoveChar(this, '.', Text.LastIndexOf(','));
        }
      }
    }

    

    [Obsolete]
    internal void PreClean()
    {
      // Word list is captured before currency removal so AddMissingDecimalPoint sees the original
      // words; currency removal errors are swallowed so cleaning continues.
      ConvertToUpperCase();

      var words = new List<IWord>();
      for (int i = 0; i < Candidate.WordCount; i++)
      {
        words.Add(Candidate.GetWord(i));
      }

      try
      {
        CandidateCleaner cc = new CandidateCleaner(ctx.CurrencyLookup);
        cc.RemoveCurrencies(this, null, true);
      }
      catch{}

      AddMissingDecimalPoint(words);

      RemoveForbiddenCharacters();

      RemoveThousandSeparator();

      FormatAmountText();
    }

    private bool IsInvalidOld()
    {
      var fa = this.doc.GetFieldAccessor("AmountTotal", true);
      var fa0 = this.doc.GetFieldAccessor("AmountSubtotal", true);
      var fa2 = this.doc.GetFieldAccessor("InvoiceNumber", true);
      string ab = Text;

      if (NoLeadingNumber || PartOfDate)
      {
        return true;
      }

      if (this.PageIndex == 0 && this.Top <= Image.Height * ForbiddenAreaForAmount)
      {
        return true;
      }

      if (IsBelow(fa0, 20) && !doc.Conditions.NotaFiscal && !doc.Conditions.Yen)
      {
        return true;
      }

      if (IsBelow(fa, 20) && !doc.Conditions.NotaFiscal && !doc.Conditions.Yen && !doc.ChineseClass)
      {
        return true;
      }

      // Accepts text that is numeric once commas are removed, or a '-' third from the end with
      // digits around it, e.g. "12-50".
      bool isNumeric = IsNumericVBEquivalent(ab) || (StringUtils.CharIs(ab, -3, '-') && StringUtils.IsNumeric(ab.Replace("-", "")));
      // A separator is required unless the tolerance forbids decimal places.
      bool containsSeps = doc.Tolerance.NoDecimalPlaces || StringUtils.ContainsAny(ab, '.', ',') || StringUtils.CharIs(ab, -3, '-');

      if (!(isNumeric && containsSeps))
      {
        return true;
      }

      if (ab.EndsWith(".") || ab.EndsWith(","))
      {
        return true;
      }

      // Two dots exactly three apart are rejected, e.g. "12.34.56" has dots at 2 and 5.
      if (ab.LastIndexOf('.') - ab.IndexOf('.') == 3)
      {
        return true;
      }
      if (ab.IndexOf('%') > -1)
      {
        return true;
      }

      // A value equal to the tax amount is rejected unless its text contains '-'.
      var value = AmountUtils.Parse(ab, doc.Workdoc.Id).ValueOrZero;
      var taxValue = AmountUtils.Parse(doc.GetFieldAccessor("AmountTax", true).Text, doc.Workdoc.Id).ValueOrZero;
      // custom negatives are allowed
      if (AmountUtils.AreEqual(value, taxValue) && ab.IndexOf('-') < 0)
      {
        return true;
      }

      if (IsSamePosition(fa0))
      {
        return true;
      }

      if (IsSamePosition(fa) && !doc.ChineseClass)
      {
        return true;
      }

      if (IsSamePosition(fa2))
      {
        return true;
      }

      if (lineTotal)
      {
        if (Left < Image.Width * .5 && !doc.Conditions.Russian)
        {
          return true;
        }

        // For line totals, a final separator followed by more than three characters is rejected,
        // e.g. "12.34567" (dot at 2, limit 4); so is a separator second to last, e.g. "12.5".
        int lastDot = ab.LastIndexOf('.');
        int commaOne = ab.IndexOf(',');
        if (lastDot > commaOne && lastDot > -1 && lastDot < ab.Length - 4)
        {
          return true;
        }

        int lastComma = ab.LastIndexOf(',');
        int dotOne = ab.IndexOf('.');
        if (lastComma > dotOne && lastComma > -1 && lastComma < ab.Length - 4)
        {
          return true;
        }

        if (StringUtils.CharIs(ab, -2, ',', '.'))
        {
          return true;
        }
        
      }


      return false;
    }

    private bool IsNumericVBEquivalent(string value)
    {
      // Treats commas as ignorable before the numeric test.
      return StringUtils.IsNumeric(value.Replace(",", string.Empty));
    }

    [Obsolete]
    internal void CheckForDecimalsAtStart()
    {
      if (Text.Length > 1)
      {
        // ",50" becomes "0,50"; ".50" becomes "0.50" only when digits follow the dot.
        if (Text[0] == ',' || (Text[0] == '.' && StringUtils.IsDigits(Text, 1)))
        {
          Insert(0, "0");
        }
      }
    }

    [Obsolete]
    internal void RemoveSuffix(string suffix, int minLen = 0)
    {
      // The suffix is removed only when the text is longer than minLen.
      if (Text.Length > minLen && Text.EndsWith(suffix))
      {
        CandidateCleaner.RemoveStringFromCandidate(this, suffix);
      }
    }

    [Obsolete]
    internal void RemoveDoubleDecimal()
    {
      // Example "1.2.34": not a grouping pattern, so the first '.' is removed until one remains,
      // giving "12.34"; "1.234.567" keeps its dots because they are four apart.
      bool isThousandSep = Text.Length > 4 && (Text[Text.Length - 3] == ',' || Text[Text.Length - 4] == '.');
      while (StringUtils.CountCharacter(Text, '.') > 1 && (!isThousandSep || Text.LastIndexOf('.') - Text.IndexOf('.') != 4))
      {
        Remove(Text.IndexOf('.'), 1);
      }
    }

    [Obsolete]
    internal void CheckDotMinus()
    {
      // Example "1234.-": three digits at index 1 precede ".-", so the '-' is removed and "00"
      // appended, giving "1234.00".
      if (Text.EndsWith(".-") && Text.Length >= 5 && StringUtils.IsDigits(Text, Candidate.Text.Length - 5, 3))
      {
        Remove(Candidate.Text.Length - 1, 1);
        Insert(Candidate.Text.Length, "00");
      }
    }



  }
}
