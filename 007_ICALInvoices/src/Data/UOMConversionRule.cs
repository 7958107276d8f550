namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Converts a quantity of a material from a unit of measure to its base unit:
	/// base quantity = quantity * Numerator / Denominator.
	/// </summary>
	public class UOMConversionRule
	{
		public UOMConversionRule(string material, string uom, string baseUOM, float numerator, float denominator)
		{
			Material = material;
			UOM = uom;
			BaseUOM = baseUOM;
			Numerator = numerator;
			Denominator = denominator;
		}

		public string Material { get; private set; }
		public string UOM { get; private set; }
		public string BaseUOM { get; private set; }
		public float Numerator { get; private set; }
		public float Denominator { get; private set; }
	}
}
