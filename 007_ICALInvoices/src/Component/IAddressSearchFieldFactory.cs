using ICAL.ComponentAccess;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// <para>Factory interface that enables access to the application's AddressSearchField.</para>
	/// </summary>
	public interface IAddressSearchFieldFactory
	{
		/// <summary>
		/// <para>Returns the document's current AddressSearchField or creates one and caches it within the given document's shadow table.</para>
		/// </summary>
		/// <param name="doc">The workdoc whose shadow table is to be accessed.</param>
		/// <returns>An object that implements <see cref="IAddressSearchField"/>.</returns>
		IAddressSearchField GetAddressSearchField(IWorkdoc doc);
	}
}
