/*
 * Computes a cached maximum figure for each grid cell that spans one degree of longitude and half
 * a degree of latitude, identified by its south-west corner. Each figure combines the Srtm30
 * terrain maximum, the highest spot elevation plus 300, and the highest obstruction in the cell.
 * Results are stored in a dictionary keyed by an integer grid address. The whole cache is cleared
 * whenever the obstruction, spot elevation or terrain source raises a change event, so the next
 * request recomputes from current data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class GridMefService
    {
        /// <summary>
        /// All three sources share one handler, so any change anywhere empties the whole cache
        /// rather than only the affected cells.
        /// </summary>
        public GridMefService(ObstructionManager obstructionManager, SpotElevationManager spotElevationManager, TerrainElevationProvider terrainElevation)
        {
            this.obstructionManager = obstructionManager;
            this.terrainElevation = terrainElevation;
            this.spotElevationManager = spotElevationManager;
            this.maximumObstructions = new Dictionary<int, float>();

            obstructionManager.EntitiesChanged += OnDependentItemChanged;
            spotElevationManager.EntitiesChanged += OnDependentItemChanged;
            terrainElevation.TerrainDataAvailabilityChanged += OnDependentItemChanged;
        }

        /// <summary>
        /// Example: corner (7, 46.5) builds a region from longitude 7 to 8 and latitude 46.5 to 47,
        /// and the result is cached under address 67593.
        /// </summary>
        public float GetMaximumObstruction(float longitudeSWCornerDegrees, float latitudeSWCornerDegrees)
        {
            float maximumObstruction;
            int gridAddress = GetGridAddress(longitudeSWCornerDegrees, latitudeSWCornerDegrees);
            if (!maximumObstructions.TryGetValue(gridAddress, out maximumObstruction))
            {
                EarthClippingRegion region = new EarthClippingRegion(longitudeSWCornerDegrees, latitudeSWCornerDegrees + .5f, longitudeSWCornerDegrees + 1, latitudeSWCornerDegrees);
                maximumObstruction = terrainElevation.Srtm30.GetMaximumElevation(region);
                SpotElevation highestSpotElevation = spotElevationManager.GetHighestSpotElevation(region);
                if (highestSpotElevation != null)
                    maximumObstruction = float.IsNaN(maximumObstruction) ? highestSpotElevation.Elevation : Math.Max(maximumObstruction, highestSpotElevation.Elevation);
                // The 300 margin applies only to the terrain or spot value, so an obstruction
                // replaces it only when it is higher than that raised figure.
                if( !float.IsNaN(maximumObstruction) )
                    maximumObstruction += 300;
                Obstruction highestObstruction = obstructionManager.GetHighestObstruction(region);
                if (highestObstruction != null)
                {
                    maximumObstruction = float.IsNaN(maximumObstruction) ? highestObstruction.Altitude : Math.Max(maximumObstruction, highestObstruction.Altitude);
                    // When an obstruction exists in the cell, the stored and returned figure is
                    // negative, so its sign tells callers that case apart; with no terrain and no
                    // spot value, the obstruction altitude alone is negated.
                    maximumObstruction = -maximumObstruction;
                }
                // NaN results, from cells with no terrain, spot or obstruction data, are cached
                // too and are not recomputed until the cache is cleared.
                maximumObstructions[gridAddress] = maximumObstruction;
            }
            return maximumObstruction;
        }

        int GetGridAddress(float longitudeDegrees, float latitudeDegrees)
        {
            // Rounding snaps float corners that differ only by float error onto one key; latitude
            // is doubled because cells are half a degree tall.
            int x = (int)Math.Round(longitudeDegrees);
            int y = (int)Math.Round(latitudeDegrees * 2f);
            // Worked example: longitude 7, latitude 46.5 give x 7 and y 93, so (187 * 360) + 273 =
            // 67593; adding 180 to each keeps the terms non-negative for the longitude and
            // latitude range.
            return (x+180)*360+(y+180);
        }

        void OnDependentItemChanged(object sender, EventArgs e)
        {
            ClearCache();
        }

        /// <summary>
        /// Clears the cached values so they are computed again when requested.
        /// </summary>
        void ClearCache()
        {
            maximumObstructions.Clear();
        }

        ObstructionManager obstructionManager;
        SpotElevationManager spotElevationManager;
        TerrainElevationProvider terrainElevation;
        Dictionary<int, float> maximumObstructions;
    }
}
