using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Provides miscellaneous account data.
	/// </summary>
	public interface IMiscAccDataLookup
	{
		/// <summary>
		/// <para>Returns miscellaneous account data.</para>
		/// </summary>
		List<MiscAccData> GetMiscAccData();
	}
}
