/*
 * Models an airfield as a named map point that carries runways, radio frequencies, fuel, contact
 * text and lazily loaded ground detail, and decides how it is layered, culled and bounded on the
 * map. The runway list feeds several derived values. RunwayEnds walks it and links each runway
 * back to this airfield. LongestRunway caches the longest entry for culling. CreateClippingRegion
 * turns runway ends and already loaded mapped entities into a geographic extent, which starts as
 * the marker position alone and grows only when UpdateClippingRegion is called.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using System.Globalization;
using Garvelix.Aviation.Loaders;
using System.Diagnostics;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a single airfield or aerodrome
    /// </summary>
    [DebuggerDisplay ("{NameWithIdentifierPrefix}")]
    public class Aerodrome : Waypoint
    {
        /// <summary>
        /// Scale limits for ShouldCull: an airfield is hidden once the scale argument exceeds the
        /// limit for its state, so a larger constant keeps it visible over a wider range of scales.
        /// Disused fields use 500,000 and fields with no known runway use 750,000.
        /// </summary>
        public const int DISUSEDSCALETHRESHOLD = 500 * 1000;
        public const int UNKNOWNRUNWAYSCALETHRESHOLD = 750 * 1000;

        /// <summary>
        /// Limits by longest-runway class, from short to very long; which band a runway falls in
        /// depends on whether an ICAO entity is present, as chosen in ShouldCull.
        /// </summary>
        public const int SHORTRUNWAYSCALETHRESHOLD = 500 * 1000;
        public const int MEDIUMRUNWAYSCALETHRESHOLD = 1000 * 1000;
        public const int LONGRUNWAYSCALETHRESHOLD = 2 * 1000 * 1000;
        public const int VLONGRUNWAYSCALETHRESHOLD = 3 * 1000 * 1000;

        /// <summary>
        /// NaN marks an unknown elevation; HasElevation tests for it and GetElevation then falls
        /// back to terrain data.
        /// </summary>
        private float elevation = float.NaN;
        private string telephone = string.Empty;
        private string email = string.Empty;
        private string landingFee = string.Empty;
        private string circuits = string.Empty;
        private string caution = string.Empty;
        private string remarks = string.Empty;
        private string openingHours = string.Empty;
        private string localIdentifier = string.Empty;
        private string url = string.Empty;
        private string @operator = string.Empty;
        private AirfieldAvailability availability = AirfieldAvailability.Unknown;
        /// <summary>
        /// Cache filled by LongestRunway and cleared by UpdateRunwayStatistics.
        /// </summary>
        private Runway longestRunway;
        private AirfieldPrimaryTrafficType trafficType;
        private AirfieldOwnership usageType;
        private IcaoEntity icaoEntity;
        private DateTime lastUpdated;
        /// <summary>
        /// These three lists stay null until Runways, Frequencies or Fuel is first read.
        /// </summary>
        private List<Runway> runways;
        private List<RadioStation> frequencies;
        private List<AirfieldFuel> fuel;
        /// <summary>
        /// Extent tested by IsInside; it starts as the marker point and is rebuilt only by
        /// UpdateClippingRegion.
        /// </summary>
        private EarthClippingRegion areaClippingRegion;
        /// <summary>
        /// Read through MappedEntities, which merges in the delay-loaded data once;
        /// CreateClippingRegion reads this field directly, so building a region never triggers that
        /// load.
        /// </summary>
        private List<Entity> mappedEntities;

        /// <summary>
        /// Non-null means mapped entities are still pending; MappedEntities consumes and clears it.
        /// </summary>
        internal AirfieldMappedEntityDelayLoader mappedEntityDelayLoader;

        /// <summary>
        /// The base identifier is the ICAO identifier when an ICAO entity is given, otherwise the
        /// local identifier; Waypoint rejects a null result and stores it upper-cased, while
        /// LocalIdentifier keeps the value exactly as passed.
        /// </summary>
        public Aerodrome (string name, EarthPosition position, IcaoEntity icaoEntity, string localIdentifier)
            : base (name, icaoEntity != null ? icaoEntity.Identifier : localIdentifier, position)
        {
            LocalIdentifier = localIdentifier;
            IcaoEntity = icaoEntity;
            areaClippingRegion = new EarthClippingRegion (position); // default it to just include the position of the airfield marker
        }

        /// <summary>
        /// Disused fields go to layer 10, the site types to 40 to 42 and ordinary airfields to 43;
        /// any other traffic type keeps the Waypoint layer of 35.
        /// </summary>
        public override int MapLayer
        {
            get
            {
                switch (TrafficType)
                {
                    case AirfieldPrimaryTrafficType.Disused:
                        return 10;

                    case AirfieldPrimaryTrafficType.SeaplaneBase:
                    case AirfieldPrimaryTrafficType.MicrolightSite:
                    case AirfieldPrimaryTrafficType.BallooningSite:
                        return 40;

                    case AirfieldPrimaryTrafficType.GlidingSite:
                        return 41;

                    case AirfieldPrimaryTrafficType.Heliport:
                        return 42;

                    case AirfieldPrimaryTrafficType.Airfield:
                        return 43;
                }

                return base.MapLayer;
            }
        }

        /// <summary>
        /// Prefers the ICAO identifier, then a non-empty local identifier, else the bare name; for
        /// example identifier ABCD and name Field give "ABCD Field".
        /// </summary>
        public string NameWithIdentifierPrefix
        {
            get
            {
                string nameWithIdentifier = Name;
                if (IcaoEntity != null)
                {
                    nameWithIdentifier = IcaoEntity.Identifier + " " + nameWithIdentifier;
                }
                else if (LocalIdentifier.Length > 0)
                {
                    nameWithIdentifier = LocalIdentifier + " " + nameWithIdentifier;
                }

                return nameWithIdentifier;
            }
        }

        /// <summary>
        /// When did we last check if this is really still operational?
        /// </summary>
        public DateTime LastUpdated
        {
            get { return lastUpdated; }
            set { lastUpdated = value; }
        }

        /// <summary>
        /// Owner and (usually local) manager of the airfield.
        /// </summary>
        public string Operator
        {
            get { return @operator; }
            set { @operator = value; }
        }

        /// <summary>
        /// Link to find more information about this airfield, maybe. 
        /// </summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Local identifier if no ICAO, otherwise used to help find ICAO.
        /// </summary>
        public string LocalIdentifier
        {
            get { return localIdentifier; }
            set { localIdentifier = value; }
        }

        /// <summary>
        /// Usable ICAO identifier entity, if any.
        /// </summary>
        public IcaoEntity IcaoEntity
        {
            get { return icaoEntity; }
            set { icaoEntity = value; }
        }

        /// <summary>
        /// How often is the airfield available for unconstrained use?
        /// </summary>
        public AirfieldAvailability Availability
        {
            get { return availability; }
            set { availability = value; }
        }

        /// <summary>
        /// How accessible is the airfield?
        /// </summary>
        public AirfieldOwnership UsageType
        {
            get { return usageType; }
            set { usageType = value; }
        }

        /// <summary>
        /// What's the primary usage/purpose of the airfield?
        /// </summary>
        public AirfieldPrimaryTrafficType TrafficType
        {
            get { return trafficType; }
            set { trafficType = value; }
        }

        /// <summary>
        /// What hours are traffic controls active? [unsupported]
        /// </summary>
        public string OpeningHours
        {
            get { return openingHours; }
            set { openingHours = value; }
        }

        /// <summary>
        /// Any other information about the airfield.
        /// </summary>
        public string Remarks
        {
            get { return remarks; }
            set { remarks = value; }
        }

        /// <summary>
        /// Any warning about the airfield.
        /// </summary>
        public string Caution
        {
            get { return caution; }
            set { caution = value; }
        }

        /// <summary>
        /// Which circuits are usable?
        /// </summary>
        public string Circuits
        {
            get { return circuits; }
            set { circuits = value; }
        }

        /// <summary>
        /// How much does landing cost?
        /// </summary>
        public string LandingFee
        {
            get { return landingFee; }
            set { landingFee = value; }
        }

        /// <summary>
        /// Official email address.
        /// </summary>
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        /// <summary>
        /// Official telephone number.
        /// </summary>
        public string Telephone
        {
            get { return telephone; }
            set { telephone = value; }
        }

        /// <summary>
        /// Friendly formatting of the elevation.
        /// </summary>
        public string GetFriendlyElevation ()
        {
            // Returned as is when the elevation is NaN.
            string friendlyAltitude = "Unknown";

            if (HasElevation)
            {
                string unitName = "hPa";
                // Difference between sea-level pressure and the pressure at the field elevation,
                // rounded to a whole number and shown as hPa beside the formatted height.
                int altimeterPressure = (int) Math.Round (Altimetry.PressureSeaLevel - Altimetry.ConvertAltitudeToPressure (Elevation));

                friendlyAltitude = FormattingOptions.Default.FormatVerticalDistance (Elevation) + " (" + altimeterPressure.ToString (CultureInfo.CurrentCulture) + " " + unitName + ")";
            }

            return friendlyAltitude;
        }

        /// <summary>
        /// How high is the (highest point of the) airfield ground level?
        /// </summary>
        public float Elevation
        {
            get { return elevation; }
            set { elevation = value; }
        }

        public bool HasElevation
        {
            get { return !float.IsNaN (elevation); }
        }

        protected override string GetNameForDisplay ()
        {
            // FriendlyType throws for traffic types it does not name, so the display name throws
            // for them too.
            return Name + " " + FriendlyType;
        }

        /// <summary>
        /// The stored elevation wins; the terrain provider is queried at the marker position only
        /// when no elevation is known.
        /// </summary>
        public double GetElevation (TerrainElevationProvider terrainElevation)
        {
            return HasElevation
                       ? Elevation
                       : TerrainElevationProvider.SimplifyElevation (terrainElevation.GetPreciseElevationFeet (Position));
        }

        public IEnumerable<RunwayEnd> RunwayEnds
        {
            get
            {
                // Enumeration is lazy, so the back-link below is set only for runways the caller
                // actually reaches.
                foreach (Runway runway in Runways)
                {
                    // make sure the runway knows about this airfield
                    if (runway.Airfield == null)
                    {
                        // Lets the runway ends find the airfield position when GetTrueBearing
                        // falls back to the identifier.
                        runway.Airfield = this;
                    }

                    yield return runway.BaseEnd;

                    // The base end is always yielded and a far end only when present with a
                    // non-empty identifier, so a single-ended runway contributes one end.
                    if (runway.FarEnd != null && runway.FarEnd.Identifier.Length > 0)
                    {
                        yield return runway.FarEnd;
                    }
                }
            }
        }

        public IList<AirfieldFuel> Fuel
        {
            get
            {
                // Created on demand so callers can add to the returned list directly and never see
                // null.
                if (fuel == null)
                {
                    fuel = new List<AirfieldFuel> ();
                }

                return fuel;
            }
        }

        public IList<Runway> Runways
        {
            get
            {
                // Created on demand like Fuel; code that adds runways or changes their lengths
                // must then call UpdateRunwayStatistics so LongestRunway is recomputed.
                if (runways == null)
                {
                    runways = new List<Runway> ();
                }

                return runways;
            }
        }

        public IList<RadioStation> Frequencies
        {
            get
            {
                if (frequencies == null)
                {
                    frequencies = new List<RadioStation> ();
                }

                return frequencies;
            }
        }

        /// <summary>
        /// Static, so one lock serialises the delay load across every Aerodrome instance.
        /// </summary>
        private static object sync = new object();

        /// <summary>
        /// Lazy-loaded detail about the airfield, such as masts, radar sites, airway connectors, etc.
        /// </summary>
        public IList<Entity> MappedEntities
        {
            get
            {
                lock (sync)
                {
                    if (mappedEntities == null)
                    {
                        mappedEntities = new List<Entity> ();
                    }

                    // The loader is cleared only after DelayLoadMappedEntities returns, so a
                    // successful load runs once while an exception leaves the loader in place for
                    // the next access.
                    if (mappedEntityDelayLoader != null)
                    {
                        List<Entity> loadedData = AerodromeLoader.DelayLoadMappedEntities (mappedEntityDelayLoader);
                        mappedEntityDelayLoader = null;
                        // Loaded entities are appended, so anything added to the list before the
                        // load is kept.
                        mappedEntities.AddRange (loadedData);
                    }

                    return mappedEntities;
                }
            }
        }

        public string FriendlyType
        {
            get
            {
                switch (TrafficType)
                {
                    case AirfieldPrimaryTrafficType.Airfield:
                        return "Airfield";

                    case AirfieldPrimaryTrafficType.Heliport:
                        return "Heliport";

                    case AirfieldPrimaryTrafficType.SeaplaneBase:
                        return "Seaplane Base";

                    case AirfieldPrimaryTrafficType.MicrolightSite:
                        return "Microlight Site";

                    case AirfieldPrimaryTrafficType.GlidingSite:
                        return "Gliding Site";

                    case AirfieldPrimaryTrafficType.Disused:
                        return "Disused Airfield";

                    case AirfieldPrimaryTrafficType.BallooningSite:
                        return "Ballooning Site";
                }

                // Any traffic type not listed above throws, with the type and the airfield name in
                // the message.
                throw new NotSupportedException (TrafficType + ", " + Name);
            }
        }

        /// <summary>
        /// Fetches information about this entity (for the interactivity UI).
        /// </summary>
        protected override void GetInformation (List<KeyValuePair<string, string>> information,
                                                object serviceProvider)
        {
            base.GetInformation (information, serviceProvider);

            // Elevation follows the base entries such as Ident, and is left out for disused fields
            // and for an unknown elevation.
            if (TrafficType != AirfieldPrimaryTrafficType.Disused
                && HasElevation)
            {
                information.Add (new KeyValuePair<string, string> ("Elevation",
                                                                   FormattingOptions.Default.FormatVerticalDistance (
                                                                       Elevation)));
            }
        }

        /// <summary>
        /// Tests the area extent rather than the marker point, so once UpdateClippingRegion has
        /// widened it a field partly inside the view counts as inside.
        /// </summary>
        public override bool IsInside (EarthClippingRegion clippingRegion)
        {
            return clippingRegion.IntersectsWith (areaClippingRegion);
        }

        public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile, double scale,
                                         float smallestDetailSize)
        {
            if (base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize))
            {
                return true;
            }

            // Length bands in the units of Runway.Length; fields with an ICAO entity use shorter
            // bands, so they reach a higher class sooner and stay visible at larger scales.
            float mediumLength, longLength, vlongLength;
            if (IcaoEntity != null)
            {
                mediumLength = 500f;
                longLength = 800f;
                vlongLength = 1200f;
            }
            else
            {
                mediumLength = 600f;
                longLength = 1000f;
                vlongLength = 1600f;
            }

            // Disused fields are culled above 500,000 whatever their runways; at or below that
            // they fall through to the runway checks.
            if (TrafficType == AirfieldPrimaryTrafficType.Disused && scale > DISUSEDSCALETHRESHOLD)
            {
                return true;
            }
            else if (LongestRunway == null)
            {
                // No runway has a positive length, so the unknown-runway limit of 750,000 applies.
                return scale > UNKNOWNRUNWAYSCALETHRESHOLD;
            }
            else if (LongestRunway.Length < mediumLength)
            {
                // Example: a runway of length 550 is short without an ICAO entity (under 600,
                // culled above 500,000) but medium with one (from 500 up to 800, culled only above
                // 1,000,000).
                return scale > SHORTRUNWAYSCALETHRESHOLD;
            }
            else if (LongestRunway.Length < longLength)
            {
                return scale > MEDIUMRUNWAYSCALETHRESHOLD;
            }
            else if (LongestRunway.Length < vlongLength)
            {
                return scale > LONGRUNWAYSCALETHRESHOLD;
            }
            else
            {
                return scale > VLONGRUNWAYSCALETHRESHOLD;
            }
        }

        /// <summary>
        /// Clears the cache; the longest runway is found again on the next LongestRunway read.
        /// </summary>
        internal void UpdateRunwayStatistics ()
        {
            // for now, just clear the cached statistics (re-load when next asked for)
            longestRunway = null;
        }

        public Runway LongestRunway
        {
            get
            {
                if (longestRunway == null)
                {
                    // Starting from zero means only a positive length is chosen; if none qualifies
                    // the result stays null and the scan repeats on every read.
                    float longestLength = 0;
                    foreach (Runway runway in Runways)
                    {
                        // Strictly greater, so among equal lengths the first runway in list order
                        // wins.
                        if (runway.Length > longestLength)
                        {
                            longestRunway = runway;
                            longestLength = runway.Length;
                        }
                    }
                }

                return longestRunway;
            }
        }

        public EarthClippingRegion AreaClippingRegion
        {
            get { return areaClippingRegion; }
            internal set { areaClippingRegion = value; }
        }

        public EarthClippingRegion GroundClippingRegion
        {
            // Built fresh on each read, without traffic guidance and noise-sensitive areas; it
            // does not change AreaClippingRegion.
            get { return CreateClippingRegion (false); }
        }

        /// <summary>
        /// Starts from the marker position and widens the region with each runway end and each
        /// mapped entity already loaded; includeArea also admits traffic guidance and
        /// noise-sensitive shapes.
        /// </summary>
        private EarthClippingRegion CreateClippingRegion (bool includeArea)
        {
            EarthClippingRegion region = new EarthClippingRegion (Position);

            foreach (RunwayEnd end in RunwayEnds)
            {
                // strongly prefer the provided position, since better
                if (end.EndPosition != EarthPosition.Unknown)
                {
                    region.AddRangePoint (end.EndPosition);
                    continue;
                }

                // Without a known end position, the end is estimated from the marker position
                // along its true bearing.
                double heading = end.GetTrueBearing ();
                if (double.IsNaN (heading))
                {
                    // An end with no usable bearing adds nothing to the region.
                    continue;
                }

                // Half the runway length, converted from metres to nautical miles by 1852; a
                // runway of length 1000 places each end about 0.27 nm from the marker, on opposite
                // sides when the two bearings are reciprocal.
                region.AddRangePoint (GreatCircle.CalculatePosition (Position, heading, end.Runway.Length / 2d / 1852d));
            }

            // update our clipping region
            if (mappedEntities != null)
            {
                // Uses the field rather than MappedEntities, so entities still waiting on the
                // delay loader are not included.
                foreach (Entity entity in mappedEntities)
                {
                    if (entity.Geometry is TwoDimensionalGeometry)
                    {
                        AirfieldDetail2D mappedEntity = (AirfieldDetail2D) entity;

                        if (includeArea
                            || (mappedEntity.Type != AirfieldDetail2DType.TrafficGuidance
                                && mappedEntity.Type != AirfieldDetail2DType.NoiseSensitiveArea))
                        {
                            // Area shapes add their whole extent, while point entities below
                            // extend the range only by their position.
                            region.Union (((TwoDimensionalGeometry) entity.Geometry).ClippingRegion);
                        }
                    }
                    else if (entity.Geometry is PositionGeometry)
                    {
                        region.AddRangePoint (((PositionGeometry) entity.Geometry).Position);
                    }
                }
            }

            return region;
        }

        public void UpdateClippingRegion ()
        {
            // Includes every mapped shape; call it after runways or mapped entities change,
            // because nothing else refreshes the extent IsInside uses.
            areaClippingRegion = CreateClippingRegion (true);
        }

        /// <summary>
        /// True only when the field has runways, every runway end has a surveyed threshold, and at
        /// least one two-dimensional detail other than traffic guidance is mapped.
        /// </summary>
        public bool HasMappedGroundFeatures ()
        {
            if (Runways.Count == 0)
            {
                return false;
            }

            foreach (RunwayEnd end in RunwayEnds)
            {
                if (end.ThresholdPosition == EarthPosition.Unknown)
                {
                    return false;
                }
            }

            // Reading MappedEntities triggers the delay load, which the cheaper runway checks
            // above can avoid.
            foreach (Entity entity in MappedEntities)
            {
                if (entity is AirfieldDetail2D && !(entity is AirfieldTrafficGuidance))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
