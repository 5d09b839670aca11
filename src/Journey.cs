/*
 * Journey models one segment of a trip: a start turningpoint, an ordered leg collection, an
 * optional alternate leg, takeoff time, level, cruise profile and weight, balance and fuel data.
 * Time, fuel and the flight model are built lazily by EnsureModels and cached until a change
 * clears them. Every mutator ends in OnRouteChanged, which clears the model flag and raises
 * RouteChanged. When a BeginBulkChanges/EndBulkChanges batch is open, the outermost EndBulkChanges
 * raises a single event instead. Deleting or joining at the ends works with neighbouring journeys
 * through Trip, and Serialize writes the whole journey as one XML element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
	public class Journey {
		private Trip	trip;
		private LegCollection	legs;
		/// <summary>
		/// Sum of the main legs' distances, excluding the alternate; only CalculateTotalDistance,
		/// called from OnGeographyChanged, refreshes it.
		/// </summary>
		private double	totalDistance;
		private Turningpoint	start;
		private RhumbLineLeg alternate;
        /// <summary>
        /// MinValue means no takeoff time is set: Serialize then omits the Time attribute and
        /// EnsureModels simulates from the current UTC time.
        /// </summary>
        private DateTime takeoffTime = DateTime.MinValue;
		private WeightBalanceFuel weightBalanceFuel;
		private WeakAirfieldCollection referencedAirfields;
		/// <summary>
		/// Per-leg results for every leg in AllLegs, alternate included; cleared and refilled each
		/// time EnsureModels rebuilds the model.
		/// </summary>
		private Dictionary<RhumbLineLeg, FlightData>	simpleDataCache;
		private FlightModel model = null;
		/// <summary>
		/// Cleared by every route change; while false, the next EnsureModels rebuilds both model
		/// and simpleDataCache.
		/// </summary>
		private bool modelValid = false;
		private FlightPerformanceCruiseProfile	cruiseProfile;
		private VerticalPosition level;

		/// <summary>
		/// Nesting depth of open bulk batches; above zero, OnRouteChanged holds back the event.
		/// </summary>
		private int bulkChangeCount = 0;
		/// <summary>
		/// Remembers whether any geography change happened inside the current batch, so the final
		/// event is typed Geography rather than Conditions.
		/// </summary>
		private bool bulkChangeGeographyChanged = false;
		private EventHandler<RouteChangeEventArgs> routeChanged;
		
		/// <summary>
		/// The trip and its Aircraft must be non-null here, because the default cruise profile and
		/// level come from it. Subscribing to the start's PositionChanged makes moving the start
		/// raise a Geography event.
		/// </summary>
		internal Journey(Trip trip) {
			this.trip = trip;
			this.legs = new LegCollection(this);
			this.simpleDataCache = new Dictionary<RhumbLineLeg, FlightData>();
			this.start = Turningpoint.CreateStartingTurningpoint(this);
			this.start.PositionChanged += new EventHandler(OnStartPositionChanged);
			this.cruiseProfile = trip.Aircraft.GetDefaultCruiseProfile();
			this.level = trip.Aircraft.DefaultLevel;
			this.weightBalanceFuel = new WeightBalanceFuel (this);
		}
		
		/// <summary>
		/// Returns the loaded value of the first fuel loading point among the aircraft's loading
		/// points, or 1 when the aircraft has none.
		/// </summary>
		private static double GetLegacyPlannedFuel(Journey journey) {
			// This method provides temporary support for Journeys
			// with a PlannedFuel element. It reads the value from the fuel
			// loading point node.
			
			foreach (LoadingPointBase lpb in journey.Trip.Aircraft.LoadingPoints) {
				FuelLoadingPoint flp = lpb as FuelLoadingPoint;
				if (flp != null) return journey.WeightBalanceFuel.GetLoadingPointValue(flp);
			}
			
			return 1;
		}
		
        /// <summary>
        /// Writes one element: start, level, optional cruise profile and time, and planned fuel as
        /// attributes. Its children are one element per leg, then the WeightBalance and
        /// ReferencedAirfields elements.
        /// </summary>
        public static void Serialize(Journey journey, System.Xml.XmlWriter writer, string elementName) {
			writer.WriteStartElement(elementName);
			writer.WriteAttributeString ("Start", journey.Start.Position.ToPlainString());
			writer.WriteAttributeString ("Level", journey.Level.ToPlainString());

			if (journey.Trip.Aircraft != Aircraft.Default) {
				writer.WriteAttributeString ("CruiseProfile", journey.CruiseProfile.Text );
			}
			
			// Stored as a Windows file time written with invariant culture, so the value reads
			// back the same in any locale.
			if (journey.TakeoffTime != DateTime.MinValue)
				writer.WriteAttributeString ("Time", journey.TakeoffTime.ToFileTimeUtc().ToString(System.Globalization.CultureInfo.InvariantCulture));
				
				// Only write the PlannedFuel attribute to disk for backwards compatibility.
			
			writer.WriteAttributeString ( "PlannedFuel", GetLegacyPlannedFuel(journey).ToString("f6", System.Globalization.CultureInfo.InvariantCulture) );
			
			// AllLegs yields the alternate last, so the Alternate element follows the route
			// elements; with no main legs nothing is written here, even when an alternate is set.
			foreach (RhumbLineLeg rhumbLineRoute in journey.AllLegs) {
				writer.WriteStartElement(rhumbLineRoute == journey.Alternate ? "Alternate" : "RhumbLineRoute");
				writer.WriteAttributeString("To", rhumbLineRoute.Finish.Position.ToPlainString());
				writer.WriteAttributeString("Level", rhumbLineRoute.Level.ToPlainString() );
				// Forward is stored as F and any other direction as B.
				writer.WriteAttributeString("LevelChange", rhumbLineRoute.AltitudeChangeDirection == AltitudeChangeDirection.Forward ? "F" : "B" );
				
				if (journey.Trip.Aircraft != Aircraft.Default) {
					if (rhumbLineRoute.CruiseProfile != null) writer.WriteAttributeString ("CruiseProfile", rhumbLineRoute.CruiseProfile.Text );
				}
				writer.WriteEndElement();
			}
			
			// A journey on the default aircraft writes neither cruise profiles nor loading-point
			// weights.
			if (journey.Trip.Aircraft != Aircraft.Default) {
				writer.WriteStartElement ("WeightBalance");
				foreach (LoadingPointBase lpb in journey.Trip.Aircraft.LoadingPoints) {
					writer.WriteStartElement ("LoadingPoint");
					writer.WriteAttributeString ( "Name", lpb.Name );
					writer.WriteAttributeString ( "Weight",
						SerializationUtilities.ConvertToString(journey.WeightBalanceFuel.GetLoadingPointValue(lpb)) );

					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		
			writer.WriteStartElement ("ReferencedAirfields");
			foreach (WeakAirfieldReference war in journey.ReferencedAirfields.AirfieldReferences) {
				writer.WriteStartElement ("Airfield");
				// The ICAO attribute is left out when the reference has no Icao, leaving only the
				// position.
				if (war.Icao != null) writer.WriteAttributeString("ICAO", war.Icao.Identifier);
				writer.WriteAttributeString("Position", war.Position.ToPlainString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		public CourseType CourseType {
			get {
				// A journey detached from its trip falls back to rhumb-line courses.
				return (this.Trip == null ?  CourseType.RhumbLine : this.Trip.DataSupply.CourseType);
			}
		}
		
		public Journey PreviousJourney {
			get {
				if( this.Trip == null )
					return null;
				
				// IndexOf gives -1 when this journey is not in the trip's list; both that and
				// index 0 mean there is no previous journey.
				int idx = this.Trip.Journeys.IndexOf( this );
				
				if( idx == -1 || idx == 0 )
					return null;
				
				return this.Trip.Journeys[idx - 1];
			}
		}
		
		public Journey NextJourney {
			get {
				if( this.Trip == null )
					return null;
				
				int idx = this.Trip.Journeys.IndexOf( this );
				
				if( idx == -1 || idx == this.Trip.Journeys.Count - 1 )
					return null;
				
				return this.Trip.Journeys[idx + 1];
			}
		}
		
		public WeakAirfieldCollection ReferencedAirfields {
			get {
				// Created on first access, so callers never see null; Serialize reaching this
				// getter is enough to create it.
				if (referencedAirfields == null) referencedAirfields = new WeakAirfieldCollection();
				return referencedAirfields;
			}
		}
		
		public WeightBalanceFuel WeightBalanceFuel {
			get {
				return weightBalanceFuel;
			}
		}
		
		public Trip Trip {
			get {
				return trip;
			}

			internal set {
				trip = value;
			}
		}

		private IFlightModelDataSupply DataSupply {
			get {
				return trip.DataSupply;
			}
		}

		/// <summary>
		/// Each leg is notified first; OnGeographyChanged then recomputes the distance and clears
		/// the cached model.
		/// </summary>
		internal void NotifyDataSupplyChanged() {
			foreach (RhumbLineLeg leg in AllLegs) leg.NotifyDataSupplyChanged();
			OnGeographyChanged();
		}
		
		private void InvalidateModel() {
			modelValid = false;
		}
		
		/// <summary>
		/// Throws when there is no trip or data supply. Otherwise, inside one data-supply session,
		/// it runs the simulation, fills simpleDataCache and requests winds. EndSession runs in
		/// finally even when the simulation throws. An exception leaves modelValid false, so the
		/// next access tries again.
		/// </summary>
		private void EnsureModels() {
			// model ------
			if (trip == null) throw new InvalidOperationException("No Trip!");
			if (DataSupply == null) throw new InvalidOperationException("No DataSupply");
			
			if (!modelValid) {
				DataSupply.BeginSession();
				try {
					RhumbLineLeg[] rhumbLineRoutes = new RhumbLineLeg[Legs.Count];
					Legs.CopyTo(rhumbLineRoutes, 0);
					
					DateTime simulationTakeoffTime = TakeoffTime;
					// The same substituted time is used for the simulation and for the cache, so
					// both describe one departure.
					if (simulationTakeoffTime == DateTime.MinValue) simulationTakeoffTime = DateTime.UtcNow;
					
					FlightModelSimulation simulation = new FlightModelSimulation(this, DataSupply, trip.Aircraft.ClimbProfile, trip.Aircraft.DescentProfile, simulationTakeoffTime);
					model = simulation.RunFlightModel();

					// calculation cache------
					simpleDataCache.Clear();
					foreach (RhumbLineLeg leg in AllLegs) {
						simpleDataCache[leg] = FlightData.Calculate(leg, DataSupply, CruiseProfile, simulationTakeoffTime);
					}

					// Requests wind hourly at the start position and the first leg's level, up to
					// one hour past the estimated arrival. When a takeoff time is set, requests
					// begin one hour before it. For example, takeoff 10:00 with legs totalling
					// 2h30 gives 09:00, 10:00, 11:00, 12:00 and 13:00; 14:00 is past 13:30. The
					// returned winds are discarded here.
					if (Legs.Count > 0) {
						DateTime tripEndTime = simulationTakeoffTime;
						foreach (RhumbLineLeg leg in Legs) tripEndTime += simpleDataCache[leg].Time;
						tripEndTime = tripEndTime.AddHours(1.0);
						
						DateTime current = (TakeoffTime == DateTime.MinValue) ? simulationTakeoffTime : simulationTakeoffTime.AddHours(-1.0);
						while (current <= tripEndTime) {
							DataSupply.GetWind(current, Start.Position, Legs[0].Level.GetAltitude(0), Legs[0]);
							current = current.AddHours(1.0);
						}
						
						foreach (Turningpoint tp in GetWaypoints())
							DataSupply.GetWind(simulationTakeoffTime, tp.Position, Legs[0].Level.GetAltitude(0), Legs[0]);
					}
				} finally {
					DataSupply.EndSession();
				}
				
				// Reached only when the session finished without an exception.
				modelValid = true;
			}
		}

		/// <summary>
		/// Uses the model's total when there is one. Otherwise it sums each main leg's
		/// ExtraTimeAtStart and simple time; the alternate is not included.
		/// </summary>
		public TimeSpan TotalTime {
			get {
				EnsureModels();
				if (Model != null) return Model.TotalTime;
				
				// We can't totally fake the climb/descent in the simple case, so we'll at least
				// factor in the extra time spent on climb/descend at the start of each leg
				
				TimeSpan time = TimeSpan.Zero;
				foreach(RhumbLineLeg leg in Legs) time += leg.ExtraTimeAtStart + GetRouteSimpleData(leg).Time;
				
				return time;
			}
		}
		
		/// <summary>
		/// The alternate is never in Legs, so its time always comes from the simple data rather
		/// than the model.
		/// </summary>
		public TimeSpan TotalTimeWithAlternate {
            get {
			    TimeSpan time = TotalTime;
			    if (Alternate != null) time += GetRouteSimpleData(Alternate).Time;
			    return time;
            }
		}
		
		/// <summary>
		/// Without a model this sums simple fuel burn over the main legs only, with no climb or
		/// descent allowance like the one TotalTime adds.
		/// </summary>
		public double TotalFuel {
			get {
				EnsureModels();
				
				if (Model != null) return Model.TotalFuel;
				
				double fuel = 0.0;
				foreach(RhumbLineLeg leg in Legs) fuel += GetRouteSimpleData(leg).FuelBurn;
				
				return fuel;
			}
		}

		public FlightModel Model {
			get {
				EnsureModels();
				return model;
			}
		}

		/// <summary>
		/// Wrapped in a batch so clearing legs, start and alternate yields one Geography event.
		/// </summary>
		public void ClearGeography() {
			this.BeginBulkChanges();
			
			Legs.Clear();
			this.Start.Position = EarthPosition.Unknown;
			this.Alternate = null;
			
			this.EndBulkChanges();
		}
		
		/// <summary>
		/// ClearGeography's batch nests inside this one; its EndBulkChanges only lowers the count,
		/// so the outer EndBulkChanges raises the single event. Trip must be non-null.
		/// </summary>
		public void Clear() {
			this.BeginBulkChanges();
			
			this.ClearGeography();
			this.TakeoffTime = DateTime.MinValue;
			this.Level = this.Trip.Aircraft.DefaultLevel;
			this.WeightBalanceFuel.Reset();
			
			this.EndBulkChanges();
		}
		
		public FlightPerformanceCruiseProfile CruiseProfile {
			get {
				return this.cruiseProfile;
			}
			// The profile must belong to the trip's aircraft; setting the current profile again
			// raises no event.
			set {
				if (value == null) throw new ArgumentNullException("value");
				if (!this.trip.Aircraft.HasCruiseProfile(value)) throw new ArgumentOutOfRangeException("value");
				
				if (value != cruiseProfile) {
					cruiseProfile = value;
					
					OnConditionsChanged();
				}
			}
		}

		/// <summary>
		/// Main legs in order, then the alternate. When there are no main legs it yields nothing,
		/// so an alternate on its own is ignored by every caller of AllLegs.
		/// </summary>
		public IEnumerable<RhumbLineLeg> AllLegs {
			get {
				if (Legs.Count == 0) yield break;
				
				foreach (RhumbLineLeg leg in Legs) yield return leg;
				
				if (Alternate != null) yield return Alternate;
			}
		}

		private void OnStartPositionChanged(object sender,EventArgs e) {
			OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Geography));
		}

		/// <summary>
		/// The old alternate is detached from journey and start before the swap. ChainLegsTogether
		/// then starts the new one at the last main finish, or at Start when there are no legs.
		/// </summary>
		public RhumbLineLeg Alternate {
			get {
				return alternate;
			}
			set {
				if (value != alternate) {
					if (alternate != null) {
						alternate.SetJourney(null);
						alternate.SetStart(null);
					}

					alternate = value;

					if (alternate != null) alternate.SetJourney(this);

					ChainLegsTogether();
					OnGeographyChanged();
				}
			}
		}
		
		/// <summary>
		/// False whenever there are no main legs, matching AllLegs.
		/// </summary>
		public bool HasAlternate {
			get {
				return Legs.Count > 0 && Alternate != null;
			}
		}
		
		[Obsolete("Use the TotalTimeWithAlternate property instead.", true)]
		public TimeSpan GetTotalTimeWithAlternate() {
			TimeSpan time = TotalTime;
			if (Alternate != null) time += GetRouteSimpleData(Alternate).Time;
			return time;
		}

		/// <summary>
		/// Adds each leg's ExtraTimeAtStart and full time up to the target leg, then that leg's
		/// extra time and its time pro rata. For example, legs of 100 nm/1 h and 50 nm/30 min with
		/// miles 125 give both extras plus 1 h plus 15 min. A distance beyond every leg returns
		/// zero.
		/// </summary>
		public TimeSpan GetTimeFromDistance(double miles) {
			TimeSpan time = TimeSpan.Zero;

			double distanceAlongLeg;
			RhumbLineLeg leg = GetLegFromDistance(miles, out distanceAlongLeg);
			if (leg != null) {
				foreach (RhumbLineLeg leg2 in AllLegs) {
					time += leg2.ExtraTimeAtStart;
					if (leg2 == leg) {
						if (leg.Distance > 0) {
							// proportional part of this leg
							TimeSpan flightTime = TimeSpan.FromSeconds(GetLegModel(leg).Time.TotalSeconds * distanceAlongLeg / leg.Distance);
							time += flightTime;
						}
						break;
					} else {
						time += GetLegModel(leg2).Time;
					}
				}
			}
			
			return time;
		}
		
		/// <summary>
		/// Walks cumulative distances, alternate included; a boundary belongs to the earlier leg.
		/// With legs of 100 and 50 nm, 100 gives the first leg at 100 and 120 gives the second at
		/// 20. Past the end it returns null and NaN.
		/// </summary>
		public RhumbLineLeg GetLegFromDistance(double miles, out double distanceAlongLeg) {
			double divisionPoint = 0;
			foreach (RhumbLineLeg route in AllLegs) {
				if (miles <= divisionPoint + route.Distance) {
					distanceAlongLeg = miles - divisionPoint;
					return route;
				}
				divisionPoint += route.Distance;
			}
			
			distanceAlongLeg = double.NaN;
			return null;
		}
		
		public EarthPosition GetPosition(double miles) {
			double nmIntoLeg;
			RhumbLineLeg leg = GetLegFromDistance(miles, out nmIntoLeg);
			if (leg != null) return leg.GetPositionAtFraction(nmIntoLeg / leg.Distance);
			return EarthPosition.Unknown;
		}

		/// <summary>
		/// The start is listed only when its position is known and legs exist. Main leg finishes
		/// follow, then the alternate's finish when HasAlternate is true.
		/// </summary>
		public ICollection<Turningpoint> GetWaypoints() {
			List<Turningpoint> result = new List<Turningpoint>();
			if (Start.Position != EarthPosition.Unknown && Legs.Count > 0) result.Add(Start);
			foreach (RhumbLineLeg leg in Legs) result.Add(leg.Finish);
            if (HasAlternate) result.Add(Alternate.Finish);
			return result;
		}

		/// <summary>
		/// Prefers the full model's leg data and falls back to simple data; the alternate always
		/// takes the fallback.
		/// </summary>
		public LegModelBase GetLegModel(RhumbLineLeg leg) {
			RhumbLineLegFlightModel vn = GetRouteModelData(leg);
			if (vn != null) return vn;
			
			return GetRouteSimpleData(leg);
		}

		/// <summary>
		/// A leg's index in Legs is also its index in the model's per-leg list; a leg not in Legs
		/// gets null.
		/// </summary>
		public RhumbLineLegFlightModel GetRouteModelData(RhumbLineLeg leg) {
			int index = Legs.IndexOf(leg);
			if (index != -1 && Model != null) return Model.RhumbLineVerticalNavigation[index];
			return null;
		}

		public FlightData GetRouteSimpleData(RhumbLineLeg leg) {
			EnsureModels();
			
			FlightData result;
			// Legs outside AllLegs miss the cache and are computed on the spot from the current
			// time.
			if (simpleDataCache.TryGetValue(leg, out result)) return result;
			
			// This fallback can potentially cause totally inconsistent results with the model we have; where times of arrival/fuel consumption was
			// used in calculations around windshear
			return FlightData.Calculate(leg, DataSupply, CruiseProfile, DateTime.UtcNow);
		}

		public Turningpoint Start {
			get {
				return start;
			}
		}

		public EarthPosition FinishPosition {
			get {
				if (Legs.Count == 0) return EarthPosition.Unknown;
				return Legs[Legs.Count - 1].Finish.Position;
			}
		}

		/// <summary>
		/// Only the outermost Begin resets the geography flag, so nested batches collect into one
		/// event.
		/// </summary>
		public void BeginBulkChanges() {
			bulkChangeCount++;

			if (bulkChangeCount == 1) {
				bulkChangeGeographyChanged = false;
			}
		}
		
		/// <summary>
		/// An unmatched End throws. The outermost End raises one event, typed Geography if any
		/// geography change occurred, otherwise Conditions, even when nothing changed.
		/// </summary>
		public void EndBulkChanges() {
			if (bulkChangeCount == 0) throw new InvalidOperationException();
			
			bulkChangeCount--;
			
			if (bulkChangeCount == 0) {
				WeightBalanceFuel.InvalidateFuel ();
				OnRouteChanged(new RouteChangeEventArgs(this, bulkChangeGeographyChanged ? RouteChangeType.Geography : RouteChangeType.Conditions));
			}
		}
		
		/// <summary>
		/// Goes through OnRouteChanged, so an open batch holds this event back too.
		/// </summary>
		public void TriggerRouteChanged(RouteChangeType changeType) {
			OnRouteChanged(new RouteChangeEventArgs(this, changeType));
		}

		/// <summary>
		/// Re-binds the journey's and each leg's cruise profile to the new aircraft by matching
		/// Text, falling back to the aircraft default. The journey profile is set on the field,
		/// bypassing the setter's check and event; one Conditions event is raised at the end.
		/// </summary>
		internal void NotifyTripAircraftChanged( bool properties ) {
			if (!this.trip.Aircraft.HasCruiseProfile(this.cruiseProfile)) {
				FlightPerformanceCruiseProfile newCruiseProfile = this.trip.Aircraft.FindCruiseProfile(this.CruiseProfile.Text);
				this.cruiseProfile = (newCruiseProfile != null) ? newCruiseProfile : this.trip.Aircraft.GetDefaultCruiseProfile();
			}
			
			foreach(RhumbLineLeg leg in AllLegs) {
				if (leg.CruiseProfile != null && !this.trip.Aircraft.HasCruiseProfile(leg.CruiseProfile)) {
					FlightPerformanceCruiseProfile newCruiseProfile = this.trip.Aircraft.FindCruiseProfile(leg.CruiseProfile.Text);
					leg.CruiseProfile = (newCruiseProfile != null) ? newCruiseProfile : this.trip.Aircraft.GetDefaultCruiseProfile();
				}
			}

			if (weightBalanceFuel != null) weightBalanceFuel.NotifyTripAircraftChanged (properties);
			// When properties is false and no leg has an explicit level, the journey level resets
			// to the aircraft default.
			if (!properties && !HasLegsWithExplicitLevel()) Level = trip.Aircraft.DefaultLevel;
			OnConditionsChanged();
		}
		
		/// <summary>
		/// A leg counts as explicit when its level differs from SeaLevel.
		/// </summary>
		private bool HasLegsWithExplicitLevel() {
			foreach(RhumbLineLeg leg in Legs) if (leg.Level != VerticalPosition.SeaLevel) return true;
			return false;
		}

		/// <summary>
		/// The model is invalidated on every call, even inside a batch. Fuel invalidation and the
		/// event happen only outside a batch; inside one, just the geography flag is recorded.
		/// </summary>
		protected virtual void OnRouteChanged( RouteChangeEventArgs e ) {
			InvalidateModel();
			
            if (bulkChangeCount == 0) {
			WeightBalanceFuel.InvalidateFuel ();
			if (routeChanged != null)
				routeChanged(this, e);
            }
            else if (e.ChangeType == RouteChangeType.Geography) bulkChangeGeographyChanged = true;
		}

		internal void OnConditionsChanged() {
			OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Conditions));
		}
		
		/// <summary>
		/// Distance is recomputed before the event so handlers read the new TotalDistance.
		/// </summary>
		internal void OnGeographyChanged() {
			CalculateTotalDistance();
			OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Geography));
		}

		/// <summary>
		/// Subscribing and unsubscribing lock on the instance; raising the event does not.
		/// </summary>
		public event EventHandler<RouteChangeEventArgs> RouteChanged {
			[MethodImpl (MethodImplOptions.Synchronized)]
			add {
				routeChanged += value;
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove {
				routeChanged -= value;
			}
		}

		void CalculateTotalDistance() {
			totalDistance = 0.0;
			foreach (RhumbLineLeg leg in Legs) {
				totalDistance += leg.Distance;
			}
		}

		public DateTime TakeoffTime {
			get {
				return takeoffTime;
			}
			set {
				if (value != takeoffTime) {
					takeoffTime = value;
					
					OnConditionsChanged();
				}
			}
		}
		
		/// <summary>
		/// Unknown levels are rejected. A level change is treated as geography, so distances are
		/// recomputed and the event is typed Geography.
		/// </summary>
		public VerticalPosition Level {
			get {
				return level;
			}
			set {
				if (value.Type == VerticalPositionType.Unknown) throw new ArgumentException("value");
				
				if (value != level) {
					level = value;
					OnGeographyChanged ();
				}
			}
		}

		public double TotalDistance {
			get {
				return totalDistance;
			}
		}

		/// <summary>
		/// The alternate's distance is added only when there are main legs.
		/// </summary>
		public double TotalDistanceWithAlternate {
			get {
				return HasAlternate ? TotalDistance + Alternate.Distance : TotalDistance;
			}
		}

		public RhumbLineLeg LastLeg {
			get {
				if (Legs.Count == 0) return null;
				return Legs[Legs.Count - 1];
			}
		}
		public LegCollection Legs {
			get {
				return legs;
			}
		}
        
		/// <summary>
		/// Snapshots positions, levels, cruise profiles and directions, then rebuilds the legs in
		/// one batch starting from the old last position. Start A with legs to B and C becomes
		/// start C, a leg to B at the old B–C level, then a leg to A at the old A–B level. Each
		/// rebuilt leg except the first takes the opposite of the next original leg's direction.
		/// </summary>
		public void Reverse() {
			if (Legs.Count == 0) return;
			
			// Look back on old routes and cache a few things we need
			Turningpoint[] turningpoints = new Turningpoint[this.Legs.Count + 1];
			turningpoints[0] = Start;
			for (int i = 0; i < this.Legs.Count; i++) turningpoints[i+1] = Legs[i].Finish;
			
			EarthPosition[] positions = new EarthPosition[turningpoints.Length];
			for (int i=0; i < turningpoints.Length; i++) positions[i] = turningpoints[i].Position;
			
			VerticalPosition[] levels = new VerticalPosition[Legs.Count];
			FlightPerformanceCruiseProfile[] routeCruiseProfiles = new FlightPerformanceCruiseProfile[Legs.Count];
			AltitudeChangeDirection[] changeDirections = new AltitudeChangeDirection[Legs.Count];
			for (int i=0; i < Legs.Count; i++) {
				levels[i] = Legs[i].Level;
				routeCruiseProfiles[i] = Legs[i].CruiseProfile;
				changeDirections[i] = Legs[i].AltitudeChangeDirection;
			}
			
			// Dismantle old wheeelies
			BeginBulkChanges();
			RhumbLineLeg[] rhumbLineRoutes = new RhumbLineLeg[Legs.Count];
			Legs.CopyTo(rhumbLineRoutes, 0);
			Legs.Clear();
			// The old legs lose their finish turningpoints; the rebuild creates new turningpoints.
			foreach (RhumbLineLeg leg in rhumbLineRoutes) leg.Finish = null;
			
			// Construct again, string from car-wash style chain from the start
			this.Level = level;
			Start.Position = positions[positions.Length - 1];
			for (int i = positions.Length - 2; i >= 0; i--) {
				RhumbLineLeg leg = new RhumbLineLeg(new Turningpoint(positions[i]), levels[i]);
				
				if (i < changeDirections.Length - 1) {
					if (changeDirections[i + 1] == AltitudeChangeDirection.Forward) leg.AltitudeChangeDirection = AltitudeChangeDirection.Backward;
					else leg.AltitudeChangeDirection = AltitudeChangeDirection.Forward;
				}
				leg.CruiseProfile = routeCruiseProfiles[i];
				Legs.Add(leg);
			}
			
			EndBulkChanges();
		}
		
		/// <summary>
		/// Deleting the alternate just clears it. Deleting the first leg moves the start forward;
		/// with a previous journey and at least two legs, it merges into that journey under a trip
		/// batch. Deleting the last leg merges into the next journey when that journey has two or
		/// more legs; middle legs are simply removed. A single-leg journey takes the first-leg
		/// branch.
		/// </summary>
		public void DeleteLeg(RhumbLineLeg leg) {
			if (leg == null) throw new ArgumentNullException("leg");
			if (Alternate != null && leg == Alternate) {
				Alternate = null;
				return;
			}
			if (!Legs.Contains(leg)) throw new ArgumentOutOfRangeException("leg");

			if (leg.Start == Start) {
				if (PreviousJourney != null && PreviousJourney.Legs.Count > 0 && Legs.Count >= 2) {
					// Cache!
					
					Trip trip = this.Trip;
					trip.BeginBulkChanges();
					
					// Okay:
					// 1) make a new start, which is this route's finish
					// 2) join
					
					PreviousJourney.Legs[PreviousJourney.Legs.Count - 1].Finish.Position = leg.Finish.Position;
					this.Legs.Remove(leg);
					Start.Position = PreviousJourney.Legs[PreviousJourney.Legs.Count - 1].Finish.Position;
					
					this.Trip.JoinJourneys(Start);
					
					// restore!
					trip.EndBulkChanges();
				}
                else {
				this.BeginBulkChanges();
					Start.Position = leg.Finish.Position;
				Legs.Remove(leg);
				this.EndBulkChanges();
				}
			} else if (leg == Legs[Legs.Count-1]) {
				if (NextJourney != null && NextJourney.Legs.Count >= 2) {
					// Cache!
					
					Trip tripCache = this.Trip;
					tripCache.BeginBulkChanges();
					
					NextJourney.Start.Position = leg.Start.Position;
					Legs.Remove(leg);
					
					this.Trip.JoinJourneys(NextJourney.Start);
					
					// restore!
					tripCache.EndBulkChanges();
				} else {
					this.Legs.Remove(leg);
				}
			} else {
				this.Legs.Remove(leg);
			}
		}
		
		/// <summary>
		/// At a boundary with a neighbour it first joins the journeys, then finds the same
		/// turningpoint in the joined waypoint list and deletes it there. For example, a previous
		/// journey with 3 legs puts the old start at index 3, since index 0 is that journey's
		/// start.
		/// </summary>
		public void DeleteTurningpoint(Turningpoint turningpoint, bool resetStartPositionIfNecessary) {
			if (turningpoint == null) throw new ArgumentNullException("waypoint");
			
			if (Alternate != null && turningpoint == Alternate.Finish) {
				Alternate = null;
				return;
			}
				
			if (turningpoint == Start && Legs.Count > 0 && PreviousJourney != null) {
				Trip trip = this.Trip;
				trip.BeginBulkChanges();

				int previousCount = PreviousJourney.Legs.Count;
				
				Journey joined = trip.JoinJourneys(turningpoint);
				turningpoint = new List<Turningpoint>(joined.GetWaypoints())[previousCount];

				joined.DeleteTurningpoint(turningpoint, resetStartPositionIfNecessary);
				
				trip.EndBulkChanges();
			} else if (Legs.Count > 0 && turningpoint == Legs[Legs.Count-1].Finish && NextJourney != null) {
				Trip tripCache = this.Trip;
				tripCache.BeginBulkChanges();
				
				int previousCount = Legs.Count;
				
				Journey joined = tripCache.JoinJourneys(turningpoint);
				turningpoint = new List<Turningpoint>(joined.GetWaypoints())[previousCount];
				
				joined.DeleteTurningpoint(turningpoint, resetStartPositionIfNecessary);
				
				tripCache.EndBulkChanges();
			} else {
				if (Legs.Count == 0) {
					if (turningpoint == Start) Start.Position = EarthPosition.Unknown;
					return;
				}
				// Removing a turningpoint removes the leg ending there; for the start it removes
				// the first leg instead.
				if (turningpoint == Start) DeleteLeg(Legs[0]);
				else Legs.Remove(turningpoint.RouteFinishingAt);
				
				// A lone leg that starts and ends at the same position is dropped too.
				if (Legs.Count == 1 && Legs[0].Start.Position == Legs[0].Finish.Position) Legs.RemoveAt(0);
				
				if (Legs.Count == 0) {
					if (resetStartPositionIfNecessary) Start.Position = EarthPosition.Unknown;
				}
			}
		}
		
		/// <summary>
		/// Gives each main leg the previous finish as its start, beginning at Start. The
		/// alternate's start is cleared first and then set to the last finish, which is Start when
		/// there are no legs.
		/// </summary>
		internal void ChainLegsTogether() {
			if (Alternate != null) Alternate.SetStart(null);
			Turningpoint last = Start;
			foreach (RhumbLineLeg leg in Legs) {
				leg.SetStart(last);
				last = leg.Finish;
			}

			if (Legs.Count == 0) Start.SetRouteStartingFrom(null);
			
			if (Alternate != null) {
				Alternate.SetStart(last);
			}
		}
		
		/// <summary>
		/// Returns an empty string when there are no legs.
		/// </summary>
		public string ToString(WaypointManager waypointManager) {
			if (waypointManager == null) throw new ArgumentNullException("waypointManager");
			if (Legs.Count > 0) return waypointManager.GetPositionName(Start.Position) + " - " + waypointManager.GetPositionName(FinishPosition);
			else return string.Empty;
		}
		
		/// <summary>
		/// The first call places the start and later calls append legs, passing the previous leg to
		/// the constructor. A position equal to the current last point adds nothing and returns
		/// null.
		/// </summary>
		public Turningpoint AddTurningpoint(EarthPosition position) {
			if (Start.Position == EarthPosition.Unknown) {
				Start.Position = position;
				return Start;
			} else if (Legs.Count == 0) {
				if (position != Start.Position) {
					Legs.Add(new RhumbLineLeg(new Turningpoint(position)));
					return Legs[0].Finish;
				}
			} else {
				RhumbLineLeg route = Legs[Legs.Count - 1];
				if (position != route.Finish.Position) {
					Legs.Add(new RhumbLineLeg(new Turningpoint(position), route));
					return Legs[Legs.Count - 1].Finish;
				}
			}
			
			return null;
		}
		
		public void ApplyMinimumAltitude(double altitude) {
			// Flight levels are hundreds of feet, so the required level is rounded up: an altitude
			// of 4550 gives FL46.
			int requiredMinimum = (int)Math.Ceiling(altitude);
			// Only raises the level, never lowers it. In metres the altitude is rounded up, so
			// 4550.2 gives 4551; level types other than metres and flight level are left alone.
			if (this.Level.Type == VerticalPositionType.Metres && this.Level.Value < requiredMinimum) {
				this.Level = new VerticalPosition(requiredMinimum);
			} else if (this.Level.Type == VerticalPositionType.FlightLevel && this.Level.Value < (requiredMinimum + 99) / 100) {
				this.Level = new VerticalPosition(VerticalPositionType.FlightLevel, (requiredMinimum + 99) / 100);
			}
		}
		
		/// <summary>
		/// True only for interior turningpoints, meaning the finish of a main leg other than the
		/// last.
		/// </summary>
		public bool CanSplitAtTurningpoint(Turningpoint turningpoint) {
			if (turningpoint == Start) return false;
			if (Legs.Count > 0 && turningpoint == Legs[Legs.Count-1].Finish) return false;
			if (Legs.FindLegFromFinishTurningpoint(turningpoint) == null) return false;
			return true;
		}
		
		/// <summary>
		/// Throws for a turningpoint outside a journey attached to a trip. Returns true at a start
		/// with a previous journey, or at the final finish with a next journey.
		/// </summary>
		public static bool CanJoinAtTurningpoint(Turningpoint turningpoint) {
			if (turningpoint == null) throw new ArgumentNullException("turningpoint");
			if (turningpoint.Journey == null || turningpoint.Journey.trip == null) throw new InvalidOperationException();
			
			bool canJoinAtStart = turningpoint == turningpoint.Journey.Start && turningpoint.Journey.PreviousJourney != null;
			bool canJoinAtFinish = turningpoint.Journey.legs.Count > 0 && turningpoint == turningpoint.Journey.legs[turningpoint.Journey.Legs.Count-1].Finish && turningpoint.Journey.NextJourney != null;
			
			return canJoinAtStart || canJoinAtFinish;
		}
	}
}
