/*
 * Wraps one airway segment group as a map feature. The lateral geometry is a polyline through the
 * group's points, and the vertical geometry spans its altitude limits. The name comes from the
 * owning airway, so the Airway constructor must already have linked the group. GetInformation adds
 * a GAFOR reference level, a one-way direction and, when the service provider is a DataManager,
 * magnetic tracks for ATS routes.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A group of airway segments displayed as a single map feature.
    /// </summary>
    public class AirwaySegmentGroupEntity : GeometryEntity
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="segmentGroup">The airway segments this entity represents.</param>
        public AirwaySegmentGroupEntity(AirwaySegmentGroup segmentGroup)
            : base(CreateLateralGeometry(segmentGroup))
        {
            this.segmentGroup = segmentGroup;

            verticalGeometry = CreateVerticalGeometry(segmentGroup);
        }

        /// <summary>
        /// Prefixes the friendly type only when the group's Type is a declared AirwayType value;
        /// otherwise the bare airway identifier is shown.
        /// </summary>
        protected override string GetNameForDisplay()
        {
            string label = Name;
            if( Enum.IsDefined( typeof(AirwayType), segmentGroup.Type ) )
            {
                label = Obstruction.GetFriendlyEnum(typeof(AirwayType), segmentGroup.Type) + " " + label;
            }
            return label;
        }

        public override string Name
        {
            get
            {
                return segmentGroup.Airway.Identifier;
            }
        }

        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            base.GetInformation(information, serviceProvider);

            // GAFOR routes use the vertical position for the lateral line rather than the received level at that position
            if (segmentGroup.Type == AirwayType.GaforRoute)
            {
                // Relies on the base class placing the vertical entry first; if it is not first,
                // nothing is replaced.
                if (information[0].Key == "Vertical")
                {
                    information[0] = new KeyValuePair<string, string>("Reference Level", FormattingOptions.Default.FormatVerticalDistance(VerticalGeometry.Bottom.GetAltitude(0)));
                }
            }

            // Display track information
            if (segmentGroup.Direction == AirwayDirection.Forwards)
            {
                // Direction uses the first segment's true track, and a backwards route reverses it
                // by subtracting 180, so a track of 45 passes -135 to GetCompassPoint.
                double track = GreatCircle.CalculateHeading(segmentGroup.Segments[0].StartPosition, segmentGroup.Segments[0].FinishPosition);
                information.Add(new KeyValuePair<string, string>("Direction", BearingUtilities.GetCompassPoint(track) + " Only"));
            }
            else if (segmentGroup.Direction == AirwayDirection.Backwards)
            {
                double track = GreatCircle.CalculateHeading(segmentGroup.Segments[0].StartPosition, segmentGroup.Segments[0].FinishPosition);
                information.Add(new KeyValuePair<string, string>("Direction", BearingUtilities.GetCompassPoint(track - 180) + " Only"));
            }
            
            // The return sits after the direction entries, so those appear even without a
            // DataManager; only the magnetic track needs it.
            DataManager dataManager = serviceProvider as DataManager;
            if (dataManager == null)
            {
                return;
            }

            if (segmentGroup.Type == AirwayType.AtsRoute)
            {
                // Display magnetic track information
                MagneticDeclinationWarning warning;
                // Declination is taken at the first segment's start, at the current UTC time and
                // zero altitude, and subtracted from the true tracks. For example a true track of
                // 90 with declination 2 gives 88, and the reverse track of 270 gives 268; a
                // unidirectional group shows both values joined by " / ".
                float declination = dataManager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)this.segmentGroup.Segments[0].StartPosition.LatitudeInDegrees, (float)this.segmentGroup.Segments[0].StartPosition.LongitudeInDegrees, 0f, out warning);
                string trackValue = string.Empty;
                if (segmentGroup.Direction == AirwayDirection.Unidirectional || segmentGroup.Direction == AirwayDirection.Forwards)
                    trackValue += FormattingOptions.Default.FormatAngle(GreatCircle.CalculateHeading(segmentGroup.Segments[0].StartPosition, segmentGroup.Segments[0].FinishPosition) - declination);
                if (segmentGroup.Direction == AirwayDirection.Unidirectional || segmentGroup.Direction == AirwayDirection.Backwards)
                    trackValue += (trackValue.Length != 0 ? " / " : string.Empty) + FormattingOptions.Default.FormatAngle(GreatCircle.CalculateHeading(segmentGroup.Segments[0].FinishPosition, segmentGroup.Segments[0].StartPosition) - declination);
                information.Add(new KeyValuePair<string, string>("Mag Track", trackValue));
            }
        }

        public override VerticalGeometry VerticalGeometry
        {
            get { return verticalGeometry; }
        }
        private VerticalGeometry verticalGeometry;

        private static VerticalGeometry CreateVerticalGeometry(AirwaySegmentGroup segmentGroup)
        {
            return new VerticalGeometry(
                segmentGroup.MinimumAltitude,
                segmentGroup.MaximumAltitude);
        }

        private static PolylineGeometry CreateLateralGeometry(AirwaySegmentGroup segmentGroup)
        {
            // N segments give N+1 points: each segment's start, then the final segment's finish.
            // This assumes consecutive segments share end points, as FromRawSegments arranges. A
            // group with no segments makes the last index -1, which throws.
            EarthPosition[] earthPositions = new EarthPosition[segmentGroup.Segments.Length + 1];
            for (int i = 0; i < segmentGroup.Segments.Length; ++i)
            {
                earthPositions[i] = segmentGroup.Segments[i].StartPosition;
            }
            earthPositions[earthPositions.Length - 1] =
                segmentGroup.Segments[segmentGroup.Segments.Length - 1].FinishPosition;

            return new PolylineGeometry(
                earthPositions);
        }

        public AirwaySegmentGroup SegmentGroup
        {
            get { return segmentGroup; }
        }
        private AirwaySegmentGroup segmentGroup;

        public override int MapLayer
        {
            get
            {
                return 23;
            }
        }
	
        #region Culling
        /// <summary>
        /// Airway groups are hidden above scale 2e6 whatever their type, and below that the base
        /// test applies.
        /// </summary>
        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            if (scale > 2e6)
            {
                return true;
            }

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, smallestDetailSize);
        }
		#endregion
    }
}
