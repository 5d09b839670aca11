/*
 * Represents a point where a route changes course. It holds a position and back-references to the
 * leg starting from it and the leg finishing at it, which RhumbLineLeg maintains through the
 * internal setters. Legs subscribe to PositionChanged to refresh their distance, and position
 * changes are validated, then raised inside the owning journey's bulk-change bracket. A journey's
 * own starting point may have an unknown position, which other turningpoints reject.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class Turningpoint : IPositionedEntity
    {
        private RhumbLineLeg routeStartingFrom;
        private RhumbLineLeg routeFinishingAt;
        private EarthPosition position;
        /// <summary>
        /// Set only by CreateStartingTurningpoint. It is used only to forbid clearing the position
        /// while that journey has legs, and differs from the Journey property, which follows the
        /// leg links.
        /// </summary>
        private Journey ownerJourney;

        #region Events
        public event EventHandler PositionChanged;
        #endregion


        /// <summary>
        /// Public construction requires a known position; an unknown one comes only from the
        /// private constructor, through the factory.
        /// </summary>
        public Turningpoint(EarthPosition position)
        {
            if (position == EarthPosition.Unknown)
            {
                throw new ArgumentException();
            }

            this.position = position;
        }

        private Turningpoint()
        {
            position = EarthPosition.Unknown;
        }

        internal static Turningpoint CreateStartingTurningpoint(Journey ownerJourney)
        {
            return new Turningpoint { ownerJourney = ownerJourney };
        }

        public EarthPosition Position
        {
            get { return position; }
            // An unknown position is accepted only when the point belongs to no journey or is its
            // journey's start, and never when the owning journey already has legs. An unchanged
            // value raises nothing.
            set
            {
                if (value != EarthPosition.Unknown)
                {
                    // Rejects a latitude outside -90 to 90 or a longitude outside -180 to 180.
                    if (value.LatitudeInDegrees > 90 || value.LatitudeInDegrees < -90 || value.LongitudeInDegrees > 180 || value.LongitudeInDegrees < -180)
                    {
                        throw new ArgumentException("Invalid position: " + value.ToPlainString());
                    }


                }
                else if (this.Journey != null && this.Journey.Start != this)
                {
                    throw new ArgumentException();
                }

                if (this.ownerJourney != null && value == EarthPosition.Unknown && this.ownerJourney.Legs.Count != 0)
                {
                    throw new InvalidOperationException();
                }
                if (value != this.position)
                {
                    position = value;

                    // The journey is found through the leg links, preferring the leg starting
                    // here; the bracket lets the handlers of both adjoining legs run inside one
                    // bulk change.
                    Journey ownerJourney = this.routeStartingFrom != null ? this.routeStartingFrom.Journey : this.routeFinishingAt != null ? this.routeFinishingAt.Journey : null;
                    if (ownerJourney != null)
                    {
                        ownerJourney.BeginBulkChanges();
                    }

                    OnPositionChanged(EventArgs.Empty);

                    if (ownerJourney != null)
                    {
                        ownerJourney.EndBulkChanges();
                    }
                }
            }
        }

        protected virtual void OnPositionChanged(EventArgs e)
        {
            if (PositionChanged != null)
            {
                PositionChanged(this, e);
            }
        }

        internal void SetRouteStartingFrom(RhumbLineLeg route)
        {
            routeStartingFrom = route;
        }

        internal void SetRouteFinishingAt(RhumbLineLeg route)
        {
            routeFinishingAt = route;
        }

        public RhumbLineLeg RouteStartingFrom
        {
            get { return routeStartingFrom; }
        }

        public RhumbLineLeg RouteFinishingAt
        {
            get { return routeFinishingAt; }
        }

        public Journey Journey
        {
            // Prefers the journey of the leg starting here; a point linked to no leg has no
            // journey.
            get
            {
                if (this.RouteStartingFrom != null)
                {
                    return this.RouteStartingFrom.Journey;
                }
                if (this.RouteFinishingAt != null)
                {
                    return this.RouteFinishingAt.Journey;
                }
                return null;
            }
        }

        public override String ToString()
        {
            return String.Empty;
        }
    }
}
