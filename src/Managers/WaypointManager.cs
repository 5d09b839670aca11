/*
 * Merges seven child managers (aerodromes, towns, radio aids, two user waypoint sets, and visual
 * and instrument reporting points), all built on one MapDataManager, into one waypoint source for
 * exact lookup, nearest and radius search, text search, position naming and position reports.
 * Queries read the children through GetWaypoints or InstrumentWaypoints, which visit each child in
 * a fixed order under that child's sync lock, and most queries are linear scans of that sequence.
 * ResolveWaypoint remembers exact position matches, and also misses, in a dictionary.
 * OnWaypointsChanged empties that dictionary whenever a child raises EntitiesChanged or a hint is
 * added or cleared. Hints name positions that have no waypoint.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using SC = System.Collections;

namespace Garvelix.Aviation.Managers
{
    public class WaypointManager
    {
		private MapDataManager mapDataManager;
		private AerodromeManager aerodromeManager;
		private TownManager townManager;
		private RadioAidManager radioAidManager;
		/// <summary>
		/// Both user managers are enumerated by GetWaypoints, so temporary user waypoints take part
		/// in every lookup and search just like the permanent ones.
		/// </summary>
		private UserWaypointManager userWaypointManager, tempUserWaypointManager;
		private VisualReportingPointManager visualReportingPointManager;
		private InstrumentReportingPointManager instrumentReportingPointManager;
		/// <summary>
		/// A stored null value records a position already known to have no waypoint, so
		/// ResolveWaypoint skips the rescan until the cache is cleared.
		/// </summary>
		private Dictionary<EarthPosition, Waypoint> waypointResolution;
		/// <summary>
		/// Keyed by exact position, so a hint only applies to a position equal to the one it was
		/// added with.
		/// </summary>
		private Dictionary<EarthPosition, string> hints;

        /// <summary>
        /// Raised only after the resolution cache has been emptied, so handlers that resolve
        /// positions see current data.
        /// </summary>
        public event EventHandler WaypointsChanged;

		public WaypointManager(MapDataManager mapDataManager)
		{
			this.mapDataManager = mapDataManager;
			this.aerodromeManager = new AerodromeManager(mapDataManager);
			this.townManager = new TownManager(mapDataManager);
			this.radioAidManager = new RadioAidManager(mapDataManager);
			this.userWaypointManager = new UserWaypointManager(mapDataManager);
			this.tempUserWaypointManager = new UserWaypointManager(mapDataManager);
			this.visualReportingPointManager = new VisualReportingPointManager(mapDataManager);
			this.instrumentReportingPointManager = new InstrumentReportingPointManager(mapDataManager);
			this.waypointResolution = new Dictionary<EarthPosition, Waypoint>();
			this.hints = new Dictionary<EarthPosition, string>();

			// All seven children share one handler, so a change in any of them clears the cache
			// and raises WaypointsChanged.
			this.aerodromeManager.EntitiesChanged += new EventHandler(OnChildWaypointsPointsChanged);
			this.townManager.EntitiesChanged += new EventHandler(OnChildWaypointsPointsChanged);
			this.radioAidManager.EntitiesChanged += new EventHandler(OnChildWaypointsPointsChanged);
			this.userWaypointManager.EntitiesChanged += new EventHandler(OnChildWaypointsPointsChanged);
			this.tempUserWaypointManager.EntitiesChanged += new EventHandler(OnChildWaypointsPointsChanged);
			this.visualReportingPointManager.EntitiesChanged += new EventHandler(OnChildWaypointsPointsChanged);
			this.instrumentReportingPointManager.EntitiesChanged += new EventHandler(OnChildWaypointsPointsChanged);
        }

        /// <summary>
        /// Gets a position report.
        /// </summary>
        /// <param name="position">The position to generate report for.</param>
        /// <returns>True if an important waypoint is near the given position; otherwise false.</returns>
        public bool PositionReport(
            EarthPosition position,
            bool ifr, bool allowIrps,
        out Waypoint waypoint, out double distance, out double bearingFrom)
        {
            // bearingFrom is assigned on both return paths below, so only these two need defaults
            // here.
            waypoint = null;
            distance = 0;

            // Find waypoints within regin
            EarthClippingRegion region = new EarthClippingRegion(
                GreatCircle.CalculatePosition(position, 270, 15).LongitudeInDegrees,
                GreatCircle.CalculatePosition(position, 0, 15).LatitudeInDegrees,
                GreatCircle.CalculatePosition(position, 90, 15).LongitudeInDegrees,
                GreatCircle.CalculatePosition(position, 180, 15).LatitudeInDegrees);

            List<KeyValuePair<Waypoint, double>> waypoints = new List<KeyValuePair<Waypoint, double>>();

            // In IFR mode only radio aids and instrument reporting points are scanned, so
            // aerodromes, towns and visual points are never reported.
            IEnumerable<Waypoint> useWaypoints = ifr ? this.InstrumentWaypoints : this.AllWaypoints;

            foreach (Waypoint w in useWaypoints)
            {
                // The type checks below run in sequence and a later match overwrites an earlier
                // one; a waypoint that matches none of them stays uninteresting.
                bool interesting = false;

                // Aerodromes: regional/military/ICAO; controlled/heliport/seaplane base
                Aerodrome a = w as Aerodrome;
                if (a != null)
                {
                    interesting = (a.UsageType == AirfieldOwnership.Civilian ||
                        a.UsageType == AirfieldOwnership.Military || a.IcaoEntity != null) &&
                        (a.TrafficType == AirfieldPrimaryTrafficType.Airfield ||
                        a.TrafficType == AirfieldPrimaryTrafficType.Heliport ||
                        a.TrafficType == AirfieldPrimaryTrafficType.SeaplaneBase);
                }

                // VRP
                if (w is VisualReportingPoint) interesting = true;

                // IRP
                if (w is InstrumentReportingPoint) interesting = allowIrps;

                // Towns
                Town t = w as Town;
                // Relies on the TownImportance ordering: ShowBelow350k and every value numerically
                // below it count as interesting.
                if (t != null && t.Importance <= TownImportance.ShowBelow350k) interesting = true;

                // Navaids
                RadioAid r = w as RadioAid;
                // Only these four radio aid types qualify; any other type leaves the flag
                // unchanged.
                if (r != null) switch (r.Type)
                    {
                        case RadioAidType.Vor: case RadioAidType.Ndb: case RadioAidType.VorDme: case RadioAidType.VorTac:
                            interesting = true;
                            break;
                    }

                // Test region
                if (interesting && region.Contains(w.Position))
                {
                    // The region is only a box through the points 15 due west, north, east and
                    // south, and its corners lie farther than 15 away, so this exact great-circle
                    // distance removes them.
                    distance = GreatCircle.CalculateDistance(position, w.Position);
                    if (distance < 15) waypoints.Add(new KeyValuePair<Waypoint, double>(w, distance));
                }
            }

            // Sort by distance
            waypoints.Sort((s1, s2) => s1.Value.CompareTo(s2.Value));

            // Pick the best match
            foreach (KeyValuePair<Waypoint, double> pair in waypoints)
            {
                // The nearest aerodrome, reporting point or radio aid within 10 wins over anything
                // nearer. For example, a town at 2 and a VOR at 8 gives the VOR, while a town at 2
                // and a VOR at 12 gives the town through the fallback below.
                if (pair.Key is Aerodrome || pair.Key is InstrumentReportingPoint || pair.Key is VisualReportingPoint || pair.Key is RadioAid)
                    if (pair.Value < 10)
                    {
                        waypoint = pair.Key;
                        break;
                    }
            }

            // With no such point within 10, the nearest candidate of any kind is used, and an
            // empty list gives null.
            if (waypoint == null) waypoint = waypoints.Count == 0 ? null : waypoints[0].Key;

            // Generate report
            if (waypoint != null)
            {
                // The bearing is measured from the waypoint to the reported position. The distance
                // is recomputed because the loop left the value of the last waypoint it tested,
                // not of the chosen one.
                bearingFrom = GreatCircle.CalculateHeading(waypoint.Position, position);
                distance = GreatCircle.CalculateDistance(position, waypoint.Position);
                return true;
            }
            else
            {
                bearingFrom = 0;
                return false;
            }
        }

        #region Hints

        /// <summary>
        /// Raises WaypointsChanged so that displayed names that fell back to hints are refreshed.
        /// </summary>
        public void ClearHints()
        {
            this.hints.Clear();
            OnWaypointsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A second hint at the same position replaces the first.
        /// </summary>
        public void AddHint(EarthPosition position, string name)
        {
            this.hints[position] = name;
            OnWaypointsChanged(EventArgs.Empty);
        }

        #endregion

        #region Display

        public static string GetFriendlyWaypointType(Waypoint waypoint)
        {
            // The checks run in this order and the first matching type wins; radio aids use their
            // own FriendlyType text.
            if (waypoint == null) throw new ArgumentNullException("waypoint");

            if (waypoint is Town) return "Town";
            if (waypoint is Aerodrome) return "Airfield";
            if (waypoint is RadioAid) { RadioAid ra = (RadioAid)waypoint; return ra.FriendlyType; }
            if (waypoint is InstrumentReportingPoint) return "Instrument Reporting Point";
            if (waypoint is VisualReportingPoint) return "Visual Reporting Point";
            if (waypoint is UserWaypoint) return "User";
            return "Unknown";
        }

        /// <summary>
        /// Gets a display name for a position.
        /// </summary>
        /// <param name="position">The position to return this for.</param>
        /// <returns>A waypoint name, a hint or a formatted position.</returns>
        public string GetPositionName(EarthPosition position)
        {
            // A resolved waypoint takes priority over a hint at the same position.
            Waypoint waypoint = ResolveWaypoint(position);

            if (waypoint != null)
            {
                // Waypoints with an empty name fall back to their identifier.
                if (waypoint.Name.Length == 0) return waypoint.Identifier;
                return waypoint.Name;
            }

            string hint;
            if (this.hints.TryGetValue(position, out hint)) return hint;

            // Used only when the position matches neither a waypoint nor a hint.
            return FormattingOptions.Default.FormatPosition(position);
        }

		public Waypoint ResolveWaypoint(EarthPosition position)
		{
            Waypoint waypoint;

            // A cached null also returns here, so known misses cost one dictionary lookup.
            if (this.waypointResolution.TryGetValue(position, out waypoint)) return waypoint;

            // Find IRP
            waypoint = this.instrumentReportingPointManager.Find(position);
            // Instrument reporting points are looked up first through their own manager, so one
            // wins over any other waypoint at the same position.
            if (waypoint != null)
            {
                this.waypointResolution[position] = waypoint;
                return waypoint;
            }

            // Find others
            foreach (Waypoint wpt in this.AllWaypoints)
            {
                // Only exact equality counts, and the first match in GetWaypoints order wins, so
                // aerodromes come before radio aids and user waypoints, and towns come last.
                if (wpt.Position == position)
                {
                    this.waypointResolution[position] = wpt;
                    return wpt;
                }
            }

            // Not found
            this.waypointResolution[position] = null;
            // The miss was cached just above, so later calls for this position return null without
            // a rescan.
            return null;
		}

        public Waypoint ResolveOrFindCloseWaypoint(EarthPosition position)
        {
            // Falls back to the nearest waypoint strictly within 0.055 of the position.
            return ResolveOrFindCloseWaypoint(position, 0.055);
        }

        public Waypoint ResolveOrFindCloseWaypoint(EarthPosition position, double distanceNM)
        {
            Waypoint point = ResolveWaypoint(position);
            if (point != null) return point;

            return FindNearest(position, distanceNM);
        }

        protected virtual void OnWaypointsChanged(EventArgs e)
        {
            // The cache is emptied before handlers run, because they may call ResolveWaypoint and
            // must not see stale entries.
            this.waypointResolution.Clear();
            if (WaypointsChanged != null) WaypointsChanged(this, e);
        }

        private void OnChildWaypointsPointsChanged(object sender, EventArgs e)
        {
            OnWaypointsChanged(EventArgs.Empty);
        }

        #endregion

        #region Public Properties

        public UserWaypointManager UserWaypointManager { get { return this.userWaypointManager; } }
        public UserWaypointManager TempUserWaypointManager { get { return this.tempUserWaypointManager; } }
        public TownManager TownManager { get { return this.townManager; } }
        public AerodromeManager AerodromeManager { get { return this.aerodromeManager; } }
        public RadioAidManager RadioAidManager { get { return this.radioAidManager; } }
        public VisualReportingPointManager VisualReportingPointManager { get { return this.visualReportingPointManager; } }
        public InstrumentReportingPointManager InstrumentReportingPointManager { get { return this.instrumentReportingPointManager; } }

        /// <summary>
        /// Gets all radio aids and instrument reporting points.
        /// </summary>
        public IEnumerable<Waypoint> InstrumentWaypoints
        {
            get
            {
                // Each lock is held while the caller processes the yielded items and is released
                // when the loop moves on or the enumerator is disposed, so long work inside a
                // consumer's loop blocks that child manager.
                lock (this.radioAidManager.sync)
                {
                    foreach (RadioAid waypoint in this.radioAidManager) yield return waypoint;
                }

                lock (this.instrumentReportingPointManager.sync)
                {
                    foreach (InstrumentReportingPoint waypoint in this.instrumentReportingPointManager) yield return waypoint;
                }
            }
        }

        /// <summary>
        /// Gets all waypoints with no exceptions.
        /// </summary>
        public IEnumerable<Waypoint> AllWaypoints
        {
            get { return GetWaypoints(true); }
        }

        /// <summary>
        /// Gets all registered waypoints.
        /// </summary>
        /// <param name="includeTowns">Specifies whether to include towns.</param>
        public IEnumerable<Waypoint> GetWaypoints(bool includeTowns)
        {
            // Yield order is aerodromes, radio aids, user, temporary user, visual points,
            // instrument points, then towns; each child is locked only while its own items are
            // yielded.
            lock (this.aerodromeManager.sync)
            {
                foreach (Aerodrome waypoint in this.aerodromeManager) yield return waypoint;
            }
            lock (this.radioAidManager.sync)
            {
                foreach (RadioAid waypoint in this.radioAidManager) yield return waypoint;
            }

            lock (this.userWaypointManager.sync)
            {
                foreach (UserWaypoint waypoint in this.userWaypointManager) yield return waypoint;
            }
            lock (this.tempUserWaypointManager.sync)
            {
                foreach (UserWaypoint waypoint in this.tempUserWaypointManager) yield return waypoint;
            }

            lock (this.visualReportingPointManager.sync)
            {
                foreach (VisualReportingPoint waypoint in this.visualReportingPointManager) yield return waypoint;
            }
            lock (this.instrumentReportingPointManager.sync)
            {
                foreach (InstrumentReportingPoint waypoint in this.instrumentReportingPointManager) yield return waypoint;
            }

            // Towns
            if (includeTowns)
            {
                lock (this.townManager.sync)
                {
                    // Towns below ShowBelow250k importance are yielded first, then the rest, in two
                    // passes under one lock. First-match consumers such as ResolveWaypoint and
                    // tie-breaking in FindNearest therefore prefer the more important towns.
                    foreach (Town waypoint in this.townManager) if (waypoint.Importance < TownImportance.ShowBelow250k) yield return waypoint;
                    foreach (Town waypoint in this.townManager) if (waypoint.Importance >= TownImportance.ShowBelow250k) yield return waypoint;
                }
            }
        }

        /// <summary>
        /// Returns waypoint nearest to the given point.
        /// </summary>
        /// <param name="position">The position to test.</param>
        /// <returns>A waypoint or null, if none were found.</returns>
        public Waypoint FindNearest(EarthPosition position)
        {
            // NaN means no radius limit: no clipping region is built and every waypoint is
            // measured.
            return FindNearest(position, double.NaN);
        }

        /// <summary>
        /// Returns waypoint nearest to the given point.
        /// </summary>
        /// <param name="position">The position to test.</param>
        /// <param name="maximumRadius">The maximum radius to search in.</param>
        /// <returns>A waypoint or null, if none were found.</returns>
        public Waypoint FindNearest(EarthPosition position, double maximumRadius)
        {
            return FindNearest(this.AllWaypoints, position, maximumRadius);
        }

        /// <summary>
        /// Takes a non-generic sequence, so every element is cast to Waypoint and anything else
        /// throws InvalidCastException during the loop.
        /// </summary>
        public Waypoint FindNearest(SC.IEnumerable waypoints,
            EarthPosition position, double maximumRadius)
        {
            double lowest = double.MaxValue;
            Waypoint result = null;

            // With a finite radius, the box through the four compass points at that distance is a
            // cheap pre-filter before the great-circle distance.
            EarthClippingRegion region = double.IsNaN(maximumRadius) ? null : new EarthClippingRegion(
                GreatCircle.CalculatePosition(position, 270, maximumRadius).LongitudeInDegrees,
                GreatCircle.CalculatePosition(position, 0, maximumRadius).LatitudeInDegrees,
                GreatCircle.CalculatePosition(position, 90, maximumRadius).LongitudeInDegrees,
                GreatCircle.CalculatePosition(position, 180, maximumRadius).LatitudeInDegrees);

            foreach (Waypoint waypoint in waypoints)
            {
                if (region != null && !waypoint.IsInside(region)) continue;

                // Check radius
                double distance = GreatCircle.CalculateDistance(position, waypoint.Position);

                // Both tests are strict, so a waypoint exactly at the radius is excluded and a tie
                // keeps the earlier one in enumeration order. An empty or fully filtered input
                // returns null.
                if ((double.IsNaN(maximumRadius) || distance < maximumRadius) && distance < lowest)
                {
                    lowest = distance;
                    result = waypoint;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns all waypoints within the given radius of a point.
        /// </summary>
        /// <param name="position">The position to test.</param>
        /// <param name="radius">The radius to search in.</param>
        /// <returns>An array of the waypoints found.</returns>
        public Waypoint[] FindWithin(EarthPosition position, double radius)
        {
            List<Waypoint> result = new List<Waypoint>();

            EarthClippingRegion region = new EarthClippingRegion(
                GreatCircle.CalculatePosition(position, 270, radius).LongitudeInDegrees,
                GreatCircle.CalculatePosition(position, 0, radius).LatitudeInDegrees,
                GreatCircle.CalculatePosition(position, 90, radius).LongitudeInDegrees,
                GreatCircle.CalculatePosition(position, 180, radius).LatitudeInDegrees);

            foreach (Waypoint waypoint in this.AllWaypoints)
            {
                // Unlike FindNearest, the radius here is inclusive, and results keep AllWaypoints
                // order rather than distance order.
                if (region.Contains(waypoint.Position) && GreatCircle.CalculateDistance(position, waypoint.Position) <= radius)
                    result.Add(waypoint);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns a list of waypoints by the given identifier.
        /// </summary>
        /// <param name="identifier">The identifier to search for, ((Country Code/Airport Code)|(ATS Code)|(Navaid Code).</param>
        public IEnumerable<Waypoint> SearchByIdentifier(string identifier)
        {
            // As an iterator, this method throws for null only when enumeration starts, not when
            // it is called.
            if (identifier == null) throw new ArgumentNullException("identifier");
            identifier = identifier.ToUpper().Trim();
            // Blank or whitespace-only input yields nothing.
            if (identifier.Length == 0) yield break;

            // Towns are left out of identifier searches.
            foreach (Waypoint waypoint in this.GetWaypoints(false))
            {
                Aerodrome airport = waypoint as Aerodrome;
                // The comparison is exact and case-sensitive against the upper-cased input, so
                // only upper-case identifiers or names match. Aerodromes also match on their local
                // identifier.
                if (waypoint.Identifier == identifier || waypoint.Name == identifier)
                    yield return waypoint;
                else if (airport != null && airport.LocalIdentifier == identifier)
                    yield return waypoint;
            }
        }

		public IEnumerable<Waypoint> Search(string searchText, bool includeTowns)
		{
            if (searchText == null) throw new ArgumentNullException("searchText");

            if (searchText.Length == 0) yield break;
            // Inputs of one or two characters are upper-cased, so they always take the exact
            // identifier path below; for example "lo" becomes "LO".
            if (searchText.Length < 3)
            {
                searchText = searchText.ToUpper();
            }

            var compare = System.Globalization.CultureInfo.InvariantCulture.CompareInfo;

            // If its all upper case, assume an exact search
            if (searchText.ToUpper() == searchText)
            {
                // Text that already equals its upper-case form, including text with no letters
                // such as "123", is treated as an identifier. This path ignores includeTowns and
                // never returns towns.
                foreach (Waypoint waypoint in this.SearchByIdentifier(searchText))
                {
                    yield return waypoint;
                }
            }
            else
            {
                // Mixed or lower-case text scans every waypoint, with towns included only when
                // requested. Unlike the exact path, the text is not trimmed.
                foreach (Waypoint waypoint in this.GetWaypoints(includeTowns))
                {
                    // exactIdentifier is always true; nameIdentifier keeps instrument reporting
                    // points from matching by name.
                    bool exactIdentifier = true,
                        nameIdentifier = !(waypoint is InstrumentReportingPoint);

                    // An identifier matches if it is equal ignoring case, and a name matches if it
                    // contains the text ignoring case and diacritics, so "Lon" finds "London".
                    if ((exactIdentifier && StringComparer.InvariantCultureIgnoreCase.Compare(waypoint.Identifier, searchText) == 0) ||
                        (nameIdentifier && compare.IndexOf(waypoint.Name, searchText, System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreNonSpace) != -1))
                    {
                        yield return waypoint;
                    }
                }
            }
		}

        #endregion
    }
}
