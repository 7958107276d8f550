/*
 * Recognises date strings in many written forms and rewrites them as day, month and year in one
 * output layout. FormatDate hands off to FormatDateCore, which applies a fixed chain of string
 * rewrites in order: separator repair, era and CJK year handling, year-first flips, two-digit year
 * widening, Roman-numeral months through ConvertPolishDate, and month names through
 * HandleDatesWithMonthNames. It then checks that three numeric parts remain and emits them through
 * ConvertToOutputFormat. IsDate and IsDateCore only test strings, and IsDate also uses
 * ConvertToInternalFormat to decide which part is the day. The injected ISettingStore is the only
 * instance state and supplies the DAT settings VERIFIERFORMAT, YYMMDDCountries and MMDDCountries.
 * Several rules compare against DateTime.Now, so two-digit and era years are read differently as
 * the current year changes.
 */
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;


namespace ICAL.Invoices.Util
{

	/// <summary>
	/// formatting of dates
	/// </summary>
	public class DateUtils
	{
		/// <summary>
		/// Only instance state. IsDate and FormatDateCore read DAT settings through it; the static
		/// helpers never use it.
		/// </summary>
		private ISettingStore settings;
		/// <summary>
		/// The store is kept as given with no null check; IsDate with checkMonthDay and
		/// FormatDateCore dereference it.
		/// </summary>
		public DateUtils(ISettingStore settings)
		{
			this.settings = settings;
		}

		/// <summary>
		/// Test whether the specified string is a date in one of the common formats for the operative system culture
		/// </summary>
		/// <param name="datestring">Date as a string</param>
		/// <returns>True if the string is a date</returns>
		public bool IsDateCore(string datestring)
		{
			string[] formats;
			DateTime tempDate;
			bool retVal;

			// Invariant-culture numeric layouts are tried first, and the whole string must match
			// one exactly. Both month-first and day-first orders are listed, so "03/05/2024"
			// passes either way, while "13/13/2024" matches none.
			formats = new string[] {
				"M/d/yyyy",
				"M.d.yyyy",
				"M-d-yyyy",
				"d/M/yyyy",
				"d.M.yyyy",
				"d-M-yyyy",
				"yyyy/M/d",
				"yyyy.M.d",
				"yyyy-M-d",
				"yyyy/d/M",
				"yyyy.d.M",
				"yyyy-d-M",
				"d/M/yy",
				"d.M.yy",
				"d-M-yy",
				"M/d/yy",
				"M.d.yy",
				"M-d-yy",
				"yy/M/d",
				"yy.M.d",
				"yy-M-d",
				"yy/d/M",
				"yy.d.M",
				"yy-d-M",
				"d/M-yy",
				"dd.MM.yyyy",
			};
			retVal = false;

			foreach (string format in formats)
			{
				if (DateTime.TryParseExact(datestring, format, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out tempDate))
				{
					retVal = true;
					break;
				}
			}

			if (!retVal)
			{
				// Month-name layouts are tried only when no numeric layout matched, and each one
				// against every listed culture, so "3 March 2024" matches "d MMMM yyyy" through
				// en-US.
				formats = new string[] {
					"d MMMM yyyy",
					"d MMM yyyy",
					"d-MMM-yy",
					"d-MMM-yyyy",
					"dd/MMM/yyyy",
					"MMM/dd/yy"
				};
				string[] cultures = new string[] {
					"en-US",
					"de-DE",
					"fr-FR",
					"es-ES",
					"it-IT",
					"nl-NL",
					"sv-SE",
					"cs-CZ",
					"da-DK",
					"el-GR",
					"hr-HR",
					"tr-TR"
				};
				foreach (string format in formats)
				{
					foreach (string culture in cultures)
					{
						// retVal stays true once set; the break leaves only the culture loop, so
						// later formats are still tried but cannot reset the result.
						if (DateTime.TryParseExact(datestring, format, CultureInfo.GetCultureInfo(culture), DateTimeStyles.NoCurrentDateDefault, out tempDate))
						{
							retVal = true;
							break;
						}
					}

				}
			}

			return retVal;
		}

		/// <summary>
		/// Tests a date string without DateTime parsing: it reshapes the text to dd/mm/yyyy or
		/// yyyy-mm-dd and range-checks the parts. With checkMonthDay it also orders the parts by
		/// the verifier format and tests the real month length; null or empty input returns false.
		/// </summary>
		public bool IsDate(string originalDate, bool checkMonthDay, bool checkYear)
		{
			string temp;
			string format;
			int day = 0;
			int month = 0;
			int year = 0;

			if (string.IsNullOrEmpty(originalDate))
			{
				return false;
			}

			temp = originalDate;

			// Convert 4-2-yy, 4,2,yy, or 2-2-yy
			if (temp.Length == 8 || temp.Length == 10)
			{
				// Only 8- or 10-character strings are reshaped, with separators read at indexes 2
				// and 5, so "04-02-24" becomes "04/02/24" and "04.02,2024" becomes "04/02/2024".
				// "2024-02-04" has digits at those indexes and is left alone.
				string sep1 = temp.Substring(2, 1);
				string sep2 = temp.Substring(5, 1);

				// Normalize to /
				if (sep1 == sep2 && (sep1 == "-" || sep1 == "."))
				{
					temp = temp.Replace(sep1, "/");
				}
				else if ((sep1 == "." && sep2 == ",") || (sep1 == "," && sep2 == "."))
				{
					temp = temp.Replace('.', '/').Replace(',', '/');
				}
			}

			// Convert dd/mm/yy
			if (temp.Length == 8 && StringUtils.IsNumeric(StringUtils.Right(temp, 2), false) && temp.Substring(5, 1) == "/")
			{
				// A two-digit year is widened by prefixing "20" only, so "04/02/24" becomes
				// "04/02/2024".
				temp = StringUtils.Left(temp, 6) + "20" + StringUtils.Right(temp, 2);
			}

			// Anything not exactly ten characters after reshaping, such as "4/2/2024", is rejected
			// here.
			if (temp.Length != 10)
			{
				return false;
			}

			// Check all dd/mm/yyyy and yyyy-mm-dd are in valid pattern
			if (StringUtils.IsNumeric(StringUtils.Left(temp, 2), false) &&
				temp.Substring(2, 1) == "/" &&
				StringUtils.IsNumeric(temp.Substring(3, 2), false) &&
				temp.Substring(5, 1) == "/" &&
				StringUtils.IsNumeric(StringUtils.Right(temp, 4), false))
			{
				// ok
			}
			else if (
				StringUtils.IsNumeric(StringUtils.Left(temp, 4), false) &&
				temp.Substring(4, 1) == "-" &&
				StringUtils.IsNumeric(temp.Substring(5, 2), false) &&
				temp.Substring(7, 1) == "-" &&
				StringUtils.IsNumeric(StringUtils.Right(temp, 2), false))
			{
				// ok
			}
			else
			{
				return false;
			}

			// Extract day/month/year
			if (temp.Contains("-"))
			{
				year = StringUtils.ToInt(StringUtils.Left(temp, 4), 0);
				month = StringUtils.ToInt(temp.Substring(5, 2), 0);
				day = StringUtils.ToInt(StringUtils.Right(temp, 2), 0);
			}
			else if (temp.Contains("/"))
			{
				year = StringUtils.ToInt(StringUtils.Right(temp, 4), 0);
				month = StringUtils.ToInt(temp.Substring(3, 2), 0);
				day = StringUtils.ToInt(StringUtils.Left(temp, 2), 0);
			}

			// Check year is valid year (+1, -10)
			if (checkYear)
			{
				// With a current year of 2024, years 2014 through 2025 pass; the clock is read on
				// every call.
				int currentYear = DateTime.Now.Year;
				if (year > currentYear + 1 || year < (currentYear - 10))
				{
					return false;
				}
			}

			// Check day is valid day (1-31)
			if (day > 31 || month > 31 || day <= 0 || month <= 0)
			{
				// Month may be up to 31 here because the first two parts can still be in either
				// order; the 1–12 test comes only after the verifier format has placed them.
				return false;
			}

			// Only check month and day if required
			if (!checkMonthDay)
			{
				// HandleDatesWithMonthNames calls with checkMonthDay false, so it gets only this
				// shape and range test.
				return true;
			}

			// Get verifier format and convert to internal format
			format = settings.GetStringSetting("DAT", "VERIFIERFORMAT", null);
			if (string.IsNullOrEmpty(format))
			{
				format = "DDMMYYYY";
			}
			// The verifier format decides which part is the day. The yyyy-MM-dd shape is split on
			// '-' and always read as year-first.
			string internalDate = ConvertToInternalFormat(temp, temp.Contains("-") ? "YYYYMMDD" : format, '/');
			// Here internalDate is day/month/year with '/': with MMDDYYYY, "02/13/2024" becomes
			// "13/02/2024", giving day 13 and month 2.
			day = StringUtils.ToInt(StringUtils.Left(internalDate, 2), 0);
			month = StringUtils.ToInt(internalDate.Substring(3, 2), 0);
			year = StringUtils.ToInt(StringUtils.Right(internalDate, 4), 0);

			// Check month is valid month (1 - 12)
			if (month > 12 || month <= 0)
			{
				return false;
			}

			// Check day is valid day for the month
			if (day > 31 || day <= 0)
			{
				// "29/02/2023" passes this 1–31 test but fails the month-length test that follows,
				// since February 2023 has 28 days.
				return false;
			}

			// Check day<=month.maxday
			return (day <= DateTime.DaysInMonth(year, month));
		}

		/// <summary>
		/// Given a date, in any format, and the required format, will return the date reformatted with a '/' separator
		/// </summary>
		/// <param name="date">The date</param>
		/// <param name="format">The required format, DDMMYYYY,MMDDYYYY,YYYYMMDD</param>
		/// <param name="separator">The required separator</param>
		/// <returns></returns>
		public static string ConvertToInternalFormat(string date, string format, char separator)
		{
			string[] pieces;
			string day, month, year;

			// An empty format returns the date unchanged; any unknown format is read day-first by
			// the default branch.
			if (string.IsNullOrEmpty(format))
			{
				return date;
			}

			// Check if there is a '-' instead of a separator
			char sep = separator;
			// A dash at index 4 or later with no slash switches the split character, so
			// "2024-05-03" splits on '-' even when '/' was requested. "03-05-2024" has its first
			// dash at index 2, so it is split on the requested separator instead.
			if (date.IndexOf('-') >= 4 && !date.Contains('/'))
			{
				sep = '-';
			}

			// Split pieces
			pieces = date.Split(sep);
			// Anything that does not split into exactly three parts is returned as given, so
			// callers may receive an unconverted string.
			if (pieces.Length != 3)
			{
				return date;
			}

			// Assign day/month/year based on format
			switch (format.ToUpper())
			{
				case "MMDDYYYY":
					// The result always uses '/', whatever separator was passed; "05/03/2024" read
					// as MMDDYYYY gives "03/05/2024".
					month = pieces[0];
					day = pieces[1];
					year = pieces[2];
					break;

				case "YYYYMMDD":
					// "2024-05-03" read as YYYYMMDD gives "03/05/2024".
					year = pieces[0];
					month = pieces[1];
					day = pieces[2];
					break;

				default:
					day = pieces[0];
					month = pieces[1];
					year = pieces[2];
					break;
			}

			// Bring back together with / separator
			return day + "/" + month + "/" + year;
		}

		/// <summary>
		/// Convert a / separated date to a custom format of DDMMYYYY,MMDDYYYY or YYYYMMDD, with a given separator
		/// </summary>
		/// <param name="date">The internal date</param>
		/// <param name="format">The required new format</param>
		/// <param name="separator">The required separator</param>
		/// <returns></returns>
		public static string ConvertToExternalFormat(string date, string format, string separator)
		{
			// The separator is trimmed and stripped of quotes and angle brackets; one made only of
			// those characters becomes empty, and the parts are then joined directly.
			string _separator = separator.Trim(); // Trim spaces
			_separator = _separator.Replace("\"", ""); // No quotes allowed
			_separator = _separator.Replace("'", ""); // No single quotes allowed
			_separator = _separator.Replace("<", ""); // Obviously no '<' or '>'
			_separator = _separator.Replace(">", ""); // Obviously no '<' or '>'

			// Input is expected as day/month/year with '/'; a string without exactly three parts
			// comes back unchanged.
			string[] pieces = date.Split('/');
			if (pieces.Length != 3)
			{
				return date;
			}
			switch (format.ToUpper())
			{
				case "MMDDYYYY":
					// Swaps the first two parts: "03/05/2024" with "-" gives "05-03-2024".
					return pieces[1] + _separator + pieces[0] + _separator + pieces[2];
				case "YYYYMMDD":
					// Reverses all three parts: "03/05/2024" with "-" gives "2024-05-03".
					return pieces[2] + _separator + pieces[1] + _separator + pieces[0];
				default:
					// DDMMYYYY and any unrecognised format keep the order and change only the
					// separator.
					return pieces[0] + _separator + pieces[1] + _separator + pieces[2];
			}
		}

		/// <summary>
		/// FormatDateCore selects a value only when the VERIFIERFORMAT setting matches a name
		/// exactly, since Enum.IsDefined with a string is case-sensitive.
		/// </summary>
		public enum OutputDateFormat { DDMMYYYY, MMDDYYYY, YYYYMMDD }

		/// <summary>
		/// Joins the parts as given, with no padding or validation. Only YYYYMMDD puts the year
		/// first and uses '-', so "03", "05", "2024" gives "2024-05-03".
		/// </summary>
		private static string ConvertToOutputFormat(string day, string month, string year, OutputDateFormat outputFormat = OutputDateFormat.DDMMYYYY)
		{
			switch (outputFormat)
			{
				case OutputDateFormat.DDMMYYYY:
					return day + "/" + month + "/" + year;
				case OutputDateFormat.MMDDYYYY:
					return month + "/" + day + "/" + year;
				case OutputDateFormat.YYYYMMDD:
					return year + "-" + month + "-" + day;
				default:
					return day + "/" + month + "/" + year;
			}
		}

		public string FormatDate(string candidate, string country = null, bool isVerifier = false)
		{
			// Public entry point that passes straight through to FormatDateCore.
			return FormatDateCore(candidate, country, isVerifier);
		}

		/// <summary>
		/// Format a date string to ensure it is in the format dd/mm/yyyy. Invalid dates will be returned untouched.
		/// </summary>
		/// <param name="candidate">The string containing the date</param>
		/// <param name="country">Optional country code to improve the interpretation of dates</param>
		public string FormatDateCore(string candidate, string country = null, bool isVerifier = false)
		{
			// Two-digit neighbours of the current year, wrapping at the century. In 2024 they are
			// 24, 23, 25 and 22; in 2000 last year is 99. They drive the YY-MM-DD, 43-offset and
			// 19/20 century decisions below.
			var thisYear = DateTime.Now.Year;
			var lastTwoDigits = thisYear % 100;
			var lastYear = lastTwoDigits == 0 ? 99 : lastTwoDigits - 1;
			var nextYear = lastTwoDigits == 99 ? 0 : lastTwoDigits + 1;
			var twoYearsAgo = lastYear == 0 ? 99 : lastYear - 1;

			// Unknown or wrongly cased values fall back to DDMMYYYY output; the same setting is
			// read again later as dateFormat for the month-first swap.
			var dateFormatText = settings.GetStringSetting("DAT", "VERIFIERFORMAT", null);
			var outputFormat = String.IsNullOrEmpty(dateFormatText) || !Enum.IsDefined(typeof(OutputDateFormat), dateFormatText) ?
				OutputDateFormat.DDMMYYYY : (OutputDateFormat)Enum.Parse(typeof(OutputDateFormat), dateFormatText);

			// Trim runs outside the try block, so a null candidate throws to the caller instead of
			// returning null. Upper-casing lets the later prefix, suffix and month-name tests
			// compare against upper-case text only.
			var candidateString = candidate.Trim().ToUpper();

			string day = null;
			string month = null;
			string year = null;

			// Format string which has 26/02'2024 as a date
			if (candidateString.Length == 10)
			{
				// The pattern is not anchored and only the captured digits are kept, so
				// "26/02'2024" becomes "26/02/2024".
				var tickMatch = Regex.Match(candidateString, @"(\d{2})/(\d{2})'(\d{4})");
				if (tickMatch.Success)
				{
					candidateString = tickMatch.Groups[1].Value + "/" + tickMatch.Groups[2].Value + "/" + tickMatch.Groups[3].Value;
				}
			}

			if (candidateString.Length >= 9)
			{
				// Does the same for a missing second slash, so "26/022024" becomes "26/02/2024";
				// any text around the match is dropped.
				var tickMatch = Regex.Match(candidateString, @"(\d{2})/(\d{2})(\d{4})");
				if (tickMatch.Success)
				{
					candidateString = tickMatch.Groups[1].Value + "/" + tickMatch.Groups[2].Value + "/" + tickMatch.Groups[3].Value;
				}

			}

			// Leading characters that StringUtils treats as neither numeric nor alphabetic are
			// dropped one at a time; the loop always leaves at least one character.
			while (candidateString.Length > 1)
			{
				var firstCharacter = StringUtils.Left(candidateString, 1);

				if (StringUtils.IsNumeric(firstCharacter, false) || StringUtils.IsAlpha(firstCharacter))
				{
					break;
				}
				else
				{
					candidateString = StringUtils.Right(candidateString, candidateString.Length - 1);
				}

			}

			if (candidateString.Length > 1 && StringUtils.Right(candidateString, 1) == ",")
			{
				candidateString = StringUtils.Left(candidateString, candidateString.Length - 1);
			}

			if (candidateString.IndexOf("年") > -1) // Extended date invoice missing the space after 年
			{
				candidateString = candidateString.Replace(".", "");
			}

			// first, handle dates starting with a 3-digit era year
			if (candidateString.Length >= 7)
			{
				if (StringUtils.IsNumeric(StringUtils.Left(candidateString, 3), false))
				{
					if (!StringUtils.IsNumeric(candidateString[3].ToString(), false))
					{
						// This could be any year, so assume the recent past or near future
						var mostLikelyYear = (int)StringUtils.ToDouble(StringUtils.Left(candidateString, 3), false) + 1911;

						// Accepted only from two years back to one year ahead. With 2024 as the
						// current year, "113/05/02" gives 113 + 1911 = 2024 and becomes
						// "2024/05/02", while "090/05/02" gives 2001 and is left as it is.
						if (mostLikelyYear >= thisYear - 2 && mostLikelyYear <= thisYear + 1) // 1-year buffer for credit invoices etc
						{
							candidateString = mostLikelyYear.ToString() + candidateString.Substring(3);
						}

					}

				}

			}

			// Any exception from the fixed-index Substring and int.Parse calls below, for example
			// a string left too short for index 20 once spaces are removed, makes the whole result
			// null.
			try
			{
				// if 36 characters or more, before doing any other decision making, try to read the date and return it in verifier format if possible
				if (candidateString.Length >= 36)
				{
					// Long strings are read at fixed positions with spaces removed: year from the
					// start, month from index 20 (or 18 for a two-digit year), day from the end.
					// If all three parts are found the method returns here; otherwise the
					// space-free string continues to the general rules below.
					candidateString = candidateString.Replace(" ", "");
					// assuming 4 digit year
					if (StringUtils.IsNumeric(StringUtils.Left(candidateString, 4), false))
					{
						year = StringUtils.Left(candidateString, 4);
						if (StringUtils.IsNumeric(candidateString.Substring(20, 2), false))
						{
							month = candidateString.Substring(20, 2);
						}

						else if (StringUtils.IsNumeric(candidateString.Substring(20, 1), false))
						{
							// date is going to be invalid but it should still produce a date
							month = candidateString.Substring(20, 1);
						}

					}

					// assuming 2-digit year
					else if (StringUtils.IsNumeric(StringUtils.Left(candidateString, 2), false))
					{
						year = StringUtils.Left(candidateString, 2);
						// The two-digit year is lowered by 12 before the century is added, so "36"
						// becomes "24" and then "2024" in 2024.
						year = (int.Parse(year) - 12).ToString().PadLeft(2, '0');

						// assuming 2-digit month
						if (StringUtils.IsNumeric(candidateString.Substring(18, 2), false))
						{
							month = candidateString.Substring(18, 2);
						}

						// assume 1-digit month
						else if (StringUtils.IsNumeric(candidateString.Substring(18, 1), false))
						{
							// Date will be invalid, but trying to read as much as possible
							month = candidateString.Substring(18, 1);
						}

					}

					// assuming 2-digit day
					if (StringUtils.IsNumeric(StringUtils.Right(candidateString, 2), false))
					{
						day = StringUtils.Right(candidateString, 2);
					}

					// assume only 1 digit day
					else if (StringUtils.IsNumeric(StringUtils.Right(candidateString, 1), false))
					{
						day = StringUtils.Right(candidateString, 1).PadLeft(2, '0');
					}

					if (!string.IsNullOrEmpty(year) && !string.IsNullOrEmpty(month) && !string.IsNullOrEmpty(day))
					{
						if (year.Length == 2)
						{
							// Two-digit years above the current two-digit year go to the 1900s: in
							// 2024, "25" gives "1925" and "24" gives "2024".
							year = ((int.Parse(year) > lastTwoDigits ? "19" : "20") + year);
						}

						return ConvertToOutputFormat(day, month, year, outputFormat);
					}
				}

				// support for dates with year/month/day characters
				else if (candidateString.IndexOfAny(new[] { '年', '勒', '년', '월', '원', '녀' }) > -1)
				{
					// Reached only when the long-string branch did not run. For "2024年5月3日" the
					// final 日 is cut and the year is "2024". "5月" is not numeric, so the one-digit
					// month "05" is used, and the day "3" becomes "03", giving "03/05/2024" in
					// DDMMYYYY output.
					candidateString = candidateString.Replace(" ", ""); // get rid of any spaces

					if (StringUtils.Right(candidateString, 1).IndexOfAny(new[] { '日', '曰', '일', '원' }) > -1)
					{
						candidateString = StringUtils.Left(candidateString, candidateString.Length - 1);
						// get rid of last character which is the day character
					}

					// assuming 4 digit year
					if (StringUtils.IsNumeric(StringUtils.Left(candidateString, 4), false))
					{
						// Month is read just after a one-character year marker at index 4.
						year = StringUtils.Left(candidateString, 4);

						if (StringUtils.IsNumeric(candidateString.Substring(5, 2), false))
						{
							month = candidateString.Substring(5, 2);
						}

						else if (StringUtils.IsNumeric(candidateString.Substring(5, 1), false))
						{
							// date is going to be invalid but it should still an appropriate date
							month = candidateString.Substring(5, 1).PadLeft(2, '0');
						}

					}

					// assuming 3-digit year
					else if (StringUtils.IsNumeric(StringUtils.Left(candidateString, 3), false))
					{
						year = StringUtils.Left(candidateString, 3);

						// 3-digit year will be invalid, so need to switch to 4-digit year
						var fourDigitYear = int.Parse(year) + 1911;
						if (fourDigitYear >= thisYear - 2 && fourDigitYear <= thisYear + 1)
						{
							year = fourDigitYear.ToString();
						}

						// assuming still 2-digit month
						if (StringUtils.IsNumeric(candidateString.Substring(4, 2), false))
						{
							month = candidateString.Substring(4, 2);
						}

						else if (StringUtils.IsNumeric(candidateString.Substring(4, 1), false))
						{
							// Date will be invalid, but trying to read as much as it can
							month = candidateString.Substring(4, 1).PadLeft(2, '0');
						}

					}

					// assuming 2-digit year
					else if (StringUtils.IsNumeric(StringUtils.Left(candidateString, 2), false))
					{
						year = StringUtils.Left(candidateString, 2);

						// Applies the same minus-12 adjustment as the long branch; the month
						// follows the marker at index 2.
						year = (int.Parse(year) - 12).ToString().PadLeft(2, '0');

						// assuming still 2-digit month
						if (StringUtils.IsNumeric(candidateString.Substring(3, 2), false))
						{
							month = candidateString.Substring(3, 2);
						}
						else if (StringUtils.IsNumeric(candidateString.Substring(3, 1), false))
						{
							// date is going to be invalid but it should still produce a date
							month = candidateString.Substring(3, 1).PadLeft(2, '0');
						}
					}

					// day can be 1 digit or 2 digits
					if (StringUtils.IsNumeric(StringUtils.Right(candidateString, 2), false))
					{
						day = StringUtils.Right(candidateString, 2);
					}

					// assume 1 digit
					else if (StringUtils.IsNumeric(StringUtils.Right(candidateString, 1), false))
					{
						day = StringUtils.Right(candidateString, 1).PadLeft(2, '0');
					}

					// If any part is missing, the string goes on to the general rules below
					// instead of returning.
					if (!string.IsNullOrEmpty(year) && !string.IsNullOrEmpty(month) && !string.IsNullOrEmpty(day))
					{
						if (year.Length == 2)
						{
							year = ((int.Parse(year) > lastTwoDigits ? "19" : "20") + year);
						}

						return ConvertToOutputFormat(day, month, year, outputFormat);
					}
				}

				// Spaces are removed only for this test; candidateString keeps its spaces unless
				// the rewrite below applies.
				var thaiKorean = candidateString.Replace(" ", "");

				// Applies only for countries in the YYMMDDCountries setting, and only when the
				// leading two digits fall between two years back and one year ahead. In 2024,
				// "24-05-03" becomes "03/05/24", while "10-05-03" is left alone.
				if (thaiKorean.Length == 8 && !String.IsNullOrEmpty(country) && StringUtils.IsValueInList(settings.GetStringSetting("DAT", "YYMMDDCountries", null), country))
				{
					// first, check for YY-MM-DD format and translate to YY/MM/DD if required
					var tickMatch = Regex.Match(thaiKorean, @"(\d{2})-(\d{2})-(\d{2})");
					if (tickMatch.Success)
					{
						var yearString = tickMatch.Groups[1].Value;
						if (yearString == lastTwoDigits.ToString().PadLeft(2, '0') || yearString == lastYear.ToString().PadLeft(2, '0') || yearString == twoYearsAgo.ToString().PadLeft(2, '0') || yearString == nextYear.ToString().PadLeft(2, '0'))
						{
							candidateString = tickMatch.Groups[3].Value + "/" + tickMatch.Groups[2].Value + "/" + tickMatch.Groups[1].Value;
						}

					}

				}

				// second, remove characters or combinations before the date
				if (candidateString.Length > 5)
				{
					// A leading "OT", or below "LE", directly before a digit is cut, so
					// "OT03.05.2024" becomes "03.05.2024".
					if (StringUtils.Left(candidateString, 2) == "OT" && StringUtils.IsNumeric(candidateString.Substring(2, 1), false))
					{
						candidateString = StringUtils.Right(candidateString, candidateString.Length - 2);

					}

				}

				if (candidateString.Length > 3 && StringUtils.Left(candidateString, 2) == "LE" && StringUtils.IsNumeric(candidateString.Substring(2, 1), false))
				{
					candidateString = StringUtils.Right(candidateString, candidateString.Length - 2);

				}

				while (candidateString.IndexOf(".") > 0 && candidateString.LastIndexOf(".") == candidateString.Length - 1) // 27.06.2024.
				{
					candidateString = StringUtils.Left(candidateString, candidateString.Length - 1);
				}

				// One trailing R and then one trailing slash are cut, in that order, so
				// "03/05/2024/R" loses both.
				if (StringUtils.Right(candidateString, 1) == "R" && candidateString.Length > 1)
				{
					candidateString = StringUtils.Left(candidateString, candidateString.Length - 1);

				}

				if (StringUtils.Right(candidateString, 1) == "/")
				{
					candidateString = StringUtils.Left(candidateString, candidateString.Length - 1);
				}

				// ",." and ".," collapse to one dot so that the later split steps see a single
				// separator.
				candidateString = candidateString.Replace(",.", ".");
				candidateString = candidateString.Replace(".,", ".");

				// swap any mistakenly detected commas with '.'
				if (candidateString.Length >= 8)
				{
					// Commas at index 2, 4 or 5 become dots, so "27,06,2024" becomes "27.06.2024"
					// through the first and third checks.
					if (candidateString.Substring(2, 1) == ",")
					{
						candidateString = StringUtils.Left(candidateString, 2) + "." + StringUtils.Right(candidateString, candidateString.Length - 3);
					}

					if (candidateString.Substring(4, 1) == ",")
					{
						candidateString = StringUtils.Left(candidateString, 4) + "." + StringUtils.Right(candidateString, candidateString.Length - 5);
					}

					if (candidateString.Substring(5, 1) == ",")
					{
						candidateString = StringUtils.Left(candidateString, 5) + "." + StringUtils.Right(candidateString, candidateString.Length - 6);
					}

					// In a year-first string, '^' at index 4 and '^' or ',' at index 7 become
					// dots, so "2024^05^03" becomes "2024.05.03".
					if (StringUtils.IsNumeric(StringUtils.Left(candidateString, 4), false))
					{
						if (candidateString.Substring(4, 1) == "^")
						{
							candidateString = StringUtils.Left(candidateString, 4) + "." + StringUtils.Right(candidateString, candidateString.Length - 5);
						}

						// This replaces the separator at index 7.
						if (candidateString.Substring(7, 1) == "^" || candidateString.Substring(7, 1) == ",")
						{
							candidateString = StringUtils.Left(candidateString, 7) + "." + StringUtils.Right(candidateString, candidateString.Length - 8);
						}

					}
				}

				if (candidateString.Length == 8 || candidateString.Length == 10)
				{
					// A dash after a dd/mm start becomes a slash, so "03/05-2024" becomes
					// "03/05/2024".
					if (candidateString.Substring(2, 1) == "/" && candidateString.Substring(5, 1) == "-")
					{
						candidateString = StringUtils.Left(candidateString, 5) + "/" + StringUtils.Right(candidateString, candidateString.Length - 6);
					}

				}

				// Check if it is in format YYYY/MM/DD and flip to dd/mm/yyyy
				bool alreadyChanged = false;
				// Handles strings with exactly two slashes. A year-first string is rebuilt with no
				// separators, so "2024/5/3" becomes "03052024", which the eight-digit rule below
				// turns into "03/05/2024".
				if (candidateString.Count(c => c == '/') + 1 == 3)
				{
					string[] candidateBits = candidateString.Replace(",", "").Replace(".", "").Split('/');
					if (candidateBits[0].Length == 4)
					{
						candidateString = candidateBits[2].PadLeft(2, '0') + candidateBits[1].PadLeft(2, '0') + candidateBits[0];
						alreadyChanged = true;
					}

					else if (candidateBits[2].Length == 4)
					{
						candidateString = candidateBits[0].PadLeft(2, '0') + "/" + candidateBits[1].PadLeft(2, '0') + "/" + candidateBits[2];
					}
					// 2-digit year
					else if (candidateBits[2].Length == 2 && StringUtils.IsNumeric(candidateBits[2], false))
					{
						// A two-digit last part is tried as a year read 43 too high: in 2024,
						// "03/05/67" gives 67 - 43 = 24, which is this year, so the string becomes
						// "03/05/24".
						var dayPossibility43Years = int.Parse(candidateBits[2]) - 43;
						if (dayPossibility43Years == lastTwoDigits || dayPossibility43Years == nextYear || dayPossibility43Years == lastYear)
						{
							candidateString = candidateBits[0].PadLeft(2, '0') + "/" + candidateBits[1].PadLeft(2, '0') + "/" + dayPossibility43Years.ToString().PadLeft(2, '0');
						}

					}

				}

				// Check if it is '-' separated and flip to dd/mm/yyyy
				if (candidateString.Count(c => c == '-') + 1 == 3)
				{
					string[] candidateBits = candidateString.Replace(",", "").Replace(".", "").Split('-');
					// YYYY-mm-dd
					if (candidateBits[0].Length == 4)
					{
						if ((candidateBits[1].Length == 2 || candidateBits[1].Length == 1) && (candidateBits[2].Length == 2 || candidateBits[2].Length == 1))
						{
							candidateString = StringUtils.Right("00" + candidateBits[2], 2) + StringUtils.Right("00" + candidateBits[1], 2) + candidateBits[0];
							alreadyChanged = true;
						}
					}
					// dd-mm-YYYY
					if (candidateBits[2].Length == 4)
					{
						candidateString = candidateBits[0].PadLeft(2, '0') + "/" + candidateBits[1].PadLeft(2, '0') + "/" + candidateBits[2];
					}
				}

				// Remove slashes
				if (candidateString.Length == 8 && candidateString.IndexOf("/") > -1)
				{
					candidateString = candidateString.Replace("/", "");
				}

				// Seven-character d.mm.yy and dd.m.yy are padded to eight: "3.05.24" and "03.5.24"
				// both become "03.05.24".
				if (candidateString.Length == 7)
				{
					if (StringUtils.IsNumeric(StringUtils.Left(candidateString, 1), false))
					{
						if (candidateString.Substring(1, 1) == "." || candidateString.Substring(1, 1) == "/")
						{
							if (StringUtils.IsNumeric(candidateString.Substring(2, 2), false))
							{
								if (candidateString.Substring(4, 1) == "." || candidateString.Substring(4, 1) == "/")
								{
									if (StringUtils.IsNumeric(StringUtils.Right(candidateString, 2), false))
									{
										candidateString = "0" + candidateString;
									}

								}

							}

						}

					}

					if (StringUtils.IsNumeric(StringUtils.Left(candidateString, 2), false))
					{
						if (candidateString.Substring(2, 1) == "." || candidateString.Substring(2, 1) == "/")
						{
							if (StringUtils.IsNumeric(candidateString.Substring(3, 1), false))
							{
								if (candidateString.Substring(4, 1) == "." || candidateString.Substring(4, 1) == "/")
								{
									if (StringUtils.IsNumeric(StringUtils.Right(candidateString, 2), false))
									{
										candidateString = StringUtils.Left(candidateString, 3) + "0" + StringUtils.Right(candidateString, 4);
									}

								}

							}

						}

					}

				}

				// Swap all "." to "/"
				if (candidateString.IndexOf(".") > -1 && candidateString.IndexOf("/") == -1)
				{
					// Reached only with dots and no slash. Two-digit years above 50 go to the
					// 1900s here, while the final step uses 60, so "03.05.24" gives "03/05/2024".
					// A year-first "2024.05.03" is flipped to "03/05/2024" and marked as changed.
					candidateString = candidateString.Replace(".", "/");

					if (candidateString.Count(c => c == '/') + 1 == 3)
					{
						candidateString = candidateString.Replace(".", "/");

						var dmy = candidateString.Split('/');
						if (StringUtils.IsNumeric(dmy[0], false) && StringUtils.IsNumeric(dmy[1], false) && StringUtils.IsNumeric(dmy[2], false) && dmy[2].Length == 2 && dmy[0].Length != 4)
						{
							candidateString = dmy[0] + "/" + dmy[1] + "/" + (int.Parse(dmy[2]) > 50 ? "19" : "20") + dmy[2];
						}

						else if (dmy[0].Length == 4 && StringUtils.IsNumeric(dmy[0], false) && StringUtils.IsNumeric(dmy[1], false) && StringUtils.IsNumeric(dmy[2], false))
						{
							// Flip the yyyy to dd
							candidateString = dmy[2] + "/" + dmy[1] + "/" + dmy[0];
							alreadyChanged = true;
						}

					}

				}
				else if (candidateString.IndexOf("-") > -1 && candidateString.IndexOf("/") == -1 && candidateString.IndexOf(".") == -1)
				{
					// Strings with dashes only get slashes, so "03-05-24" becomes "03/05/24".
					candidateString = candidateString.Replace("-", "/");
				}
				// 6-digit string
				else if (StringUtils.IsNumeric(candidateString, false) && candidateString.Length == 6)
				{
					// Six digits are read as ddMMyy, with years below 50 in the 2000s, so "030524"
					// becomes "03/05/2024".
					var shortYear = int.Parse(StringUtils.Right(candidateString, 2));
					candidateString = StringUtils.Left(candidateString, 2) + "/" + candidateString.Substring(2, 2) + "/" + (shortYear < 50 ? (2000 + (shortYear)) : 1900 + shortYear);
				}
				// 8-digit string
				else if (StringUtils.IsNumeric(candidateString, false) && candidateString.Length == 8)
				{
					// Last four digits below 1232 are read as the MMdd of yyyyMMdd, so "20240503"
					// becomes "03/05/2024". "03052024" ends in 2024 and is read as ddMMyyyy
					// instead.
					if (int.Parse(StringUtils.Right(candidateString, 4)) < 1232)
					{
						candidateString = StringUtils.Right(candidateString, 2) + '/' + candidateString.Substring(4, 2) + '/' + StringUtils.Left(candidateString, 4);
						alreadyChanged = true;
					}
					else
					{
						candidateString = StringUtils.Left(candidateString, 2) + '/' + candidateString.Substring(2, 2) + '/' + StringUtils.Right(candidateString, 4);
					}
				}

				// Rule 28, remove all apostrophes
				candidateString = candidateString.Replace("'", "");

				// Rule Polish Dates
				candidateString = ConvertPolishDate(candidateString);

				var dateFormat = settings.GetStringSetting("DAT", "VERIFIERFORMAT", null);
				if (string.IsNullOrEmpty(dateFormat))
				{
					dateFormat = "DDMMYYYY";
				}
				// Day and month trade places in two cases: the country is in the MMDDCountries
				// setting, this is not a verifier call and no year-first flip happened; or this is
				// a verifier call and the setting is exactly MMDDYYYY. "05/03/2024" then becomes
				// "03/05/2024".
				if (((!alreadyChanged && !String.IsNullOrEmpty(country) && StringUtils.IsValueInList(settings.GetStringSetting("DAT", "MMDDCountries", null), country) && !isVerifier)) || (isVerifier && dateFormat == "MMDDYYYY"))
				{
					candidateString = candidateString.Replace(" ", "");
					string[] candidateBits = candidateString.Split('/');
					if (candidateBits.Length == 3)
					{
						candidateString = candidateBits[1] + '/' + candidateBits[0] + '/' + candidateBits[2];
					}
				}

				// Strings of five characters or fewer come back empty from here, and strings with
				// a recognised month name come back either as three '/'-separated parts or empty.
				candidateString = HandleDatesWithMonthNames(candidateString);

				// Finally, check if it is a valid date - if so, return it
				candidateString = candidateString.Replace(" ", "");
				var dayMonthYear = candidateString.Split('/');

				// Only three all-numeric parts are reformatted; anything else is returned in its
				// cleaned form, which may be empty.
				if (dayMonthYear.Length == 3)
				{
					day = dayMonthYear[0];
					month = dayMonthYear[1];
					year = dayMonthYear[2];

					if (StringUtils.IsNumeric(day, false) && StringUtils.IsNumeric(month, false) && StringUtils.IsNumeric(year, false))
					{
						day = day.PadLeft(2, '0');
						month = month.PadLeft(2, '0');

						if (year.Length == 2)
						{
							// The final two-digit pivot is 60: "59" gives 2059 and "60" gives
							// 1960.
							year = ((int.Parse(year) < 60 ? "20" : "19") + year);
						}

						else if (year.Length == 4 && StringUtils.Left(year, 2) == "25")
						{
							// Thai date
							year = (int.Parse(year) - 543).ToString();
						}

						// Could be mm/dd, given inverse date format (US is only one?)
						if (month.Length == 2)
						{
							// A month above 12 is taken to be the day and swapped, so "05/13/2024"
							// gives day 13 and month 05; no further range check follows.
							if (int.Parse(month) > 12)
							{
								var temp = day;
								day = month;
								month = temp;
							}
						}
						else
						{
							// After padding, a month part longer than two digits makes the method
							// return the original, untrimmed candidate.
							return candidate;
						}

						candidateString = ConvertToOutputFormat(day, month, year, outputFormat);
					}
				}
			}
			catch (Exception)
			{
				// Any exception in the steps above yields null rather than the input.
				return null;
			}

			return candidateString;
		}



		private static string ConvertPolishDate(string date)
		{
			char[] matchingChars = new[] { 'X', 'I', 'V' };
			if (date.IndexOfAny(matchingChars) == -1)
			{
				return date;
			}
			string[] dmy = date.Split('/');
			if (dmy.Length != 3)
			{
				return date;
			}

			string month;
			switch (dmy[1])
			{
				case "I":
				case "0I":
					month = "01";
					break;
				case "II":
					month = "02";
					break;
				case "III":
					month = "03";
					break;
				case "IV":
					month = "04";
					break;
				case "V":
				case "0V":
					month = "05";
					break;
				case "VI":
					month = "06";
					break;
				case "VII":
					month = "07";
					break;
				case "VIII":
					month = "08";
					break;
				case "IX":
					month = "09";
					break;
				case "X":
				case "0X":
					month = "10";
					break;
				case "XI":
					month = "11";
					break;
				case "XII":
					month = "12";
					break;
				default:
					return date;
			}

			return dmy[0] + "/" + month + "/" + dmy[2];
		}

		/// <summary>
		/// Turns text containing a month name into three parts joined by '/', or returns "" when
		/// that fails. Strings of five characters or fewer return "", while strings that already
		/// pass the IsDate shape test, or contain no known name, return unchanged.
		/// </summary>
		private string HandleDatesWithMonthNames(string date)
		{
			if (date.Length <= 5)
			{
				return ("");
			}

			// Is it in a valid format already
			if (IsDate(date, false, false))
			{
				return (date);
			}

			// Any existing '^' is removed first because '^' is used below to mark where the month
			// name was.
			var dateString = date.ToUpper().Replace("^", "");
			string exceptionString;
			Month month = null;
			// Months are scanned in array order and the first name found wins, unless that name
			// has an Exceptions entry whose string also occurs. The chosen month's Misreads are
			// replaced across the whole string, then every occurrence of the name becomes '^'.
			foreach (var m in months)
			{
				foreach (string monthName in m.Names)
				{
					if (dateString.Contains(monthName))
					{
						if (m.Exceptions == null || !m.Exceptions.TryGetValue(monthName, out exceptionString) || !dateString.Contains(exceptionString))
						{
							if (m.Misreads != null)
							{
								foreach (var misreadString in m.Misreads.Keys)
								{
									dateString = dateString.Replace(misreadString, m.Misreads[misreadString]);
								}
							}

							dateString = dateString.Replace(monthName, "^");

							month = m;
							break;
						}
					}
				}

				if (month != null)
				{
					break;
				}
			}

			if (month == null)
			{
				return (date);
			}

			// After dots, slashes and ordinal suffixes are removed, only digits and '^' remain, so
			// "MAY 3RD, 2024" becomes "^32024".
			dateString = dateString.Replace(".", "");
			dateString = dateString.Replace("/", "");
			dateString = dateString.Replace("TH", "");
			dateString = dateString.Replace("ST", "");
			dateString = dateString.Replace("ND", "");
			dateString = dateString.Replace("RD", "");

			Regex re = new Regex("[^\\d^]");
			dateString = re.Replace(dateString, "");

			var sep = dateString.IndexOf("^");
			var length = dateString.Length;
			string year = "";
			string day = "";
			// With the marker first, the last two digits (length 4–5) or last four digits (length
			// 6–7) go to day and the rest to year, so "^32024" gives year "3" and day "2024".
			// Other lengths leave both empty and the result is "".
			if (sep == 0)
			{
				if (length == 4 || length == 5)
				{
					day = StringUtils.Right(dateString, 2);
					year = StringUtils.Left(dateString, dateString.Length - 2).Replace("^", "");
				}
				else if (length == 6 || length == 7)
				{
					day = StringUtils.Right(dateString, 4);
					year = StringUtils.Left(dateString, dateString.Length - 4).Replace("^", "");
				}
			}
			else if (sep == length - 1)
			{
				// With the marker last, the same split is taken from the front, so "20243^" gives
				// day "2024" and year "3".
				if (length == 4 || length == 5)
				{
					day = StringUtils.Left(dateString, 2);
					year = dateString.Replace("^", "").Replace(day, "");
				}
				else if (length == 6 || length == 7)
				{
					day = StringUtils.Left(dateString, 4);
					year = dateString.Replace("^", "").Replace(day, "");
				}
			}
			else
			{
				// With the marker in the middle, the front part goes to year and the back part to
				// day. They are swapped when the front has four digits and the back has one or
				// two, so "2024^03" gives year "03" and day "2024".
				var bits = dateString.Split('^');
				year = bits[0];
				day = bits[1];
				if (year.Length == 4 && day.Length > 0 && day.Length < 3)
				{
					year = bits[1];
					day = bits[0];
				}
			}

			// The value held in year must be a number from 1 to the month's MaxDays, so it acts as
			// the day of the month; otherwise it is cleared.
			if (year != "" && StringUtils.IsNumeric(year, false))
			{
				var yearInt = int.Parse(year);
				if (yearInt < 1 || yearInt > month.MaxDays)
				{
					year = "";
				}
			}
			else
			{
				year = "";
			}

			// handle converting 2-digit year to 4-digit version
			if (day.Length == 2 && StringUtils.IsNumeric(day, false))
			{
				// A two-digit day part is widened to a year. In 2024, "67" first becomes "24"
				// through the 43 offset; anything above next year's 25 then gets "19", so "24"
				// gives "2024" and "30" gives "1930".
				var thisYear = DateTime.Now.Year;
				var lastTwoDigits = thisYear % 100;
				var lastYear = lastTwoDigits == 0 ? 99 : lastTwoDigits - 1;
				var nextYear = lastTwoDigits == 99 ? 0 : lastTwoDigits + 1;

				// was year read as a day, add 43 to it and see it it's last year, this year or next year, if so convert to 4 digit year
				var possibleYear43 = int.Parse(day) - 43;
				if (possibleYear43 == lastTwoDigits || possibleYear43 == nextYear || possibleYear43 == lastYear)
				{
					day = Math.Abs(possibleYear43).ToString().PadLeft(2, '0');
				}

				day = (int.Parse(day) > nextYear ? "19" : "20") + day;
			}

			if (year != "" && day != "")
			{
				// Joined as year, two-digit month number, then day. Because year holds the day of
				// the month and day holds the four-digit year, "MAY 3RD, 2024" yields "3/05/2024",
				// which FormatDateCore then pads to "03/05/2024".
				date = year + '/' + month.Number.ToString().PadLeft(2, '0') + '/' + day;
			}
			else
			{
				date = "";
			}

			return date;
		}


		/// <summary>
		/// Scanned in order by HandleDatesWithMonthNames, which takes the first entry with a
		/// matching name, so a name listed twice, such as "T/KH" under October and December,
		/// resolves to the earlier month. Names are compared against upper-cased text, and "MARR"
		/// is listed under November and also paired with "MAR" in March's extra table.
		/// </summary>
		private static Month[] months = new Month[] {
			 new Month("January", 1, 31, new []{"JAN", "GEN", "STYCZEN", "LEDEN", "SAUSIO", "JAAN", "ENERO", "ENE", "TAMM", "ANVA" , "M/KH", "MKRPHKHM", "มกราคม", "ЯНВ", "IANUA", "ม/ค/"}),

		new Month("February", 2, 29, new []{"FEB", "ФЕВ", "FE8R", "FEV", "FÉVRIER", "FEE", "LUTY", "UNOR", "VASARIO", "VEEB" , "K/PH", "KHUMPHPHPHMNTC", "กุมภาพันธ์", "HELM", "ก/พ/" }),

		new Month("March", 3, 31, new []{"MARS", "MARZ", "MÄRZ", "MRZ", "MARC", "MARÇO", "MART", "MARE", "MAART", "BR'EZEN" ,"KOVO", "MAAL", "MIINPHKHM", "MII/KH", "ปีนาคม", "มีนาคม", "МАР", "มี/ค/", "MAR"}, new Dictionary<string, string>(){ { "MAR", "MARR" } }),

		new Month("April", 4, 30, new []{"APR", "AVR", "ABR", "KWIE", "DUBEN", "BALAN" , "EM/Y", "EMSPHYN", "เมษายน", "АПР", "HUHI", "เม/ย/" }, new Dictionary<string, string>(){ { "ABR", "DEK" } }),

		new Month("May", 5, 31, new []{"MAY", "MAI", "MAA", "MAJ", "MAG" , "KVE", "GEGU", "MEI", "PH/KH", "PHRSPHPHKHM", "พฤษภาคม", "พฤษภาดม", "МАЯ", "TOUK", "พ/ค/" }),

		new Month("June", 6, 30, new []{"JUN", "JUIN", "GIUGNO", "CZER", "BIRZELIO" , "JUUN", "KESA", "MI/Y", "MITUNPHYN", "มธุนาทน", "มิถุนายน", "ИЮН", "IUN", "มิ/ย/"}, new Dictionary<string, string>(){ { "C'ERVEN", "C'ERVENEC" } }),

		new Month("July", 7, 31, new []{"JUL", "JUIL", "LUGLIO", "LIPIEC", "C'ERZENEC" , "LIEPOS", "JUUL", "HEIN", "K/KH", "KRKTHPHKHM", "กรกฎาคม", "IUL", "ИЮЛ", "LUG", "ก/ค/"}),

		new Month("August", 8, 31, new []{"AUG", "AOUT", "AOÛT", "AGOST", "SIERPIEN" , "SRPEN", "RUGP", "ELOK", "AGO", "АВГ", "AOU", "AOO", "S/KH", "SINGHPHKHM", "สันยายน", "สิงหาคม", "AVG", "ส/ค/"}),

		new Month("September" , 9 , 30, new []{"SEP", "SET", "WRZ", "ZARI", "RUGSEJO", "SZE", "СЕНТ", "SENT", "K/Y", "KMNYPHYN", "กันชายน", "กันยาบน", "กันยายน", "SYY", "ก/ย/"}),

		new Month("October", 10, 31, new []{"OCT", "QCT", "0CT", "PAZ", "OKT", "OTT", "KH/D", "T/KH", "T/D", "TULPHKHM", "อุลาคม", "OUTUBRO", "RIJEN", "SPALIO", "ตุลาคม", "ОКТ", "LOKA", "ต/ค/"}, null, new Dictionary<string, string>(){ { "8ER", "BER" }, { "T0B", "TOB" } }),

		new Month("November", 11, 30, new []{"NOV", "LISTO" ,"LAPK", "NOEM", "NOA" , "N0V", "PH/Y", "PHRSCHIKPHYN", "พฤศจิกายน", "НОЯ", "MARR", "พ/ย/"}),

		new Month("December", 12, 31, new []{"DEC", "DEZ", "DEOEMBRE", "DIC", "DIE" , "GRU", "DÉC", "PROS", "DET", "JOUL", "DES", "DEK", "T/KH", "TMNWPHKHM", "ธันวาคม", "ДЕК", "THEKI", "ธ/ค/"}) };
	}
}
