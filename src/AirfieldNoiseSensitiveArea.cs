/*
 * Noise sensitive area on the airfield map, culled above scale 100000, whose display name includes
 * the airfield last stored in LastDrawnAirfield.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldNoiseSensitiveArea : AirfieldDetail2D
    {
        /// <summary>
        /// Public and set from outside; while it is null the display name is just 'Noise Sensitive
        /// Area'.
        /// </summary>
        public Aerodrome LastDrawnAirfield = null;

        public AirfieldNoiseSensitiveArea(TwoDimensionalGeometry geometry)
            : base(geometry, AirfieldDetail2DType.NoiseSensitiveArea, 32)
        {
        }

        protected override string GetNameForDisplay()
        {
            string name = "Noise Sensitive Area";
            if (LastDrawnAirfield != null)
            {
                name += " for " + LastDrawnAirfield.Name;
            }

            return name;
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
