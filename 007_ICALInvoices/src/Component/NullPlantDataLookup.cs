/*
 * Plant data lookup that ignores the plant and always returns null.
 */
namespace ICAL.Invoices.Component
{
    using ICAL.Invoices.Data;

    public class NullPlantDataLookup : IPlantDataLookup
    {
        public PlantData GetPlantData(string plant)
        {
            return null;
        }
    }
}
