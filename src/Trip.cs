/*
 * Holds the ordered journeys of a trip, the selected one, the aircraft and the flight-model data
 * supply, and relays changes among them. Each journey's RouteChanged becomes AnyJourneyChanged
 * and, for the selected journey, also SelectedJourneyChanged. A nesting counter lets callers
 * bracket several edits so that those two events are held back and raised at most once each when
 * the outermost bracket closes. Aircraft replacement or property edits are pushed to every journey
 * before the trip's own events fire. JoinJourneys and SplitJourney move legs between neighbouring
 * journeys.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
    public class Trip
    {
        #region Fields
        private IFlightModelDataSupply dataSupply;
        private Aircraft aircraft;

        private List<Journey> journeys;
        private Journey selectedJourney;

        /// <summary>
        /// Nesting depth of BeginBulkChanges; the two flags below record which events were held
        /// back while the depth is above zero.
        /// </summary>
        private int bulkChangeCount;
        private bool bulkSuppressedSelectedJourneyChanged;
        private bool bulkSuppressedAnyJourneyChanged;
        #endregion

        #region Events
        public event EventHandler<RouteChangeEventArgs> SelectedJourneyChanged;
        public event EventHandler AnyJourneyChanged;
        #endregion

        #region AircraftEvents
        public event EventHandler AircraftChanged;
        public event EventHandler AircraftPropertiesChanged;
        #endregion

        #region JourneyEvents
        public event EventHandler JourneysChanged;
        #endregion

        #region Constructor
        /// <summary>
        /// The journeys list must exist before Aircraft is assigned, because the aircraft setter
        /// notifies every journey in it. The first journey is created unselected and then chosen
        /// through the setter, which raises the selection events.
        /// </summary>
        public Trip(IFlightModelDataSupply dataSupply)
        {
            if (dataSupply == null)
            {
                throw new ArgumentNullException("dataSupply");
            }

            this.dataSupply = dataSupply;

            journeys = new List<Journey>();
            this.Aircraft = Aircraft.Default;
            SelectedJourney = CreateJourney(null, false);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Produces "first start - last finish" position names. It returns an empty string when the
        /// first journey's start position is unknown or the last journey has no legs, and it
        /// assumes at least one journey exists.
        /// </summary>
        public String ToString(WaypointManager waypointManager)
        {
            if (waypointManager == null) 
            {
                throw new ArgumentNullException("waypointManager");
            }

            if (this.Journeys[0].Start.Position != Mapping.EarthPosition.Unknown && this.Journeys[this.Journeys.Count - 1].Legs.Count != 0)
            {
                return waypointManager.GetPositionName(this.Journeys[0].Start.Position) + " - "
                     + waypointManager.GetPositionName(this.Journeys[this.Journeys.Count - 1].FinishPosition);
            }
            return String.Empty;
        }

        /// <summary>
        /// The flags are reset only when entering the outermost level, so events held back inside
        /// nested brackets survive until the final EndBulkChanges.
        /// </summary>
        public void BeginBulkChanges()
        {
            bulkChangeCount++;
            if (bulkChangeCount == 1)
            {
                bulkSuppressedSelectedJourneyChanged = false;
                bulkSuppressedAnyJourneyChanged = false;
            }
        }

        /// <summary>
        /// Unbalanced calls throw. On reaching zero, each held-back event is raised once, carrying
        /// the selected journey and a Geography change type, whatever arguments the suppressed
        /// calls had. JourneysChanged and the aircraft events are never held back.
        /// </summary>
        public void EndBulkChanges()
        {
            if (bulkChangeCount == 0)
            {
                throw new InvalidOperationException();
            }
            bulkChangeCount--;

            if (bulkChangeCount == 0)
            {
                if (this.bulkSuppressedSelectedJourneyChanged)
                {
                    this.OnSelectedJourneyChanged(new RouteChangeEventArgs(this.SelectedJourney, RouteChangeType.Geography));
                }

                if (this.bulkSuppressedAnyJourneyChanged)
                {
                    this.OnAnyJourneyChanged(new RouteChangeEventArgs(this.SelectedJourney, RouteChangeType.Geography));
                }
            }
        }
        #endregion

        #region Journeys
        protected virtual void OnJourneysChanged(EventArgs e)
        {
            if (JourneysChanged != null)
            {
                JourneysChanged(this, e);
            }
        }

        /// <summary>
        /// Detaches every journey, removing its handler and clearing its Trip, before emptying the
        /// list. It then creates and selects a fresh journey, and JourneysChanged fires after that
        /// selection event.
        /// </summary>
        public void Clear()
        {
            foreach (Journey journey in journeys)
            {
                journey.RouteChanged -= OnJourneyRouteChanged;
                journey.Trip = null;
            }
            journeys.Clear();

            this.SelectedJourney = this.CreateJourney(null, true);

            OnJourneysChanged(EventArgs.Empty);
        }

        public IList<Journey> Journeys
        {
            get { return journeys; }
        }

        /// <summary>
        /// Inserts the new journey right after `after`. With no `after` the journey is appended;
        /// with one not in the list, IndexOf gives -1 and it lands at index 0. Example: [A, B] with
        /// after = A gives [A, new, B]. When selected, the field is set directly, bypassing the
        /// setter's checks. Events fire in the order SelectedJourneyChanged, JourneysChanged,
        /// AnyJourneyChanged.
        /// </summary>
        public Journey CreateJourney(Journey after, Boolean setSelectedJourney)
        {
            Journey journey = new Journey(this);

            if (after != null)
            {
                int insertIndex = journeys.IndexOf(after);
                journeys.Insert(insertIndex + 1, journey);
            }
            else
            {
                journeys.Add(journey);
            }

            journey.RouteChanged += OnJourneyRouteChanged;

            if (setSelectedJourney)
            {
                selectedJourney = journey;
                OnSelectedJourneyChanged(new RouteChangeEventArgs(selectedJourney, RouteChangeType.Geography));
            }

            OnJourneysChanged(EventArgs.Empty);
            OnAnyJourneyChanged(EventArgs.Empty);

            return journey;
        }

        /// <summary>
        /// If the removed journey was selected, the first remaining journey becomes selected. In
        /// that case at least one journey must remain, or the list indexer throws.
        /// </summary>
        public void RemoveJourney(Journey journey)
        {
            if (journey == null)
            {
                throw new ArgumentNullException("journey");
            }

            journeys.Remove(journey);
            journey.RouteChanged -= OnJourneyRouteChanged;
            journey.Trip = null;

            if (this.selectedJourney == journey)
            {
                selectedJourney = journeys[0];
                this.OnSelectedJourneyChanged(new RouteChangeEventArgs(this.selectedJourney, RouteChangeType.Geography));
            }

            OnJourneysChanged(EventArgs.Empty);
            OnAnyJourneyChanged(EventArgs.Empty);
        }
        #endregion

        #region Journey events

        protected virtual void OnAnyJourneyChanged(EventArgs e)
        {
            // While a bulk bracket is open, the event is only flagged, not raised.
            if (bulkChangeCount > 0)
            {
                this.bulkSuppressedAnyJourneyChanged = true;
                return;
            }

            if (AnyJourneyChanged != null)
            {
                AnyJourneyChanged(this, e);
            }
        }

        /// <summary>
        /// AnyJourneyChanged is raised before SelectedJourneyChanged, both with the journey's own
        /// arguments.
        /// </summary>
        private void OnJourneyRouteChanged(object sender, RouteChangeEventArgs e)
        {
            OnAnyJourneyChanged(e);

            if (sender == this.SelectedJourney)
            {
                this.OnSelectedJourneyChanged(e);
            }
        }

        protected virtual void OnSelectedJourneyChanged(RouteChangeEventArgs e)
        {
            if (bulkChangeCount > 0)
            {
                this.bulkSuppressedSelectedJourneyChanged = true;
                return;
            }

            if (SelectedJourneyChanged != null)
            {
                SelectedJourneyChanged(this, e);
            }
        }

        public IFlightModelDataSupply DataSupply
        {
            get { return dataSupply; }
        }
        #endregion

        #region Aircraft
        /// <summary>
        /// Replacing the aircraft moves the PropertiesChanged subscription to the new one and tells
        /// each journey with false. It then raises AircraftChanged followed by
        /// AircraftPropertiesChanged.
        /// </summary>
        public Aircraft Aircraft
        {
            get { return aircraft; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (value != aircraft)
                {
                    if (aircraft != null)
                    {
                        aircraft.PropertiesChanged -= OnAircraftPropertiesChanged;
                    }

                    aircraft = value;

                    if (aircraft != null)
                    {
                        aircraft.PropertiesChanged += OnAircraftPropertiesChanged;
                    }

                    OnAircraftChanged(EventArgs.Empty);
                    OnAircraftPropertiesChanged(EventArgs.Empty);
                }
            }
        }

        protected virtual void OnAircraftPropertiesChanged(EventArgs e)
        {
            if (AircraftPropertiesChanged != null)
            {
                AircraftPropertiesChanged(this, e);
            }
        }

        /// <summary>
        /// Handler for edits to the current aircraft: tells each journey with true, then raises the
        /// trip's event through the protected overload.
        /// </summary>
        private void OnAircraftPropertiesChanged(object sender, EventArgs e)
        {
            foreach (Journey journey in journeys)
            {
                journey.NotifyTripAircraftChanged(true);
            }

            OnAircraftPropertiesChanged(e);
        }

        protected virtual void OnAircraftChanged(EventArgs e)
        {
            foreach (Journey journey in journeys)
            {
                journey.NotifyTripAircraftChanged(false);
            }

            if (AircraftChanged != null)
            {
                AircraftChanged(this, e);
            }
        }
        #endregion

        #region SelectedJourney
        /// <summary>
        /// The value must be non-null and already in Journeys; assigning the current selection
        /// raises nothing.
        /// </summary>
        public Journey SelectedJourney
        {
            get
            {
                return this.selectedJourney;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (!journeys.Contains(value))
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                if (value != selectedJourney)
                {
                    selectedJourney = value;
                    this.OnAnyJourneyChanged(new RouteChangeEventArgs(selectedJourney, RouteChangeType.Geography));
                    this.OnSelectedJourneyChanged(new RouteChangeEventArgs(selectedJourney, RouteChangeType.Geography));
                }
            }
        }
        #endregion

        public void NotifyDataSupplyChanged()
        {
            foreach (Journey journey in this.Journeys)
            {
                journey.NotifyDataSupplyChanged();
            }
        }

        #region Join/Split
        /// <summary>
        /// Merges the journey that the turningpoint belongs to with a neighbour: at a journey's
        /// start, the previous journey is joined to that one; otherwise that journey is joined to
        /// the next. The following journey's legs are rebuilt with fresh turningpoints at the same
        /// finish positions, keeping only level and cruise profile, and appended to the previous
        /// journey. The following journey is then removed. Returns the previous journey, which is
        /// null when there was none, and then nothing moves.
        /// </summary>
        public Journey JoinJourneys(Turningpoint turningpoint)
        {
            if (turningpoint == null)
            {
                throw new ArgumentNullException("turningpoint");
            }

            Journey journey = turningpoint.Journey;

            if (!Journey.CanJoinAtTurningpoint(turningpoint))
            {
                throw new InvalidOperationException();
            }

            // Both brackets are closed below in reverse order, after all legs have moved.
            this.BeginBulkChanges();
            journey.BeginBulkChanges();

            Journey previousJourney = null;
            Journey followingJourney = null;

            if (turningpoint == journey.Start)
            {
                previousJourney = journey.PreviousJourney;
                followingJourney = journey;
            }
            else
            {
                previousJourney = journey;
                followingJourney = journey.NextJourney;
            }

            if (previousJourney != null && followingJourney != null)
            {
                foreach (RhumbLineLeg leg in followingJourney.Legs)
                {
                    previousJourney.Legs.Add(new RhumbLineLeg(new Turningpoint(leg.Finish.Position), leg.Level) { CruiseProfile = leg.CruiseProfile });
                }
                journey.Trip.RemoveJourney(followingJourney);
            }

            journey.EndBulkChanges();
            EndBulkChanges();

            return previousJourney;
        }

        /// <summary>
        /// Moves every leg after the one finishing at turningpoint into a new journey, inserted
        /// right after the original and left unselected. Example: legs L0 to L3 split at L1's
        /// finish give i = 2, so copies of L2 and L3 move and the original keeps L0 and L1. The
        /// copies keep only finish position, level and cruise profile.
        /// </summary>
        public void SplitJourney(Turningpoint turningpoint)
        {
            if (turningpoint == null)
            {
                throw new ArgumentNullException("turningpoint");
            }

            Journey journey = turningpoint.Journey;

            if (!(journey.CanSplitAtTurningpoint(turningpoint)))
            {
                throw new InvalidOperationException();
            }

            this.BeginBulkChanges();
            journey.BeginBulkChanges();

            List<RhumbLineLeg> legs = new List<RhumbLineLeg>();
            Int32 i = journey.Legs.IndexOf(journey.Legs.FindLegFromFinishTurningpoint(turningpoint)) + 1;
            // Removing at the same index shifts the next leg into place, so the loop runs until
            // the journey holds exactly i legs.
            while (journey.Legs.Count > i)
            {
                RhumbLineLeg leg = journey.Legs[i];
                legs.Add(new RhumbLineLeg(new Turningpoint(leg.Finish.Position), leg.Level) { CruiseProfile = leg.CruiseProfile });
                journey.Legs.RemoveAt(i);
            }
            Journey newJourney = journey.Trip.CreateJourney(journey, false);
            // The new journey starts where the shortened journey now finishes.
            newJourney.Start.Position = journey.FinishPosition;
            foreach (RhumbLineLeg leg in legs)
            {
                newJourney.Legs.Add(leg);
            }

            journey.EndBulkChanges();
            EndBulkChanges();
        }
        #endregion
    }
}
