using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Defines a class that provides company data.
	/// </summary>
	public interface ICompanyDataLookup
	{
		/// <summary>
		/// Returns the corresponding company data.
		/// </summary>
		/// <param name="companyCode"> Company code for which the company data must be found.</param>
		/// <returns> CompanyData object containg the company data.</returns>
		CompanyData GetCompanyData(string companyCode);
	}
}
