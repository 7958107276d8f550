/*
 * Scores invoice date candidates after field evaluation. PostEvaluate first boosts the candidate
 * nearest an invoice date tag, then gives every candidate points for parsing as a date and for
 * where it sits on the page, and runs the much larger CheckCandidateContext on any candidate whose
 * weight is above 0.09; a final AdjustWeights pass then covers the whole list.
 * CheckCandidateContext trims OCR noise from the candidate text, compares its position with the
 * InvoiceNumber field, and passes one CandidateContext to CheckWordsBeforeCandidate, the language
 * checks and CheckWordsAbove, which raise or lower the weight based on the labels found to the
 * left of or above the candidate. A weight of exactly 0.1 is the knock-out value: many rules set
 * it, and later steps such as the language checks skip a candidate that already holds it.
 * Candidate text is edited in place, so the order of trimming, scoring and removing DATUM and VOM
 * decides which text each rule sees.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Event.Field;
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICAL.Invoices.Event.Field.Generic
{
  /// <summary>
  /// Post-evaluate handler for the invoice date field; it only adjusts the weights and text of
  /// existing candidates and never adds or drops any.
  /// </summary>
  public class InvoiceDatePostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
  {
    /// <summary>Support for date validation.</summary>
    private DateUtils dateUtils;

    /// <summary>
    /// The context is handed to the base class, and the methods below read it as ctx for settings,
    /// project data, user exits and new CandidateContext objects.
    /// </summary>
    public InvoiceDatePostEvaluate(ProjectContext ctx) : base(ctx)
    {
      // Built once per handler from the project settings, so every FormatDate, IsDate and
      // IsDateCore call in this class uses the same date settings.
      this.dateUtils = new DateUtils(ctx.Settings);
    }

    /// <summary>
    /// Called after the post evaluation of a field.
    /// </summary>
    /// <param name="workdoc">Workdoc.</param>
    /// <param name="candidateList">Candidate list.</param>
    public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
    {
      // Wraps the raw workdoc so the code can reach the tag candidate lists, other fields such as
      // InvoiceNumber, and the document conditions that CheckCJKT reads.
      InvoiceDocument localDoc = new InvoiceDocument(this.ctx, workdoc);

      // Finds the date candidate closest to any candidate of the InvoiceDateTag field, reusing the
      // tag list's candidates. The soft tag lookup below passes the same fixed arguments, so both
      // lookups search in the same way.
      ICandidate nearest = GetCandidateClosestToTag(localDoc.GetCandidateList("InvoiceDateTag", true), candidateList, 320, 175, false);
      if (nearest != null)
      {
        // A candidate next to a hard date tag gets +0.3 with no date check. The soft tag path
        // below is tried only when no hard tag candidate was found, so a candidate never gets both
        // boosts.
        nearest.Weight = nearest.Weight + 0.3;
      }
      else
      {
        // Fallback to the weaker soft date tag; a candidate found this way must pass a date check
        // before it gets any points.
        nearest = GetCandidateClosestToTag(localDoc.GetCandidateList("InvoiceDateSoftTag", true), candidateList, 320, 175, false);
        if (nearest != null)
        {
          string nearestText = nearest.Text;
          // Normalised with a null format hint and the verifier flag before testing. Only the
          // local copy changes, so the candidate text stays as the OCR read it.
          nearestText = this.dateUtils.FormatDate(nearestText, null, this.ctx.ProjectData.IsVerifier);
          // The soft tag boost uses IsDate(…, false, false), while the per-candidate loop below
          // uses IsDate(…, false, true), so the two tests are not interchangeable.
          if (this.dateUtils.IsDate(nearestText, false, false))
          {
            nearest.Weight = nearest.Weight + 0.2;
          }
        }
      }

      // Visits each candidate once in list order. The bound Count - 1 with <= is the same as <
      // Count, so an empty list skips the loop and only AdjustWeights runs.
      for (int candidateIndex = 0; candidateIndex <= candidateList.Count - 1; candidateIndex++)
      {
        ICandidate candidate = candidateList[candidateIndex];
        // Runs before the candidate text is read on the next line, so that text reflects whatever
        // this call does to the candidate.
        this.CheckForLongDate(localDoc, candidate);

        // A local copy: the SE reformatting below feeds only the date test and leaves the
        // candidate text unchanged.
        string candidateValue = candidate.Text;
        // Eight-digit numeric text that starts with 20 (a compact year-first form) is reformatted
        // with the SE hint first, since IsDate is not given it in that raw shape.
        if ((candidateValue.Length == 8) && StringUtils.IsNumeric(candidateValue) && (candidateValue.StartsWith("20")))
        {
          candidateValue = this.dateUtils.FormatDate(candidateValue, "SE", this.ctx.ProjectData.IsVerifier);
        }

        // A text that reads as a date gets +0.1, and +0.2 more if it lies in the top third of the
        // first page. For example, a candidate at 0.2 near the top of page 0 ends this block at
        // 0.5.
        if (this.dateUtils.IsDate(candidateValue, false, true))
        {
          candidate.Weight = candidate.Weight + 0.1;

          // Every guard is needed: with zero pages or no first-page image, GetImage(0).Height
          // could not be read. The top third is Height / 3, so a 3300-pixel image gives a limit of
          // 1100.
          if ((workdoc.PageCount > 0) &&
            (candidate.PageIndex == 0) &&
            (workdoc.GetImage(0) != null) &&
            (candidate.Top < ((workdoc.GetImage(0)).Height / 3)))
          {
            candidate.Weight = candidate.Weight + 0.2;
          }
        }
        else
        {
          // Length above 5 guarantees that Substring(0, 4) and Text[4] below are in range for both
          // pattern checks.
          if (candidate.Text.Length > 5)
          {
            // Four leading digits followed by one of two specific characters, given here as
            // numeric codes, earn +0.1, and +0.2 more in the top third of the page 0 image.
            if (StringUtils.IsNumeric(candidate.Text.Substring(0, 4)) &&
              ((candidate.Text[4] == 21202) || (candidate.Text[4] == 24180)))
            {
              candidate.Weight = candidate.Weight + 0.1;

              if ((workdoc.GetImage(0) != null) && (candidate.Top < (workdoc.GetImage(0).Height / 3)))
              {
                candidate.Weight = candidate.Weight + 0.2;
              }
            }

            // Four leading digits followed by a hyphen give a smaller +0.05. From a weight of 0
            // this alone stays below the 0.09 limit for the context check.
            if (StringUtils.IsNumeric(candidate.Text.Substring(0, 4)) &&
              (candidate.Text[4].ToString() == "-"))
            {
              candidate.Weight = candidate.Weight + 0.05;
            }
          }
        }

        // Only candidates that now hold more than 0.09 get the costly context analysis. For
        // example, a candidate at 0 that passed IsDate has 0.1 and qualifies, but one at 0 with
        // only the hyphen boost (0.05) does not.
        if (candidate.Weight > 0.09)
        {
          // get the word/line context for the candidate
          this.CheckCandidateContext(candidate, localDoc);
        }
      }

      // Runs once, after every candidate's weight is final, so it sees the result of all the
      // checks above and the user exit.
      AdjustWeights(candidateList, 0.6, 0.8, 0.1);
    }


    /// <summary>
    /// Check the context for the candidate passed and adjust its weight
    /// based on the words evaluated.
    /// </summary>
    /// <param name="candidate">Candidate being evaluated.</param>
    private void CheckCandidateContext(ICandidate candidate, InvoiceDocument doc)
    {
      #region Local variables

      // Set when the invoice number is found to the left of the candidate; it then blocks the
      // weaker right-hand check, so the two boosts (+0.5 and +0.3) never stack.
      bool invoiceNumberFound = false;
      // Can be null or unset, so every use below checks for null or IsSet first.
      IFieldAccessor invNumField = this.GetField(doc, "InvoiceNumber");
      IWorkdoc workdoc = doc.Workdoc;
      // One context is built per candidate and shared with all the helper checks. The OCR steps
      // below push synthetic words into it, so the helpers see labels that were glued to the
      // candidate text.
      var cc = new CandidateContext(ctx, candidate, workdoc);

      #endregion

      #region OCR fixes

      // get rid of any ending non-numeric characters
      while ((candidate.Text.Length > 6) && (!StringUtils.IsNumeric("" + candidate.Text[candidate.Text.Length - 1])))
      {
        // Strips trailing non-digit characters one at a time while the text is longer than 6. A
        // 9-character text ending in two letters loses both and keeps 7 characters; the limit
        // stops short texts from being emptied.
        candidate.Remove(candidate.Text.Length - 1, 1);
      }

      if (candidate.Text.StartsWith(","))
      {
        // Drops a single leading comma left over from the word before.
        candidate.Remove(0, 1);
      }

      // A DEN or VOM prefix glued to the date (checked in upper case) is cut from the text and
      // turned into a synthetic word before the candidate, so the label rules can still see it.
      if (candidate.Text.ToUpper().StartsWith("DEN") || candidate.Text.ToUpper().StartsWith("VOM"))
      {
        string newWordBeforeText = candidate.Text.Substring(0, 3).ToUpper();
        candidate.Remove(0, 3);
        // Adds an empty word info; the next lines fill in WordBeforeCandidate1 as if it were that
        // new word.
        cc.PushWordBefore(new OCRWordInfo());
        // DEN becomes DATE, so a DEN prefix is scored in the DATE branch of
        // CheckWordsBeforeCandidate, not in the DEN place-name branch; VOM keeps its own text.
        cc.WordBeforeCandidate1.Text = (newWordBeforeText == "DEN" ? "DATE" : "VOM");
        // The synthetic word takes the candidate's box because it has no geometry of its own;
        // distance rules that use its Left therefore measure from the candidate.
        cc.WordBeforeCandidate1.Left = candidate.Left;
        cc.WordBeforeCandidate1.Top = candidate.Top;
        cc.WordBeforeCandidate1.Height = candidate.Height;
        cc.WordBeforeCandidate1.Width = candidate.Width;

        // Links the synthetic word to the candidate's first OCR word line and ID only when the
        // candidate has words; otherwise those fields stay at their defaults.
        if (candidate.WordCount > 0)
        {
          IWord candWord = candidate.GetWord(0);
          cc.WordBeforeCandidate1.LineIndex = candWord.LineIndex;
          cc.WordBeforeCandidate1.WordID = candWord.ID;
          cc.WordBeforeCandidate1.WordCount = 1;
        }
      }

      // Length above 4 keeps the Remove calls below from emptying or overrunning very short texts.
      if (candidate.Text.Length > 4)
      {
        // A DATE, DATA or DATUM label glued to the front of the date is cut off and becomes a
        // synthetic DATE word, like the DEN case above.
        if (candidate.Text.ToUpper().StartsWith(("DATE")) ||
            candidate.Text.ToUpper().StartsWith("DATA") ||
            candidate.Text.ToUpper().StartsWith("DATUM"))
        {
          // DATUM is checked first because it needs five characters removed; DATE and DATA need
          // four.
          if (candidate.Text.ToUpper().StartsWith("DATUM"))
          {
            candidate.Remove(0, 5);
          }
          else
          {
            candidate.Remove(0, 4);
          }

          // All three prefixes are given the same text, DATE, so CheckWordsBeforeCandidate treats
          // them alike.
          cc.PushWordBefore(new OCRWordInfo());
          cc.WordBeforeCandidate1.Text = "DATE";
          cc.WordBeforeCandidate1.Left = candidate.Left;
          cc.WordBeforeCandidate1.Top = candidate.Top;
          cc.WordBeforeCandidate1.Height = candidate.Height;
          cc.WordBeforeCandidate1.Width = candidate.Width;

          // Same line and word link as for the DEN and VOM synthetic word, again only when the
          // candidate has OCR words.
          if (candidate.WordCount > 0)
          {
            IWord candWord = candidate.GetWord(0);
            cc.WordBeforeCandidate1.LineIndex = candWord.LineIndex;
            cc.WordBeforeCandidate1.WordID = candWord.ID;
            cc.WordBeforeCandidate1.WordCount = 1;
          }
        }
      }
      #endregion

      #region Check items to the left of the candidate to see if there are some
      //words that we recognize.
      if ((invNumField != null) && invNumField.IsSet() && (invNumField.PageIndex == candidate.PageIndex))
      {
        // The invoice number must be on the same page, left of the candidate, with its top within
        // one candidate height of the candidate's top.
        if ((Math.Abs(invNumField.Top - candidate.Top) <= candidate.Height) && (invNumField.Left < candidate.Left))
        {
          // Either the horizontal gap is at most 100 or the line text without spaces holds the
          // number text glued to the candidate text. For example, a number ending at x = 400 and a
          // candidate starting at 480 leave a gap of 80 and pass.
          if (((candidate.Left - (invNumField.Left + invNumField.Width)) <= 100)
            || (cc.CandidateLineText.Replace(" ", "").Contains(invNumField.Text.ToUpper() + candidate.Text.ToUpper())))
          {
            if (Math.Abs(invNumField.Top - candidate.Top) <= candidate.Height)
            {
              // A date next to the invoice number on the same row gets +0.5.
              candidate.Weight = candidate.Weight + 0.5;
              invoiceNumberFound = true;
            }
          }
        }
      }
      #endregion

      #region Check if the invoice number can be found in the opposite direction
      // Tried only when the left-hand check did not fire, so the candidate can be to the left of
      // the invoice number instead.
      if (!invoiceNumberFound)
      {
        if ((invNumField != null) && invNumField.IsSet() && (invNumField.PageIndex == candidate.PageIndex))
        {
          // The invoice number must start right of the candidate's right edge; the gap is measured
          // from that edge and must be at most 100, or the line text must hold the candidate text
          // glued to the number text.
          if (invNumField.Left > (candidate.Left + candidate.Width))
            if (((invNumField.Left - (candidate.Left + candidate.Width)) <= 100)
              || cc.CandidateLineText.Replace(" ", "").Contains(candidate.Text.ToUpper() + invNumField.Text.ToUpper()))
            {
              if (Math.Abs(invNumField.Top - candidate.Top) <= candidate.Height)
              {
                // The reverse layout is trusted less and gets +0.3 instead of +0.5.
                candidate.Weight = candidate.Weight + 0.3;
              }
            }
        }
      }
      #endregion

      // Called after the synthetic label words are pushed and before any label rule reads the
      // context.
      cc.AdjustForDate();
      // Label rules for words to the left of the candidate run before the language checks, so a
      // knock-out here stops all of them.
      this.CheckWordsBeforeCandidate(candidate, cc, workdoc, invNumField);

      // Weight exactly 0.1 marks a knocked-out candidate; each language check also tests for it
      // first, so a knock-out by one check also skips the checks after it.
      if (candidate.Weight != 0.1)
      {
        this.CheckBaltics(candidate, workdoc, cc);
        this.CheckNordics(candidate, workdoc, cc);
        this.CheckHunSlov(candidate, workdoc, cc);
        this.CheckGreek(candidate, workdoc, cc);
        this.CheckTurkish(candidate, workdoc, cc);
        this.CheckRussian(candidate, workdoc, cc);
        this.CheckCJKT(candidate, workdoc, cc, doc.Conditions);
      }

      // The words-above rules run whether or not the candidate was knocked out, so they can still
      // change its weight after a knock-out.
      this.CheckWordsAbove(candidate, cc, workdoc, invNumField);

      #region Additional Check of both sides

      // A small +0.05 for text that passes the core date test, given only to candidates that are
      // not knocked out.
      if ((candidate.Weight != 0.1) &&
        this.dateUtils.IsDateCore(candidate.Text))
      {
        candidate.Weight = candidate.Weight + 0.05;
      }
      #endregion

      #region remove the words DATUM and VOM if they are part of the string
      // DATUM and VOM are removed only after the label rules ran, so checks such as the RECHNG
      // rule, which looks for DATUM inside the candidate text, still find it.
      if (candidate.Text.Contains("DATUM"))
      {
        CandidateCleaner.RemoveStringFromCandidate(candidate, "DATUM");
      }

      if (candidate.Text.Contains("VOM"))
      {
        CandidateCleaner.RemoveStringFromCandidate(candidate, "VOM");
      }
      #endregion

      // Final check on the cleaned text: a surviving candidate with at least four characters that
      // no longer reads as a date after SE formatting is knocked out to 0.1.
      if ((candidate.Text.Length >= 4) && (candidate.Weight != 0.1))
      {
        string candidateValue = candidate.Text;
        candidateValue = this.dateUtils.FormatDate(candidateValue, "SE", this.ctx.ProjectData.IsVerifier);
        if (!this.dateUtils.IsDate(candidateValue, false, true))
        {
          candidate.Weight = 0.1;
        }
        else if ((workdoc.GetImage(candidate.PageIndex) != null) && (candidate.Top < (workdoc.GetImage(candidate.PageIndex).Height / 2))
          && (candidate.PageIndex == 0))
        {
          candidate.Weight = candidate.Weight + 0.05;
        }
      }

      // All-zero date forms are knocked out even if they parse as dates.
      if ((candidate.Text == "00.00.00") || (candidate.Text == "00/00/00"))
      {
        candidate.Weight = 0.1;
      }

      #region add support for knocking out candidates that appear to be part of
      //payment terms and have Le Date in the candidate line
      string replacedLineABoveText = cc.CandidateLineText.Replace(" ", "").Replace(":", "");
      // A candidate on the first OCR line whose line holds FAX is knocked out, even if it was
      // boosted before.
      if ((candidate.WordCount > 0) && (candidate.GetWord(0).LineIndex == 0))
      {
        if (cc.CandidateLineText.Contains("FAX"))
        {
          candidate.Weight = .1;
        }
      }

      // FACTURE plus LE glued directly to the candidate text gives +0.2; for example, a line
      // FACTURE N 12 LE X reads FACTUREN12LEX, which contains LEX. Knocked-out candidates are
      // excluded by the > .1 test.
      if (replacedLineABoveText.Contains("LE" + candidate.Text) && (candidate.Weight > .1) && replacedLineABoveText.Contains("FACTURE"))
      {
        candidate.Weight = candidate.Weight + .2;
      }

      // Due, sailing and arrival dates are knocked out; a line with ORDER only costs 0.2, and
      // nothing here stops the weight from falling below 0.1.
      if (replacedLineABoveText.Contains("PAYMENTDUE") || replacedLineABoveText.Contains("SAILED") || replacedLineABoveText.Contains("ARRIVED"))
      {
        candidate.Weight = 0.1;
      }
      else if (replacedLineABoveText.Contains("ORDER"))
      {
        candidate.Weight = candidate.Weight - 0.2;
      }

      #endregion

      #region Evaluation through User Exits

      // The user exit runs last, with the InvoiceDate field, so any change it makes to the
      // candidate overrides every rule above; it is skipped when no exit is set.
      if (this.ctx.UserExits.ValueCheck != null)
      {
        IField field = doc.GetField("InvoiceDate");
        this.ctx.UserExits.ValueCheck(field, workdoc, candidate);
      }
      #endregion
    }


    /// <summary>checks for specific words before the candidate.</summary>
    private void CheckWordsBeforeCandidate(ICandidate candidate, CandidateContext cc, IWorkdoc workdoc, IFieldAccessor invoiceNumber)
    {

      // Without a word directly before the candidate there is nothing to score, so the weight is
      // left as it is.
      if (cc.WordBeforeCandidate1 == null)
      {
        return;
      }

      // Only wordBefore1 is known to be non-null here; words 2 to 4 must be checked through the
      // hasWordBefore flags before use.
      var wordBefore1 = cc.WordBeforeCandidate1;
      var wordBefore2 = cc.WordBeforeCandidate2;
      var wordBefore3 = cc.WordBeforeCandidate3;
      var wordBefore4 = cc.WordBeforeCandidate4;
      bool hasWordBefore2 = wordBefore2 != null;
      bool hasWordBefore3 = wordBefore3 != null;
      bool hasWordBefore4 = wordBefore4 != null;

      // A generic date label gives +0.1, and the word before that label then decides whether it is
      // an invoice date, another kind of date, or a knock-out.
      if (wordBefore1.Matches("DATE", "DATUM", "DATA", "DATO", "DATED", "DAGTEKENING", "DATUMS", "OATUM", "DAT"))
      {
        candidate.Weight += .1;
        if (hasWordBefore2)
        {
          // An invoice or document word before the date label gives +0.6 on top of the +0.1, 0.7
          // in total.
          if (wordBefore2.Matches("INVOICE", "INV", "FAKTURA", "RECHNUNG", "FACTUUR", "FAKTUUR", "BELEG", "RG", "RE", "TAX", "DOCUMENTO", "DOKUMENTU", "DOKUMENTO", "RECHNG", "FACT", "FAKT", "INVOKE", "UNVOICE", "NVOICE", "REKINA", "RECHNUNGS", "FRA", "RECHN", "RECHUNGSNR"))
          {
            candidate.Weight = candidate.Weight + 0.6;
          }
          else if (wordBefore2.Matches("BELEGNR", "BELEG"))
          {
            candidate.Weight = candidate.Weight + 0.2;
          }
          else if (wordBefore2.Matches("ORDER", "SHIP", "SHIPPING", "DUE", "PAYMENT", "JOB", "SHIPMENT", "DELIVERY", "LIEFERSCHEINNR", "LIEFERSCHEINNRV", "AUFTRAGSNR", "AUFTRAGSNUMMER", "REFERENZNUMMER", "ARRIVAL", "REFERENZNR", "PRODUCTION", "DEL", "PURCHASE", "ORDRE", "LIVRAISON", "DEPARTURE", "ORDRENR", "SERVICES", "AUFTRAG", "BESTELL", "BESTELLNUMMER", "BESTELLNR", "COMPLETION", "IHR", "UNPACK", "BEGIN", "END", "DEP"))
          {
            // Order, shipping, payment, delivery and similar labels before the date label knock
            // the candidate out.
            candidate.Weight = 0.1;
          }
          else if (wordBefore2.Matches("LIEF", "LIEFERUNG", "LIEFER"))// if it's LIEFDATUM
          {
            // A delivery label counts only when an invoice word comes before it (+0.3); a plain
            // delivery date is knocked out.
            if (hasWordBefore3 && wordBefore3.Matches("RECH", "RECHUNGS", "RECHNUNG", "RECHNGS"))
            {
              candidate.Weight = candidate.Weight + 0.3;
            }
            else
            {
              candidate.Weight = 0.1;
            }
          }
          else if (wordBefore2.Matches("REFERENCE"))
          {
            // REFERENCE DATE lowers the weight by 0.2 without a knock-out.
            candidate.Weight = candidate.Weight - 0.2;
          }
          else if (wordBefore2.Matches("ISSUE"))
          {
            candidate.Weight = candidate.Weight + 0.4;
          }
          else if (wordBefore2.Matches("TRANSACTION"))
          {
            candidate.Weight = candidate.Weight + 0.3;
          }
          else if (wordBefore2.Matches("VALUTA"))
          {
            candidate.Weight = candidate.Weight + 0.1;
          }
          else if (wordBefore2.Matches("POINT"))
          {
            // TAX POINT DATE gives +0.6; POINT DATE alone is left unchanged.
            if (hasWordBefore3 && wordBefore3.Matches("TAX"))
            {
              candidate.Weight = candidate.Weight + 0.6;
            }
          }
          else if (wordBefore2.Matches("NOTE"))
          {
            candidate.Weight += .1;
          }
          else if (wordBefore2.Matches("NO", "NUMERO", "NR"))
          {
            // The gap from the end of the number word to the start of the date label must be under
            // 70 for +0.3, so a number word far to the left does not count.
            if (wordBefore1.Left - ((wordBefore2.Left + wordBefore2.Width)) < 70)
            {
              candidate.Weight = candidate.Weight + 0.3;
            }

            // ORDER NO DATE knocks the candidate out and returns, so none of the later rules can
            // raise it again.
            if (hasWordBefore3 && wordBefore3.Matches("ORDER"))
            {
              candidate.Weight = 0.1;
              return;
            }

            #region check for 3-word proximity that may qualify the candidate or discard it
            // YOUR REFERENCE NO DATE ends at 0.1 even after the -0.2, while a plain REFERENCE NO
            // DATE only loses 0.2.
            if (hasWordBefore3 && wordBefore3.Matches("REFERENCE"))
            {
              candidate.Weight = candidate.Weight - 0.2;
              if (hasWordBefore4 && wordBefore4.Matches("YOUR"))
              {
                candidate.Weight = 0.1;
              }
            }
            else if (hasWordBefore3 && wordBefore3.Matches("NOTE") && hasWordBefore4 &&
              wordBefore4.Matches("DISPATCH"))
            {
              // DISPATCH NOTE NO DATE is knocked out.
              candidate.Weight = 0.1;
            }
            #endregion
          }
        }
        else
        {
          // With no second word to the left, the code looks above the date label itself by
          // building a context around that label word.
          CandidateContext cc1 = new CandidateContext(ctx, wordBefore1, workdoc);
          var wordAbove1 = cc1.WordAboveCandidate1;

          #region check for Rechnungsnummer above and Rechnung above that
          // An order, delivery note or quotation word directly above the label costs 0.2; directly
          // means its left edges are within 5 and the label's top is within 40 of that word's
          // bottom.
          if (wordAbove1 != null && wordAbove1.Matches("AUFTRAG", "AUFTRAGS", "LIEFERSCHEIN", "IHRAUFTRAG", "IHR", "IHRE", "BESTELLUNG", "BESTELL", "QUOTATION"))
          {
            if ((Math.Abs(wordBefore1.Left - wordAbove1.Left) <= 5) &&
                (Math.Abs(wordBefore1.Top - (wordAbove1.Top + wordAbove1.Height)) <= 40))
            {
              candidate.Weight = candidate.Weight - 0.2;
            }
          }
          else if (wordAbove1 != null && wordAbove1.Matches("RECHNUNGSNR", "RECHNUNGSNUMMER"))
          {
            // An invoice number label above the date label gives +0.2 with no alignment test.
            candidate.Weight = candidate.Weight + 0.2;
          }
          else if (wordAbove1 != null && wordAbove1.Matches("NUMMER", "NR"))
          {
            // NUMMER or NR above the label counts only when RECHNUNG sits aligned right above it,
            // as a two-line invoice number label.
            CandidateContext cc2 = new CandidateContext(ctx, wordAbove1, workdoc);
            var wordAbove2 = cc2.WordAboveCandidate1;
            if (wordAbove2 != null && wordAbove2.Matches("RECHNUNG") && (Math.Abs(wordAbove1.Left - wordAbove2.Left) <= 5) &&
                (Math.Abs(wordAbove1.Top - (wordAbove2.Top + wordAbove2.Height)) <= 40))
            {
              candidate.Weight = candidate.Weight + 0.2;
            }
          }
          #endregion
          #region if Auftrag is in candidate line, knock it out
          // Entered unless the line holds ORDER and is followed by a word other than YOUR. Inside
          // it, ORDER in the line above knocks out only a DATED label; otherwise the candidate
          // gets +0.3.
          if (!(cc.CandidateLineText.ToUpper().Contains("ORDER") && (cc.WordFollowingCandidate != null &&
            cc.WordFollowingCandidate.Text != "YOUR")))
          {
            if (cc.CandidateLineTextAbove != null && (cc.CandidateLineTextAbove.ToUpper().Contains("ORDER")))
            {
              if (cc.WordBeforeCandidate1.Text == "DATED")
              {
                candidate.Weight = 0.1;
              }
            }
            else
            {
              candidate.Weight = candidate.Weight + 0.3;
            }
          }
          #endregion

          // A REFERENCE NO label in the line above costs 0.2.
          if (cc.CandidateLineTextAbove != null && (cc.CandidateLineTextAbove.Replace(" ", "").Contains("REFERENCENO")))
          {
            candidate.Weight = candidate.Weight - 0.2;
          }

          #region check something a little higher on the page
          // Scan area starts 100 above the label, clamped at 0: a label at top 60 starts at 0, one
          // at 450 starts at 350.
          int startingY;
          if ((cc.WordBeforeCandidate1.Top - 100) < 0)
          {
            startingY = 0;
          }
          else
          {
            startingY = (cc.WordBeforeCandidate1.Top - 100);
          }

          // Only when the label is left of the candidate; otherwise the area width would be zero
          // or negative.
          if (cc.WordBeforeCandidate1.Left < candidate.Left)
          {
            //the first word in this area will be the word before the candidate and it will always show up
            string zoneText = workdoc.GetTextForPageArea(candidate.PageIndex, cc.WordBeforeCandidate1.Left, startingY, candidate.Left - cc.WordBeforeCandidate1.Left, cc.WordBeforeCandidate1.Top - startingY, true);
            // Area text is upper-cased with spaces removed and zeros read as O, so INVOICE printed
            // in the area, even read as INV0ICE, gives +0.3.
            if (zoneText.Replace(" ", "").ToUpper().Replace("0", "O").Contains("INVOICE"))
            {
              candidate.Weight = candidate.Weight + 0.3;
            }
          }
          #endregion
        }
      }
      else if (wordBefore1.Text == "FECHA")
      {
        // FECHA is compared as exact text, not through Matches, and gives +0.4 before the checks
        // below can knock it out.
        candidate.Weight = candidate.Weight + 0.4;

        if (hasWordBefore2)
        {
          if (wordBefore2.Text == "NO")
          {
            // FECHA preceded by NO with a work or order word before it is knocked out.
            if (hasWordBefore3 && wordBefore3.Matches("TRABAJO", "PEDIDO"))
            {
              candidate.Weight = 0.1;
            }
          }
          else
            if (wordBefore2.Matches("PEDIDO", "COMPRA", "NROALBARAN", "DDT", "BOLLA", "ALBARAN", "ALBARIN", "ALBARANN"))
            {
              candidate.Weight = 0.1;
            }
        }


        // A RESOLUCION mention anywhere in the line knocks the candidate out, whatever boosts came
        // before.
        if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("RESOLUCION"))
        {
          candidate.Weight = 0.1;
        }

        if (cc.WordFollowingCandidate != null)
        {
          // A following NUMERACION word (including its misread NDMERACION) also knocks the
          // candidate out.
          if (cc.WordFollowingCandidate.Matches("NUMERACION", "NDMERACION"))
          {
            candidate.Weight = 0.1;
          }
        }
      }
      else if (wordBefore1.Text == "NO")
      {
        if (hasWordBefore2)
        {
          // NO directly preceded by DIAN knocks the candidate out; other NO labels leave the
          // weight unchanged.
          if (wordBefore2.Text == "DIAN") //fix for colombia. Self-terminating
          {
            candidate.Weight = 0.1;
          }
        }
      }
      else if (wordBefore1.Text == "LIEFERDATUM")
      {
        if (hasWordBefore2)
        {
          // A delivery date label preceded by an invoice word gives +0.4; preceded by another LIEF
          // word, the candidate is knocked out.
          if (wordBefore2.Matches("RECHNUNGSDATUM", "RECHNUNG", "RECHNUNGS"))
          {
            candidate.Weight = candidate.Weight + .4;
          }
          else if (wordBefore2.Text.ToUpper().StartsWith("LIEF"))
          {
            candidate.Weight = 0.1;
          }
        }
      }
      else if (wordBefore1.Text == "INVOICED")
      {
        // A single INVOICED label gives +0.2.
        candidate.Weight = candidate.Weight + 0.2;
      }
      else if (wordBefore1.Matches("FACTUURDATUM", "RECHNUNGSDATUM", "RECHNUNGDATUM", "RGDATUM", "BELEGDATUM", "DOKUMENTDATUM", "RECHNGDATUM", "RECHNDATUM", "RECHNUNGSTAG", "RECHNUNGSSDATUM"))
      {
        // Combined invoice-date labels are split over three lists that all give +0.6, so a label
        // may be placed in any of them.
        candidate.Weight = candidate.Weight + 0.6;
      }
      else if (wordBefore1.Matches("FAKTURADATO", "NOTADATUM", "FAKTURERINGSDATO", "FACTUURDATURN", "RECHNUNGSDAT", "DATOPRDOB", "FECHAFRA", "RECHNUNGSDATUM", "RECHUNGSDATUM", "RECHNDAT"))
      {
        candidate.Weight = candidate.Weight + 0.6;
      }
      else if (wordBefore1.Matches("INVOICEDATE", "FACTDAT", "FAKTUURDATUM", "FAKTDATO", "FAKTUURDATURN", "DATAFATT", "DATAFART", "FECHADEFACTURA"))
      {
        candidate.Weight = candidate.Weight + 0.6;
      }
      else if (wordBefore1.Matches("AUSSTELLUNGSDATUM", "BUCHUNGSDATUM"))
      {
        // Issue and booking date labels give a smaller +0.2.
        candidate.Weight = candidate.Weight + 0.2;
      }
      #region self terminating words before the candidate
      else if (wordBefore1.Matches("FALLIG", "IDNR", "TERMIN", "AUFTRAGSDATUM", "BESTELLDATUM", "RECHNUNGSNR", "SHIPPINGDATE", "DELNOTE", "FAX", "PHONE", "TILLHANDA", "FALLIGKEITSDATUM", "BESTELLUNG", "ZUM", "NIENTOS", "ETD"))
      {
        // Self-terminating labels knock out only candidates that start less than 500 past the
        // label's right edge. For example, a label at left 100 with width 150 covers candidates
        // starting before 750.
        if (candidate.Left < (wordBefore1.Left + wordBefore1.Width + 500))
        {
          candidate.Weight = 0.1;
        }
      }
      else if (wordBefore1.Matches("ORDER", "MOBILE", "INTENTO", "DOCINTENTO", "LIVRARII", "SCADEΝΤΕΙ", "SCADENTA", "APURACAO", "VALIDADE", "CONTRATO", "VALUTA", "STORITVE", "LEISTUNGSDATUM", "WERK", "BOLLA", "LEGE", "BERTH"))
      {
        // Same 500 reach as the list above, for another set of non-invoice labels.
        if (candidate.Left < (wordBefore1.Left + wordBefore1.Width + 500))
        {
          candidate.Weight = 0.1;
        }
      }
      else if (wordBefore1.Matches("VERVALDATUM", "COMMANDE", "BOUBESTELLUNG", "MONTAGE", "FORFALDSDATO", "VENCIMENTO", "ORDERDATUM", "LIVRAISON", "PAYMENT", "OBDOBI", "SHIPPED", "KOMMISSION", "ETA", "BCL", "EXP", "EXPEDITION"))
      {
        // Same 500 reach as above, for due-date, order and shipping labels.
        if (candidate.Left < (wordBefore1.Left + wordBefore1.Width + 500))
        {
          candidate.Weight = 0.1;
        }
      }
      else if (wordBefore1.Matches("REGLEMENT", "BIS", "TO", "ANKUNFTSDATUM", "LIEFERSCHEIN", "CDEDU", "IMPERATIF", "EXIGIBILITE", "REF", "VENCE", "VENCIMIENTO", "HASTA", "SUPPLY", "LEISTUNGSZEITRAUM", "DELIVERY", "DELIV", "TERM"))
      {
        // Same 500 reach as above; short words such as TO, BIS and REF are included, so period
        // ends and references are knocked out.
        if (candidate.Left < (wordBefore1.Left + wordBefore1.Width + 500))
        {
          candidate.Weight = 0.1;
        }
      }
      else if (wordBefore1.Matches("ECHEANCES", "VANAF", "CHEQUE", "BY", "ARRIVEE", "DEPUIS", "ENVIO", "VENCIMENT", "DECHEANCE", "ECHEANCE", "KMSEU", "SCADENZA", "RESDIAN", "RESOLUCION", "RESOLUCIN", "SHIPMENT", "INVOICEDUEDATE"))
      {
        // Same 500 reach as above, for due-date, shipment and resolution labels.
        if (candidate.Left < (wordBefore1.Left + wordBefore1.Width + 500))
        {
          candidate.Weight = 0.1;
        }
      }
      else if (wordBefore1.Matches("DELINQUENT", "NOTIFIED"))
      {
        // These two labels reach further: 700 past the label's right edge instead of 500.
        if (candidate.Left < (wordBefore1.Left + wordBefore1.Width + 700))
        {
          candidate.Weight = 0.1;
        }
      }
      #endregion
      else if (wordBefore1.Matches("DEN", "LANDAU", "DORTMUND", "HAMBURG", "BERLIN", "NEUSTADT", "HANOVER", "HANNOVER", "KOBLENZ", "KOLN", "MUNCHEN", "KRAKOW", "LISBOA", "LUZERN", "ERLANGEN", "DUSSELDORF"))
      {
        // DEN or a place name right before the date (as in a place-and-date line) gives +0.3; the
        // three lists act the same.
        candidate.Weight = candidate.Weight + 0.3;
      }
      else if (wordBefore1.Matches("BRUSSELS", "ZURICH", "GENEVA", "WARSAW", "GENEVE", "LUCERNE", "FAHRWEID", "MARNOZ", "DALLIKON", "LANGNAU", "LAUSANNE", "ZOUG", "AARBURG", "ZEVENAAR", "MEYRIN", "AMIENS"))
      {
        // More place names with the same +0.3.
        candidate.Weight = candidate.Weight + 0.3;
      }
      else if (wordBefore1.Matches("PARIS", "MEYLAN", "DNIA", "VEVEY", "DN", "LYON", "WIEN", "ROTTERDAM", "MILANO", "STRASBOURG", "BRUSSEL"))
      {
        // More place names and short words with the same +0.3.
        candidate.Weight = candidate.Weight + 0.3;
      }
      else if (wordBefore1.Matches("VOM"))
      {
        // VOM next to the invoice number, on the same page, left of the candidate and within one
        // candidate height vertically, gives +0.3.
        if (invoiceNumber != null)
        {
          if ((invoiceNumber.Text != "") && (invoiceNumber.PageIndex == candidate.PageIndex) && (invoiceNumber.Left < candidate.Left))
          {
            if ((Math.Abs(invoiceNumber.Top - candidate.Top) <= candidate.Height))
            {
              candidate.Weight = candidate.Weight + 0.3;
            }
          }
        }

        //adjust down if one of these words precedes VOM
        if (hasWordBefore2 && wordBefore2.Matches("LIEFERDATUM", "AUFTRAG", "AUFTRAGSBESTATIGUNG", "BESTELLUNG", "ABSCHLUSS", "ABSCHLUß", "FAX", "PAYABLE", "NO", "UNTEN", "LIEFERSCHEIN", "LS", "BESTELLNR", "LIEFERUNG", "ERBRACHT", "ERFOLGT", "BESTATIGUNG"))
        {
          // VOM preceded by an order, delivery or confirmation word is knocked out, which
          // overrides the +0.3 above.
          candidate.Weight = 0.1;
        }
        else if (hasWordBefore2 && wordBefore2.Text == "NR") //candidate has Nr.? on the left)
        {
          //see if there is a Lieferschein OR an Auftrag OR a Bestellung
          if (hasWordBefore3
            && wordBefore3.Matches("LIEFERSCHEIN", "AUFTRAG", "BESTELLUNG", "BESTELFUNG"))
          {
            candidate.Weight = 0.1;
          }
          else if (hasWordBefore3)
          {
            // Otherwise RECHNUNG aligned right above the NR word marks it as an invoice number
            // label and gives +0.2; this lookup needs a third word to the left.
            CandidateContext cc2 = new CandidateContext(ctx, wordBefore2, workdoc);
            var wordAbove1 = cc2.WordAboveCandidate1;
            if ((wordAbove1 != null) && wordAbove1.Matches("RECHNUNG")
              && (Math.Abs(wordBefore2.Left - wordAbove1.Left) <= 5) && (Math.Abs(wordBefore2.Top - (wordAbove1.Top + wordAbove1.Height)) <= 40))
            {
              candidate.Weight = candidate.Weight + 0.2;
            }
          }
        }
        else if (hasWordBefore2)
        {
          // With any other second word, the context is built around the VOM label itself, and the
          // word right above VOM decides the result.
          CandidateContext cc2 = new CandidateContext(ctx, wordBefore1, workdoc);
          var wordAbove1 = cc2.WordAboveCandidate1;

          if (wordAbove1 != null && wordAbove1.Matches("IHRE", "AUFTRAG", "IHR", "IHRAUFTRAG"))
          {
            if ((Math.Abs(wordBefore1.Left - wordAbove1.Left) <= 5) && Math.Abs(wordBefore1.Top - (wordAbove1.Top + wordAbove1.Height)) <= 40)
            {
              // An order word above VOM, aligned within 5 horizontally and 40 vertically, costs
              // 0.3.
              candidate.Weight = candidate.Weight - .3;
            }
          }
          else if (wordAbove1 != null && wordAbove1.Matches("RECHNUNG", "RECHNUNGS"))
          {
            if ((Math.Abs(wordBefore1.Left - wordAbove1.Left) <= 5) && Math.Abs(wordBefore1.Top - (wordAbove1.Top + wordAbove1.Height)) <= 40)
            {
              // An invoice word aligned above VOM gives +0.3.
              candidate.Weight = candidate.Weight + 0.3;
            }
          }
        }
      }
      else if (wordBefore1.Matches("DU", "DEL", "DAL", "AL"))
      {
        // A French, Italian or Spanish invoice word in the line gives +0.4; otherwise an order
        // word in the line or above, or PERIOD, knocks the candidate out.
        if (cc.CandidateLineText.Contains("FACTURE") || cc.CandidateLineText.Contains("FATTURA") || cc.CandidateLineText.Contains("FACTURA"))
        {
          candidate.Weight = candidate.Weight + 0.4;
        }
        else if (cc.CandidateLineText.Contains("COMMANDE") || ((cc.WordAboveCandidate3 != null) && cc.WordAboveCandidate3.Text == "COMMANDE") || cc.CandidateLineText.Contains("PERIOD"))
        {
          candidate.Weight = 0.1;
        }

        // Resolution mentions, including OCR variants, knock the candidate out even after the
        // +0.4.
        if (cc.CandidateLineText.Contains("RESOLUCION") || cc.CandidateLineText.Contains("RESOLUCI6N") || cc.CandidateLineText.Contains("RESOLUCIN"))
        {
          candidate.Weight = 0.1;
        }

        if (hasWordBefore2)
        {
          // A contract, delivery or delivery-note word right before DU/DEL/DAL/AL knocks the
          // candidate out.
          if (wordBefore2.Matches("CONTRAT", "LIVRAISON", "LME", "CDE", "BLN", "COMPTER", "BL", "EXPEDITION", "EXPEDITIONS", "DIAN", "BOLLA", "DDT", "PARTIR"))
          {
            candidate.Weight = 0.1;
          }
          else if (wordBefore2.Matches("NUM", "NR", "NO", "NUMERO", "NBR"))
          {
            // A number word with nothing before it gives +0.2. The final else-if can read
            // wordBefore3 safely because this branch has already handled the case where it is
            // missing.
            if (!hasWordBefore3)
            {
              candidate.Weight = candidate.Weight + 0.2;
            }
            else if (hasWordBefore3 && (wordBefore3.Matches("BL", "DELIVERY", "COMMANDE", "ORDER", "CDE", "DEL", "BOLLETTINO", "DDT", "DIAN")))
            {
              // A delivery, order or DIAN word before the number word knocks the candidate out.
              candidate.Weight = 0.1;
            }
            else if ((wordBefore3.Text.Length > 4) && (wordBefore3.Text.ToUpper().EndsWith("DIAN")))
            {
              candidate.Weight = 0.1;
            }
          }
          else if ((wordBefore2.Text.Length > 4) && (wordBefore2.Text.ToUpper().EndsWith("DIAN")))
          {
            // A second word longer than four characters that ends in DIAN also knocks the
            // candidate out.
            candidate.Weight = 0.1;
          }
        }

        if (cc.WordFollowingCandidate != null)
        {
          // A following AU marks the candidate as the start of a DU … AU range, so it is knocked
          // out and the method returns.
          if (cc.WordFollowingCandidate.Text == "AU")
          {
            candidate.Weight = 0.1;
            return;
          }
        }
      }
      else if (wordBefore1.Matches("AU"))
      {
        // AU preceded by DU is the end of a range and is knocked out; any other AU only costs 0.3.
        if (hasWordBefore2 && wordBefore2.Text == "DU")
        {
          candidate.Weight = 0.1;
        }
        else
        {
          candidate.Weight = candidate.Weight - 0.3;
        }
      }
      else if (wordBefore1.Matches("FROM"))
      {
        // FROM is only raised after an invoice word; PERIOD FROM is knocked out.
        if (hasWordBefore2 && wordBefore2.Matches("FATTURA", "INVOICE"))
        {
          candidate.Weight = candidate.Weight + 0.4;
        }
        else if (hasWordBefore2 && wordBefore2.Matches("PERIOD"))
        {
          candidate.Weight = 0.1;
        }
      }
      else if (wordBefore1.Matches("VAN"))
      {
        // VAN gives +0.1 in the top third of the candidate's own page image; a delivery note
        // before it knocks the candidate out.
        if ((workdoc.GetImage(candidate.PageIndex) != null) && (candidate.Top < (workdoc.GetImage(candidate.PageIndex).Height / 3)))
        {
          candidate.Weight = candidate.Weight + 0.1;
        }

        if (hasWordBefore2 && wordBefore2.Matches("AFLEVERINGSNOTA"))
        {
          candidate.Weight = 0.1;
        }
      }
      else if (wordBefore1.Matches("WYSTAWIENIA", "VYSTAVENI", "VYSTAVENA"))
      {
        // These issue labels give +0.6 only when preceded by a date or invoice word.
        if (hasWordBefore2 && wordBefore2.Matches("DATA", "ATA", "DATUM", "DEN", "DNE", "FAKTURA"))
        {
          candidate.Weight = candidate.Weight + 0.6;
        }
      }
      else if (wordBefore1.Matches("FAKTURA"))
      {
        // Counts only as the three-word label ABSENDETAG DER FAKTURA.
        if (hasWordBefore2 && wordBefore2.Matches("DER"))
        {
          if (hasWordBefore3 && wordBefore3.Matches("ABSENDETAG"))
          {
            candidate.Weight = candidate.Weight + 0.4;
          }
        }
      }
      else if (wordBefore1.Matches("FAKTURY"))
      {
        // Either a DATA or an issue word before FAKTURY gives +0.6.
        if (hasWordBefore2 && wordBefore2.Matches("DATA"))
        {
          candidate.Weight = candidate.Weight + 0.6;
        }
        else if (hasWordBefore2 && wordBefore2.Matches("WYSTAWIENIA", "VYSTAVENI", "VYSTAVENA"))
        {
          candidate.Weight = candidate.Weight + 0.6;
        }
      }
      else if (wordBefore1.Matches("ELABORACION"))
      {
        if (hasWordBefore2 && wordBefore2.Matches("FECHA"))
        {
          // FECHA ELABORACION gives +0.5.
          candidate.Weight = candidate.Weight + 0.5;
        }
      }
      else if (wordBefore1.Matches("VOOR"))
      {
        if (hasWordBefore2 && wordBefore2.Matches("BETALEN"))
        {
          // BETALEN VOOR is a pay-by date and is knocked out.
          candidate.Weight = 0.1;
        }
      }
      else if (wordBefore1.Matches("FATT", "FART"))
      {
        if (hasWordBefore2 && wordBefore2.Matches("DATA"))
        {
          candidate.Weight = candidate.Weight + 0.6;
        }
      }
      else if (wordBefore1.Matches("DNE"))
      {
        // DNE after an issue word gives +0.6; failing that, the line reduced to A-Z and 0-9 and
        // containing VYST gives the same.
        if (hasWordBefore2 && wordBefore2.Matches("VYSTAVENI", "VYSTAVENA"))
        {
          candidate.Weight = candidate.Weight + 0.6;
        }
        else if (cc.CandidateLineText != null && StringUtils.FormatTextToAZ09(cc.CandidateLineText).ToUpper().Contains("VYST"))
        {
          candidate.Weight = candidate.Weight + 0.6;
        }
      }
      else if (wordBefore1.Matches("UITGIFTE"))
      {
        // DATUM UITGIFTE gives +0.3.
        if (hasWordBefore2 && wordBefore2.Matches(("DATUM")))
        {
          candidate.Weight = candidate.Weight + 0.3;
        }
      }
      else if (wordBefore1.Matches("DOKLADU"))
      {
        // The DOKLADU branches each give +0.6, and each returns at once.
        if (hasWordBefore2 && wordBefore2.Matches("VYSTAVENI", "VYSTAVENA", "DANOVEHO", "DAFIOVEHO"))
        {
          if (hasWordBefore3 && wordBefore3.Matches("DATUM", "VYSTAVENI"))
          {
            candidate.Weight = candidate.Weight + 0.6;
            return;
          }
          if (wordBefore2.Text.StartsWith("VYSTA"))
          {
            candidate.Weight = candidate.Weight + 0.6;
            return;
          }
        }
        else if (hasWordBefore2 && wordBefore2.Matches("DATUM"))
        {
          candidate.Weight = candidate.Weight + 0.6;
          return;
        }
        else if ((hasWordBefore2 && wordBefore2.Text.StartsWith("VYSTA")) || (hasWordBefore3 && wordBefore3.Text.StartsWith("VYSTA")))
        {
          candidate.Weight = candidate.Weight + 0.6;
          return;
        }
      }
      else if (wordBefore1.Matches("FACTURE"))
      {
        // DATE two or three words before FACTURE gives +0.8 and returns.
        if ((hasWordBefore2 && wordBefore2.Text == "DATE") || (hasWordBefore3 && wordBefore3.Text == "DATE"))
        {
          candidate.Weight = candidate.Weight + 0.8;
          return;
        }
      }
      else if (wordBefore1.Matches("FRA"))
      {
        // FECHA FRA or DATA FRA gives +0.4.
        if (hasWordBefore2 && wordBefore2.Matches(("FECHA"), ("DATA")))
        {
          candidate.Weight = candidate.Weight + 0.4;
        }
      }
      else if (wordBefore1.Matches("BOGOTA"))
      {
        // An issue or FECHA word before the place name BOGOTA gives +0.4.
        if (hasWordBefore2 && wordBefore2.Matches("EMISION", "EMISIN", "FECHA"))
        {
          candidate.Weight = candidate.Weight + 0.4;
        }
      }
      else if (wordBefore1.Matches("ISSUE","BILL"))
      {
        // DATE OF ISSUE and DATE OF BILL give +0.4; either word alone gives nothing.
        if (hasWordBefore2 && wordBefore2.Matches("OF"))
        {
          if (hasWordBefore3 && wordBefore3.Matches("DATE"))
          {
            candidate.Weight = candidate.Weight + 0.4;
          }
        }
      }
      else if (wordBefore1.Matches("NETO"))
      {
        if (hasWordBefore2 && wordBefore2.Matches("VENCIMENTO", "VENCIMIENTO"))
        {
          // A net due date label is knocked out.
          candidate.Weight = 0.1;
        }
      }
      else if (wordBefore1.Matches("NR"))
      {
        // NR preceded by LIEFERSCHEIN is a delivery note number, so the candidate is knocked out.
        if (hasWordBefore2 && (wordBefore2.Matches("LIEFERSCHEIN")))
        {
          candidate.Weight = 0.1;
        }
      }
      else if (wordBefore1.Matches("POINT"))
      {
        // TAX POINT with the words the other way round from the DATE branch also gives +0.6.
        if (hasWordBefore2 && wordBefore2.Matches("TAX"))
        {
          candidate.Weight = candidate.Weight + 0.6;
        }
      }
      else if (wordBefore1.Matches("PERIODE", "PERIOD", "PERIODO"))
      {
        // For period date adjusting weight as -.2
        candidate.Weight = candidate.Weight - 0.2;
      }
      else
      {
        // Issue words give +0.1; a date word before them adds +0.3 (0.4 in total), PARA or LIMITE
        // knocks out, and anything else adds another +0.1 (0.2 in total).
        if (wordBefore1.Matches("PRINTED", "ISSUED", "EMISSAO", "EMISION", "EMISIDN", "EMISSIONE"))
        {
          candidate.Weight += .1;
          if (hasWordBefore2 && wordBefore2.Matches("DATE", "DATA", "DATO", "DATUM", "FECHA"))
          {
            candidate.Weight = candidate.Weight + 0.3;
          }
          else if (hasWordBefore2 && wordBefore2.Matches("PARA", "LIMITE"))
          {
            candidate.Weight = 0.1;
          }
          else
          {
            candidate.Weight += .1;
          }
        }
        else if (wordBefore1.Matches("DOKUMENTA", "FATTURA", "DOCUMENTO", "FACTURATION", "DOKUMENTU", "DOCUMENTO", "DOCUM", "DOCM", "DOC", "FACTURA", "INVOICE", "FACTURII", "FACTUUR"))
        {
          // A date word before a document or invoice word gives +0.8, but SCADENZA three or four
          // words back still knocks the candidate out.
          if (hasWordBefore2 && wordBefore2.Matches("DATUM", "DATA", "DATE", "DATO", "FECHA", "FCH"))
          {
            candidate.Weight = candidate.Weight + 0.8;
            if ((hasWordBefore3 && wordBefore3.Text == "SCADENZA") || (hasWordBefore4 && wordBefore4.Text == "SCADENZA"))
            {
              candidate.Weight = 0.1;
            }
          }
          else if (hasWordBefore2 && wordBefore2.Matches("SCADENZA"))
          {
            candidate.Weight = 0.1;
          }
          else if (hasWordBefore2 && wordBefore2.Matches("NA"))
          {
            // DATA NA plus the document word gives +0.7.
            if (hasWordBefore3 && wordBefore3.Matches("DATA"))
            {
              candidate.Weight = candidate.Weight + 0.7;
            }
          }

          // Both line tests can add, so up to +0.8 more. For example, DATE OF INVOICE becomes
          // DATEOFINVOICE without spaces and matches DATEOF plus the label.
          if (cc.CandidateLineText != null)
          {
            if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("DATEOF" + wordBefore1.Text.ToUpper()))
            {
              candidate.Weight = candidate.Weight + 0.4;
            }

            if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("DATADO" + wordBefore1.Text.ToUpper()))
            {
              candidate.Weight = candidate.Weight + 0.4;
            }
          }
        }
        else if (wordBefore1.Matches("RECHUNUNG", "RECHNG"))
        {
          // Checks the candidate text itself for DATUM; this works because DATUM is removed from
          // the text only after this method returns.
          if (candidate.Text != null)
          {
            if (candidate.Text.Contains("DATUM"))
            {
              candidate.Weight = candidate.Weight + 0.4;
            }
          }
        }
        else if (wordBefore1.Matches("ZIUALUNAANUL", "ANUL", "AAAA"))
        {
          // A DATA word in the line gives +0.4 after these Romanian-style day, month and year
          // labels.
          if (cc.CandidateLineText != null)
          {
            if (cc.CandidateLineText.Contains("DATA"))
            {
              candidate.Weight = candidate.Weight + 0.4;
            }
          }
        }
        else if (wordBefore1.Matches("AN"))
        {
          // AN preceded by LUNA, with DATA in the line, gives +0.4.
          if (hasWordBefore2 && wordBefore2.Matches("LUNA"))
          {
            if (cc.CandidateLineText != null)
            {
              if (cc.CandidateLineText.Contains("DATA"))
              {
                candidate.Weight = candidate.Weight + 0.4;
              }
            }
          }
        }
        else if (wordBefore1.Text.StartsWith("VYSTA"))
        {
          // A VYSTA-prefixed issue word preceded by DATUM gives +0.6.
          if (hasWordBefore2 && wordBefore2.Matches("DATUM"))
          {
            candidate.Weight = candidate.Weight + 0.6;
          }
        }
      }

    }

    /// <summary>
    /// Checks for words above the candidate.
    /// </summary>
    private void CheckWordsAbove(ICandidate candidate, CandidateContext cc, IWorkdoc workdoc, IFieldAccessor invoiceNumber)
    {

      // The three flags guard every WordAboveCandidate use below; a missing word simply fails its
      // test.
      bool hasWordAbove1 = cc.WordAboveCandidate1 != null;
      bool hasWordAbove2 = cc.WordAboveCandidate2 != null;
      bool hasWordAbove3 = cc.WordAboveCandidate3 != null;
      // A generic date label above gives +0.1; the second word reported above then decides between
      // a knock-out, a boost and an alignment test.
      if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("DATE", "DATUM", "DATA", "DATO"))
      {
        candidate.Weight = candidate.Weight + 0.1;
        // detect if information about shipping, delivery or orders is detected above the candidate
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("SHIPPED", "PLATII", "ECHEANCE", "LECHEANCE", "COMMANDE", "DEXPEDITION", "DEP", "DECHEANCE", "SOUHALTEE", "LIVRAISON", "CDE", "VOTRE", "DEBUT", "FIN", "SPEDIZIONE", "MISE", "DEMISE", "VIAGGIO", "VAGGIO"))
        {
          candidate.Weight = 0.1;
        }
        else if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("INVOICED", "DOC", "DOCUMENT", "DOCUM", "DOCUMENTO", "DOCM", "EMISSAO", "INVOICE", "RECHNUNGSNUMMER"))
        {
          // Invoice or document words with it give +0.2 more.
          candidate.Weight += 0.2;
        }
        else if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("OF"))
        {
          // ORDER OF DATE-style headers knock the candidate out; OF alone changes nothing.
          if (hasWordAbove3 && cc.WordAboveCandidate3.Matches(("ORDER")))
          {
            candidate.Weight = 0.1;
          }
        }
        else if(hasWordAbove2 && cc.WordAboveCandidate2.Matches("DI"))
        {
          // A shipment date header knocks the candidate out.
          if (hasWordAbove3 && cc.WordAboveCandidate3.Matches(("SPEDIZIONE")))
          {
            candidate.Weight = 0.1;
          }
        }
        else if ((Math.Abs(candidate.Left - cc.WordAboveCandidate1.Left) <= 5) &&
          (Math.Abs(candidate.Top - (cc.WordAboveCandidate1.Top + cc.WordAboveCandidate1.Height)) <= 40))
        {
          // For a date label aligned directly above (within 5 horizontally, top within 40 of its
          // bottom), the word left of that label decides the result.
          CandidateContext cc1 = new CandidateContext(ctx, cc.WordAboveCandidate1, workdoc);
          // A column label such as order, note or delivery number to the left knocks the candidate
          // out.
          if (cc1.WordBeforeCandidate1 != null && cc1.WordBeforeCandidate1.Matches("ORDER", "NOTE", "BESTELLUNGSNUMMER", "BESTELLNR", "AUFTRAGSNUMMER", "LIEFERSCHEINNUMMER", "QUOTATION"))
          {
            candidate.Weight = 0.1;
          }
          else if (cc1.WordBeforeCandidate1 != null && cc1.WordBeforeCandidate1.Matches("NR"))
          {
            // NR after a purchase order word also knocks the candidate out.
            if (cc1.WordBeforeCandidate2 != null && cc1.WordBeforeCandidate2.Matches("BESTELLUNG", "BETELL", "BESTELL"))
            {
              candidate.Weight = 0.1;
            }
          }
          else
          {
            if (invoiceNumber != null)
            {
              // Otherwise an invoice number on the same page, to the left and on the same row
              // gives +0.5.
              if ((invoiceNumber.Text != "") &&
                (invoiceNumber.PageIndex == candidate.PageIndex) &&
                (invoiceNumber.Left < candidate.Left) &&
                (Math.Abs(invoiceNumber.Top - candidate.Top) <= candidate.Height))
              {
                candidate.Weight = candidate.Weight + 0.5;
              }
            }
          }
        }

        #region check the line above for order or amount labels combined with a date and discard the candidate

        // Separate from the word tests: an order-and-date or amount header in the line above
        // knocks the candidate out, checked only when that line text is not empty.
        if (cc.CandidateLineTextAbove != "")
        {
          // Spaces are removed so that headers such as AUFTRAG / DATUM match the joined forms
          // below.
          string candidateLineTextAbrightAway = cc.CandidateLineTextAbove.Replace(" ", "");
          if (candidateLineTextAbrightAway.Contains("MONTANT") ||
            candidateLineTextAbrightAway.Contains("AUFTRAG/DATUM") ||
            candidateLineTextAbrightAway.Contains("MERREFERENCE/DATE") ||
            candidateLineTextAbrightAway.Contains("AUFTRAGSNUMMER/DATUM") ||
            candidateLineTextAbrightAway.Contains("BESTELLNUMMER/DATUM") ||
            candidateLineTextAbrightAway.Contains("AUFTRAGIDATUM") ||
            candidateLineTextAbrightAway.Contains("AUFTRAGS-NR./DATUM") ||
            candidateLineTextAbrightAway.Contains("OFORDER/DATE") ||
            candidateLineTextAbrightAway.Contains("REFERENZNUMMER/DATUM") ||
            candidateLineTextAbrightAway.Contains("ORDERNO./DATE") ||
            candidateLineTextAbrightAway.Contains("NOTENO./DATE") ||
            candidateLineTextAbrightAway.Contains("BESTELLNUMMERIDATUM"))
          {
            // Also covers OCR forms where the slash was read as I.
            candidate.Weight = 0.1;
          }
        }
        #endregion
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches(("VERZENDDATUM")))
      {
        // For Shipment date adjusting weight as +.25
        candidate.Weight = candidate.Weight + 0.25;
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches(("RECHNUNGSDATUM")))
      {
        // An invoice date label right above gives +0.3.
        candidate.Weight = candidate.Weight + 0.3;
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("RECHNUNGSNUMMER"))
      {
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches(("DATUM")))
        {
          // An invoice number label with DATUM above gives +0.3.
          candidate.Weight = candidate.Weight + 0.3;
        }
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("INVOICE", "INV", "INVCE"))
      {
        // INVOICE with DATE above gives +0.3.
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("DATE"))
          candidate.Weight = candidate.Weight + 0.3;
      }
      #region adjust for specific self terminator above
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("VERVALDAG", "DELIVERY", "SHIPPED", "ORDER", "STELLDATUM",
        "BESTELLDATUM", "VERVALDATUM", "VENCIMENTO", "ECHEANCE", "VERVDAT", "VENCIMIENTO", "FORFALLODAG", "VENCIMIENTOS",
        "ORDE", "AUFTRAGSNUMMER", "AUFTRAG", "AUFTRAGSN", "AUFTRAGS", "DTAVENC",
        "BESTELLDATUNVORDER", "LIEFER", "LIEFERSCHEINDATUM", "PO", "SHIPPING"))
      {
        // A due, order or delivery label above costs 0.2 without a knock-out.
        candidate.Weight = candidate.Weight - 0.2;
      }
      #endregion
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("LIEFERDATUM"))
      {
        // A delivery date label above costs 0.2, but an invoice date label aligned above that
        // label adds 0.3 back, for a net +0.1.
        candidate.Weight = candidate.Weight - 0.2;
        CandidateContext cc1 = new CandidateContext(ctx, cc.WordAboveCandidate1, workdoc);
        var wordAbove1 = cc1.WordAboveCandidate1;
        if (wordAbove1 != null && wordAbove1.Matches("RECHNUNGSDATUM", "RECHNUNGS")
          && (Math.Abs(cc.WordAboveCandidate1.Left - wordAbove1.Left) <= 5) &&
                (Math.Abs(cc.WordAboveCandidate1.Top - (wordAbove1.Top + wordAbove1.Height)) <= 40))
        {
          candidate.Weight = candidate.Weight + 0.3;
        }
      }
      #region mixed single tag proximity
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("TEST", "RETURN"))
      {
        // TEST DATE and RETURN DATE headers knock the candidate out.
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("DATE"))
        {
          candidate.Weight = 0.1;
        }
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("CONTRACT"))
      {
        // A CONTRACT label above knocks the candidate out.
        candidate.Weight = 0.1;
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("NET", "DISC"))
      {
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("DUE"))
        {
          if (hasWordAbove3 && cc.WordAboveCandidate3.Matches("DATE"))
          {
            // NET DUE DATE and DISC DUE DATE headers knock the candidate out.
            candidate.Weight = 0.1;
          }
        }
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("NO"))
      {
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("DATE"))
        {
          // For a NO with DATE header, the word left of NO decides: order or delivery knocks out,
          // invoice or customer gives +0.2.
          CandidateContext cc1 = new CandidateContext(ctx, cc.WordAboveCandidate1, workdoc);
          var wordBefor1 = cc1.WordBeforeCandidate1;
          if (wordBefor1 != null && wordBefor1.Matches("ORDER", "DELIVERY", "DEL"))
          {
            candidate.Weight = 0.1;
          }
          else if (wordBefor1 != null && wordBefor1.Matches("INVOICE", "INV", "DOCUMENT", "DOC", "CUSTOMER", "CUST"))
          {
            candidate.Weight = candidate.Weight + 0.2;
          }
          else if (wordBefor1 != null && wordBefor1.Matches("NOTE"))
          {
            // NOTE NO knocks out unless CREDIT comes before NOTE, so credit note dates are kept.
            var wordBefor2 = cc1.WordBeforeCandidate2;
            if (wordBefor2 == null || !wordBefor2.Matches("CREDIT"))
            {
              candidate.Weight = 0.1;
            }
          }
        }
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("DUE", "LIVRAISON", "CLIENT", "COMMANDE", "LOADING", "DISCH", "DISCHARGE", "SCHEDULE"))
      {
        // Due, delivery, customer, order, loading and schedule labels above knock the candidate
        // out.
        candidate.Weight = 0.1;
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("DAE"))
      {
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("DATE"))
        {
          // DAE with DATE costs 0.3.
          candidate.Weight = candidate.Weight - 0.3;
        }
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("FECHA", "NETO"))
      {
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches
          ("VENCIMIENTO", "VENCIMENTO", "ENTREGA"))
        {
          // Due-date and delivery words knock the candidate out; FECHA with FACTURA gives +0.3
          // only when the word right above is FECHA itself, not NETO.
          candidate.Weight = 0.1; //Spanish Vencimiento
        }
        else if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("FACTURA")
          && cc.WordAboveCandidate1.Text == "FECHA")
        {
          candidate.Weight = candidate.Weight + 0.3;
        }

        // Whatever the result above, an order or delivery note word left of the label above, or a
        // following ALBARAN, knocks the candidate out.
        CandidateContext cc1 = new CandidateContext(ctx, cc.WordAboveCandidate1, workdoc);
        var wordBefore1 = cc1.WordBeforeCandidate1;
        if (wordBefore1 != null && wordBefore1.Matches("PEDIDO", "ALBARAN"))
        {
          candidate.Weight = 0.1;
        }

        if (cc.WordFollowingCandidate != null && cc.WordFollowingCandidate.Text == "ALBARAN")
        {
          candidate.Weight = 0.1;
        }
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("USO"))
      {
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches(("ATE")))
        {
          // USO with ATE knocks the candidate out.
          candidate.Weight = 0.1;
        }
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("SHIP", "SO"))
      {
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("DATE"))
        {
          // SHIP or SO with DATE knocks the candidate out.
          candidate.Weight = 0.1;
        }
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("RE"))
      {
        if ((hasWordAbove2 && cc.WordAboveCandidate2.Matches("DATUM")))
        {
          // RE with DATUM gives +0.3.
          candidate.Weight = candidate.Weight + 0.3;
        }
      }
      else if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("BETALEN"))
      {
        if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("VOOR"))
        {
          // VOOR with BETALEN above, the pay-by header, knocks the candidate out.
          candidate.Weight = 0.1;
        }
      }
      #endregion

      // Runs after the whole chain, so a delivery date label as the second word above knocks out
      // even a boosted candidate, unless the first word above is RECHNUNGS.
      if ((hasWordAbove2) && cc.WordAboveCandidate2.Matches("LIEFERDATUM"))
      {
        if (hasWordAbove1 && cc.WordAboveCandidate1.Text != "RECHNUNGS")
        {
          candidate.Weight = 0.1;
        }
      }
    }

    /// <summary>
    /// Checks for Baltic specific words.
    /// </summary>
    private void CheckBaltics(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
    {
      // Knocked-out candidates are left alone.
      if (candidate.Weight == 0.1)
      {
        return;
      }

      // Word-before and word-above results add up because this block does not return; for example,
      // the same date label to the left and above gives +0.5 twice.
      if (cc.WordBeforeCandidate1 != null)
      {
        if (cc.WordBeforeCandidate1.Matches("DOKUMNETODATA", "DOKDATA", "SASKAITOSDATA", "SASKAITOSFAKTUROSDATA", "PVMSASKAITOSFAKTUROSDATA"))
        {
          // Baltic document and invoice date labels give +0.5.
          candidate.Weight = candidate.Weight + 0.5;
        }
        else if (cc.WordBeforeCandidate1.Matches("DOKDATUMS", "DOKUMENTADATUMS", "REKINADATUMS", "ARVEKPV", "KUUPAEV"))
        {
          candidate.Weight = candidate.Weight + 0.5;
        }
        else if (cc.WordBeforeCandidate1.Matches("TAHTAEG", "MAKSETAHTAEG"))
        {
          // Due and payment-term labels knock the candidate out.
          candidate.Weight = 0.1;
        }
        else if (cc.WordBeforeCandidate1.Matches("KREDITREKINA"))
        {
          // KREDITREKINA counts only with DATUMS before it.
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("DATUMS"))
            candidate.Weight = candidate.Weight + 0.5;
        }
        else if (cc.WordBeforeCandidate1.Matches("KPV"))
        {
          // KPV preceded by ARVE gives +0.8.
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ARVE"))
            candidate.Weight = candidate.Weight + 0.8;
        }
      }

      // Same labels as above, checked for the word above the candidate; most branches here return
      // at once.
      if (cc.WordAboveCandidate1 != null)
      {
        if (cc.WordAboveCandidate1.Matches("DOKUMNETODATA", "DOKDATA", "SASKAITOSDATA", "SASKAITOSFAKTUROSDATA", "PVMSASKAITOSFAKTUROSDATA"))
        {
          candidate.Weight = candidate.Weight + 0.5;
          return;
        }
        else if (cc.WordAboveCandidate1.Matches("DOKDATUMS", "DOKUMENTADATUMS", "REKINADATUMS", "ARVEKPV", "KUUPAEV"))
        {
          candidate.Weight = candidate.Weight + 0.5;
          return;
        }
        else if (cc.WordAboveCandidate1.Matches("TAHTAEG", "MAKSETAHTAEG"))
        {
          candidate.Weight = 0.1;
          return;
        }
        else if (cc.WordAboveCandidate1.Matches("KREDITREKINA"))
        {
          if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("DATUMS"))
          {
            candidate.Weight = candidate.Weight + 0.5;
            return;
          }
        }
        else if (cc.WordAboveCandidate1.Matches("KPV"))
        {
          if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("ARVE"))
            candidate.Weight = candidate.Weight + 0.8;
        }
      }
    }


    /// <summary>
    /// Checks for Nordic specific words.
    /// </summary>
    private void CheckNordics(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
    {
      // Knocked-out candidates are left alone.
      if (candidate.Weight == 0.1)
      {
        return;
      }

      // Word-before and word-above boosts can both apply.
      if (cc.WordBeforeCandidate1 != null)
      {
        if (cc.WordBeforeCandidate1.Matches("LASKUNPAIVAMAARA", "LASKUNPAYVAIS", "LASKUNPVM", "PAIVAMAARA", "PAIVAMAARADATUM", "PAIVAYS", "PAIVAYSDATUM", "PAIVA", "PSIVAYS", "ARVOPAIVA", "PSIVAMAARA", "LASKUPAIVA", "LASKUTUSPAIVA", "LASKUPAIVAMAARA"))
        {
          candidate.Weight = candidate.Weight + 0.5;
        }
        else if (cc.WordBeforeCandidate1.Matches("PALVAYS"))
        {
          // PALVAYS gives +0.5 when LASKUN comes before it or when nothing does; any other word
          // before it gives nothing.
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("LASKUN"))
            candidate.Weight = candidate.Weight + 0.5;
          else if (cc.WordBeforeCandidate2 == null)
            candidate.Weight = candidate.Weight + 0.5;
        }
        else if (cc.WordBeforeCandidate1.Matches("PVM"))
        {
          // PVM is raised after LASKU and knocked out after OSTOTILAUKSEN.
          if (cc.WordBeforeCandidate2 != null &&
            cc.WordBeforeCandidate2.Matches("LASKU"))
          {
            candidate.Weight = candidate.Weight + 0.5;
          }
          else if (cc.WordBeforeCandidate2 != null &&
            cc.WordBeforeCandidate2.Matches("OSTOTILAUKSEN"))
          {
            candidate.Weight = 0.1;
          }
        }
        else if (cc.WordBeforeCandidate1.Matches("FAKTURADATUM", "FAKTDATUM", "FACTURADATUM"))
        {
          candidate.Weight = candidate.Weight + 0.5;
        }
        else if (cc.WordBeforeCandidate1.Matches("FAKTURADATE", "FAKDATO", "UDSKREVETDEN", "BOGFORINGSDATO", "REGNINGSDATO", "REGNINGDATO"))
        {
          candidate.Weight = candidate.Weight + 0.5;
        }
        else if (cc.WordBeforeCandidate1.Matches("FAKTUTRADATO", "BILAGSDATO"))
        {
          candidate.Weight = candidate.Weight + 0.5;
        }
        else if (cc.WordBeforeCandidate1.Matches("ERAPAIVA", "NETTOERAPAIVA", "TOIMPVM", "ASTI", "NETTOERAPVM", "FORFALLSDATO", "TOIMITUSPAIVA", "LAHETYSPVM", "ERAPAIVAMAARA"))
        {
          // Due, delivery and dispatch labels knock the candidate out.
          candidate.Weight = 0.1;
        }
      }

      if (cc.WordAboveCandidate1 != null)
      {
        // The above-side lists are shorter than the word-before lists; for example, ARVOPAIVA
        // gives points only to the left.
        if (cc.WordAboveCandidate1.Matches("LASKUNPAIVAMAARA", "LASKUNPAYVAIS", "LASKUNPVM", "PAIVAMAARA", "PAIVAMAARADATUM", "PAIVAYS", "PAIVAYSDATUM", "PAIVA", "LASKUPAIVA", "LASKUPAIVS"))
        {
          candidate.Weight = candidate.Weight + 0.5;
          return;
        }
        else if (cc.WordAboveCandidate1.Matches("ERAPAIVA", "FORFALLSDATO"))
        {
          candidate.Weight = 0.1;
          return;
        }
        else if (cc.WordAboveCandidate1.Matches("LASKUN"))
        {
          // LASKUN above counts only with PVM as the second word above, and gives +0.3.
          if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("PVM"))
          {
            candidate.Weight = candidate.Weight + 0.3;
            return;
          }
        }
        else if (cc.WordAboveCandidate1.Matches("FAKTURADATUM", "FAKTDATUM", "FACTURADATUM"))
        {
          candidate.Weight = candidate.Weight + 0.5;
          return;
        }
        else if (cc.WordAboveCandidate1.Matches("FAKTURADATE", "FAKDATO", "UDSKREVETDEN", "BOGFORINGSDATO", "REGNINGSDATO", "REGNINGDATO"))
        {
          candidate.Weight = candidate.Weight + 0.5;
          return;
        }
        else if (cc.WordAboveCandidate1.Matches("FAKTUTRADATO", "BILAGSDATO"))
        {
          candidate.Weight = candidate.Weight + 0.5;
        }
      }
    }

    /// <summary>
    /// Checks for Hungarian and Slovakian specific words.
    /// </summary>
    private void CheckHunSlov(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
    {
      // Knocked-out candidates are left alone.
      if (candidate.Weight == 0.1)
      {
        return;
      }

      if (cc.WordBeforeCandidate1 != null)
      {
        // Hungarian and Slovak issue labels give +0.5.
        if (cc.WordBeforeCandidate1.Matches("SZAMLAKELTE", "SZAMLAKELT", "ASZAMLAKELTE", "KIALLITVA", "KELT", "BIZONYLATKELTE", "SZAMLADATUMA", "ASZAMLADATUMA"))
        {
          candidate.Weight = candidate.Weight + 0.5;
        }
        else if (cc.WordBeforeCandidate1.Matches("KELTE", "DATUM"))
        {
          // KELTE or DATUM after SZAMLA gives +0.8.
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("SZAMLA"))
            candidate.Weight = candidate.Weight + 0.8;
        }
        else if (cc.WordBeforeCandidate1.Matches("DATUMA"))
        {
          // DATUMA gives +0.8 after SZAMLA and knocks out after TELJESITES.
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("SZAMLA"))
            candidate.Weight = candidate.Weight + 0.8;
          else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("TELJESITES"))
            candidate.Weight = 0.1;
        }
        else if (cc.WordBeforeCandidate1.Matches("DATUMVYHOTOVENIA", "DATUMVYSTAVENIA", "DENVYHOTOVENIA", "DATUMVYSTAVENIADOKLADU", "DATUMVYSTAVENIAFAKTURY"))
        {
          candidate.Weight = candidate.Weight + 0.5;
        }
      }

      if (cc.WordAboveCandidate1 != null)
      {
        // The same labels are checked above the candidate; the SZAMLA branch below reverses the
        // order of the two words and gives +0.3.
        if (cc.WordAboveCandidate1.Matches("SZAMLAKELTE", "SZAMLAKELT", "ASZAMLAKELTE", "KIALLITVA", "KELT", "BIZONYLATKELTE", "SZAMLADATUMA", "ASZAMLADATUMA"))
        {
          candidate.Weight = candidate.Weight + 0.5;
          return;
        }
        else if (cc.WordAboveCandidate1.Matches("KELTE", "DATUM"))
        {
          if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("SZAMLA"))
            candidate.Weight = candidate.Weight + 0.8;
        }
        else if (cc.WordAboveCandidate1.Matches("SZAMLA"))
        {
          if (cc.WordAboveCandidate2 != null && cc.WordAboveCandidate2.Matches("KELTE", "DATUMA"))
            candidate.Weight = candidate.Weight + 0.3;
        }
        else if (cc.WordAboveCandidate1.Matches("DATUMVYHOTOVENIA", "DATUMVYSTAVENIA", "DENVYHOTOVENIA", "DATUMVYSTAVENIADOKLADU", "DATUMVYSTAVENIAFAKTURY"))
        {
          candidate.Weight = candidate.Weight + 0.5;
          return;
        }
      }
    }

    /// <summary>
    /// Checks for Greek specific words.
    /// </summary>
    private void CheckGreek(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
    {
      // Only the word before the candidate is used, so without one there is nothing to check.
      if (candidate.Weight == 0.1 || cc.WordBeforeCandidate1 == null)
      {
        return;
      }

      if (cc.WordBeforeCandidate1.Matches("EMEROMENIA"))
      {
        candidate.Weight = candidate.Weight + 0.5;
      }
      else if (cc.WordBeforeCandidate1.Matches("EKDOSES"))
      {
        // EKDOSES counts only after EMEROMENIA.
        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("EMEROMENIA"))
        {
          candidate.Weight = candidate.Weight + 0.5;
        }
      }
      else if (cc.WordBeforeCandidate1.Matches("TAUROS"))
      {
        candidate.Weight = candidate.Weight + 0.2;
      }
      else if (cc.WordBeforeCandidate1.Matches("DIAKIN"))
      {
        // DIAKIN knocks the candidate out.
        candidate.Weight = 0.1;
      }
    }

    /// <summary>
    /// Checks for turkish specific words.
    /// </summary>
    private void CheckTurkish(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
    {
      // Same early exit as the Greek check: knocked out, or no word to the left.
      if (candidate.Weight == 0.1 || cc.WordBeforeCandidate1 == null)
      {
        return;
      }

      // TARIH gives +0.3, and a preceding invoice or issue word adds +0.3 more.
      if (cc.WordBeforeCandidate1.Matches("TARIH", "TARIHI"))
      {
        candidate.Weight = candidate.Weight + 0.3;
        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("FATURA", "FAT", "DUZENLENME", "DUZENLEME", "DUZ"))
        {
          candidate.Weight = candidate.Weight + 0.3;
        }
      }
      else if (cc.WordBeforeCandidate1.Matches("TAR"))
      {
        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("FATURA"))
        {
          candidate.Weight = candidate.Weight + 0.6;
        }
      }
      else if (cc.WordBeforeCandidate1.Matches("VADESI"))
      {
        // ODEME VADESI, a due-date label, knocks the candidate out.
        if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ODEME"))
        {
          candidate.Weight = 0.1;
        }
      }
    }

    /// <summary>
    /// Checks for russian specific words.
    /// </summary>
    private void CheckRussian(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc)
    {
      // Knocked-out candidates skip both the label rules and the OT text trim below.
      if (candidate.Weight == 0.1)
      {
        return;
      }

      if (cc.WordBeforeCandidate1 != null)
      {
        // PADEZ labels knock the candidate out.
        if (cc.WordBeforeCandidate1.Matches("PADEZ", "PADEZH"))
        {
          candidate.Weight = 0.1;
        }
        else if (cc.WordBeforeCandidate1.Matches("OT"))
        {
          // For OT, an AKT or FAKTURA mention in the line (+0.4) and a FAKTURA or SCET word before
          // OT (+0.4) can both apply, +0.8 in total.
          if (cc.CandidateLineText != null &&
            (cc.CandidateLineText.Contains("AKT") || cc.CandidateLineText.Contains("FAKTURA")))
          {
            candidate.Weight = candidate.Weight + 0.4;
          }

          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("FAKTURA", "SCET"))
          {
            candidate.Weight = candidate.Weight + 0.4;
          }
          else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("NO"))
          {
            // SCET NO OT gives +0.3.
            if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("SCET"))
            {
              candidate.Weight = candidate.Weight + 0.3;
            }
          }
          else if (cc.WordBeforeCandidate2 == null && cc.WordAboveCandidate1 != null && cc.WordAboveCandidate1.Matches("SCET"))
          {
            candidate.Weight = candidate.Weight + 0.2;
          }
        }
        else if (cc.WordBeforeCandidate1.Matches("PLASANE"))
        {
          candidate.Weight = 0.1;
        }
        else if (cc.WordBeforeCandidate1.Matches("IZDAVANE"))
        {
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("NA"))
          {
            if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("DATA"))
            {
              // DATA NA IZDAVANE gives +0.8.
              candidate.Weight = candidate.Weight + 0.8;
            }
          }
        }
      }

      // An OT glued to the front is cut off when the fourth character is a digit; Length > 3 keeps
      // Substring(3, 1) in range, and the trim happens after scoring, so the rules above still saw
      // the prefix.
      if (candidate.Text.Length > 3 && candidate.Text.StartsWith("OT") && StringUtils.IsNumeric(candidate.Text.Substring(3, 1)))
      {
        candidate.Remove(0, 2);
      }
    }

    /// <summary>
    /// Checks for CJKT specific words.
    /// </summary>
    private void CheckCJKT(ICandidate candidate, IWorkdoc workdoc, CandidateContext cc, DocumentConditions localDoc)
    {
      // Knocked-out candidates are left alone.
      if (candidate.Weight == 0.1)
      {
        return;
      }

      bool hasWordBefore1 = cc.WordBeforeCandidate1 != null;
      bool hasWordAbove1 = cc.WordAboveCandidate1 != null;

      // Word-before sequences are compared with fixed sixteen-character codes; each branch names
      // the words two to four places back that must follow for a boost or a knock-out.
      if (hasWordBefore1)
      {
        if (cc.WordBeforeCandidate1.Matches("HHHHPPPPMMMMBBBB"))
        {
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("AAAAQQQQZZZZBBBB"))
          {
            if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("OOOOWWWWSSSSBBBB"))
            {
              candidate.Weight = candidate.Weight + 0.5;
            }
          }
          else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("YYYYZZZZOOOOBBBB"))
          {
            if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("PPPPOOOOAAAACCCC"))
            {
              candidate.Weight = candidate.Weight + 0.8;
            }
          }
          else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("OOOODDDDLLLLBBBB"))
          {
            if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches
              ("KKKKBBBBEEEEBBBB", "ZZZZTTTTJJJJBBBB"))
            {
              candidate.Weight = candidate.Weight + 0.3;
            }
          }
          else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("JJJJBBBBNNNNBBBB") &&
                   cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("FFFFGGGGLLLLBBBB"))
          {
            candidate.Weight = 0.1;
          }
        }
        else if (cc.WordBeforeCandidate1.Matches("AAAAYYYYEEEECCCC"))
        {
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("JJJJBBBBNNNNBBBB") &&
            cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("FFFFGGGGLLLLBBBB"))
          {
            candidate.Weight = 0.1;
          }
        }
        else if (cc.WordBeforeCandidate1.Matches("IIIIWWWWDDDDBBBB"))
        {
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("HHHHPPPPMMMMBBBB"))
          {
            if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("AAAAQQQQZZZZBBBB"))
            {
              candidate.Weight = candidate.Weight + 0.5;
            }
            else if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("YYYYZZZZOOOOBBBB"))
            {
              candidate.Weight = candidate.Weight + 0.7;
            }
            else if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("KKKKRRRRVVVVBBBB"))
            {
              candidate.Weight = 0.1;
            }
          }
        }
        else if (cc.WordBeforeCandidate1.Matches("OOOODDDDLLLLBBBB") &&
          cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ZZZZTTTTJJJJBBBB"))
        {
          candidate.Weight = candidate.Weight + 0.4;
        }
      }

      // The candidate's line, with spaces removed and upper-cased, is searched for two long fixed
      // code sequences; either one gives +0.8.
      if (cc.CandidateLineText != null)
      {
        if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("PPPPOOOOAAAACCCCYYYYZZZZOOOOBBBBWWWWZZZZMMMMBBBBOOOOWWWWSSSSBBBBAAAAQQQQZZZZBBBBOOOOZZZZMMMMBBBB"))
        {
          candidate.Weight = candidate.Weight + 0.8;
        }
        else if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("PPPPOOOOAAAACCCCYYYYZZZZOOOOBBBBAAAAUUUUJJJJBBBBMMMMAAAANNNNBBBBHHHHPPPPMMMMBBBB"))
        {
          candidate.Weight = candidate.Weight + 0.8;
        }
      }

      // A second group of word-before code sequences; it is separate from the first, so its boosts
      // add to that group's result.
      if (hasWordBefore1)
      {
        if (cc.WordBeforeCandidate1.Matches("JJJJBBBBNNNNBBBB"))
        {
          candidate.Weight = candidate.Weight + 0.3;
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("HHHHPPPPMMMMBBBB"))
          {
            if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("CCCCLLLLMMMMBBBB"))
            {
              if (cc.WordBeforeCandidate4 != null && cc.WordBeforeCandidate4.Matches("OOOOEEEELLLLBBBB"))
              {
                candidate.Weight = candidate.Weight + 0.4;
              }
            }
            else if (cc.WordBeforeCandidate4 != null && cc.WordBeforeCandidate4.Matches("OOOOJJJJBBBBCCCC"))
            {
              candidate.Weight = candidate.Weight + 0.4;
            }
          }
          else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("OOOOZZZZMMMMBBBB") &&
                   cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("CCCCLLLLMMMMBBBB"))
          {
            candidate.Weight = 0.1;
          }
        }
        else if (cc.WordBeforeCandidate1.Matches("OOOOZZZZMMMMBBBB") &&
          cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("YYYYPPPPOOOOBBBB") &&
          cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("IIIIWWWWDDDDBBBB"))
        {
          candidate.Weight = 0.1;
        }
      }

      // Fixed Latin-letter codes: the first list knocks the candidate out, the second gives +0.3.
      if (hasWordBefore1)
      {
        if (cc.WordBeforeCandidate1.Matches("WMNKHRBKAMHND", "WMNTIIFKHRBKAMHND", "RBSUEPHLND", "WMNKHRBKAMPHND", "WMNKHRBTAMPHNT"))
        {
          candidate.Weight = 0.1;
        }
        else if (cc.WordBeforeCandidate1.Matches("WMNTHII", "WMNTIIF", "WMNTEUF"))
        {
          candidate.Weight = candidate.Weight + 0.3;
        }
      }

      // The same codes checked for the word above, with a shorter knock-out list.
      if (hasWordAbove1)
      {
        if (cc.WordAboveCandidate1.Matches("WMNKHRBKAMHND", "WMNTIIFKHRBKAMHND", "WMNKHRBTAMPHNT"))
        {
          candidate.Weight = 0.1;
        }
        else if (cc.WordAboveCandidate1.Matches("WMNTHII", "WMNTIIF", "WMNTEUF"))
        {
          candidate.Weight = candidate.Weight + 0.3;
        }
      }

      // && binds tighter than ||, so localDoc.Yen only guards the third test; either of the two
      // literal characters alone gives +0.4.
      if (candidate.Text.Contains("년") || candidate.Text.Contains("녀") || candidate.Text.ToUpper().Contains("KKKKDDDDPPPPCCCC") && localDoc.Yen)
      {
        candidate.Weight = candidate.Weight + 0.4;
      }

      // Two more word-before code sequences give +0.5, with +0.2 more when the third and fourth
      // words also match.
      if (hasWordBefore1)
      {
        if (cc.WordBeforeCandidate1.Matches("EEEEOOOOXXXXCCCC"))
        {
          if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("CCCCZZZZNNNNCCCC", "NNNNWWWWCCCCDDDD"))
          {
            candidate.Weight = candidate.Weight + 0.5;
          }
        }
        else if (cc.WordBeforeCandidate1.Matches("YYYYOOOOXXXXCCCC") &&
          cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("EEEEOOOOXXXXCCCC"))
        {
          candidate.Weight = candidate.Weight + 0.5;
          if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("HHHHVVVVRRRRCCCC") && cc.WordBeforeCandidate4 != null && cc.WordBeforeCandidate4.Matches("PPPPNNNNQQQQCCCC"))
          {
            candidate.Weight = candidate.Weight + 0.2;
          }
        }
      }

      // Either code directly above the candidate gives +0.4.
      if (cc.WordAboveCandidate1 != null && cc.WordAboveCandidate1.Matches("KKKKDDDDPPPPCCCC", "ZZZZOOOOXXXXCCCC"))
      {
        candidate.Weight = candidate.Weight + 0.4;
      }
    }
  }

}
