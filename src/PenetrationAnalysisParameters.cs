using System;
using System.Collections.Generic;
using System.Collections;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a list of parameters for penetration calculation when using a planned route.
    /// </summary>
    public class PlannedRouteParameters : PenetrationCalculationParameters
    {
        /// <summary>
        /// Has one level per journey leg plus one for the alternate. Entry i belongs to Routes[i +
        /// 1], because Routes[0] is the start buffer.
        /// </summary>
        private VerticalPosition[] plannedVerticalPositions;
        private bool hasAlternate;
        private FlightModel verticalNavigation;

        //data about the journey being represented
        double startBufferDistance;
        double finishBufferDistance;

        /// <summary>
        /// Creates an empty PlannedRouteParameters.
        /// This is useful for tests.
        /// </summary>
        public PlannedRouteParameters()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PlannedRouteParameters class.
        /// </summary>
        /// <param name="journey">The journey object to calculate penetration data for.</param>
        /// <param name="airspace">An enumerable list of airspace entities.  This list is one of the most performance sensitive
        /// (as are all enumerations, because of the need to clone them) so bear in mind that extra properties make a large slowdown.</param>
        /// <param name="dataManager">Source of terrain data. May be null.</param>
        public PlannedRouteParameters(
            Journey journey,
            IEnumerable<AirspaceEntity> airspace,
            DataManager dataManager
        )
            : base(GetRhumbLineRoutes(journey), airspace, dataManager, null)
        {
            // The array is sized from Legs plus the alternate. AllLegs is expected to yield
            // exactly that many legs, or the index would run past the end.
            plannedVerticalPositions = new VerticalPosition[journey.Legs.Count + (journey.HasAlternate ? 1 : 0)];
            int i = 0;
            foreach (RhumbLineLeg leg in journey.AllLegs)
            {
                plannedVerticalPositions[i++] = leg.EffectiveLevel;
            }
            hasAlternate = journey.HasAlternate;
            verticalNavigation = journey.Model;


            // An empty or zero-length journey gives no routes, so both buffers stay at 0.
            if (Routes.Length != 0)
            {
                startBufferDistance = Routes[0].Distance;
                finishBufferDistance = Routes[Routes.Length - 1].Distance;
            }
            // Set after the base constructor has passed null, so altitude lookups go through the
            // planned profile held by this instance.
            GetAltitude = new GetAltitudeDelegate(GetAltitudeBasedOnPlannedRoute);
        }

        /// <summary>
        /// The buffer is 2% of the total distance, clamped to between 1 and 5. Examples: 100 gives
        /// 2, 400 gives 5 (clamped from 8), and 20 gives 1 (clamped from 0.4).
        /// </summary>
        public static double GetBufferDistance(double totalDistance)
        {
            double buffer = totalDistance * 0.02;
            buffer = Math.Min(buffer, 5);
            buffer = Math.Max(buffer, 1.0);
            return buffer;
        }

        private static CourseBase[] GetRhumbLineRoutes(Journey journey)
        {
            // No legs, or no distance, gives an empty array. That leaves the base class with an
            // empty route set and a region built from the fixed position.
            if (journey.Legs.Count == 0 || journey.TotalDistance == 0)
                return new RhumbLine[0];

            double bufferDistance = GetBufferDistance(journey.TotalDistance);

            // The capacity covers the legs plus the start buffer, the alternate and the finish
            // buffer.
            List<CourseBase> lines = new List<CourseBase>(journey.Legs.Count + 3);

            // The start buffer runs backwards along the first leg's reciprocal track, ending at
            // the journey start. It uses the same course type as that leg, so there is no kink at
            // the join.
            if (journey.Legs[0].CourseType == CourseType.RhumbLine)
                lines.Add(new RhumbLine(
                    RhumbLine.CalculatePosition(journey.Start.Position, journey.Legs[0].Track - 180, bufferDistance),
                    journey.Start.Position));
            else
                lines.Add(new GreatCircle(
                    GreatCircle.CalculatePosition(journey.Start.Position, journey.Legs[0].Track - 180, bufferDistance),
                    journey.Start.Position));
            foreach (RhumbLineLeg leg in journey.Legs)
                lines.Add(leg.CreateCourse());
            // The alternate comes after the main legs, so the finish buffer extends from the
            // alternate's end when there is one.
            if (journey.HasAlternate)
                lines.Add(journey.Alternate.CreateCourse());
            
            RhumbLineLeg lastLeg = journey.HasAlternate ? journey.Alternate : journey.Legs[journey.Legs.Count - 1];
            // The finish buffer continues along the last leg's track for bufferDistance beyond its
            // finish.
            if (lastLeg.CourseType == CourseType.RhumbLine)
                lines.Add(new RhumbLine(lastLeg.Finish.Position,
                    RhumbLine.CalculatePosition(lastLeg.Finish.Position, lastLeg.Track, bufferDistance)));
            else
                lines.Add(new GreatCircle(lastLeg.Finish.Position,
                    GreatCircle.CalculatePosition(lastLeg.Finish.Position, lastLeg.Track, bufferDistance)));
            return lines.ToArray();
        }

        /// <summary>
        /// Distances are measured from the start of the padded route. Example: with a buffer of 2,
        /// a distance of 1 returns 0, and a distance of 12 is looked up at 10 in the flight model.
        /// </summary>
        public float GetAltitudeBasedOnPlannedRoute(PenetrationCalculationParameters parameters, EarthPosition position, double distance)
        {
            if (distance < StartBufferDistance)
                return 0;
            distance -= StartBufferDistance;
            // The flight model covers the distance it knows. Beyond that, the planned level of the
            // leg at that point is used.
            if (verticalNavigation != null && distance <= verticalNavigation.TotalDistance)
                return (float)verticalNavigation.GetAltitudeFromDistance(distance);

            double legDistance;
            // The buffer is added back because GetLegFromDistance works on padded Routes
            // distances.
            CourseBase leg = GetLegFromDistance(distance + StartBufferDistance, out legDistance);
            if (leg == null)
                return 0;
            int index = Array.IndexOf(Routes, leg);
            // Index 0 (the start buffer) and the finish buffer fall outside this range and return
            // 0.
            if (index >= 1 && index < plannedVerticalPositions.Length + 1)
                return plannedVerticalPositions[index - 1].GetAltitude(0);
            else
                return 0;
        }

        /// <summary>
        /// Uses the same index mapping as the altitude lookup. Buffer legs, and courses not found
        /// in Routes, give VerticalPosition.Invalid.
        /// </summary>
        public VerticalPosition GetVerticalPosition(CourseBase leg)
        {
            int index = Array.IndexOf(Routes, leg);
            if (index >= 1 && index < plannedVerticalPositions.Length + 1)
                return plannedVerticalPositions[index - 1];
            else
                return VerticalPosition.Invalid;
        }


        public double StartBufferDistance { get { return startBufferDistance; } }
        public double FinishBufferDistance { get { return finishBufferDistance; } }
        public bool HasAlternate { get { return hasAlternate; } }
        public VerticalPosition[] Levels { get { return plannedVerticalPositions; } }
        public FlightModel VerticalNavigation { get { return verticalNavigation; } }
    }

    /// <summary>
    /// A threadsafe class that can be used to abort a penetration analysis.
    /// </summary>
    public class PenetrationCalculationCancellationToken
    {
        volatile bool cancelled = false;
        /// <summary>
        /// Gets or sets a value that indicates whether the calculation is to be stopped.
        /// </summary>
        public bool Cancelled
        {
            get { return cancelled; }
            set { cancelled = value; }
        }
    }
    
    /// <summary>
    /// Represents a single depth of penetration.
    /// </summary>
    /// <remarks>
    /// Note that most penetrations will have a lower and upper altitude equal to the airspace's base and top altitudes.
    /// If you were to fly 2,200' MSL into restricted airspace with a base altitude of 2,000' MSL, the lower altitude
    /// will still be 2,000' MSL.
    /// However, if you were to fly into a hole in the restricted area, between 2,000' and
    /// 4,500' MSL, then two penetration points would be generated: one for each segment (eg 2,000-3,000 MSL and 3,500-4,500 MSL)
    /// </remarks>
    /// <seealso cref="PassedGeometryEntity"/>
    public class PassedEntityPenetration
    {
        double enteredDistance;
        double exitedDistance;

        double penetrationPointLowerAltitude;
        double penetrationPointUpperAltitude;


        /// <summary>
        /// ExitedDistance stays 0 until Finish is called.
        /// </summary>
        public PassedEntityPenetration(double enteredDistance, double penetrationPointLowerAltitude, double penetrationPointUpperAltitude)
        {
            this.enteredDistance = enteredDistance;
            this.penetrationPointLowerAltitude = penetrationPointLowerAltitude;
            this.penetrationPointUpperAltitude = penetrationPointUpperAltitude;
        }
        internal void Finish(double exitedDistance)
        {
            this.exitedDistance = exitedDistance;
        }

        /// <summary>
        /// Gets the distance along the route where the aircraft first entered this airspace.
        /// </summary>
        public double EnteredDistance { get {return enteredDistance; } }

        /// <summary>
        /// Gets the distance along the route where the aircraft exited this airspace.
        /// </summary>
        public double ExitedDistance { get { return exitedDistance; } }

        /// <summary>
        /// Gets the lowest altitude of the nontransparent airspace defining this penetration.
        /// </summary>
        public double PenetrationPointLowerAltitude{get{return penetrationPointLowerAltitude; }}
        
        /// <summary>
        /// Gets the highest altitude of the nontransparent airspace defining this penetration.
        /// </summary>
        public double PenetrationPointUpperAltitude{get{return penetrationPointUpperAltitude; }}
    }

    public class PassedGeometryEntity<T>
        where T : GeometryEntity
    {
        T airspace;

        double beginsDistance;
        double endsDistance;
        bool endsAfterRouteFinishes;

        /// <summary>
        /// Gets the entities involved in the penetration.
        /// May be null, but is only valid if Penetrated is true.
        /// </summary>
        public PassedEntityPenetration[] Penetrations;
        
        /// <summary>
        /// A NaN start distance is rejected because it could never be compared with route
        /// distances.
        /// </summary>
        public PassedGeometryEntity(T airspace, double beginsDistance)
        {
            if (airspace == null)
                throw new ArgumentNullException("airspace");
            if (double.IsNaN(beginsDistance))
                throw new ArgumentException("beginsDistance");
            this.airspace = airspace;
            this.beginsDistance = beginsDistance;
        }
        public override string ToString()
        {
            return this.airspace.ToString();
        }

        /// <summary>
        /// Gets a value indicating whether the aircraft entered this airspace.
        /// </summary>
        public bool Penetrated
        {
            // A null array and an empty array both count as not penetrated.
            get { return Penetrations != null && Penetrations.Length != 0; }
        }
        /// <summary>
        /// Gets the airspace entity.
        /// </summary>
        public T Airspace
        {
            get { return this.airspace; }
        }

        /// <summary>
        /// Gets the flight distance (in NM) at which the airspace begins.
        /// </summary>
        public double BeginsDistance
        {
            get { return beginsDistance; }
        }

        /// <summary>
        /// Gets or sets the flight distance (in NM) at which the calculation stopped
        /// for measuring whether this airspace was penetrated.
        /// </summary>
        public double EndsDistance
        {
            get { return endsDistance; }
            set { this.endsDistance = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="EndsDistance"/> parameter is less than the end of the route.
        /// </summary>
        public bool EndsAfterRouteFinishes
        {
            get { return endsAfterRouteFinishes; }
            set { this.endsAfterRouteFinishes = value; }
        }
    }
    
    /// <summary>
    /// An entity along a planned route, where the distance along the track and track side have been calculated.
    /// </summary>
    public class PassedPositionedEntity
    {
        Entity entity;
        double distanceAlongRoute;
        double distanceFromTrack;
        PassingSide passingSide;
        bool danger;
        EarthPosition passingPoint;
        /// <summary>
        /// Constructs a PassedPositionedEntity object.
        /// </summary>
        /// <param name="entity">The entity that is at the distance and track side.</param>
        /// <param name="distanceAlongRoute">The distance along the route, in miles.</param>
        /// <param name="distanceFromTrack">The distance from the edge of the distanceAlongTrack circle, in miles.</param>
        /// <param name="passingSide">The side of the track that that intersects at the closest point to the entity.</param>
        /// <param name="passingPoint">The point on the route that is closest to the entity.</param>
        public PassedPositionedEntity(Entity entity, double distanceAlongRoute, double distanceFromTrack, PassingSide passingSide, EarthPosition passingPoint, bool danger)
        {
            this.entity = entity;
            this.distanceAlongRoute = distanceAlongRoute;
            this.distanceFromTrack = distanceFromTrack;
            this.passingSide = passingSide;
            this.passingPoint = passingPoint;
            this.danger = danger;
        }
        
        /// <summary>
        /// Gets the point on the route where the track passes closest to the entity.
        /// </summary>
        public EarthPosition PassingPoint{get{return passingPoint; }}
        
        /// <summary>
        /// Gets a value indicating whether the entity is a danger (eg wind turbines).
        /// </summary>
        public bool Danger{get{return danger; }}

        /// <summary>
        /// Gets a value indicating the side of the track that the entity appears on.
        /// </summary>
        public PassingSide PassingSide { get { return passingSide; } }
        
        /// <summary>
        /// Gets the actual entity.
        /// </summary>
        public Entity Entity { get { return this.entity; } }

        /// <summary>
        /// Gets the distance from the track, in miles.
        /// </summary>
        /// <remarks>Use this to find entities that are within a certain distance
        /// of the track (or course line).</remarks>
        public double DistanceFromTrack { get { return this.distanceFromTrack; } }
        
        /// <summary>
        /// Gets the distance along the route where this entity would appear.
        /// </summary>
        public double DistanceAlongRoute{get { return distanceAlongRoute; }}
    }

    /// <summary>
    /// Base class for any aircraft performance data.
    /// </summary>
    public abstract class FlightPerformanceProfile
    {
        private string text;
        private Aircraft aircraft;
        /// <summary>
        /// Only notifies when the profile is attached to an aircraft. A detached profile changes
        /// silently.
        /// </summary>
        protected void NotifyPropertyChanged()
        {
            if (Aircraft != null)
                Aircraft.NotifySubPropertyChanged();
        }
        protected FlightPerformanceProfile(string text)
        {
            this.text = text;
        }
        public Aircraft Aircraft
        {
            get { return aircraft; }
            internal set { aircraft = value; }
        }
        public string Text
        {
            get { return this.text; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // Notifies only on a real change. The same pattern is used by every setter below.
                if (value != this.text)
                {
                    this.text = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public override string ToString()
        {
            return Text + " " + Type;
        }
        public abstract FlightPerformanceProfileType Type { get; }

        public abstract double GetIndicatedAirspeed(double altitude);

        public abstract double GetTrueAirspeed(double altitude);

    }

    public class FlightPerformanceDescentProfile : FlightPerformanceProfile
    {
        double indicatedAirspeed;

        /// <summary>
        /// Descent fuel burn in GALLONS PER HOUR
        /// </summary>
        double fuelBurn;
        double fpm;

        public FlightPerformanceDescentProfile(string text, double indicatedAirspeed, double fuelBurn, double fpm)
            : base(text)
        {
            // The descent rate must be negative, meaning descending. The fuel burn and airspeed
            // must be positive.
            if (fpm >= 0)
                throw new ArgumentException("fpm");
            if (fuelBurn <= 0)
                throw new ArgumentException("fuelBurn");
            if (indicatedAirspeed <= 0)
                throw new ArgumentException("indicatedAirspeed");
            this.indicatedAirspeed = indicatedAirspeed;
            this.fuelBurn = fuelBurn;
            this.fpm = fpm;
        }
        public override FlightPerformanceProfileType Type
        {
            get { return FlightPerformanceProfileType.Descent; }
        }
        public double IndicatedAirspeed
        {
            get { return indicatedAirspeed; }
            set
            {
                // Minimum 10kts
                value = Math.Max(value, 10);
                if (value != indicatedAirspeed)
                {
                    indicatedAirspeed = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public override double GetIndicatedAirspeed(double altitude)
        {
            return IndicatedAirspeed;
        }
        public double FuelBurn
        {
            get { return fuelBurn; }
            set
            {
                // The setter clamps negative values to 0, although the constructor requires a
                // value above 0.
                value = Math.Max(value, 0);
                if (value != fuelBurn)
                {
                    fuelBurn = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public double Fpm
        {
            get { return fpm; }
            set
            {
                // The setter forces at least 100 fpm of descent. Example: -50 becomes -100.
                value = Math.Min(value, -100);
                if (value != fpm)
                {
                    fpm = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public override double GetTrueAirspeed(double altitude)
        {
            return Altimetry.CalibratedAirspeedToTrueAirspeed(IndicatedAirspeed, altitude);
        }
        public double GetDescentFpm(double altitude)
        {
            return Fpm;
        }

        public double GetDescentFuel(double altitude)
        {
            return FuelBurn;
        }
    }

    public class FlightPerformanceCruiseProfile : FlightPerformanceProfile
    {
        double airspeed;
        AirspeedType airspeedType;
        double fuelBurn;


        /// <param name="airspeedType">Specifies whether the airspeed is indicated or true.</param>
        /// <param name="fuelBurn">Gallons per hour</param>
        public FlightPerformanceCruiseProfile(string text, double airspeed, AirspeedType airspeedType, double fuelBurn)
            : base(text)
        {
            // The constructor clamps the airspeed to between 10 and 1000. The setter below allows
            // up to 2000.
            airspeed = Math.Max(airspeed, 10);
            airspeed = Math.Min(airspeed, 1000);


            this.airspeed = airspeed;

            this.airspeedType = airspeedType;
            this.fuelBurn = fuelBurn;
        }
        public override FlightPerformanceProfileType Type
        {
            get { return FlightPerformanceProfileType.Cruise; }
        }

        public AirspeedType AirspeedType
        {
            get { return this.airspeedType; }
            set
            {
                if (value != airspeedType)
                {
                    airspeedType = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double Airspeed
        {
            get { return this.airspeed; }
            set
            {
                value = Math.Max(value, 10);
                value = Math.Min(value, 2000);

                if (value != airspeed)
                {
                    airspeed = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the cruise fuel burn in gallons per hour.
        /// </summary>
        public double FuelBurn
        {
            get { return fuelBurn; }
            set
            {
                value = Math.Max(value, 0);
                if (value != fuelBurn)
                {
                    fuelBurn = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public override double GetIndicatedAirspeed(double altitude)
        {
            // Converts only when the stored type differs from the one requested. At the requested
            // type the value is returned as stored.
            if (AirspeedType == AirspeedType.Indicated)
                return Airspeed;
            return Altimetry.TrueAirspeedToCalibratedAirspeed(Airspeed, altitude);
        }
        public override double GetTrueAirspeed(double altitude)
        {
            if (AirspeedType == AirspeedType.True)
                return Airspeed;
            return Altimetry.CalibratedAirspeedToTrueAirspeed(Airspeed, altitude);
        }
        public double GetCruiseFuel(double altitude)
        {
            return FuelBurn;
        }
        public string FriendlyAirspeedType
        {
            // Any type other than Indicated is shown as "TAS".
            get { return AirspeedType == AirspeedType.Indicated ? "IAS" : "TAS"; }
        }
        public override string ToString()
        {
            return Text + ", " + FormattingOptions.Default.FormatSpeed(Airspeed) + " " + FriendlyAirspeedType;
        }
    }

    public class FlightPerformanceClimbProfile : FlightPerformanceProfile
    {
        double indicatedAirspeed;

        /// <summary>
        /// Approximate climb rate in feet per minute at sea level.
        /// </summary>
        double fpmSeaLevel;

        /// <summary>
        /// Approximate climb rate in feet per minute at service ceiling
        /// </summary>
        double fpmServiceCeiling;

        /// <summary>
        /// Approximate climb fuel burn in gallons per hour at sea level.
        /// </summary>
        double fuelBurnSeaLevel;

        /// <summary>
        /// Approximate climb fuel burn in gallons per hour at service ceiling
        /// </summary>
        double fuelBurnServiceCeiling;



        public FlightPerformanceClimbProfile(string text, double indicatedAirspeed, double fpmSeaLevel, double fpmServiceCeiling, double fuelBurnSeaLevel, double fuelBurnServiceCeiling)
            : base(text)
        {
            // All five values must be positive at construction. The setters below clamp to
            // minimums of their own.
            if (indicatedAirspeed <= 0)
                throw new ArgumentException("indicatedAirspeed");
            if (fpmSeaLevel <= 0)
                throw new ArgumentException("fpmSeaLevel");
            if (fpmServiceCeiling <= 0)
                throw new ArgumentException("fpmServiceCeiling");
            if (fuelBurnSeaLevel <= 0)
                throw new ArgumentException("fuelBurnSeaLevel");
            if (fuelBurnServiceCeiling <= 0)
                throw new ArgumentException("fuelBurnServiceCeiling");

            this.indicatedAirspeed = indicatedAirspeed;
            this.fpmSeaLevel = fpmSeaLevel;
            this.fpmServiceCeiling = fpmServiceCeiling;
            this.fuelBurnSeaLevel = fuelBurnSeaLevel;
            this.fuelBurnServiceCeiling = fuelBurnServiceCeiling;
        }
        public override FlightPerformanceProfileType Type
        {
            get { return FlightPerformanceProfileType.Climb; }
        }
        public double IndicatedAirspeed
        {
            get { return indicatedAirspeed; }
            set
            {
                // Minimum 10kts
                value = Math.Max(value, 10);
                if (value != indicatedAirspeed)
                {
                    indicatedAirspeed = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public override double GetIndicatedAirspeed(double altitude)
        {
            return IndicatedAirspeed;
        }
        public double FpmSeaLevel
        {
            get { return fpmSeaLevel; }
            set
            {
                // The setter's minimum is 100 fpm at sea level but only 10 fpm at the service
                // ceiling.
                value = Math.Max(value, 100);
                if (value != fpmSeaLevel)
                {
                    this.fpmSeaLevel = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public double FpmServiceCeiling
        {
            get { return fpmServiceCeiling; }
            set
            {
                value = Math.Max(value, 10);
                if (value != fpmServiceCeiling)
                {
                    this.fpmServiceCeiling = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double FuelBurnSeaLevel
        {
            get { return fuelBurnSeaLevel; }
            set
            {
                value = Math.Max(value, 0);
                if (value != fuelBurnSeaLevel)
                {
                    this.fuelBurnSeaLevel = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public double FuelBurnServiceCeiling
        {
            get { return fuelBurnServiceCeiling; }
            set
            {
                value = Math.Max(value, 0);
                if (value != fuelBurnServiceCeiling)
                {
                    this.fuelBurnServiceCeiling = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public override double GetTrueAirspeed(double altitude)
        {
            return Altimetry.CalibratedAirspeedToTrueAirspeed(IndicatedAirspeed, altitude);
        }
        /// <summary>
        /// Interpolates linearly from sea level to the service ceiling, holding the ceiling value
        /// above it. Without an aircraft, the sea-level value is used.
        /// </summary>
        public double GetClimbFuel(double altitude)
        {
            if (Aircraft == null)
                return FuelBurnSeaLevel;

            double ceiling = Aircraft.ServiceCeiling;
            if (altitude > ceiling) altitude = ceiling;
            return FuelBurnSeaLevel + (FuelBurnServiceCeiling - FuelBurnSeaLevel) * (altitude / ceiling);
        }
        /// <summary>
        /// Interpolates linearly and holds the ceiling value above the ceiling. Example: sea level
        /// 700, ceiling rate 100, ceiling 10000 and altitude 5000 give 700 + (100 - 700) × 0.5 =
        /// 400 fpm.
        /// </summary>
        public double GetClimbFpm(double altitude)
        {
            if (Aircraft == null)
                return FpmSeaLevel;

            double ceiling = Aircraft.ServiceCeiling;
            if (altitude > ceiling) altitude = ceiling;
            return FpmSeaLevel + (FpmServiceCeiling - FpmSeaLevel) * (altitude / ceiling);
        }
    }
}
