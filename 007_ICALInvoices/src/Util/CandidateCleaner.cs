/*
 * Turns OCR-captured amount text into a plain number string that is ready for amount parsing.
 * PreCleanAmountOldAmount works on a copy of the text. It restores decimal points written as gaps,
 * minus signs or carets, strips currency codes and symbols through RemoveCurrencies, and
 * normalises the thousands and decimal separators. PreCleanAmount instead passes the candidate and
 * the currencies from the injected lookup to AmountUtils.ParseCandidate and returns that result as
 * a string. RemoveChar, RemoveStringFromCandidate and RemoveCurrencySymbols edit a candidate in
 * place rather than returning a new string, and both PreClean methods upper-case the candidate
 * before reading it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Numbers;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Util
{
    /// <summary> Class <c>CandidateCleaner</c>
    /// This class has methods that are used to clean up the string representations
    /// of captured data to make them ready for Amount and Date objects to check.
    /// </summary>
    public class CandidateCleaner
    {
        /// <summary>
        /// Source of the currency list; GetCurrencies is queried on each RemoveCurrencies and
        /// PreCleanAmount call rather than cached here.
        /// </summary>
        private ICurrencyLookup currencyLookup;

        public CandidateCleaner(ICurrencyLookup currencyLookup)
        {
            this.currencyLookup = currencyLookup;
        }

        /// <summary>
        /// When the text has no point and a space split the number, rebuilds the text from the OCR
        /// words so that the split becomes the decimal point. For example, words 12 and 50 give
        /// 12.50; -, 12, 50 give -12.50; and 12, 50, - give -12.50, with the trailing minus moved
        /// to the front. A one-character or non-numeric fraction word leaves the text unchanged,
        /// and so does any word count other than two or three.
        /// </summary>
        private static string AddMissingDecimalPoint(List<IWord> words, string text)
        {
            if (text.IndexOf('.') < 0)
            {
                if (words.Count == 2)
                {
                    if (words[1].Text.Length != 1 && StringUtils.IsNumeric(words[1].Text) && !StringUtils.IsAlpha(words[0].Text))
                    {
                        text = $"{words[0].Text}.{words[1].Text}";
                    }
                }
                else if (words.Count == 3)
                {
                    if (words[0].Text == "-")
                    {
                        if (words[2].Text.Length != 1 && StringUtils.IsNumeric(words[2].Text) && !StringUtils.IsAlpha(words[1].Text))
                        {
                            text = $"-{words[1].Text}.{words[2].Text}";
                        }
                    }
                    else if (words[2].Text == "-" && words[1].Text.Length != 1 && StringUtils.IsNumeric(words[1].Text) && !StringUtils.IsAlpha(words[1].Text))
                    {
                        text = $"-{words[0].Text}.{words[1].Text}";
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// Treats number, minus, digits as a number with a decimal part, so words ¥120, -, 50 give
        /// ¥120.50. The third word must be all digits. The first must be digits once a yen sign or
        /// its commas are taken out, and the comma form also needs a comma at offset -3 as CharIs
        /// checks it. The whole text is rebuilt from the words, so a point added by
        /// AddMissingDecimalPoint is replaced when this rule fires.
        /// </summary>
        private static string InfixMinusToDecimalPoint(List<IWord> words, string text)
        {
            if (words.Count == 3 && StringUtils.IsDigits(words[2].Text))
            {
                if (words[1].Text == "-")
                {
                    // Number followed by -number is the same as number.number
                    if (StringUtils.IsDigits(words[0].Text.Replace("¥", ""))
                        || (StringUtils.IsDigits(words[0].Text.Replace(",", "")) && StringUtils.CharIs(words[0].Text, -3, ',')))
                    {
                        text = $"{words[0].Text}.{words[2].Text}";
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// A single caret between an all-digit integer part and two final digits becomes the
        /// decimal point, so 1234^56 gives 1234.56. Text with a second caret, non-digits before the
        /// caret, or anything other than two digits after it is returned unchanged.
        /// </summary>
        private static string CaretAsDecimalSeparator(string text)
        {
            // .^ mostly means . or nothing. Sometimes it contains a misplaced "-"
            if (text.Length > 3 && StringUtils.CountCharacter(text, '^') == 1 && StringUtils.CharIs(text, -3, '^') && StringUtils.IsDigits(StringUtils.Right(text, 2))
                && StringUtils.IsDigits(StringUtils.Left(text, text.IndexOf('^'))))
            {
                text = text.Replace('^', '.');
            }

            return text;
        }

        /// <summary>
        /// Decides which separator is the decimal one from the character third from the end, then
        /// drops the thousands separators.
        /// </summary>
        private static string FormatAmountText(string text)
        {
            // A doubled or mixed pair of separators is read as one decimal point, so 12,,50
            // becomes 12.50.
            text = text.Replace(",.", ".").Replace(".,", ".").Replace(",,", "."); // 14.07.08: 46,600,19-
            
            if (text.Length > 3)
            {
                // A comma before the last two digits means comma-decimal format: the points are
                // dropped and the commas become points, so 1,234,56 turns into 1.234.56 at this
                // stage.
                if (text[text.Length - 3] == ',' && StringUtils.IsDigits(StringUtils.Right(text, 2)))
                {
                    text = text.Replace(".", "").Replace(",", ".");
                    // The swap alone can leave several points, as in 1.234.56, so points are
                    // stripped from all but the final three characters, giving 1234.56.
                    text = $"{StringUtils.Left(text, text.Length - 3).Replace(".", "")}{StringUtils.Right(text, 3)}";
                }
                else if (StringUtils.CharIs(text, -3, '.'))
                {
                    // Remove potentially misplaced point   2021-08-24
                    text = text.Replace(",", "");
                }
                else if (text.IndexOf(',') > 0 && text.IndexOf('.') > 0) // sample: 1.025,447
                {
                    // Neither separator sits before the last two digits here. A lone point
                    // followed four positions later by a lone comma, with digits after each, is
                    // read as point-thousands and comma-decimal: 1.025,447 gives 1025.447, while
                    // 1,025.447 is left as it is.
                    int dotIndex = text.IndexOf('.');
                    int commaIndex = text.IndexOf(',');
                    if (commaIndex == text.LastIndexOf(',') && dotIndex == text.LastIndexOf('.') && dotIndex < text.Length - 2 && commaIndex < text.Length - 2 // not first or last
                        && commaIndex - dotIndex == 4 // 1.025|,447
                        && StringUtils.IsDigits(text.Substring(dotIndex + 1, 3)) && StringUtils.IsDigits(text.Substring(commaIndex + 1)))
                    {
                        // Change from /./,/ to /,/./
                        text = text.Replace(".", "").Replace(",", ".");
                    }
                }
            }

            return text;
        }

        /// <summary> Method <c>CleanAmountCandidate</c>
        /// This method cleans a string representation of the captured data so that
        /// it will be ready to be processed by the Amount class
        /// </summary>
        /// <remarks>obsolete</remarks>
        public string PreCleanAmountOldAmount(IWorkdoc workdoc, ICandidate candidate)
        {
            // A null or empty candidate yields an empty string rather than an exception.
            if (candidate == null || string.IsNullOrEmpty(candidate.Text))
            {
                return string.Empty;
            }

            // Upper-cases the candidate object itself, so the caller sees the change; currency
            // codes are then matched in upper case.
            candidate.ConvertToUpperCase();
            string text = candidate.Text;
            text = text.Replace(" ", "");

            // The word list keeps the OCR word boundaries that removing spaces from text has lost,
            // and the decimal-point rules below rely on them.
            List<IWord> words = new List<IWord>();
            for (int i = 0; i < candidate.WordCount; i++)
            {
                words.Add(candidate.GetWord(i));
            }

            text = AddMissingDecimalPoint(words, text);
 
            text = InfixMinusToDecimalPoint(words, text);

            // Text that starts and ends with a digit is taken to carry no currency marker, so
            // currency removal is skipped for it.
            if (text.Length > 0 && char.IsDigit(text[0]) && char.IsDigit(text[text.Length - 1]))
            {
                // 14.07.08: Shortcut, continue to work with the original string                
            }
            else
            {
                try
                {
                    // Passing false leaves the candidate text as it is and strips currencies only
                    // from the local copy, although RemoveCurrencies still raises the candidate's
                    // Weight for each ISO code it finds. Any exception it throws is swallowed, and
                    // the text stays as it was.
                    text = RemoveCurrencies(candidate, text, false);
                }
                catch
                {
                }
            }

            // Separator normalisation runs after currency removal, so currency letters or symbols
            // no longer sit at the end and hide the decimal position.
            text = FormatAmountText(text);

            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // One stray trailing letter or apostrophe is dropped when AmountUtils.IsAmount accepts
            // the rest, so 12.50D becomes 12.50 if 12.50 is accepted.
            if (AmountUtils.IsAmount(text.Left(text.Length - 1)))
            {
                if (char.IsLetter(text[text.Length - 1]) || text[text.Length-1] == '\'')
                {
                    text = text.Left(text.Length - 1);
                }
            }

            // Caret handling comes after separator normalisation and letter removal, so it sees
            // the final digits-caret-digits shape.
            text = CaretAsDecimalSeparator(text);

            // Remove marks of OCR misinterpretations   2021-09-06
            text = text.Replace("'", "").Replace("*", "").Replace("[", "").Replace("]", "");

            return text;
        }

        /// <summary> Transform a number string with prefixed currency symbol or ISO code and obsolete separators in the local format.
        /// Parse this result into a double. </summary>
        /// <param name="workdoc">The document attribute whose value is converted.</param>
        /// <param name="candidate">The string to be converted.</param>
        /// <returns> The converted value.</returns>
        public string PreCleanAmount(IWorkdoc workdoc, ICandidate candidate)
        {
            if (candidate == null || string.IsNullOrEmpty(candidate.Text))
            {
                return string.Empty;
            }

            // Upper-cases the candidate in place before parsing; the local text built here is not
            // passed on, because the parser reads the candidate itself.
            candidate.ConvertToUpperCase();
            string text = candidate.Text;
            text = text.Replace(" ", "");

            var currencies = currencyLookup.GetCurrencies();

            // Each lookup currency is copied into the framework's Currency type with its alias,
            // prefixes, ISO code and symbol, so parsing knows the same currency markers that
            // RemoveCurrencies strips; the document id also goes into the settings.
            var amountNumber = AmountUtils.ParseCandidate(candidate, settings: new NumberParsingSettings(ParserType.Amount, workdoc.Id, Currencies: 
                currencies.Select(c => new ICAL.Framework.Util.Numbers.Currency { Alias = c.Alias, AmountPrefix = c.AmountPrefix, ISOCode = c.ISOCode, Symbol = c.Symbol }).ToList<ICurrency>()));

            return amountNumber.ToString();
        }

        /// <summary> Removes all instances of a character from a text container.</summary>
        /// <param name="textContainer">The text container to act on.</param>
        /// <param name="c">The character to remove.</param>
        /// <param name="reverseOffset">The position to start from, searching backwards (default: the last character).</param>
        public static void RemoveChar(ITextContainer textContainer, char c, int reverseOffset = -1)
        {
            // The default of -1 means start at the last character.
            if (reverseOffset == -1)
            {
                reverseOffset = textContainer.Text.Length - 1;
            }

            // Walking backwards keeps the indices still to be visited valid, because each removal
            // only shortens the text behind them; removing '.' from 1.2.3 deletes index 3 and then
            // index 1.
            for (int i = reverseOffset; i >= 0; i--)
            {
                if (textContainer.Text[i] == c)
                {
                    textContainer.Remove(i, 1);
                }
            }
        }

        /// <summary> Remove string from a candidate.</summary>
        /// <param name="objCandidate">The candidate.</param>
        /// <param name="remove">The string to be removed.</param>
        public static void RemoveStringFromCandidate(ITextContainer objCandidate, string remove)
        {
            // The search upper-cases the candidate text but not remove, so callers pass remove
            // already upper-cased. Only the first occurrence is removed, and a string that is not
            // found leaves the candidate unchanged.
            int index = objCandidate.Text.ToUpper().IndexOf(remove);
            
            if (index > -1)
            {
                objCandidate.Remove(index, remove.Length);
            }
        }

        /// <summary>
        /// Strips each currency marker known to the lookup from text, and from the candidate too
        /// when changeCandidate is true. ISO codes and prefixes are looked for in the upper-cased
        /// candidate text, and symbols at the start or end of each string. Returns text, or null
        /// when text was null.
        /// </summary>
        internal string RemoveCurrencies(ICandidate candidate, string text, bool changeCandidate)
        {
            foreach (var currency in currencyLookup.GetCurrencies())
            {
                string isoCode = currency.ISOCode;
                string[] prefixes = currency.AmountPrefix;

                // An ISO code that appears inside one of the currency's prefixes is skipped here,
                // since removing it first would break the prefix text that contains it. Only this
                // branch adds 0.1 to the candidate's Weight.
                if (!string.IsNullOrEmpty(isoCode) && candidate.Text.ToUpper().Contains(isoCode) && !string.Join(",", prefixes).Contains(isoCode))
                {
                    if (changeCandidate)
                    {
                        RemoveStringFromCandidate(candidate, isoCode.ToUpper());
                    }
                    text = text?.Replace(isoCode, "");
                    candidate.Weight += 0.1;
                }

                if (prefixes != null && prefixes.Length > 0)
                {
                    foreach (var hintPrefix in prefixes)
                    {
                        string hint = hintPrefix.ToUpper(); // upper case
                        if (hint.Trim().Length != 0)
                        {
                            string txt = candidate.Text.ToUpper();

                            if (txt.Contains(hint))
                            {
                                // A prefix followed by a point in the candidate is removed
                                // together with that point, so no stray point is left for the
                                // decimal rules.
                                if (txt.Contains(hint + "."))
                                {
                                    hint = hint + ".";
                                }

                                if (changeCandidate)
                                {
                                    RemoveStringFromCandidate(candidate, hint);
                                }

                                text = text?.Replace(hint, "");
                            }
                        }
                    }
                }

                // This second ISO pass catches codes skipped above because a prefix contains them,
                // now that the prefixes are gone; it does not touch Weight.
                if (!string.IsNullOrEmpty(isoCode) && candidate.Text.ToUpper().Contains(isoCode))
                {
                    if (changeCandidate)
                    {
                        RemoveStringFromCandidate(candidate, isoCode);
                    }

                    text = text?.Replace(isoCode, "");
                }

                // There could be currencies bearing Unicode symbols out there
                string[] suffixes = currency.Symbol;
                if (suffixes != null && suffixes.Length > 0)
                {
                    foreach (var symbol in suffixes)
                    {
                        if (changeCandidate)
                        {
                            // The candidate loses only the first occurrence of a symbol found at
                            // its start or end.
                            if (candidate.Text.StartsWith(symbol) || candidate.Text.EndsWith(symbol))
                            {
                                RemoveStringFromCandidate(candidate, symbol);
                            }
                        }

                        if (text != null)
                        {
                            // In text, once the symbol is found at either end, Replace removes
                            // every occurrence of it, not just the edge one.
                            if (text.StartsWith(symbol) || text.EndsWith(symbol))
                            {
                                text = text.Replace(symbol, "");
                            }
                        }
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// removes currency symbols from an amount candidate
        /// </summary>
        /// <param name="candidate">the candidate to modify</param>
        public static void RemoveCurrencySymbols(ICandidate candidate)
        {
            // Removes $, £, €, apostrophes and underscores everywhere, plus a minus standing third
            // from the end. The precheck also lists the minus, so text whose only such character
            // is a minus is still scanned.
            if (candidate.Text.ContainsAny(new string[] { "£", "€", "$", "'", "_", "-" }))
            {
                // Scanning from the end lets characters be removed without shifting the positions
                // still to be checked.
                for (int i = candidate.Text.Length - 1; i >= 0; i--)
                {
                    switch (candidate.Text[i])
                    {
                        case '$':
                        case '\'':
                        case '_':
                        case '£':
                        case '€':
                            candidate.Remove(i, 1);
                            // When the removed symbol was the first character and more than one
                            // character remains, a trailing comma or point is cut and .00 is
                            // appended if no separator is left. So $12. and $12 both become 12.00,
                            // while $5 stays 5.
                            if (i == 0 && candidate.Text.Length > 1)
                            {
                                if (candidate.Text.EndsWith(",") || candidate.Text.EndsWith("."))
                                {
                                    candidate.Remove(candidate.Text.Length - 1, 1);
                                }

                                if (!(candidate.Text.Contains(".") || candidate.Text.Contains(",")))
                                {
                                    candidate.Insert(candidate.Text.Length, ".00");
                                }
                            }
                            break;
                        // A minus at the third-from-last position that is neither first nor last
                        // is deleted, so 12-50 becomes 1250, while -12 and 12- keep their minus.
                        case '-':
                            // plain - in the third position from the end stands in for a decimal separator
                            if ((i == candidate.Text.Length - 3) && i != 0 && i != candidate.Text.Length - 1)
                            {
                                // and remove it - doing it here means the same class of number can be found
                                candidate.Remove(i, 1);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
