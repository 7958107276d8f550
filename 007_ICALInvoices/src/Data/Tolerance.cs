namespace ICAL.Invoices.Data
{
	/// <summary>
	/// The amount differences that still count as equal (TOL settings of a currency's tolerance
	/// group), and whether its amounts have decimals.
	/// </summary>
	public class Tolerance
	{
		public Tolerance()
		{
		}

		public Tolerance(double headerTolerance, double tableRowTolerance, double taxTolerance)
		{
			HeaderTolerance = headerTolerance;
			TableRowTolerance = tableRowTolerance;
			TaxTolerance = taxTolerance;
		}

		/// <summary>
		/// Allowed difference between header amounts, e.g. subtotal plus tax against total.
		/// </summary>
		public double HeaderTolerance { get; set; }

		/// <summary>
		/// Allowed difference within a line item row, e.g. quantity times unit price against total.
		/// </summary>
		public double TableRowTolerance { get; set; }

		/// <summary>
		/// Allowed difference between tax amounts or rates.
		/// </summary>
		public double TaxTolerance { get; set; }

		/// <summary>
		/// True when the currency's amounts have no decimal places.
		/// </summary>
		public bool NoDecimalPlaces { get; set; }
	}
}
