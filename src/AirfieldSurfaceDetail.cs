/*
 * Surface areas on the airfield map that hold a surface type, plus a bordered variant that also
 * carries a border type. The public constructor fixes the surface detail type and layer 11. The
 * protected constructor lets subclasses choose their own type and layer, as the bordered surface
 * does with layer 12. Both classes share the cull limit of scale 100000.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldSurfaceDetail : AirfieldDetail2D, IAirfieldDetailSurface
    {
        private AirfieldSurfaceType surface;

        public AirfieldSurfaceDetail(TwoDimensionalGeometry geometry, AirfieldSurfaceType surface)
            : this(geometry, surface, AirfieldDetail2DType.Surface, 11)
        {
            this.surface = surface;
        }

        /// <summary>
        /// Stores the surface here, so subclasses need not set it themselves.
        /// </summary>
        protected AirfieldSurfaceDetail(TwoDimensionalGeometry geometry, AirfieldSurfaceType surface, AirfieldDetail2DType type, int mapLayer)
            : base(geometry, type, mapLayer)
        {
            this.surface = surface;
        }

        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            if (scale > 100000)
            {
                return true;
            }

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, smallestDetailSize);
        }

        public AirfieldSurfaceType Surface
        {
            get { return this.surface; }
        }
    }

    public class AirfieldBorderedSurface : AirfieldSurfaceDetail, IAirfieldDetailBorder
    {
        private AirfieldSurfaceBorderType border;

        public AirfieldBorderedSurface(TwoDimensionalGeometry geometry, AirfieldSurfaceType surface, AirfieldSurfaceBorderType border)
            : base(geometry, surface, AirfieldDetail2DType.BorderedSurface, 12)
        {
            this.border = border;
        }

        public AirfieldSurfaceBorderType Border
        {
            get { return this.border; }
        }
    }
}
