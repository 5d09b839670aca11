/*
 * Signal square area as a two-dimensional detail on layer 13, culled at any scale above 50000 and
 * otherwise left to the base class's test.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldSignalSquare : AirfieldDetail2D
    {
        public AirfieldSignalSquare(TwoDimensionalGeometry geometry)
            : base(geometry, AirfieldDetail2DType.SignalSquare, 13)
        {
        }

        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            if (scale > 50000)
            {
                return true;
            }

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, smallestDetailSize);
        }
    }
}
