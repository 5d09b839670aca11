/*
 * Building outline on the airfield map: a two-dimensional detail with a fixed type and layer 30,
 * culled at any scale above 100000 and otherwise left to the base test.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldBuilding : AirfieldDetail2D
    {
        public AirfieldBuilding(TwoDimensionalGeometry geometry)
            : base(geometry, AirfieldDetail2DType.Building, 30)
        {
        }

        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            if (scale > 100000)
            {
                return true;
            }

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, smallestDetailSize);
        }
    }
}
