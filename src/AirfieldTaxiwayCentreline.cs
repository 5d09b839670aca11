/*
 * Taxiway centreline drawn as a polyline with its text on layer 31, culled above scale 25000 and
 * otherwise handed to the base test.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldTaxiwayCentreline : AirfieldDetail2D, IAirfieldDetailText
    {
        /// <summary>
        /// Held as given; not parsed.
        /// </summary>
        private string text;

        public AirfieldTaxiwayCentreline(PolylineGeometry geometry, string text)
            : base(geometry, AirfieldDetail2DType.TaxiwayCentreline, 31)
        {
            this.text = text;
        }

        public string Text
        {
            get { return this.text; }
        }

        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            if (scale > 25000)
            {
                return true;
            }

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, smallestDetailSize);
        }
    }
}
