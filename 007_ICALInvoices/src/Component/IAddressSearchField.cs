using ICAL.ComponentAccess;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Manages the fuzzy-search algoritm that finds vendor addresses in the Invoices databse's [VendorAddress] table.
	/// </summary>
	public interface IAddressSearchField
	{
		/// <summary>
		/// Gets Public var to ensure that nothing below the specified similarity threshold is considered to be a candidate (0.0-1.0).
		/// </summary>
		double MinThreshold { get; }

		/// <summary>
		/// Current ClientFilter in object or empty if none is currently set. 
		/// </summary>
		string ClientFilter { get; set; }

		/// <summary>
		/// Gets Returns the list of candidates itself.
		/// </summary>
		ICandidateList Candidates { get; }

		/// <summary>
		/// <para>Search for the address in input parameter.</para>
		/// </summary>
		/// <param name="searchText">Search text.</param>
		/// <returns>The number of candidates that have values similar to that 
		/// of the search text.</returns>
		/// <remarks>
		/// Set <see cref="MinThreshold"/> to set the cutoff, where candidates with lower 
		/// similarities will not be chosen.
		/// </remarks>
		int Search(string searchText);

		/// <summary>
		/// Count of search results.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// <para>Returns the address contained at the index speficied in <paramref name="index"/>.</para>
		/// </summary>
		/// <param name="index">The index of required address.</param>
		/// <returns>An <see cref="VendorAddress"/> object containing address details.</returns>
		/// <remarks>
		/// Metadata is stored in the address' <see cref="VendorAddress.Tag"/> 
		/// property.
		/// </remarks>
		VendorAddress GetAddress(int index);

		/// <summary>
		/// Find address by ID.
		/// </summary>
		/// <param name="id">Address ID.</param>
		VendorAddress GetAddress(string id);

		/// <summary>
		/// Sets the address.
		/// </summary>
		/// <param name="address">Postfield address.</param>
		/// <remarks>See <see cref="GetAddress"/> for more info.</remarks>
		void SetAddress(VendorAddress address, string displayFieldName = null);
	}
}
