/*
 * Filters the towns handed to the base manager: enumeration for virtual radar yields towns whose
 * Importance is at or below ShowBelow350k, while mapping and unmapping pass on only those strictly
 * below ShowBelow250k.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class TownManager : PositionEntityManager<Town>
    {
        public TownManager(MapDataManager entityLoader) : base(entityLoader) { }

        public IEnumerable<Town> GetTownsForVirtualRadar()
        {
            foreach (Town town in this)
            {
                // Inclusive comparison, so ShowBelow350k towns are yielded.
                if (town.Importance <= TownImportance.ShowBelow350k)
                {
                    yield return town;
                }
            }
        }

        static Town[] GetImportantTowns(Town[] allTowns)
        {
            Town[] result = new Town[allTowns.Length];
            int i = 0;
            foreach (Town town in allTowns)
            {
                if (town.Importance < TownImportance.ShowBelow250k)
                {
                    result[i++] = town;
                }
            }
            // Trims unused slots, e.g. 5 towns with 3 passing gives i = 3 and a 3-element copy; if
            // all pass, the buffer is returned as is.
            if (i != result.Length)
            {
                Town[] small = new Town[i];
                Array.Copy(result, small, i);
                result = small;
            }
            return result;
        }

        protected override void MapEntities(Town[] towns)
        {
            base.MapEntities(GetImportantTowns(towns));
        }

        /// <summary>
        /// Applies the same filter as MapEntities, so unmapping removes exactly the subset that was
        /// mapped.
        /// </summary>
        protected override void UnmapEntities(Town[] towns)
        {
            base.UnmapEntities(GetImportantTowns(towns));
        }
    }
}
