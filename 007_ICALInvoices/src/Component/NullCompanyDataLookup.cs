/*
 * Company data lookup that ignores the code and always returns null.
 */
namespace ICAL.Invoices.Component
{
    using ICAL.Invoices.Data;

    public class NullCompanyDataLookup : ICompanyDataLookup
    {
        public CompanyData GetCompanyData(string companyCode)
        {
            return null;
        }
    }
}
