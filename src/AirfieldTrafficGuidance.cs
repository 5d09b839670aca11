/*
 * Traffic guidance lines on an airfield map, such as circuit diagrams, tied to a runway identifier
 * that may name one end or both ends as 'a/b'. Each object stores its per-traffic levels and
 * decides once, at construction, whether it applies only to traffic other than normal powered
 * aircraft. Static helpers find an aerodrome's circuits, match them to a runway end, and reverse
 * the circuit direction when the requested end is not the first half of the identifier.
 * GetCircuitDirection works that direction out from the geometry. The runway and identifier text
 * round-trip through GetStringsForSerialization and the string constructor.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldTrafficGuidance : AirfieldDetail2D
    {
        private AirfieldTrafficGuidanceType guidanceType;
        private AirfieldTrafficGuidanceLevel[] trafficLevels;
        private string runwayIdentifier;
        private string identifier;
        private bool forSecondaryAircraft;

        public AirfieldTrafficGuidance(PolylineGeometry line, string runwayIdentifier, string identifier, AirfieldTrafficGuidanceType guidanceType, AirfieldTrafficGuidanceLevel[] trafficLevels)
            : base(line, AirfieldDetail2DType.TrafficGuidance, 41)
        {
            this.runwayIdentifier = runwayIdentifier;
            this.identifier = identifier;
            this.guidanceType = guidanceType;
            this.trafficLevels = trafficLevels;
            // Must come after trafficLevels is stored, because it reads TrafficLevels.
            this.forSecondaryAircraft = DetermineForSecondaryAircraft();
        }

        /// <summary>
        /// Expects 'runway|identifier' as written by GetStringsForSerialization; an empty
        /// identifier becomes null, so '09/27|' gives runway '09/27' and no identifier. With the
        /// flag set, more than two parts throw NotSupportedException; without it, extra parts are
        /// ignored.
        /// </summary>
        public AirfieldTrafficGuidance(PolylineGeometry line, string serializedStrings, AirfieldTrafficGuidanceType guidanceType, AirfieldTrafficGuidanceLevel[] trafficLevels, bool throwExceptionForFutureData)
            : base(line, AirfieldDetail2DType.TrafficGuidance, 41)
        {
            string[] parts = serializedStrings.Split('|');
            if (throwExceptionForFutureData && parts.Length > 2)
            {
                throw new NotSupportedException();
            }

            this.runwayIdentifier = parts[0];
            this.identifier = parts[1].Length == 0 ? null : parts[1];
            this.guidanceType = guidanceType;
            this.trafficLevels = trafficLevels;
            this.forSecondaryAircraft = DetermineForSecondaryAircraft();
        }

        /// <summary>
        /// Lazily yields every mapped entity of the aerodrome that is a traffic guidance of circuit
        /// diagram type; all other entities are skipped.
        /// </summary>
        public static IEnumerable<AirfieldTrafficGuidance> GetCircuits(Aerodrome airfield)
        {
            foreach (Entity detail in airfield.MappedEntities)
            {
                AirfieldTrafficGuidance circuit = detail as AirfieldTrafficGuidance;
                if (circuit != null && circuit.GuidanceType == AirfieldTrafficGuidanceType.CircuitDiagram)
                {
                    yield return circuit;
                }
            }
        }

        /// <summary>
        /// A circuit matches when its identifier equals the end's identifier or, for an 'a/b'
        /// identifier, when either half does: '09/27' matches ends 09 and 27. Comparison is exact
        /// and case-sensitive.
        /// </summary>
        public static IEnumerable<AirfieldTrafficGuidance> GetCircuits(Aerodrome airfield, RunwayEnd runway)
        {
            foreach (AirfieldTrafficGuidance circuit in GetCircuits(airfield))
            {
                if (circuit.RunwayIdentifier == runway.Identifier)
                {
                    yield return circuit;
                }
                else if (circuit.RunwayIdentifier.IndexOf('/') != -1)
                {
                    string baseIdentifier = circuit.RunwayIdentifier.Substring(0, circuit.RunwayIdentifier.IndexOf('/'));
                    string farIdentifier = circuit.RunwayIdentifier.Substring(circuit.RunwayIdentifier.IndexOf('/') + 1);
                    if (baseIdentifier == runway.Identifier || farIdentifier == runway.Identifier)
                    {
                        yield return circuit;
                    }
                }
            }
        }

        /// <summary>
        /// The instance method gives the direction for the first half of a two-ended identifier,
        /// and asking for any other end reverses it, so a clockwise '09/27' circuit reads as
        /// anticlockwise for end 27. For single-ended identifiers the direction is returned as is.
        /// </summary>
        public static PolygonDirection GetCircuitDirection(AirfieldTrafficGuidance circuit, RunwayEnd runway)
        {
            PolygonDirection direction = circuit.GetCircuitDirection();

            if (circuit.RunwayIdentifier.IndexOf('/') != -1 && circuit.RunwayIdentifier.Substring(0, circuit.RunwayIdentifier.IndexOf('/')) != runway.Identifier)
            {
                direction = direction == PolygonDirection.Clockwise ? PolygonDirection.Anticlockwise : PolygonDirection.Clockwise;
            }

            return direction;
        }

        public static Runway FindRunway(IEnumerable<Runway> runways, string identifier)
        {
            RunwayEnd end;
            return FindRunway(runways, identifier, out end);
        }

        /// <summary>
        /// Checks each runway's own identifier, then its base end, then its far end, and the first
        /// match wins; a match on the runway identifier reports the base end. Returns null, with
        /// end null, when nothing matches.
        /// </summary>
        public static Runway FindRunway(IEnumerable<Runway> runways, string identifier, out RunwayEnd end)
        {
            end = null;

            foreach (Runway runway in runways)
            {
                if (runway.Identifier == identifier)
                {
                    end = runway.BaseEnd;
                    return runway;
                }
                if (runway.BaseEnd.Identifier == identifier)
                {
                    end = runway.BaseEnd;
                    return runway;
                }
                if (runway.FarEnd.Identifier == identifier)
                {
                    end = runway.FarEnd;
                    return runway;
                }
            }

            return null;
        }

        /// <summary>
        /// True only when there is at least one level and no level includes the normal powered
        /// aircraft flag or is exactly Unspecified. For example, levels for Gliders and for
        /// Helicopters give true; adding a level for Gliders|NormalPoweredAircraft gives false; no
        /// levels at all give false.
        /// </summary>
        private bool DetermineForSecondaryAircraft()
        {
            bool useSecondary = this.TrafficLevels.Length > 0 ? true : false;
            foreach (AirfieldTrafficGuidanceLevel level in this.TrafficLevels)
            {
                if ((level.Traffic & AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft) == AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft || level.Traffic == AirfieldTrafficGuidanceTrafficType.Unspecified)
                {
                    useSecondary = false;
                    break;
                }
            }

            return useSecondary;
        }

        /// <summary>
        /// Only circuit diagrams have a direction; any other guidance type throws
        /// InvalidOperationException.
        /// </summary>
        public PolygonDirection GetCircuitDirection()
        {
            if (this.GuidanceType != AirfieldTrafficGuidanceType.CircuitDiagram)
            {
                throw new InvalidOperationException();
            }

            EarthPosition[] points = Geometry.GetPoints();
            if (points.Length > 2)
            {
                // That wasn't meant to be a simple circuit! Bodge!
                return GeometryUtilities.GetPolygonDirection(points);
            }

            // For a two-point circuit only the first half of an 'a/b' identifier is used, which
            // matches the static overload reversing the result for other ends.
            string runway = this.RunwayIdentifier;
            if (runway.IndexOf('/') != -1)
            {
                runway = runway.Substring(0, runway.IndexOf('/'));
            }
            float runwayDirection = RunwayEnd.ParseRunwayIdentifierToMagneticDirection(runway);
            if (runwayDirection < 0)
            {
                // Oh well, we can't work it out, assume right hand
                return PolygonDirection.Clockwise;
            }

            // Places a point one unit from the first point on the bearing opposite the runway
            // direction, so a direction of 90 gives a bearing of -90. The winding of that point,
            // the first point and the second point is then taken as the circuit direction.
            EarthPosition approximateDownwind = GreatCircle.CalculatePosition(points[0], runwayDirection - 180, 1);
            return GeometryUtilities.GetPolygonDirection(new EarthPosition[] { approximateDownwind, points[0], points[1] });
        }

        /// <summary>
        /// Writes 'runway|identifier', with a null identifier as an empty part, which the string
        /// constructor turns back into null.
        /// </summary>
        public string GetStringsForSerialization()
        {
            return String.Join("|", new string[] { this.RunwayIdentifier, this.Identifier != null ? this.Identifier : String.Empty });
        }

        /// <summary>
        /// Shown only at scales above 5000 and up to 250000; within that range the base test runs
        /// with a smallest detail size of 0 in place of the caller's value.
        /// </summary>
        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            if (scale > 250000 || scale <= 5000)
            {
                return true;
            }

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, 0);
        }

        public override bool IsInside(EarthClippingRegion clippingRegion)
        {
            if (IsSimpleCircuit)
            {
                // Cloned so that inflating does not change the geometry's own region.
                EarthClippingRegion myRegion = this.Geometry.ClippingRegion.Clone();
                myRegion.Inflate(2); // Fudge for pattern width
                return clippingRegion.IntersectsWith(myRegion);
            }
            else
            {
                return base.IsInside(clippingRegion);
            }
        }

        public bool ForSecondaryAircraft
        {
            get { return forSecondaryAircraft; }
        }

        /// <summary>
        /// True for identifiers naming both ends, such as '09/27'.
        /// </summary>
        public bool IsMultiDirection
        {
            get { return this.runwayIdentifier.IndexOf('/') != -1; }
        }

        /// <summary>
        /// A circuit diagram with exactly two points; circuits with more points are handled as full
        /// outlines by GetCircuitDirection and IsInside.
        /// </summary>
        public bool IsSimpleCircuit
        {
            get { return GuidanceType == AirfieldTrafficGuidanceType.CircuitDiagram && Geometry.GetPoints().Length == 2; }
        }

        public AirfieldTrafficGuidanceType GuidanceType
        {
            get { return this.guidanceType; }
        }

        public AirfieldTrafficGuidanceLevel[] TrafficLevels
        {
            get { return this.trafficLevels; }
        }

        public string RunwayIdentifier
        {
            get { return this.runwayIdentifier; }
        }

        public string Identifier
        {
            get { return this.identifier; }
        }

        /// <summary>
        /// Gives the enum member name and the runway text, e.g. 'Traffic Guidance, CircuitDiagram,
        /// 09/27'.
        /// </summary>
        protected override string GetNameForDisplay()
        {
            return "Traffic Guidance, " + this.GuidanceType.ToString() + ", " + this.RunwayIdentifier.ToString();
        }
    }
}
