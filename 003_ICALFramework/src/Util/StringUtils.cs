using ICAL.ComponentAccess;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace ICAL.Framework.Util
{
    /// <summary>
    /// Text helpers shared by all parts. Null text never throws: tests give false, counts give 0.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// The first length characters, the whole text when it is shorter; null stays null.
        /// </summary>
        public static string Left(this string text, int length)
        {
            if (text == null)
            {
                return null;
            }
            return text.Substring(0, Math.Max(0, Math.Min(length, text.Length)));
        }

        /// <summary>
        /// The last length characters, the whole text when it is shorter; null stays null.
        /// </summary>
        public static string Right(this string text, int length)
        {
            if (text == null)
            {
                return null;
            }
            length = Math.Max(0, Math.Min(length, text.Length));
            return text.Substring(text.Length - length);
        }

        /// <summary>
        /// True for digits with an optional leading minus, e.g. "-12"; with allowDecimals also one
        /// decimal point, e.g. "12.50" or ".5". Thousands separators and spaces are not numeric.
        /// </summary>
        public static bool IsNumeric(this string text, bool allowDecimals = true)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            int digits = 0;
            bool point = false;
            for (int i = text[0] == '-' ? 1 : 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c >= '0' && c <= '9')
                {
                    digits++;
                }
                else if (c == '.' && allowDecimals && !point)
                {
                    point = true;
                }
                else
                {
                    return false;
                }
            }
            return digits > 0;
        }

        /// <summary>
        /// True when the length characters from startIndex (-1: up to the end) are all digits 0-9.
        /// An empty or out-of-range part gives false.
        /// </summary>
        public static bool IsDigits(this string text, int startIndex = 0, int length = -1)
        {
            if (text == null || startIndex < 0 || startIndex >= text.Length)
            {
                return false;
            }
            if (length < 0)
            {
                length = text.Length - startIndex;
            }
            if (length == 0 || startIndex + length > text.Length)
            {
                return false;
            }

            for (int i = startIndex; i < startIndex + length; i++)
            {
                if (text[i] < '0' || text[i] > '9')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Is the text supposed to be an amount? See <see cref="AmountUtils.IsAmount"/>.
        /// </summary>
        public static bool IsAmount(this string text)
        {
            return AmountUtils.IsAmount(text);
        }

        /// <summary>
        /// The value of an amount text such as "1,234.50", read in the invariant culture or, with
        /// currentCulture, the machine's; text that is no number gives 0.
        /// </summary>
        public static double ToDouble(this string text, bool currentCulture = false)
        {
            return AmountUtils.ParseAmount(text, currentCulture);
        }

        /// <summary>
        /// The integer value of the text, or defaultValue when it is no integer.
        /// </summary>
        public static int ToInt(string text, int defaultValue)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>
        /// True when the character at index is one of chars; a negative index counts from the end,
        /// so -1 is the last character.
        /// </summary>
        public static bool CharIs(this string text, int index, params char[] chars)
        {
            if (text == null)
            {
                return false;
            }
            if (index < 0)
            {
                index += text.Length;
            }
            return index >= 0 && index < text.Length && Array.IndexOf(chars, text[index]) > -1;
        }

        /// <summary>
        /// How often the character occurs in the text.
        /// </summary>
        public static int CountCharacter(this string text, char character)
        {
            int count = 0;
            if (text != null)
            {
                foreach (char c in text)
                {
                    if (c == character)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// True when the text contains one of the non-empty values.
        /// </summary>
        public static bool ContainsAny(this string text, params string[] values)
        {
            if (text != null)
            {
                foreach (string value in values)
                {
                    if (!string.IsNullOrEmpty(value) && text.Contains(value))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the text contains one of the characters.
        /// </summary>
        public static bool ContainsAny(this string text, params char[] chars)
        {
            return text != null && text.IndexOfAny(chars) > -1;
        }

        /// <summary>
        /// True when the character occurs in the text and its last position satisfies the test.
        /// </summary>
        public static bool LastIndexMatches(string text, char character, Func<int, bool> test)
        {
            int position = text == null ? -1 : text.LastIndexOf(character);
            return position > -1 && test(position);
        }

        /// <summary>
        /// True for a non-empty text made of letters only.
        /// </summary>
        public static bool IsAlpha(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (char c in text)
            {
                if (!char.IsLetter(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the text holds an East Asian ideograph or full-width sign, which a Latin
        /// reading shows as a pictogram.
        /// </summary>
        public static bool IsPictogram(string text)
        {
            if (text != null)
            {
                foreach (char c in text)
                {
                    if ((c >= '\u2E80' && c <= '\u9FFF') || (c >= '\uAC00' && c <= '\uD7AF') ||
                        (c >= '\uF900' && c <= '\uFAFF') || (c >= '\uFF00' && c <= '\uFFEF'))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps only the letters A-Z, a-z and the digits 0-9, e.g. "AB-12/Ä3" becomes "AB123";
        /// a null text gives nullValue.
        /// </summary>
        public static string FormatTextToAZ09(string text, string nullValue = null)
        {
            if (text == null)
            {
                return nullValue;
            }

            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The trimmed text, or emptyValue when it is null or only white space.
        /// </summary>
        public static string Trim(string text, string emptyValue = null)
        {
            return string.IsNullOrWhiteSpace(text) ? emptyValue : text.Trim();
        }

        /// <summary>
        /// Splits a list such as "19, 7,,0" into its trimmed, non-empty items ("19", "7", "0"),
        /// upper-cased on request. A null text gives an empty list.
        /// </summary>
        public static List<string> Split(string text, char separator = ',', bool convertToUpperCase = false)
        {
            List<string> items = new List<string>();
            if (text != null)
            {
                foreach (string part in text.Split(separator))
                {
                    string item = part.Trim();
                    if (item.Length > 0)
                    {
                        items.Add(convertToUpperCase ? item.ToUpper() : item);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// True when the comma-separated list holds the value, e.g. "US, CA" holds "CA".
        /// </summary>
        public static bool IsValueInList(string list, string value)
        {
            return !string.IsNullOrWhiteSpace(value) && Split(list).Contains(value.Trim());
        }

        /// <summary>
        /// Compares two texts exactly, where null and empty both mean "no value" and are equal.
        /// </summary>
        public static bool Equals(string text1, string text2)
        {
            if (string.IsNullOrEmpty(text1) || string.IsNullOrEmpty(text2))
            {
                return string.IsNullOrEmpty(text1) && string.IsNullOrEmpty(text2);
            }
            return string.Equals(text1, text2, StringComparison.Ordinal);
        }

        /// <summary>
        /// Compares two numbers given as text by value, so "10" and "010" are the same; texts that
        /// are not both numeric are compared exactly, null and empty being equal.
        /// </summary>
        public static bool IsSameNumber(string number1, string number2)
        {
            if (IsNumeric(number1) && IsNumeric(number2))
            {
                return ToDouble(number1) == ToDouble(number2);
            }
            return Equals(number1, number2);
        }

        /// <summary>
        /// Removes the first of the prefixes that the text starts with; with trim, white space is
        /// trimmed before the test and after the removal.
        /// </summary>
        public static string RemoveLeading(this string text, bool trim, params string[] prefixes)
        {
            if (text == null)
            {
                return null;
            }
            if (trim)
            {
                text = text.Trim();
            }

            foreach (string prefix in prefixes)
            {
                if (!string.IsNullOrEmpty(prefix) && text.StartsWith(prefix, StringComparison.Ordinal))
                {
                    text = text.Substring(prefix.Length);
                    return trim ? text.Trim() : text;
                }
            }
            return text;
        }

        /// <summary>
        /// The number of single-character insertions, deletions and substitutions that turn one
        /// text into the other; null counts as empty.
        /// </summary>
        public static int LevenshteinDistance(string text1, string text2)
        {
            return LevenshteinMatcher.Distance(text1 ?? string.Empty, text2 ?? string.Empty);
        }

        /// <summary>
        /// Removes the characters that XML 1.0 does not allow in text, such as control characters
        /// other than tab, line feed and carriage return; null stays null.
        /// </summary>
        public static string CleanStringForXML(string text)
        {
            if (text == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (XmlConvert.IsXmlChar(text[i]))
                {
                    sb.Append(text[i]);
                }
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    sb.Append(text[i]).Append(text[i + 1]);
                    i++;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Removes line breaks and other control characters except tab, so that a value stays on
        /// one line of a flat file; null stays null.
        /// </summary>
        public static string CleanStringForFlatFileOutput(string text)
        {
            if (text == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\t' || !char.IsControl(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
