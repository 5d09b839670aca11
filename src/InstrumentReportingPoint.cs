using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A reporting point that is only visible in very close scales on a map.
    /// </summary>
    public class InstrumentReportingPoint :  ReportingPoint
    {
        /// <summary>
        /// The scale at which the reporting point becomes invisible.
        /// </summary>
        public const int SCALETHRESHOLD = 1000000;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentReportingPoint"/> class.
        /// </summary>
        /// <param name="identifier">The instrument's identifier.</param>
        /// <param name="position">The position of the navaid.</param>
        public InstrumentReportingPoint(string identifier, EarthPosition position):
            base (identifier, identifier, position)
        {
        }

        /// <summary>
        /// Above the threshold scale the point is always hidden. At or below it, the base class
        /// decides as usual.
        /// </summary>
        public override bool ShouldCull(Garvelix.Mapping.EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            // The comparison is strict, so at exactly 1,000,000 the base class still makes the
            // decision.
            if (scale > SCALETHRESHOLD)
                return true;

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, smallestDetailSize);
        }
    }
}
