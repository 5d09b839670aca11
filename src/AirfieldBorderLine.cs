/*
 * Line feature drawing a surface border on the airfield map, built on the two-dimensional detail
 * base with layer 14 and culled at scales above 25000.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldBorderLine : AirfieldDetail2D, IAirfieldDetailBorder
    {
        private AirfieldSurfaceBorderType border;

        public AirfieldBorderLine(PolylineGeometry line, AirfieldSurfaceBorderType border)
            : base(line, AirfieldDetail2DType.BorderLine, 14)
        {
            this.border = border;
        }

        /// <summary>
        /// Above 25000 it is always culled; at or below that the base test decides.
        /// </summary>
        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            if (scale > 25000)
            {
                return true;
            }

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, smallestDetailSize);
        }

        public AirfieldSurfaceBorderType Border
        {
            get { return this.border; }
        }
    }
}
