/*
 * Formats vendor and employee identifiers and scores how well a vendor address matches an invoice.
 * AdjustVendorID and AdjustEmployeeID add or strip a '<partition>-' prefix taken from the client
 * data, unless filtering is switched off in GRL. BuildVendorKey joins an internal id and site id,
 * then adds the vendor partition. ValidateVendorInfo searches the document for address parts:
 * ZipFound gates most checks, and GetNumberFromAddressLine supplies the house number to confirm.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using System;
using System.Linq;

namespace ICAL.Invoices.Util
{
    public class VendorUtils
    {
        private IProjectSettingStore settings;

        public VendorUtils(IProjectSettingStore settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Returns null for null or empty input. With removeSiteID, everything from the last
        /// occurrence of the VND AlphNumSiteSeparator onward is cut. When ActivateVendorFiltering
        /// is false (default true), the id comes back untrimmed and without partition handling.
        /// </summary>
        public string AdjustVendorID(string id, bool addPartition, bool removeSiteID = false)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (removeSiteID)
            {
                string alphNumSeparator = settings.GetStringSetting("VND", "AlphNumSiteSeparator", null);
                if (alphNumSeparator != null)
                {
                    int index = id.LastIndexOf(alphNumSeparator);
                    if (index > -1)
                    {
                        id = id.Substring(0, index);
                    }
                }
            }

            // Don't perform any format when vendor filtering is disabled
            if (!settings.GetBooleanSetting("GRL", "ActivateVendorFiltering", true))
            {
                return id;
            }

            id = id.Trim();

            // With partition 3, adding turns 'V100' into '3-V100' without checking for an existing
            // prefix, and removing turns '3-V100' into 'V100'; an id without the prefix is
            // returned trimmed.
            string partition = settings.ClientData.VendorPartition.ToString() + "-";

            // add partition -> if vendor does not already start with partition
            if (addPartition)
            {
                return partition + id;
            }
            // remove partition -> if vendor already starts with partition
            else if (id.StartsWith(partition))
            {
                return id.Substring(partition.Length);
            }

            // vendor doesn't start with partition
            return id;
        }

        /// <summary>
        /// Same partition handling as AdjustVendorID, but with the employee partition, the
        /// ActivateEmployeeFiltering setting and no site removal.
        /// </summary>
        public string AdjustEmployeeID(string id, bool addPartition)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            // Don't perform any format when vendor filtering is disabled
            if (!settings.GetBooleanSetting("GRL", "ActivateEmployeeFiltering", true))
            {
                return id;
            }

            id = id.Trim();

            string partition = settings.ClientData.EmployeePartition.ToString() + "-";

            // add partition -> if vendor does not already start with partition
            if (addPartition)
            {
                return partition + id;
            }
            // remove partition -> if vendor already starts with partition
            else if (id.StartsWith(partition))
            {
                return id.Substring(partition.Length);
            }

            // vendor doesn't start with partition
            return id;
        }

        /// <summary>
        /// Uses vendorId only when internalId is empty; otherwise it uses internalId, followed by
        /// the separator and siteId when both are set. With internal '100', site '02', separator
        /// '|' and partition 5, the result is '5-100|02'.
        /// </summary>
        public string BuildVendorKey(string vendorId, string siteId, string internalId)
        {
            string vendorString = null;

            if (string.IsNullOrEmpty(internalId))
            {
                vendorString = vendorId;
            }
            else if (!string.IsNullOrEmpty(siteId) && settings.GetStringSetting("VND", "AlphNumSiteSeparator", null) != null)
            {
                vendorString = internalId + settings.GetStringSetting("VND", "AlphNumSiteSeparator", null) + siteId;
            }
            else
            {
                vendorString = internalId;
            }

            return AdjustVendorID(vendorString, true, false);
        }

        /// <summary>
        /// Values that parse as a 32-bit int are padded to ten digits, so '00123' becomes
        /// '0000000123'; other values are only trimmed, and null or empty gives null.
        /// </summary>
        public static String ConvertVendor(String vendorID)
        {
            if (!String.IsNullOrEmpty(vendorID))
            {
                int numeric;
                if (Int32.TryParse(vendorID, out numeric))
                {
                    return numeric.ToString().PadLeft(10, '0');
                }
                else
                {
                    return vendorID.Trim();
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Scores each address part found by ContainsWords or as a substring of the space-free
        /// text. SIRET and vendor identifier give 20 each, independently of the rest. The other
        /// parts count only if ZipFound succeeds: 10 each for zip, VAT number and name, and 10 for
        /// either the PO box or the street line, so the highest score is 80.
        /// </summary>
        public static int ValidateVendorInfo(InvoiceDocument doc, IVendorAddress VendorAddress)
        {
            int score = 0;

            IWorkdoc workDoc = doc.Workdoc;

            // trim and return null if empty
            string addrZip = StringUtils.Trim(VendorAddress.Zip, null);
            string addrLine1 = StringUtils.Trim(VendorAddress.Address1, null);
            string addrLine2 = StringUtils.Trim(VendorAddress.Address2, null);
            string addrCity = StringUtils.Trim(VendorAddress.City, null);
            string addrPOBoxZip = StringUtils.Trim(VendorAddress.POBoxZip, null);
            string addrPOBox = StringUtils.Trim(VendorAddress.POBox, null);
            string addrName = StringUtils.Trim(VendorAddress.Name, null);
            string addrSiret = StringUtils.Trim(VendorAddress.SiretID, null);
            if (addrSiret != null)
            {
                addrSiret = addrSiret.Replace(" ", "");
            }
            string addrVendIdent = StringUtils.Trim(VendorAddress.VendorIdentifier, null);
            string addrVatRegNo = StringUtils.Trim(VendorAddress.VATRegNo, null);
            // Every substring check below searches this copy of the document text with spaces
            // removed.
            string docText = workDoc.Text.Replace(" ", "");

            if (VendorAddress.Country == "US")
            {
                // US zip codes max is 5 characters
                if (addrZip != null && addrZip.Length > 5)
                {
                    // For example, '12345-6789' becomes '12345'.
                    addrZip = StringUtils.Left(addrZip, 5);
                }
            }

            // Spaces were already removed from the SIRET; only values longer than nine characters
            // are tried.
            if (addrSiret != null && addrSiret.Length > 9)
            {
                if (doc.ContainsWords(addrSiret, 4, 0.28) || docText.IndexOf(addrSiret) > -1)
                {
                    score += 20;
                }
            }

            if (addrVendIdent != null)
            {
                if (doc.ContainsWords(addrVendIdent, 4, 0.28) || docText.IndexOf(addrVendIdent) > -1)
                {
                    score += 20;
                }
            }

            // zip code or PO Box Zip Code Found (sets isPOBoxZip boolean)
            bool isPOBoxZip = false;
            if (ZipFound(doc, addrZip, addrPOBoxZip, docText, ref isPOBoxZip))
            {
                score += 10;

                if (addrVatRegNo != null)
                {
                    if (doc.ContainsWords(addrVatRegNo, 4, 0.28) || docText.IndexOf(addrVatRegNo.Replace(" ", "")) > -1)
                    {
                        score += 10;
                    }
                }

                if (addrName != null)
                {
                    // A multi-word name whose first word has more than four characters and differs
                    // from the city is reduced to that word, so 'Global Parts Inc' is searched as
                    // 'Global'.
                    string[] mots = addrName.Split(' ');
                    if (mots.Length > 1 && mots[0].Length > 4)
                    {
                        if (!mots[0].Equals(addrCity, StringComparison.InvariantCultureIgnoreCase))
                        {
                            addrName = mots[0];
                        }
                    }

                    if (doc.ContainsWords(addrName, 4, 0.28) || docText.IndexOf(addrName.Replace(" ", "")) > -1)
                    {
                        score += 10;
                    }
                }

                if (isPOBoxZip)
                {
                    if (addrPOBox != null && docText.IndexOf(addrPOBox.Replace(" ", "")) > -1)
                    {
                        score += 10;
                    }
                }
                else
                {
                    // strip non-alphanumeric, see if we have a valid value for Address 1
                    if (StringUtils.FormatTextToAZ09(addrLine1, "").Length < 3)
                    {
                        addrLine1 = null;
                    }
                    if (addrLine1 == null && (StringUtils.FormatTextToAZ09(addrLine2, "").Length >= 3))
                    {
                        addrLine1 = addrLine2;
                    }

                    if (addrLine1 != null)
                    {
                        if (doc.ContainsWords(addrLine1, 6, 0.28) || docText.IndexOf(addrLine1.Replace(" ", "")) > -1)
                        {
                            score += 10;

                            // check for housenumber/PO box
                            string num = GetNumberFromAddressLine(addrLine1);
                            if (!string.IsNullOrEmpty(num))
                            {
                                // A house number missing from the text (with hyphens removed)
                                // cancels the 10 points just added.
                                if ((docText.Replace("-", "")).IndexOf(num) < 0)
                                {
                                    score -= 10;
                                }
                            }
                        }
                    }
                }
            }

            return score;
        }

        /// <summary>
        /// Collects the digits and hyphens at the start of the line when it begins with a digit,
        /// otherwise at the end when it ends with one, then drops the hyphens. '12-14 Main St'
        /// gives '1214', 'Route 9' gives '9', and a line with no number at either end gives an
        /// empty string.
        /// </summary>
        private static string GetNumberFromAddressLine(string addressLine)
        {
            string result = "";
            int i = 0;

            if (addressLine != null && addressLine.Length > 0 && Char.IsDigit(addressLine[0]))
            {
                foreach (char c in addressLine)
                {
                    if (!Int32.TryParse(c.ToString(), out i) && c!='-')
                        break;
                    result += c;
                }
            }
            else if (Int32.TryParse(addressLine.Substring(addressLine.Length - 1, 1), out i))
            {
                foreach (char c in addressLine.Reverse())
                {
                    if (!Int32.TryParse(c.ToString(), out i)&&c!='-')
                        break;
                    result = c + result;
                }
            }

            // ignore '-'
            result = result.Replace("-", "");

            return result;
        }

        /// <summary>
        /// Tries the street zip first and returns true on a match with isPOBoxZip false. Only when
        /// that fails is the PO box zip tried, and isPOBoxZip is set on success. An all-digit zip
        /// shorter than six characters passes 0.1 instead of 0.28 as the ContainsWords threshold.
        /// </summary>
        private static bool ZipFound(InvoiceDocument doc, string zip, string poBoxZip, string documentText, ref bool isPOBoxZip)
        {
            double threshold;
            int zipInt = 0;
            isPOBoxZip = false;

            // zip code found
            if (zip != null)
            {
                threshold = Int32.TryParse(zip, out zipInt) && zip.Length < 6 ? 0.1 : 0.28;
                if (doc.ContainsWords(zip, 4, threshold) || documentText.IndexOf(zip.Replace(" ", "")) > -1)
                {
                    return true;
                }
            }
            // PO Box Zip Code found
            if (poBoxZip != null)
            {
                if (doc.ContainsWords(poBoxZip, 4, 0.28) || documentText.IndexOf(poBoxZip.Replace(" ", "")) > -1)
                {
                    isPOBoxZip = true;
                    return true;
                }
            }
            return false;
        }
    }
}
