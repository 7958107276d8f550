using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.Util
{
    /// <summary>
    /// Cache of plant data keyed by plant name. It is created lazily on the first add or lookup.
    /// </summary>
    public class PlantDataCacheUtils
    {
        private Dictionary<string, PlantData> dictPlantData;

        /// <summary>
        /// Retrieve plant data cache
        /// </summary>
        /// <returns>Dictionary of plant data</returns>
        private Dictionary<string, PlantData> GetPlantDataCache()
        {
            // Returns a new empty dictionary when none exists yet, and callers store it back into
            // the field.
            return (dictPlantData == null) ? new Dictionary<string, PlantData>() : dictPlantData;
        }

        /// <summary>
        /// Adds Plant Data into the Plant Data Cache
        /// </summary>
        /// <param name="plantData">PlantData to save</param>
        public void AddPlantData(PlantData plantData)
        {
            dictPlantData = GetPlantDataCache();
            
            // Null data or an empty plant name is ignored. A duplicate name replaces the earlier
            // entry.
            if (plantData != null && !string.IsNullOrEmpty(plantData.Plant))
            {
                dictPlantData[plantData.Plant] = plantData;
            }
        }

        /// <summary>
        /// Retrieve's a Plant Data element by name
        /// </summary>
        /// <param name="plantName">The name of the plant</param>
        /// <returns>PlantData or null</returns>
        public PlantData GetPlantData(string plantName)
        {
            PlantData plantData = null;
            dictPlantData = GetPlantDataCache();

            // A null name would throw in TryGetValue, so it returns null instead.
            if (dictPlantData != null  && plantName != null)
            {
                dictPlantData.TryGetValue(plantName, out plantData);
            }

            return plantData;
        }


        public void Clear()
        {
            if (dictPlantData != null)
            {
                dictPlantData.Clear();
            }
        }
    }
}
