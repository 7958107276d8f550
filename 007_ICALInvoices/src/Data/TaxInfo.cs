namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A row of the tax determination table: the tax code and rate that apply to a country, ship-to
	/// and ship-from, vendor, service or material.
	/// </summary>
	public class TaxInfo
	{
		public TaxInfo(string taxCode, string country, string shipTo, string shipFrom, string vendorID, bool service, float percentage, string materialNo, string materialGroup)
		{
			TaxCode = taxCode;
			Country = country;
			ShipTo = shipTo;
			ShipFrom = shipFrom;
			VendorID = vendorID;
			Service = service;
			Percentage = percentage;
			MaterialNo = materialNo;
			MaterialGroup = materialGroup;
		}

		public string TaxCode { get; private set; }
		public string Country { get; private set; }
		public string ShipTo { get; private set; }
		public string ShipFrom { get; private set; }
		public string VendorID { get; private set; }
		public bool Service { get; private set; }
		public float Percentage { get; private set; }
		public string MaterialNo { get; private set; }
		public string MaterialGroup { get; private set; }
	}
}
