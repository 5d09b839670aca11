using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// Manages the loading of point geography data.
    /// </summary>
    public class PointGeographyManager : PositionEntityManager<PointGeography>
    {
        /// <summary>
        /// Creates a new <see cref="PointGeographyManager"/> instance.
        /// </summary>
        /// <param name="mapData">The <see cref="MapDataManager"/> that is responsible for drawing entities that are
        /// managed by this manager on a <see cref="MapControl"/> (or <see cref="MapRenderer"/> if it is being
        /// drawn using <see cref="GdiMapGraphics"/>).</param>
        public PointGeographyManager(MapDataManager mapData)
            : base(mapData)
        {
        }
    }
}
