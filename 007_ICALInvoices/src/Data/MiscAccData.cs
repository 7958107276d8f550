namespace ICAL.Invoices.Data
{
	/// <summary>
	/// The account assignment that a misc charge category gets for a company code and plant.
	/// </summary>
	public class MiscAccData
	{
		public string CompCode { get; set; }
		public string Category { get; set; }
		public string Plant { get; set; }
		public string LineType { get; set; }
		public string CostCenter { get; set; }
		public string GLAccount { get; set; }
		public string ProfitCenter { get; set; }
		public string TaxCode { get; set; }
	}
}
