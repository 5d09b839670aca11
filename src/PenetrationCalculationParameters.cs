using System;
using System.Collections.Generic;
using System.Collections;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a list of parameters for penetration calculation.
    /// </summary>
    public class PenetrationCalculationParameters
    {
        /// <summary>
        /// Holds only airspace whose clipping region intersects the route's region. It stays null
        /// when no airspace is passed to the constructor.
        /// </summary>
        public IEnumerable<AirspaceEntity> Airspace;
        /// <summary>
        /// Holds only entities inside the route region inflated by 11. It stays null when no
        /// DataManager is given.
        /// </summary>
        public IEnumerable<Entity> PositionedEntities;
        private CourseBase[] routes;
        public GetAltitudeDelegate GetAltitude;
        private EarthClippingRegion routeClippingRegion;
        private PenetrationCalculationCancellationToken cancellationToken;
        public double TotalDistance;
        /// <summary>
        /// Defaults to true; nothing in this class reads it.
        /// </summary>
        public bool ExpandTerrainElevations = true;

        /// <summary>
        /// Creates an empty PenetrationCalculationParameters.
        /// This is useful for tests.
        /// </summary>
        public PenetrationCalculationParameters()
        {
            // An empty array rather than null, so Routes, GetLegFromDistance and GetPosition can
            // enumerate it without a null check.
            this.routes = new CourseBase[] { };
        }

        /// <summary>
        /// Initializes a new instance of the PenetrationCalculationParameters class.
        /// </summary>
        /// <param name="routes">An array of routes to measure for penetrations. Must not contain empty positions.</param>
        /// <param name="airspace">An enumerable list of airspace entities.  This list is one of the most performance sensitive
        /// (as are all enumerations, because of the need to clone them) so bear in mind that extra properties make a large slowdown.</param>
        /// <param name="dataManager">Source of terrain data. May be null.</param>
        /// <param name="getAltitude">A delegate to query altitude data from. May be null.</param>
        public PenetrationCalculationParameters(
            CourseBase[] routes,
            IEnumerable<AirspaceEntity> airspace,
            DataManager dataManager,
            GetAltitudeDelegate getAltitude
            )
        {
            // Every route is validated before any field is assigned, so an invalid route throws
            // before the object is partly set up.
            if (routes != null)
            {
                for (int i = 0; i < routes.Length; i++)
                {
                    CourseBase route = routes[i];

                    // Only the end points are checked; the message gives the index of the first
                    // bad route.
                    if (!EarthPosition.IsValid(route.Start) || !EarthPosition.IsValid(route.Finish))
                        throw new ArgumentException("route index " + i + " is invalid");
                }
            }
            this.routes = routes;
            GetAltitude = getAltitude;

            // A null routes array still gets a clipping region, built from an unknown position, so
            // the filters below always have a region to test against.
            if (routes != null)
                routeClippingRegion = GetRouteBoundaries(routes);
            else
                routeClippingRegion = new EarthClippingRegion(EarthPosition.Unknown);

            if (dataManager != null)
                PositionedEntities = GetPositionedEntitiesInRange(GetAllPositionedEntities(dataManager), routeClippingRegion);
            if (airspace != null)
                Airspace = GetAirspaceInRange(airspace, routeClippingRegion);

            // With null routes, TotalDistance keeps its default of 0. With routes it is the plain
            // sum of their distances, including any buffer legs a subclass adds.
            if (routes != null)
            {
                TotalDistance = 0;
                foreach (CourseBase route in routes)
                    TotalDistance += route.Distance;
            }
        }

        /// <summary>
        /// Keeps any object whose clipping region intersects the route region. The result is a
        /// list, so the caller's enumerable is walked once here and not again later.
        /// </summary>
        private List<T> GetAirspaceInRange<T>(IEnumerable<T> airspace, EarthClippingRegion routeClippingRegion) where T:GeometryEntity
        {
            List<T> filteredAirspace = new List<T>(100);

            foreach(T airspaceObject in airspace)
            {
                if (airspaceObject.Geometry.ClippingRegion.IntersectsWith(routeClippingRegion))
                    filteredAirspace.Add(airspaceObject);
            }

            return filteredAirspace;
        }

        /// <summary>
        /// Gets only the positioned entities that are in range of the route's clipping region
        /// </summary>
        private List<Entity> GetPositionedEntitiesInRange(IEnumerable<Entity> allPositionedEntities, EarthClippingRegion routeClippingRegion)
        {
            List<Entity> filteredPositionedEntities = new List<Entity>(256);
            // Builds a separate region so that inflating it leaves the shared routeClippingRegion
            // unchanged.
            EarthClippingRegion positionedEntitiesRegion =  new EarthClippingRegion(
                routeClippingRegion.FurthestWest,
                routeClippingRegion.FurthestNorth,
                routeClippingRegion.FurthestEast,
                routeClippingRegion.FurthestSouth);
            // Entities a little outside the route's bounds are still kept, so things passed close
            // beside the track are not lost.
            positionedEntitiesRegion.Inflate(11.0);

            foreach (Entity positionedEntity in allPositionedEntities)
            {
                if (positionedEntitiesRegion.Contains(positionedEntity.Position))
                    filteredPositionedEntities.Add(positionedEntity);
            }

            return filteredPositionedEntities;
        }
        /// <summary>
        /// This is a lazy iterator: the managers are only read when the caller enumerates it.
        /// Results are yielded in a fixed order, obstructions first and radio aids last.
        /// </summary>
        private IEnumerable<Entity> GetAllPositionedEntities(DataManager dataManager)
        {
            foreach (Obstruction obstruction in dataManager.ObstructionManager)
                yield return obstruction;
            foreach (Town town in dataManager.WaypointManager.TownManager.GetTownsForVirtualRadar())
                yield return town;
            foreach (Aerodrome aerodrome in dataManager.WaypointManager.AerodromeManager)
                yield return aerodrome;
            foreach (VisualReportingPoint vrp in dataManager.WaypointManager.VisualReportingPointManager)
                yield return vrp;
            foreach (InstrumentReportingPoint irp in dataManager.WaypointManager.InstrumentReportingPointManager)
                yield return irp;
            foreach (SpotElevation spotElevation in dataManager.SpotElevationManager)
                yield return spotElevation;
            foreach (RadioAid radioAid in dataManager.WaypointManager.RadioAidManager)
                yield return radioAid;
        }

        /// <summary>
        /// Gets or sets a cancellation token that will abort the analysis
        /// when its Cancelled property is set to true.
        /// </summary>
        public PenetrationCalculationCancellationToken CancellationToken
        {
            get { return cancellationToken; }
            set { cancellationToken = value; }
        }

        private EarthClippingRegion GetRouteBoundaries(Garvelix.Mapping.CourseBase[] routeData)
        {
            // An empty array yields a region built from a single fixed position rather than null.
            if (routeData.Length == 0)
                return new EarthClippingRegion(EarthPosition.PelroZo);
            
            EarthClippingRegion bounds = null;
            foreach (CourseBase course in routeData)
            {
                // The first region is cloned so that later unions work on a copy and not on the
                // course's own region object.
                if (bounds == null)
                    bounds = course.ClippingRegion.Clone();
                else
                    bounds = bounds.Union(course.ClippingRegion);
            }
            return bounds;
        }
        
        public EarthClippingRegion RouteClippingRegion { get { return routeClippingRegion; } }

        public CourseBase[] Routes { get { return routes; } }

        /// <summary>
        /// Returns EarthPosition.Unknown when the distance lies beyond the last route.
        /// </summary>
        public EarthPosition GetPosition(double miles)
        {
            double legDistance;
            CourseBase leg = GetLegFromDistance(miles, out legDistance);
            if (leg != null)
                return leg.GetPositionAtFraction(legDistance / leg.Distance);
            else
                return EarthPosition.Unknown;
        }

        /// <summary>
        /// Walks the routes in order, adding up distances. A distance that falls exactly on a
        /// boundary belongs to the earlier leg. Example: with legs of 10 and 20, a distance of 10
        /// gives leg 0 at 10, and 25 gives leg 1 at 15.
        /// </summary>
        public CourseBase GetLegFromDistance(double miles, out double distanceAlongLeg)
        {
            double currentDistance = 0;
            // A null routes array, which the four-argument constructor allows, has no legs.
            foreach (CourseBase course in Routes ?? new CourseBase[] { })
            {
                if (miles <= currentDistance + course.Distance)
                {
                    distanceAlongLeg = miles - currentDistance;
                    return course;
                }
                currentDistance += course.Distance;
            }
            // A distance past the end of the routes gives null, with NaN as the distance along the
            // leg.
            distanceAlongLeg = double.NaN;
            return null;
        }
    }
}
