/*
 * Keeps loaded obstruction entities and finds the highest one whose position lies inside a given
 * region.
 */
using System;
using Garvelix.Mapping.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
    public class ObstructionManager: PositionEntityManager<Obstruction>
    {
        public ObstructionManager(MapDataManager entityLoader)
			: base(entityLoader)
        {
        }

        /// <summary>
        /// Scans every obstruction under the sync lock, testing altitude before region containment;
        /// only altitudes above zero qualify, ties keep the first found, and null means none
        /// qualified.
        /// </summary>
        public Obstruction GetHighestObstruction(EarthClippingRegion region)
        {
            Obstruction highestObstruction = null;
            int mostFt = 0;
            lock (sync)
            {
                foreach (Obstruction obstruction in this)
                    if (obstruction.Altitude > mostFt)
                    {
                        PositionGeometry test = (PositionGeometry)obstruction.Geometry;
                        if (region.Contains(test.Position))
                        {
                            mostFt = obstruction.Altitude;
                            highestObstruction = obstruction;
                        }
                    }
            }
            return highestObstruction;
        }
    }
}
