using ICAL.Invoices.Data;
using System.Collections.Generic;


namespace ICAL.Invoices.Util
{
    /// <summary>
    /// Class that caches the company data.
    /// </summary>
    public class CompanyDataCache
    {

        /// <summary>
        /// Created lazily on the first add or lookup; it stays null until then.
        /// </summary>
        private Dictionary<string, CompanyData> dictCompanyCache;

        /// <summary>
        /// Checks if the dictionary cache is initialized and initializes it
        /// </summary>
        /// <returns>the cache dictionary</returns>
        private Dictionary<string, CompanyData> GetCache()
        {
            // A new empty dictionary is returned but not stored here. Callers store it by
            // assigning the result to dictCompanyCache.
            if (dictCompanyCache == null)
            {
                return new Dictionary<string, CompanyData>();
            }
            return dictCompanyCache;
        }


        /// <summary>
        /// Adds company data to cache.
        /// </summary>
        /// <param name="companyData">the Company Data that will be added to the cache</param>
        public void AddCompanyData(CompanyData companyData)
        {
            dictCompanyCache = GetCache();

            if (companyData != null && !string.IsNullOrEmpty(companyData.CompanyCode))
            {
                // Records are keyed by company code, so adding the same code again replaces the
                // earlier record. Null data or an empty code is ignored.
                dictCompanyCache[companyData.CompanyCode] = companyData;
            }
        }


        /// <summary>
        /// Retrieves Company Data from cache.
        /// </summary>
        /// <param name="companyCode">the Company Id to look for</param>
        /// <returns>Company Data or null if not found</returns>
        public CompanyData GetCompanyData(string companyCode)
        {
            CompanyData companyData = null;

            dictCompanyCache = GetCache();
            if (companyCode != null && dictCompanyCache != null)
            {
                // The lookup is case-sensitive, and a code that is not found leaves companyData
                // null.
                dictCompanyCache.TryGetValue(companyCode, out companyData);
            }
            return companyData;
        }

        /// <summary>
        /// Clears cache.
        /// </summary>
        public void Clear()
        {
            if (dictCompanyCache != null)
            {
                dictCompanyCache.Clear();
            }
        }


    }
}
