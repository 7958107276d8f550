namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A plant of the plant table with the location its taxes are determined by.
	/// </summary>
	public class PlantData
	{
		public PlantData(string plant, string country, string state, string taxJurCode)
		{
			Plant = plant;
			Country = country;
			State = state;
			TaxJurCode = taxJurCode;
		}

		public string Plant { get; private set; }
		public string Country { get; private set; }
		public string State { get; private set; }
		public string TaxJurCode { get; private set; }
	}
}
