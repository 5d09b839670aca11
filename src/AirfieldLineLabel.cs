/*
 * Text label laid along a polyline on the airfield map, carrying a label type and its text, drawn
 * on layer 35 and culled above scale 25000.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldLineLabel : AirfieldDetail2D, IAirfieldDetailText
    {
        private string text;
        private LineLabelType labelType;

        public AirfieldLineLabel(PolylineGeometry line, LineLabelType labelType, string text)
            : base(line, AirfieldDetail2DType.LineLabel, 35)
        {
            this.labelType = labelType;
            this.text = text;
        }

        public string Text
        {
            get { return this.text; }
        }

        public LineLabelType LabelType
        {
            get { return this.labelType; }
        }

        /// <summary>
        /// Culled whenever scale exceeds 25000; at or below that limit the base test decides.
        /// </summary>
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
