/*
 * Outer perimeter of an airfield as a two-dimensional detail on layer 10, culled only above scale
 * 250000, below which the base test decides.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldMainPerimeter : AirfieldDetail2D
    {
        public AirfieldMainPerimeter(TwoDimensionalGeometry geometry)
            : base(geometry, AirfieldDetail2DType.MainPerimeter, 10)
        {
        }

        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            if (scale > 250000)
            {
                return true;
            }

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, smallestDetailSize);
        }
    }
}
