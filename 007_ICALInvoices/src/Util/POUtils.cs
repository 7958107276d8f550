/*
 * Normalizes purchase order numbers into POKey values, following PON settings that select a JDE,
 * PeopleSoft or plain scheme. The first BuildPOKey cleans text read from an invoice, splits a type
 * or business-unit code off the number, and fills extension and company from document fields where
 * the scheme needs them. The second builds the same kind of key from a POLine. Settings are
 * re-read on every call.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ICAL.Invoices.Util
{
    public class POUtils
    {
        private Component.IProjectSettingStore settings;

        public POUtils(Component.IProjectSettingStore settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Returns null when the input is null or empty after trimming and removing commas.
        /// </summary>
        public POKey BuildPOKey(string inputPO, InvoiceDocument doc)
        {
            string poString = (inputPO != null) ? inputPO.Trim().Replace(",", "") : "";
            if (!settings.GetBooleanSetting("PON", "KeepCaseSensitive", false))
            {
                poString = poString.ToUpper();
            }

            POKey poKey = new POKey();
            if (string.IsNullOrEmpty(poString))
            {
                return null;
            }

            bool bJDE = settings.GetBooleanSetting("PON", "JDEPO", false);
            bool bPeopleSoft = settings.GetBooleanSetting("PON", "PeoplesoftPO", false);
            bool bPOKeyIncludesCompany = settings.GetBooleanSetting("PON", "POKeyIncludesCompanyCode", false);

            // In JDE mode a trailing '0P' (zero, P) becomes the letters 'OP', and a leading '0P'
            // is moved to the end as 'OP', so '0P123' becomes '123OP' and can then be split off
            // below.
            if (bJDE)
            {
                if (poString.Length > 2)
                {
                    if (poString.EndsWith("0P"))
                    {
                        poString = poString.Substring(0, poString.Length - 2) + "OP";
                    }
                    else if (poString.StartsWith("0P"))
                    {
                        poString = poString.Substring(2) + "OP";
                    }
                }
            }

            // get PO extension
            poKey.POExtension = (bPeopleSoft || bJDE) ? doc.GetFieldValue("POExtension", null) : null;
            // get company
            poKey.CompanyCode = (bJDE || bPOKeyIncludesCompany) ? doc.GetFieldValue("CompanyCode", null) : null;

            // The last two characters are tested against the comma-separated JDEPOTypes list
            // before the first two; with list 'OP,OS', '4512OP' gives extension OP and number
            // 4512.
            if (bJDE)
            {
                // JDE : check if exists in given list, extract from PO if yes
                // default list of JDE PO extensions
                IList<string> JDEList = StringUtils.Split(settings.GetStringSetting("PON", "JDEPOTypes", null), ',', true);

                if (poString.Length > 2)
                {
                    if (JDEList.IndexOf(poString.Substring(poString.Length - 2)) > -1)
                    {
                        poKey.POExtension = poString.Substring(poString.Length - 2);
                        poString = poString.Substring(0, poString.Length - 2).Trim();
                    }
                    else if (JDEList.IndexOf(poString.Substring(0, 2)) > -1)
                    {
                        poKey.POExtension = poString.Substring(0, 2);
                        poString = poString.Substring(2).Trim();
                    }
                }
            }
            else if (bPeopleSoft)
            {
                // PeopleSoft
                // Business units defined, check if inside PO and extract from PO if yes
                foreach (string businessUnit in StringUtils.Split(settings.GetStringSetting("PON", "PeopleSoftBusinessUnits", null), ',', true))
                {
                    // Business units are tried in list order, and the first one that is a shorter
                    // prefix or suffix, ignoring case, is moved into the extension; empty entries
                    // are skipped.
                    if (poString.Length > businessUnit.Length && businessUnit.Length > 0)
                    {
                        if (poString.StartsWith(businessUnit, StringComparison.InvariantCultureIgnoreCase))
                        {
                            poKey.POExtension = poString.Substring(0, businessUnit.Length);
                            poString = poString.Substring(businessUnit.Length);
                            break;
                        }
                        else if (poString.EndsWith(businessUnit, StringComparison.InvariantCultureIgnoreCase))
                        {
                            poKey.POExtension = poString.Substring(poString.Length - businessUnit.Length);
                            poString = poString.Substring(0, poString.Length - businessUnit.Length);
                            break;
                        }
                    }
                }

                // remove all accent chars in PO
                poString = StringUtils.FormatTextToAZ09(poString, null);
            }

            // fill up with leading zeros
            int poTotalLength = settings.GetIntSetting("PON", "LengthForLeadingZeros", -1);
            int poWithoutLettersValue = 0;
            if (int.TryParse(poString, out poWithoutLettersValue) && poTotalLength > -1)
            {
                poString = poWithoutLettersValue.ToString("D" + poTotalLength);
            }

            // if based on partition
            if (settings.GetBooleanSetting("PON", "UsePOPartition", false))
            {
                if (settings.GetBooleanSetting("PON", "ValidateFromDB", false))
                {
                    if (!settings.GetBooleanSetting("PON", "ValidateFromSAP", false) || 
                        !settings.GetBooleanSetting("PON", "ConnectToSAP", false))
                    {
                        poKey.POPartition = settings.ClientData.POPartition.ToString();
                    }
                }
            }

            poKey.PONumber = poString;
            return poKey;
        }

        /// <summary>
        /// Only one scheme applies, checked in the order JDE, company-in-key, PeopleSoft; with none
        /// set, the key holds just the number and partition.
        /// </summary>
        public POKey BuildPOKey(POLine line)
        {
            bool bJDE = settings.GetBooleanSetting("PON", "JDEPO", false);
            bool bPeopleSoft = settings.GetBooleanSetting("PON", "PeoplesoftPO", false);
            bool bPOKeyIncludesCompany = settings.GetBooleanSetting("PON", "POKeyIncludesCompanyCode", false);

            POKey poKey = new POKey();

            poKey.PONumber = line.PONumber;
            poKey.POPartition = line.POPartition;

            if (bJDE)
            {
                poKey.POExtension = line.POType;
                poKey.CompanyCode = line.CompanyCode;
            }
            else if (bPOKeyIncludesCompany)
            {
                poKey.CompanyCode = line.CompanyCode;
            }
            else if (bPeopleSoft)
            {
                poKey.POExtension = line.BusinessUnit;
            }

            return poKey;
        }

    }
}
