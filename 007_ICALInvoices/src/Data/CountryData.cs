namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A country of the country table: its currency and whether it belongs to the EU.
	/// </summary>
	public class CountryData
	{
		public CountryData(string country, bool euMember, string currency, string name)
		{
			Country = country;
			EUMember = euMember;
			Currency = currency;
			Name = name;
		}

		/// <summary>
		/// The country code.
		/// </summary>
		public string Country { get; private set; }
		public bool EUMember { get; private set; }
		public string Currency { get; private set; }
		public string Name { get; private set; }
	}
}
