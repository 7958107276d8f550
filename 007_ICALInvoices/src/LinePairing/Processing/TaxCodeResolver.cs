/*
 * Determines the tax code for one ERP line in one of two ways. When a tax-info table is supplied,
 * it reduces ship-from and ship-to to the country itself or the buckets "EU"/"XX", and derives a
 * tax percentage and the vendor ID. It then queries the table through a fixed sequence of
 * TaxAccess calls, from the most specific key to the most general, keeping the first hit. Without
 * the table it starts from the PO's tax code, or one found through the account assignment
 * category, and refines it from the tax jurisdiction entries by whether tax was charged and by
 * state. Failures are logged and yield null.
 */
using System;
using System.Linq;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Framework.Util;
using ICAL.Framework;

namespace ICAL.Invoices.LinePairing.Processing
{
    internal class TaxCodeResolver : LinePairingBase
    {
        #region Helpers: property shortcuts, fields and constructor

        /// <summary>
        /// On by default; when off, GetLineTaxCode returns null without any lookup.
        /// </summary>
        public bool ActivateTaxDetermination
        {
            get
            {
                return Env.Settings.GetBool("ActivateTaxDetermination", "TAX", true);
            }
        }


        /// <summary>
        /// When set, ship-to is the company country and the plant lookup is skipped.
        /// </summary>
        public bool DeriveShipToFromCompanyCode
        {
            get
            { 
                return Env.Settings.GetBool("DeriveShipToFromCompanyCode", "TAX", false);
            }
        }


        public bool AlwaysUsePOTaxCode
        {
            get
            { 
                return Env.Settings.GetBool("AlwaysUsePOTaxCode", "TAX", false);
            }
        }

        /// <summary>
        /// Separator between vendor number and site inside a vendor ID, used when resolving
        /// sub-vendors.
        /// </summary>
        public string AlphNumSiteSeparator
        {
            get
            {
                return Env.Settings.Get("AlphNumSiteSeparator", "VND");
            }
        }

        /// <summary>
        /// Decides whether AdjustVendorID adds or strips the "0-" prefix.
        /// </summary>
        public bool ActivateVendorFiltering
        {
            get
            {
                return Env.Settings.GetBool("ActivateVendorFiltering", "GRL", false);
            }
        }

        public TaxCodeResolver(LinePairingEnv env)
            : base(env)
        {
        }

        #endregion Helpers: property shortcuts, fields and constructor

        #region TaxCode Routines
        public string GetLineTaxCode(ERPLine line, LineItemsTable table, CompanyData companyData, TaxInfo[] taxInfo, float total, float tax, string POType, float taxPc, IVendorAddressLookup vendorAddressLookup)
        {
            // Returns the tax code or null; a taxPc of 99999 means no rate is known, so the
            // percentage is computed from total and tax.
            if (!ActivateTaxDetermination)
            {
                Log("Automatic tax code determination switched off");
                return null;
            }
            // A missing company record becomes an empty one, which then fails the country check
            // below.
            if(companyData == null)
            {
                companyData = new CompanyData();
            }
            string shipFromCountry = null;
            string shipFromEUMember = null;
            string shipFromState = null;
            string shipToCountry = null;
            string shipToState = null;
            string taxCode = line.TaxCode;
            float percentage = 0;
            string vendorID = null;


            // With AlwaysUsePOTaxCode a PO code wins before any country, vendor or table check.
            if (AlwaysUsePOTaxCode && !string.IsNullOrEmpty(taxCode))
            {
                Log("Setting tax code from PO: " + taxCode);
                return taxCode;
            }

            if (companyData.Country == null)
            {
                Log("Company code country of origin is either missing or not configured");
                Log("Tax code cannot be determined");
                return null;
            }

            // Without an order vendor the lookup is skipped and the missing-vendor path is taken.
            VendorAddress vendorAddress = line.OrderVendor != null ? vendorAddressLookup.GetVendorAddress(line.OrderVendor) : null;
            if (vendorAddress == null || vendorAddress.ID == null)
            {
                Log("PO order-from vendor cannot be found in the vendor pool: " + line.OrderVendor);
                Log("Tax code cannot be determined");
                return null;
            }
            if (vendorAddress.Country == null)
            {
                Log("Order-from vendor country of origin is either missing or not configured");
                Log("Tax code cannot be determined");
                return null;
            }

            shipFromCountry = vendorAddress.Country;
            shipFromState = vendorAddress.State;


            // A vendor in another country is reduced to "EU" or "XX" by its EU membership, the
            // form the table's ship-from keys are compared with.
            if (shipFromCountry != companyData.Country)
            {
                shipFromCountry = vendorAddress.EUMember ? "EU" : "XX";
            }
            if (DeriveShipToFromCompanyCode)
            {
                shipToCountry = companyData.Country;
            }
            else
            {
                #region Determine ship to country
                PlantData plantData = null;
                try
                {
                    plantData = Env.PlantDataLookup.GetPlantData(line.Plant);
                }
                catch(Component.RepositoryLookupException rle)
                {
                    Log(rle.Message);
                }
                // A lookup exception leaves plantData null, so it ends here like a missing plant.
                if (plantData == null || plantData.Plant == null)
                {
                    Log("Cannot read plant data to determine ship-to details");
                    Log("Tax code cannot be determined");
                    return null;
                }
                // Ship-to state comes only from plant data; with DeriveShipToFromCompanyCode it
                // stays null.
                shipToCountry = plantData.Country;
                shipToState = plantData.State;
                #endregion
                if (shipToCountry == null)
                {
                    Log("Plant country of origin is either missing or not configured");
                    Log("Tax code cannot be determined");
                    return null;
                }
            }


            if (taxInfo != null && taxInfo.Length > 0)
            {
                // The PO code is discarded; in this branch only the table decides.
                taxCode = null;
                bool service = POType == "SERVICE";
                #region Determine if ship-to-country is an EU Member
                // Like ship-from, a ship-to country other than the company's becomes "EU" or "XX".
                if (shipToCountry != companyData.Country)
                {
                    #region Determine that the ship-to-country is a member of the EU
                    CountryData countryData = Env.CountryDataLookup.GetCountryData(shipToCountry);
                    if (countryData == null)
                    {
                        Log("Cannot read country data to determine whether ship-country is an EU member state");
                        Log("Tax code cannot be determined");
                        return null;
                    }
                    shipToCountry = (countryData.EUMember) ? "EU" : "XX";
                    #endregion
                }
                #endregion

                #region Determine values to access taxcode table
                // No tax gives 0. A given rate is used unless no table row carries a non-zero VAT
                // rate; then it is computed from tax and net amount, or set to 99999 when the net
                // amount is not positive. Without a given rate it is computed only for a positive
                // net amount and otherwise stays 0.
                if (tax == 0)
                {
                    percentage = 0;
                }
                else if (taxPc != 99999)
                {
                    percentage = taxPc;
                    if (tax > 0 && taxPc > 0)
                    {
                        bool taxRateCharged = false;
                        foreach (LineItemsTableRow row in table.Rows)
                        {
                            if (row.VATRate.HasValue &&
                                row.VATRate.Value != 0)
                            {
                                taxRateCharged = true;
                                break;
                            }
                        }
                        // If no tax % charged, calculate it manually
                        if (!taxRateCharged && (total - tax) > 0)
                        {
                            // E.g. total 119 and tax 19: 19 / 100 * 100 gives 19.0.
                            percentage = ConvertToOneDecimalPlace(((tax / (total - tax)) * 100));
                        }
                        else if (!taxRateCharged)
                        {
                            percentage = 99999;
                        }
                    }
                }
                else if ((total - tax) > 0)
                {
                    percentage = ConvertToOneDecimalPlace(((tax / (total - tax)) * 100));
                }

                #endregion
                #region Determine VendorID for sub-vendors
                vendorID = null;
                string adjVendorID = AdjustVendorID(vendorAddress.ID, false);
                // Without both an external ID and a site ID the adjusted vendor ID is used whole.
                if (string.IsNullOrEmpty(vendorAddress.ExternalID) || string.IsNullOrEmpty(vendorAddress.SiteID))
                {
                    vendorID = adjVendorID;
                }
                else if (!string.IsNullOrEmpty(vendorAddress.SiteID))
                {
                    // The separator must occur exactly once and not at the start; the part before
                    // it is kept as the vendor number.
                    if (!string.IsNullOrEmpty(this.AlphNumSiteSeparator) &&
                        (adjVendorID.IndexOf(AlphNumSiteSeparator) == adjVendorID.LastIndexOf(AlphNumSiteSeparator)) &&
                        (adjVendorID.IndexOf(AlphNumSiteSeparator) > 0))
                    {
                        // 9000554-SITE-0001
                        vendorID = StringUtils.Left(adjVendorID, adjVendorID.IndexOf(AlphNumSiteSeparator));
                    }
                    else
                    {
                        Log("Cannot resolve order vendor ID for tax code determination due to inconsistent vendor configuration");
                        Log("Tax code cannot be determined.");
                        return null;
                    }
                }
                #endregion

                if (vendorID != null)
                {
                    // Each TaxAccess call returns at once when a code is already found, so the
                    // order here sets priority. The sequence is: vendor with material group,
                    // vendor alone, material number, material group at the computed percentage,
                    // material group at 999, then the generic service and non-service keys.
                    taxCode = TaxAccess(taxInfo, taxCode, vendorID, shipFromCountry, shipToCountry, "", line.MaterialGroup, 999, false);
                    taxCode = TaxAccess(taxInfo, taxCode, vendorID, shipFromCountry, shipToCountry, "", "", 999, false);
                }

                if (!string.IsNullOrEmpty(line.MaterialNo))
                {
                    taxCode = TaxAccess(taxInfo, taxCode, "", shipFromCountry, shipToCountry, line.MaterialNo, "", 999, false);
                }

                if (!string.IsNullOrEmpty(line.MaterialGroup))
                {
                    taxCode = TaxAccess(taxInfo, taxCode, "", shipFromCountry, shipToCountry, "", line.MaterialGroup, percentage, false);
                    taxCode = TaxAccess(taxInfo, taxCode, "", shipFromCountry, shipToCountry, "", line.MaterialGroup, 999, false);
                }

                // Generic keys pass a null vendor, which stays null after ConvertVendor, while the
                // material steps pass an empty one, so the two compare against different table
                // values.
                taxCode = TaxAccess(taxInfo, taxCode, null, shipFromCountry, shipToCountry, "", "", percentage, service);
                taxCode = TaxAccess(taxInfo, taxCode, null, shipFromCountry, shipToCountry, "", "", 999, service);
                taxCode = TaxAccess(taxInfo, taxCode, null, shipFromCountry, shipToCountry, "", "", percentage, false);
                taxCode = TaxAccess(taxInfo, taxCode, null, shipFromCountry, shipToCountry, "", "", 999, false);

                if (taxCode == null)
                {
                    string country = null;
                    if (taxInfo.Length > 0)
                    {
                        // Used only in the log message.
                        country = taxInfo[0].Country;
                    }
                    Log("Tax code cannot be determined: " + country + "/" + line.MaterialNo + "/" + shipFromCountry + "/" + shipToCountry + "/" + line.MaterialGroup + "/" + service + "/" + percentage);
                }
            }
            else
            {
                #region Determine Account Assignment Category
                // A blank category becomes "*", so jurisdiction entries listing "*" match it.
                string accountAssignmentCategory = (line.AccountAssignmentCategory == null) || (line.AccountAssignmentCategory.Trim().Length == 0) ? "*" : line.AccountAssignmentCategory.ToUpper().Trim();
                #endregion

                if (!string.IsNullOrEmpty(taxCode))
                {
                    Log("Setting initial tax code to " + taxCode);
                }


                if (string.IsNullOrEmpty(taxCode) && companyData.Country != null)
                {
                    #region determine tax code via account assignment category
                    // The first jurisdiction entry whose country text contains the company country
                    // and whose categories include this one supplies the code.
                    foreach (TaxJurisdictionCode taxJurCode in Env.TaxJurisdictionCodeLookup.GetTaxJurisdictionCodes())
                    {
                        if (taxJurCode.Country != null &&
                            taxJurCode.AccountAssignmentCategories != null &&
                            taxJurCode.Country.ToUpper().IndexOf(companyData.Country) >= 0 &&
                            taxJurCode.AccountAssignmentCategories.Contains(accountAssignmentCategory))
                        {
                            taxCode = taxJurCode.TaxCode;
                            Log("Setting tax code via account assignment: " + taxCode);
                            break;
                        }
                    }
                    #endregion
                }

                // Some Account Assignment Categories might also add a charge code but we do not have 
                // this information in our jurisdiction code tables and hence we skip this part here

                if (taxCode == null)
                {
                    Log("No PO tax code and no tax code could be derived via account assignment");
                }
                else
                {
                    #region Determine shipTo and shipFrom and prepare for the refinement of the TaxCode
                    // Blank states become null; others are trimmed and upper-cased before the list
                    // lookups below.
                    shipToState = shipToState != null && shipToState.Trim().Length > 0 ? shipToState.ToUpper().Trim() : null;
                    shipFromState = shipFromState != null && shipFromState.Trim().Length > 0 ? shipFromState.ToUpper().Trim() : null;
                    #endregion

                    #region  Determine refined and country dependent TaxCode
                    foreach (TaxJurisdictionCode taxJurCode in Env.TaxJurisdictionCodeLookup.GetTaxJurisdictionCodes())
                    {
                        // Only the first entry for this code and country is used; the loop breaks
                        // after it whether or not the code changed.
                        if (taxJurCode.TaxCode == taxCode && taxJurCode.Country != null &&
                            taxJurCode.Country.ToUpper().IndexOf(companyData.Country) >= 0)
                        {
                            #region Selection of refined Taxcode
                            // The code may be replaced by its no-tax or tax variant before the
                            // state check, which reads the same entry.
                            if (tax == 0 &&
                                !string.IsNullOrEmpty(taxJurCode.IfNoTax))
                            {
                                taxCode = taxJurCode.IfNoTax;
                                Log("No tax charged, changing tax code to " + taxCode);
                            }
                            else if (tax > 0 &&
                                !string.IsNullOrEmpty(taxJurCode.IfTax))
                            {
                                taxCode = taxJurCode.IfTax;
                                Log("Tax charged, changing tax code to " + taxCode);
                            }
                            #endregion

                            #region Jurisdiction Code for specific state

                            // Each ...Specific flag is true when the entry lists no states at all;
                            // each ...Selected flag is true when the list contains the normalized
                            // state.
                            bool shipToStateSpecific = taxJurCode.ShipToStates == null;
                            bool shipToStateSelected = !shipToStateSpecific && taxJurCode.ShipToStates.Contains(shipToState);
                            bool vendorStateSpecific = taxJurCode.VendorStates == null;
                            bool vendorStateSelected = !vendorStateSpecific && taxJurCode.VendorStates.Contains(shipFromState);

                            // none of the selected states are identical to selected parameter
                            // to differentiate from the standard settings we need to do something -
                            // better to overwrite than to carry over standard ones
                            if ((shipToStateSelected && (vendorStateSpecific || vendorStateSelected)) ||
                                (vendorStateSelected && (shipToStateSpecific || shipToStateSelected)))
                            {
                                // The state override applies when at least one list contains its
                                // state and the other list is either absent or also contains its
                                // state; e.g. a ship-to list holding the plant state with no
                                // vendor list qualifies.
                                if (tax == 0 && taxJurCode.IfNoTaxState != null)
                                {
                                    taxCode = taxJurCode.IfNoTaxState;
                                    Log("No tax charged, state exception, changing tax code to " + taxCode);
                                }
                                else if (tax > 0 && taxJurCode.IfTaxState != null)
                                {
                                    taxCode = taxJurCode.IfTaxState;
                                    Log("Tax charged, state exception, changing tax code to " + taxCode);
                                }
                            }

                            #endregion
                            break;
                        }
                    }
                    #endregion
                }
            }
            return taxCode;
        }



        public string TaxAccess(TaxInfo[] taxInfo, string taxCode, string vendor, string shipFrom, string shipTo, string materialNo, string materialGroup, float percentage, bool service)
        {
            // Returns a known code unchanged, which lets callers chain calls. Otherwise it returns
            // the TaxCode of the first entry whose vendor, material, ship-from, ship-to, material
            // group and service flag equal the arguments and whose percentage lies strictly within
            // 0.1 of the requested one: an entry at 19 matches 19.05 but not 19.1.
            if (taxCode != null)
            {
                return taxCode;
            }
            string adjVendor = ConvertVendor(vendor);
            foreach (TaxInfo info in taxInfo)
            {
                if (StringUtils.Equals(info.VendorID, adjVendor) &&
                    StringUtils.Equals(info.MaterialNo, materialNo) &&
                    StringUtils.Equals(info.ShipFrom, shipFrom) &&
                    StringUtils.Equals(info.ShipTo, shipTo) &&
                    StringUtils.Equals(info.MaterialGroup, materialGroup) &&
                    info.Service == service &&
                    info.Percentage - 0.1 < percentage &&
                    info.Percentage + 0.1 > percentage)
                {
                    if (info.TaxCode != null)
                    {
                        Log("Setting tax code from table: " + info.TaxCode + " - " + info.Country + "/" +
                            vendor + "/" + materialNo + "/" + shipFrom + "/" + shipTo + "/" +
                            materialGroup + "/" + service + "/" + percentage);
                    }
                    // A matching entry with a null code returns null, so the caller's next call
                    // still searches.
                    return info.TaxCode;
                }
            }
            return null;
        }

        #endregion TaxCode Routines

        #region Vendor Handling
        private String ConvertVendor(String vendor)
        {
            // Numeric IDs are left-padded with zeros to 10 characters, e.g. "554" becomes
            // "0000000554"; other text is trimmed and null stays null.
            int vendorTest = -1;
            if (int.TryParse(vendor, out vendorTest))
            {
                return StringUtils.Right("0000000000" + vendor.Trim(), 10);
            }
            else if (vendor == null)
            {
                return null;
            }
            return vendor.Trim();
        }
        private String AdjustVendorID(String vendorID, Boolean add)
        {
            // With vendor filtering on, add=true prefixes "0-" and add=false removes a leading
            // "0-", e.g. "0-12345" becomes "12345"; otherwise the ID is returned unchanged.
            String adjVendorID = vendorID;
            if (adjVendorID != null && this.ActivateVendorFiltering)
            {
                String prefix = null;
                if (prefix == null)
                {
                    prefix = "0";
                }
                prefix += "-";
                if (add)
                {
                    adjVendorID = prefix + adjVendorID;
                }
                else
                {
                    if (adjVendorID.IndexOf(prefix) == 0)
                    {
                        adjVendorID = adjVendorID.Substring(prefix.Length);
                    }
                }
            }
            return adjVendorID;
        }
        #endregion Vendor Handling

        #region Utility Routines
        private static float ConvertToOneDecimalPlace(float number)
        {
            // Uses Math.Round with its default midpoint handling, e.g. 18.96 becomes 19.0.
            return (float)System.Math.Round(number, 1);
        }

        #endregion Utility Routines

    }
}
