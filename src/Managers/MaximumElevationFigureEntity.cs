/*
 * Defines a map entity fixed at position (0, 0) on map layer 9, shown only at moderate zoom.
 */
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class MaximumElevationFigureEntity: Entity
    {
        public MaximumElevationFigureEntity()
            : base (new PositionGeometry(new EarthPosition(0, 0)))
        {
        }

        public override int MapLayer
        {
            get { return 9; }
        }

        /// <summary>
        /// Returning true hides the figure; it stays visible only for scales from 250000 to 2000000
        /// inclusive, whatever the region.
        /// </summary>
        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            // Hide outside a certain zoom range
            if (scale < 250000 || scale > 2000000)
                return true;

            return false;
        }
    }
}
