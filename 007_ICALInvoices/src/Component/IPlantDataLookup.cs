using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Provides plant data.
	/// </summary>
	public interface IPlantDataLookup
	{
		/// <summary>
		/// Returns the corresponding plant data.
		/// </summary>
		/// <param name="plant">Plant for which the plant data must be found.</param>
		PlantData GetPlantData(string plant);
	}
}
