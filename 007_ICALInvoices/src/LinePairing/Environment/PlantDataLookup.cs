/*
 * Stores plant records in memory keyed by their Plant value and returns one by exact,
 * case-sensitive name.
 */
using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Environment
{
    public class PlantDataLookup : ICAL.Invoices.Component.IPlantDataLookup
    {
        public void Add(PlantData plant)
        {
            // Adding a plant whose key already exists replaces the stored record.
            plantData[plant.Plant] = plant;
        }

        /// <summary>
        /// Plant Name
        /// </summary>
        public PlantData GetPlantData(string plantName)
        {
            // Null or empty names return null before the dictionary is queried, since a null key
            // would throw.
            if (string.IsNullOrEmpty(plantName)) { return null; }

            PlantData plant = null;
            plantData.TryGetValue(plantName, out plant);
            return plant;
        }

        private Dictionary<string, PlantData> plantData = new Dictionary<string, PlantData>();
    }
}
