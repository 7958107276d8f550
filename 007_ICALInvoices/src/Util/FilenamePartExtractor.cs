/*
 * Pulls one value out of an input file's name, driven by settings. The IMP entry named by the
 * caller says which separator-delimited component to take. That component is then reshaped when
 * the caller's identifier mentions a date or a priority. ExtractFromFileName is the public entry
 * point: it calls FormatDate or FormatPriority, and any exception in either becomes a logged
 * warning and a null result.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Logger;
using ICAL.Framework.Settings;
using System;

namespace ICAL.Invoices.Util
{
    public class FilenamePartExtractor
    {

        private ISettingStore settings;
        private ILogger log;

        public FilenamePartExtractor(ISettingStore settings, ILogger log)
        {
            this.settings = settings;
            this.log = log;
        }

        /// <summary>
        /// Reads the first eight characters as day, month and year in the order set by
        /// IMP/DATEFORMAT, which is DDMMYYYY when unset or unknown; for YYYYMMDD the year is
        /// positions 0-3, month 4-5 and day 6-7. It rebuilds them with slashes: day first only when
        /// DAT/VERIFIERFORMAT is DDMMYYYY or unset, month first for every other value.
        /// </summary>
        private string FormatDate(string fileNamePartIdentifier, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // format
            string format = settings.GetStringSetting("IMP", "DATEFORMAT", null);
            format = format == null ? "DDMMYYYY" : format.ToUpper();

            // A short value is only logged here; the Substring calls below then throw, and the
            // catch in ExtractFromFileName turns that into null.
            if (value.Length < 8)
            {
                log.Warn("Not a valid date for " + fileNamePartIdentifier + ": " + value + " - expected " + format);
            }

            // Splits value into ISO - yyyyMMdd
            string day;
            string month;
            string year;

            switch (format)
            {
                default:
                case "DDMMYYYY":
                    day = value.Substring(0, 2);
                    month = value.Substring(2, 2);
                    year = value.Substring(4, 4);
                    break;

                case "MMDDYYYY":
                    day = value.Substring(2, 2);
                    month = value.Substring(0, 2);
                    year = value.Substring(4, 4);
                    break;

                case "YYYYMMDD":
                    day = value.Substring(6, 2);
                    month = value.Substring(4, 2);
                    year = value.Substring(0, 4);
                    break;
            }

            // Create Verifier presentation
            string verifierFormat = settings.GetStringSetting("DAT", "VERIFIERFORMAT", null);
            verifierFormat = verifierFormat == null ? "DDMMYYYY" : verifierFormat.ToUpper();

            switch (verifierFormat)
            {
                case "DDMMYYYY":
                    value = day + "/" + month + "/" + year;
                    break;

                default:
                case "MMDDYYYY":
                    value = month + "/" + day + "/" + year;
                    break;
            }

            return value;
        }

        /// <summary>
        /// Yields YES only when the component equals IMP/PRIORITYFLAGYES ignoring case; a missing
        /// setting or a null value always gives NO.
        /// </summary>
        private string FormatPriority(string value)
        {
            string yes = settings.GetStringSetting("IMP", "PRIORITYFLAGYES", null);
            if (yes != null && value != null && value.Equals(yes, StringComparison.InvariantCultureIgnoreCase))
            {
                return "YES";
            }
            return "NO";
        }

        /// <summary>
        /// Returns null when the IMP entry for the identifier is empty or doesn't start with
        /// COMPONENT. The number after COMPONENT is 1-based: with COMPONENT2 and file
        /// 'AB_12_CD.tif', the name without extension splits into AB, 12, CD, and index 1 gives
        /// '12'.
        /// </summary>
        public string ExtractFromFileName(string fileNamePartIdentifier, string filename)
        {
            // separate path
            string file = System.IO.Path.GetFileName(filename);

            // remove file extension
            filename = System.IO.Path.GetFileNameWithoutExtension(filename);

            // get file name part
            string namePart = settings.GetStringSetting("IMP", fileNamePartIdentifier, null);
            if (string.IsNullOrEmpty(namePart))
            {
                return null;
            }

            namePart = namePart.ToUpper().Trim();

            // get separator (default _)
            string separator = settings.GetStringSetting("IMP", "Separator", null);
            char sep = string.IsNullOrEmpty(separator) ? '_' : separator[0];

            if (namePart.StartsWith("COMPONENT"))
            {
                try
                {
                    // A non-numeric suffix, COMPONENT0, or a number past the last component throws
                    // here and ends in the catch below.
                    int indexPart = int.Parse(namePart.Substring("COMPONENT".Length)) - 1;
                    string[] components = filename.Split(sep);
                    string fileNamePartValue = components[indexPart];

                    // document date - special treatment
                    if (fileNamePartIdentifier.IndexOf("DATE", StringComparison.CurrentCultureIgnoreCase) > -1)
                    {
                        fileNamePartValue = FormatDate(fileNamePartIdentifier, fileNamePartValue);
                    }
                    else if ((fileNamePartIdentifier.IndexOf("PRIORITY", StringComparison.CurrentCultureIgnoreCase) > -1))
                    {
                        fileNamePartValue = FormatPriority(fileNamePartValue);
                    }
                    // end of treatment -> return doc date
                    return fileNamePartValue;
                }
                catch
                {
                    log.Warn("Incorrect value for IMP_" + fileNamePartIdentifier + " in " + file);
                    return null;
                }
            }

            return null;
        }
    }
}
