/*
 * Models one leg of a planned route between a start and a finish turningpoint. It computes track,
 * distance and intermediate positions as a rhumb line or as a great circle, depending on the
 * owning journey's course type. The leg keeps a cached distance, which is recomputed when either
 * endpoint is replaced or moves. It links itself both ways with its turningpoints by setting their
 * route back-references and subscribing to their PositionChanged events. Setting a property that
 * affects the route passes either a geography or a conditions notification to the owning journey,
 * if there is one. A level equal to sea level acts as 'auto' and defers to the journey's level.
 */
using System;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    public class RhumbLineLeg
    {
        private Journey journey;
        private Turningpoint start;
        private Turningpoint finish;

        /// <summary>
        /// A value of zero means 'auto': EffectiveLevel then uses the journey's level, and
        /// SetNewLevel stores VerticalPosition.SeaLevel here for that purpose.
        /// </summary>
        private VerticalPosition level;
        /// <summary>
        /// Cached result of CalculateDistance; it stays zero until both endpoints are set, because
        /// the constructors set only the finish.
        /// </summary>
        private double distance;

        private FlightPerformanceCruiseProfile cruiseProfile;
        private Velocity overrideWind = Velocity.Invalid;
        /// <summary>
        /// NaN means no value is held; EndPointsChanged resets it to NaN whenever an endpoint
        /// changes.
        /// </summary>
        private double msa = Double.NaN;
        private TimeSpan extraTimeAtStart = TimeSpan.Zero;
        private AltitudeChangeDirection altitudeChangeDirection = AltitudeChangeDirection.Backward;

        /// <summary>
        /// The leg starts detached with only its finish set; the start is attached later through
        /// SetStart. Setting the finish throws InvalidOperationException if that turningpoint
        /// already ends another leg, and an Unspecified level throws ArgumentException.
        /// </summary>
        public RhumbLineLeg(Turningpoint finish, VerticalPosition level)
        {
            this.Finish = finish;
            this.Level = level;
        }

        /// <summary>
        /// Copies level, cruise profile and override wind from existingLeg, but not its start, Msa,
        /// ExtraTimeAtStart or AltitudeChangeDirection.
        /// </summary>
        public RhumbLineLeg(Turningpoint finish, RhumbLineLeg existingLeg)
        {
            this.Finish = finish;
            this.Level = existingLeg.Level;
            this.CruiseProfile = existingLeg.CruiseProfile;
            this.OverrideWind = existingLeg.OverrideWind;
        }

        public RhumbLineLeg(Turningpoint finish)
            : this(finish, VerticalPosition.SeaLevel)
        { }

        /// <summary>
        /// A detached leg reports RhumbLine; otherwise the journey's course type decides every
        /// geometric calculation in this class.
        /// </summary>
        public CourseType CourseType
        {
            get
            {
                if (Journey == null)
                {
                    return CourseType.RhumbLine;
                }
                return Journey.CourseType;
            }
        }

        public bool IsAlternate
        {
            // True only when this exact leg object is the journey's Alternate.
            get { return Journey != null && Journey.Alternate == this; }
        }

        public AltitudeChangeDirection AltitudeChangeDirection
        {
            get { return altitudeChangeDirection; }
            set
            {
                // The enum value zero is rejected, and a geography change is raised only when the
                // value actually differs.
                if (value == 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                if (value != altitudeChangeDirection)
                {
                    altitudeChangeDirection = value;
                    this.GeographyChanged();
                }
            }
        }

        public Double Track
        {
            get
            {
                if (this.CourseType == CourseType.RhumbLine)
                {
                    return RhumbLine.CalculateHeading(this.Start.Position, this.Finish.Position);
                }
                else
                {
                    return GreatCircle.CalculateHeading(this.Start.Position, this.Finish.Position);
                }
            }
        }

        /// <summary>
        /// Samples the leg evenly from start to finish, including both ends. The count is Distance
        /// × pointsPerMile truncated, but never below two. For example, a 10.4-unit leg at 0.5
        /// points per unit gives (int)5.2 = 5 positions, at fractions 0, 0.25, 0.5, 0.75 and 1; a
        /// zero-length leg gives just the two endpoints.
        /// </summary>
        public EarthPosition[] GetPositions(double pointsPerMile)
        {
            int count = Math.Max((int)(this.Distance * pointsPerMile), 2);
            EarthPosition[] result = new EarthPosition[count];
            for (int i = 0; i < count; i++)
            {
                // count is at least two, so count - 1 is never zero and the last fraction is
                // exactly 1.
                double fraction = (double)i / (count - 1);
                result[i] = this.GetPositionAtFraction(fraction);
            }
            return result;
        }

        /// <summary>
        /// Fraction 0 gives the start and 1 the finish; both Start and Finish must be set.
        /// </summary>
        public EarthPosition GetPositionAtFraction(double fraction)
        {
            if (this.CourseType == CourseType.RhumbLine)
            {
                return RhumbLine.InterpolateCourse(Start.Position, Finish.Position, fraction);
            }
            else
            {
                return GreatCircle.InterpolateCourse(Start.Position, Finish.Position, fraction);
            }
        }

        /// <summary>
        /// A profile set on the leg wins. Only when none is set and the leg belongs to a journey
        /// does the journey's profile apply, so a detached leg with no profile returns null.
        /// </summary>
        public FlightPerformanceCruiseProfile EffectiveCruiseProfile
        {
            get
            {
                if (this.Journey != null && this.cruiseProfile == null)
                {
                    return this.Journey.CruiseProfile;
                }
                return cruiseProfile;
            }
        }

        /// <summary>
        /// Example: a leg whose Level has value 0, in a journey planned at 5000, returns the
        /// journey's level; the same leg when detached returns sea level.
        /// </summary>
        public VerticalPosition EffectiveLevel
        {
            get
            {
                if (Level.Value == 0)
                {
                    return Journey != null ? Journey.Level : VerticalPosition.SeaLevel;
                }
                return Level;
            }
        }

        public Velocity OverrideWind
        {
            get { return overrideWind; }
            set
            {
                if (value != overrideWind)
                {
                    overrideWind = value;
                    this.ConditionsChanged();
                }
            }
        }

        public TimeSpan ExtraTimeAtStart
        {
            get { return extraTimeAtStart; }
            set
            {
                if (value != extraTimeAtStart)
                {
                    extraTimeAtStart = value;
                    this.ConditionsChanged();
                }
            }
        }

        /// <summary>
        /// Refreshes the cached distance; Start and Finish must both be set here, because unlike
        /// EndPointsChanged this path does not check them.
        /// </summary>
        internal void NotifyDataSupplyChanged()
        {
            this.CalculateDistance();
        }

        private void CalculateDistance()
        {
            if (this.CourseType == CourseType.RhumbLine)
            {
                distance = RhumbLine.CalculateDistance(this.Start.Position, this.Finish.Position);
            }
            else
            {
                distance = GreatCircle.CalculateDistance(this.Start.Position, this.Finish.Position);
            }
        }

        /// <summary>
        /// Only stores the back-reference; it neither recomputes the distance nor raises any
        /// journey notification.
        /// </summary>
        internal void SetJourney(Journey journey)
        {
            this.journey = journey;
        }

        #region Routing
        /// <summary>
        /// Distance is recomputed only when both ends exist, while Msa is always cleared because it
        /// depends on the endpoints. SetStart passes false, so attaching a start raises no
        /// geography change; finish changes and position moves pass true.
        /// </summary>
        private void EndPointsChanged(Boolean raiseGeographyChanged)
        {
            if (this.Start != null && this.Finish != null)
            {
                this.CalculateDistance();
            }
            this.Msa = Double.NaN;
            if (raiseGeographyChanged)
            {
                this.GeographyChanged();
            }
        }

        /// <summary>
        /// Geography changes (endpoints, level, altitude direction) and conditions changes (wind,
        /// profile, extra time) go to separate journey notifications; both do nothing for a
        /// detached leg.
        /// </summary>
        private void GeographyChanged()
        {
            if (this.Journey != null)
            {
                Journey.OnGeographyChanged();
            }
        }

        private void ConditionsChanged()
        {
            if (this.Journey != null)
            {
                Journey.OnConditionsChanged();
            }
        }
        #endregion Routing

        /// <summary>
        /// Not recomputed on read, so it reflects the endpoints as of the last CalculateDistance
        /// call.
        /// </summary>
        public Double Distance
        {
            get { return distance; }
        }

        private void OnFinishPositionChanged(object sender, EventArgs e)
        {
            this.EndPointsChanged(true);
        }

        private void OnStartPositionChanged(object sender, EventArgs e)
        {
            this.EndPointsChanged(true);
        }

        public Journey Journey
        {
            get { return journey; }
        }

        public Turningpoint Start
        {
            get { return start; }
        }

        /// <summary>
        /// Unhooks the old start, clearing its back-reference only if it still points at this leg,
        /// so a reference already handed to another leg is left alone. The new start is then
        /// claimed unconditionally and its moves are tracked. Passing null detaches the start and
        /// keeps the previous distance.
        /// </summary>
        internal void SetStart(Turningpoint value)
        {
            if (value != start)
            {
                if (start != null)
                {
                    if (start.RouteStartingFrom == this)
                    {
                        start.SetRouteStartingFrom(null);
                    }
                    start.PositionChanged -= OnStartPositionChanged;
                }

                start = value;

                if (start != null)
                {
                    start.SetRouteStartingFrom(this);
                    start.PositionChanged += OnStartPositionChanged;
                }

                EndPointsChanged(false);
            }
        }
        public Turningpoint Finish
        {
            get
            {
                return finish;
            }
            // The check runs before anything changes, so a turningpoint already ending another leg
            // throws and leaves this leg untouched. The old finish's back-reference is cleared
            // unconditionally, and its handler is removed before the new finish is hooked.
            set
            {
                if (value != finish)
                {
                    if (value != null && value.RouteFinishingAt != null)
                    {
                        throw new InvalidOperationException();
                    }

                    if (finish != null)
                    {
                        finish.SetRouteFinishingAt(null);
                        finish.PositionChanged -= OnFinishPositionChanged;
                    }

                    finish = value;

                    if (finish != null)
                    {
                        finish.SetRouteFinishingAt(this);
                        finish.PositionChanged += OnFinishPositionChanged;
                    }

                    this.EndPointsChanged(true);
                }
            }
        }

        public FlightPerformanceCruiseProfile CruiseProfile
        {
            get
            {
                return cruiseProfile;
            }
            set
            {
                if (value != cruiseProfile)
                {
                    cruiseProfile = value;
                    this.ConditionsChanged();
                }
            }
        }

        public VerticalPosition Level
        {
            get { return level; }
            // Unspecified vertical positions are rejected; unlike the other setters, assigning an
            // equal level still raises a geography change.
            set
            {
                if (value.Type == VerticalPositionType.Unspecified)
                {
                    throw new ArgumentException("value");
                }
                else
                {
                    level = value;
                    this.GeographyChanged();
                }
            }
        }

        /// <summary>
        /// Plain storage with no notification.
        /// </summary>
        public Double Msa
        {
            get { return msa; }
            set { msa = value; }
        }

        public override string ToString()
        {
            return "Rhumb Line, Distance: " + FormattingOptions.Default.FormatDistance(this.Distance) + ", True Track: " + FormattingOptions.Default.FormatAngle(this.Track);
        }

        /// <summary>
        /// When serviceProvider is a DataManager, builds a titled list of planned level, distance
        /// and track; otherwise it falls back to the plain ToString. Both Start and Finish must be
        /// set.
        /// </summary>
        public string ToString(EntityInformationFormattingType formatting, object serviceProvider)
        {
            DataManager dataManager = serviceProvider as DataManager;

            if (dataManager != null)
            {
                string startName = dataManager.WaypointManager.GetPositionName(this.Start.Position);
                string finishName = dataManager.WaypointManager.GetPositionName(this.Finish.Position);

                string description = "Route Leg from " + startName + " to " + finishName;

                List<KeyValuePair<string, string>> lines = new List<KeyValuePair<string, string>>();
                lines.Add(new KeyValuePair<string, string>("Planned Level", this.EffectiveLevel.ToString()));
                lines.Add(new KeyValuePair<string, string>("Distance", FormattingOptions.Default.FormatDistance(Distance)));

                String trackText = FormattingOptions.Default.FormatAngle(Track) + "T";
                // The magnetic track is the true track minus the declination at the leg's
                // midpoint, for the current time and Level.GetAltitude(0). For example, a 90° true
                // track with 5° declination shows 85M.
                if (dataManager.MagneticDeclination != null)
                {
                    EarthPosition position = this.GetPositionAtFraction(0.5f);
                    MagneticDeclinationWarning warning;
                    float declination = dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)position.LatitudeInDegrees, (float)position.LongitudeInDegrees,
                        this.Level.GetAltitude(0), out warning);
                    trackText += ", " + FormattingOptions.Default.FormatAngle(Track - declination) + "M";
                }
                lines.Add(new KeyValuePair<string, string>("Track", trackText));
                return Entity.GetDescription(description, lines, formatting);
            }
            return this.ToString();
        }

        /// <summary>
        /// Places the requested level either on this leg or into the journey's planned level.
        /// Whenever the leg belongs to a journey, at least one leg ends up 'auto' afterwards: this
        /// leg in the first two branches, and in the last branch either an existing sea-level leg
        /// or every leg at the highest level. The first branch leaves AltitudeChangeDirection
        /// unchanged.
        /// </summary>
        public void SetNewLevel(VerticalPosition level)
        {
            if (journey != null && level == journey.Level)
            {
            	// The new level is the same as the current _planned_ level. We must
            	// set leg's level to 'auto'.

            	Level = VerticalPosition.SeaLevel;
            }
            else if (journey != null && journey.Legs.Count == 1 && journey.Legs[0] == this)
            {
                // Simple case, set the journey level to what's requested.
                this.Level = VerticalPosition.SeaLevel;
                journey.Level = level;
            }
            else if (journey == null) 
            {
                // Route is not being planned.
                Level = level;
                this.AltitudeChangeDirection = AltitudeChangeDirection.Backward;
            }
            else 
            {
                // The several level and direction changes below are made between the journey's
                // BeginBulkChanges and EndBulkChanges calls.
                journey.BeginBulkChanges();

                // Set the level we've found.
                Level = level;
                this.AltitudeChangeDirection = AltitudeChangeDirection.Backward;

                // Set the direction of change for the next leg too.
                int index = journey.Legs.IndexOf(this);
                // The last leg has no following leg to mark.
                if (index < journey.Legs.Count - 1)              
                {
                    journey.Legs[index + 1].AltitudeChangeDirection = AltitudeChangeDirection.Forward;
                }

                // Find the highest level (other than SL) in the journey.
                bool seaLevelAuto = false;
                RhumbLineLeg highest = null;
                foreach (RhumbLineLeg leg in journey.Legs) 
                {
                    if (leg.Level == VerticalPosition.SeaLevel) 
                    {
                        seaLevelAuto = true;
                        continue;
                    }

                    // Altitudes are compared through GetAltitude(0), and an equal altitude is
                    // skipped, so on a tie the first such leg stays highest.
                    if (highest != null && leg.Level.GetAltitude(0) <= highest.Level.GetAltitude(0))
                    {
                        continue;
                    }

                    highest = leg;
                }

                // If the sea level is not represented in the journey,
                // convert the highest level into journey level and make all
                // legs that are at that level be 'auto'.
                if (!seaLevelAuto)
                {
                    // highest cannot be null here, because reaching this point means no leg is at
                    // sea level, this one included. Example: the journey level is 5000 and the
                    // legs are at 3000 and auto. Setting the auto leg to 4000 leaves no auto leg,
                    // so 4000 becomes the journey level and that leg reverts to auto, while the
                    // 3000 leg keeps its own level.
                    journey.Level = highest.Level;
                    foreach (RhumbLineLeg leg in journey.Legs) 
                    {
                        if (leg.Level == journey.Level)
                        {
                            leg.Level = VerticalPosition.SeaLevel;
                        }
                    }
                }

                journey.EndBulkChanges();
            }
        } 

        /// <summary>
        /// Builds a new course object of the journey's course type from the current start and
        /// finish positions; both must be set.
        /// </summary>
        public CourseBase CreateCourse()
        {
            if (CourseType == CourseType.RhumbLine)
            {
                return new RhumbLine(Start.Position, Finish.Position);
            }
            return new GreatCircle(Start.Position, Finish.Position);
        }
    }
}
