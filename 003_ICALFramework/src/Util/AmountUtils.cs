/*
 * Converts amount text into numbers in two ways. The current path builds NumberParsingSettings
 * (parser type, document id, decimal flag, total quantity) and sends the string, or the
 * space-joined words of an ICandidate, through one shared NumbersCache, so the same text with
 * equal settings for a document is parsed only once. The obsolete path cleans text with
 * FormatOldAmount, inferring decimal and thousands marks from their order and count, and then
 * parses it with the invariant culture. The parsing entry points return Amount.Null or 0 for null
 * input instead of throwing.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Util.Numbers;
using System;
using System.Globalization;
using System.Text;

namespace ICAL.Framework.Util
{
  public static class AmountUtils
  {
    /// <summary>
    /// Two values closer than 0.0001 count as equal: 10.00005 and 10.0001 compare equal, but 10.0
    /// and 10.0002 do not.
    /// </summary>
    public const double AmountTolerance = 0.0001;

    /// <summary>
    /// One cache for the whole process and every caller, built once in the static constructor.
    /// </summary>
    private static readonly NumbersCache numbersCache;

    static AmountUtils()
    {
      numbersCache = new NumbersCache(new NumberParsersFactory());
    }

    public static bool AreEqual(double amount1, double amount2)
    {
      return Math.Abs(amount1 - amount2) < AmountTolerance;
    }

    public static double ParseAmount(string amount, bool currentCulture = false)
    {
      double retVal = 0;
      if (amount != null)
      {
        // The styles allow a leading sign, a decimal point and thousands separators, but no
        // currency symbols or surrounding whitespace. With the invariant culture "1,234.50" gives
        // 1234.5, and any unparsable text returns 0, the same as null.
        if (!double.TryParse(amount, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
          currentCulture ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture, out retVal))
          return 0;
      }
      return retVal;
    }

    public static double Convert(string amount, string docId, bool noDecimals = false)
    {
      if (string.IsNullOrEmpty(amount))
        return 0;

      // noDecimals both selects the NoDecimals parser and is stored in the settings, and
      // ValueOrZero turns an unparsed result into 0.
      return Parse(amount, new NumberParsingSettings(noDecimals ? ParserType.NoDecimals : ParserType.GeneralNumbers, docId, noDecimals, null, null, null)).ValueOrZero;
    }

    public static Amount Parse(string candidate, NumberParsingSettings settings)
    {
      if (candidate == null)
        return Amount.Null;

      // The result is cached under settings.DocId, so a repeat call with the same text and equal
      // settings returns the stored Amount without parsing again.
      return numbersCache.GetOrAdd(candidate, settings);
    }

    public static Amount ParseQuantity(string candidate, string totalQuantity, string docId)
    {
      if (candidate == null)
        return Amount.Null;

      // totalQuantity fills the last settings slot and the Quantity parser is used.
      return Parse(candidate, new NumberParsingSettings(Util.Numbers.ParserType.Quantity, docId, null, null, null, totalQuantity));
    }

    public static Amount ParseCandidate(ICandidate candidate, NumberParsingSettings settings = null)
    {
      if (candidate == null)
        return Amount.Null;

      // settings may be null here; the cache then files the result under an empty document id and
      // parses with default Amount settings.
      return numbersCache.GetOrAdd(candidate, settings);
    }

    public static Amount Parse(string candidate, string docId)
    {
      if (candidate == null)
        return Amount.Null;

      return Parse(candidate, new NumberParsingSettings(Util.Numbers.ParserType.Amount, docId, null, null, null, null));
    }

    public static Amount Parse(string candidate, bool noDecimals, string docId)
    {
      if (candidate == null)
        return Amount.Null;

      return Parse(candidate, new NumberParsingSettings(noDecimals ? ParserType.NoDecimals : ParserType.Amount, docId, noDecimals, null, null, null));
    }

    public static string Format(string candidate, bool noDecimals, string docId)
    {
      // A null candidate yields Amount.Null, whose ToString decides the output.
      return Parse(candidate, noDecimals, docId).ToString();
    }

    #region Legacy code moved from ICandidate

    [Obsolete]
    public static double ConvertOldAmount(string amount, bool noDecimals = false)
    {
      if (string.IsNullOrEmpty(amount))
        return 0;

      amount = FormatOldAmount(amount, noDecimals);
      // FormatOldAmount can return the original text when cleaning fails, and ParseAmount then
      // yields 0 for anything non-numeric.
      return ParseAmount(amount, false);
    }

    /// <summary>
    /// Replaces known errors in amounts.
    /// </summary>
    /// <param name="candidate">The candidate.</param>
    /// <param name="noDecimals">Indicates whether this is a total field.</param>
    [Obsolete]
    public static string FormatOldAmount(string candidate, bool noDecimals = false)
    {
      if (candidate == null) { return null; }

      string tmpCandidate = candidate.Trim();
      // Whole-value misreadings are mapped to zero first; for example ".oo" becomes "0.00".
      if (tmpCandidate == "o.oo" || tmpCandidate == ".oo" || tmpCandidate == ".00")
        tmpCandidate = "0.00";

      tmpCandidate = tmpCandidate.Replace("€", "");
      tmpCandidate = tmpCandidate.Replace("$", "");
      tmpCandidate = tmpCandidate.Replace("£", "");
      tmpCandidate = tmpCandidate.Replace("o.oo", "0.00");
      tmpCandidate = tmpCandidate.Replace("O.OO", "0.00");

      // Runs before the ",." and ".," collapses, so "12-50" becomes "12.50".
      tmpCandidate = HandleHyphenOldAmount(tmpCandidate);
      tmpCandidate = tmpCandidate.Replace(",.", ".");
      tmpCandidate = tmpCandidate.Replace(".,", ".");

      // A trailing ".-" stands for zero cents: "25.-" becomes "25.00".
      if (tmpCandidate.Length > 2 && tmpCandidate.EndsWith(".-"))
        tmpCandidate = tmpCandidate.Substring(0, tmpCandidate.Length - 2) + ".00";

      string decimals = string.Empty;
      // The sign is detected before non-digits are stripped and is prefixed at the end of the
      // decimal path, so "(12.50)" and "12.50-" both become "-12.50".
      bool isNegative = tmpCandidate.StartsWith("-") || tmpCandidate.EndsWith("-") || (tmpCandidate.StartsWith("(") && tmpCandidate.EndsWith(")"));

      // Amount have no decimals? .00 / .oo
      if (noDecimals)
      {
        // Remove all special characters behind the amount (Example: 310.56- => 310.56)
        for (; tmpCandidate.Length > 1 && !char.IsDigit(tmpCandidate[tmpCandidate.Length - 1]); tmpCandidate = tmpCandidate.Substring(0, tmpCandidate.Length - 1))
        {
        }

        // Check whether there are decimals like 1.500,50
        if (tmpCandidate.Length > 2)
        {
          // In noDecimals mode a trailing separator followed by two digits is split off as
          // decimals. "1.500,50" yields ".50" and "1.500", and the digit-only loop then gives
          // "1500.50".
          if (StringUtils.IsDigits(StringUtils.Right(tmpCandidate, 2)))
          {
            if (tmpCandidate[tmpCandidate.Length - 3] == '.' || tmpCandidate[tmpCandidate.Length - 3] == ',')
            {
              decimals = "." + StringUtils.Right(tmpCandidate, 2);
              tmpCandidate = tmpCandidate.Length > 3 ? tmpCandidate.Substring(0, tmpCandidate.Length - 3) : string.Empty;
            }
          }

          // If no two-digit tail matched, a separator followed by four digits is tried: "12,3456"
          // yields ".3456" and "12", giving "12.3456".
          if (string.IsNullOrEmpty(decimals) && tmpCandidate.Length > 4 && StringUtils.IsDigits(StringUtils.Right(tmpCandidate, 4)))
          {
            if (tmpCandidate[tmpCandidate.Length - 5] == '.' || tmpCandidate[tmpCandidate.Length - 5] == ',')
            {
              decimals = "." + StringUtils.Right(tmpCandidate, 4);
              tmpCandidate = tmpCandidate.Length > 5 ? tmpCandidate.Substring(0, tmpCandidate.Length - 5) : string.Empty;
            }
          }
        }
      }

      int indexComma = 0;
      int indexPoint = 0;
      int indexSpace = 0;
      StringBuilder retVal = new StringBuilder();

      // Digits are always kept. Commas, dots and spaces are kept and counted only when noDecimals
      // is false, and every other character is dropped.
      for (int i = 0; i < tmpCandidate.Length; i++)
      {
        if (char.IsDigit(tmpCandidate[i]))
        {
          retVal.Append(tmpCandidate[i]);
        }
        else if (!noDecimals)
        {
          switch (tmpCandidate[i])
          {
            case ',':
              indexComma++;
              retVal.Append(tmpCandidate[i]);
              break;

            case '.':
              indexPoint++;
              retVal.Append(tmpCandidate[i]);
              break;

            case ' ':
              indexSpace++;
              retVal.Append(tmpCandidate[i]);
              break;
          }
        }
      }

      // The noDecimals result skips the separator analysis and returns digits plus any split-off
      // decimals.
      if (noDecimals)
      {
        retVal.Append(decimals);
        return retVal.ToString();
      }

      var sretVal = retVal.ToString().Trim();

      // When both marks occur, the later one is the decimal mark, so "1.234,56" and "1,234.56"
      // both become "1234.56".
      if (indexPoint > 0 && indexComma > 0)
      {
        // normalisation of string with more sign entry
        if (sretVal.IndexOf('.') > sretVal.IndexOf(','))
          sretVal = sretVal.Replace(",", "");
        else
        {
          sretVal = sretVal.Replace(".", "");
          sretVal = sretVal.Replace(",", ".");
        }
      }

      // remove last sing if factors does not match
      if (!string.IsNullOrEmpty(sretVal))
      {
        // A dangling mark is dropped and its count lowered so the branches below ignore it: "100."
        // is treated as "100".
        if (sretVal.EndsWith("."))
        {
          sretVal = sretVal.Substring(0, sretVal.Length - 1);
          indexPoint--;
        }
        else if (sretVal.EndsWith(","))
        {
          sretVal = sretVal.Substring(0, sretVal.Length - 1);
          indexComma--;
        }
      }

      // With dots present, the last dot is the decimal mark only if fewer than four characters
      // follow it. "1.234.5" becomes "1234.5", while "1.2345" is left unchanged.
      if (indexPoint >= 1) // there are some dots
      {
        sretVal = sretVal.Replace(",", "");
        sretVal = sretVal.Replace(" ", "");

        int i = sretVal.LastIndexOf('.');

        if (sretVal.Length - (i + 1) < 4 && i > -1)
        {
          sretVal = sretVal.Substring(0, i).Replace(".", "") + "." + sretVal.Substring(i + 1).Replace(".", "");
        }
      }
      else if (indexComma == 1)
      {
        // A single comma with no dots becomes the decimal point: "12,50" becomes "12.50".
        sretVal = sretVal.Replace(",", ".");
      }
      else if (indexComma == 0 && indexSpace == 1) // one blank
      {
        // A single space with no commas or dots is read as the decimal mark: "12 50" becomes
        // "12.50".
        sretVal = sretVal.Replace(" ", ".");
      }
      else if (indexComma == 2 && sretVal.IndexOf(',') > 0)
      {
        // With two commas, the last one becomes the decimal point and the other is removed:
        // "1,234,56" becomes "1234.56".
        int i = sretVal.LastIndexOf(',');
        sretVal = sretVal.Substring(0, i).Replace(",", "") + "." + sretVal.Substring(i).Replace(",", "");
      }

      sretVal = sretVal.Replace(" ", "");

      if (sretVal.IndexOf(',') > -1 && sretVal.IndexOf('.') > -1)
      {
        sretVal = sretVal.Replace(",", "");
      }

      // Text that is still not numeric falls back to the untrimmed original input; a result with a
      // leading dot gains a zero, so ".5" becomes "0.5".
      if (!StringUtils.IsNumeric(sretVal))
      {
        sretVal = candidate;
      }
      else
      {
        sretVal = sretVal.StartsWith(".") ? "0" + sretVal : sretVal;
      }

      if (isNegative)
        sretVal = "-" + sretVal;

      return sretVal;
    }

    [Obsolete]
    public static string HandleHyphenOldAmount(string tmpCandidate)
    {
      // Tries '-' and then '^'. A single occurrence followed by exactly two digits becomes a
      // decimal point when the part before it is plain digits or one thousands group, so
      // "1,234^56" becomes "1,234.56".
      foreach (var spChar in new[] { '-', '^' })
      {
        if (StringUtils.CountCharacter(tmpCandidate, spChar) == 1)
        {
          string[] parts = tmpCandidate.Split(spChar);
          if (parts.Length == 2 && parts[1].Length == 2 && StringUtils.IsDigits(parts[1]))
          {
            if (StringUtils.IsDigits(parts[0]) || StringUtils.CountCharacter(parts[0], ',') == 1 && StringUtils.IsDigits(parts[0].Replace(",", "")) && parts[0].IndexOf(',') == parts[0].Length - 4)
            {
              tmpCandidate = parts[0] + "." + parts[1];
            }
          }
        }
      }
      return tmpCandidate;
    }

    /// <summary>
    /// Is the text supposed to be an amount?
    /// </summary>
    [Obsolete]
    public static bool IsAmount(string originalAmount)
    {
      string tmpAmount = originalAmount;
      // originalAmount must not be null. Symbols, separators and "US" are stripped only for the
      // numeric test, while the length and separator checks use the original text. "12.50" and
      // "1.234" pass, because two or more characters follow the dot, but "1,234" fails, because a
      // comma must be followed by exactly two.
      tmpAmount = tmpAmount.Replace("$", "").Replace("£", "").Replace("'", "").Replace(",", "").Replace(".", "").Replace("US", "");
      if (StringUtils.IsNumeric(tmpAmount) && originalAmount.Length >= 3 && originalAmount.Contains("."))
      {
        if ((originalAmount.Length - originalAmount.LastIndexOf(".")) >= 3)
        {
          return true;
        }
      }
      else if (StringUtils.IsNumeric(tmpAmount) && originalAmount.Length >= 3 && originalAmount.Contains(",") && (originalAmount.Length - originalAmount.LastIndexOf(",")) == 3)
      {
        return true;
      }
      return false;
    }

    #endregion Legacy code moved from ICandidate
  }
}
