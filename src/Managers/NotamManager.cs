/*
 * Keeps NOTAM briefings per FIR, filters their NOTAMs with the mapping options, and keeps the
 * airspace entities it has added to the map data in step with that filtered set. Add replaces an
 * older briefing for the same FIR; Add and Remove then run FilterNotams, which removes duplicates
 * across briefings and calls BuildMappedNotams to swap the map entities. Hidden NOTAMs stay
 * filtered but are kept off the map. Option changes re-filter and raise NotamsChanged. Serialize
 * and Deserialize store the briefings with a byte length for each, so expired ones can be skipped,
 * followed by the hidden list; LoadSerializedState applies a deserialized result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using System.IO;

namespace Garvelix.Aviation.Managers
{
    public class NotamManager
    {
        MapDataManager mapData;
        List<FirBriefing> firBriefings;
        NotamMappingOptions mappingOptions;
        /// <summary>
        /// BuildMappedNotams removes exactly these from the map data before adding the next set, so
        /// this must always match what was last added.
        /// </summary>
        AirspaceEntity[] mappedEntities;
        List<Notam> filteredNotams;
        /// <summary>
        /// Used as a set; the stored value is always true.
        /// </summary>
        Dictionary<Notam, bool> hiddenNotams;
        /// <summary>
        /// Cache of generated representations for NOTAMs without an override; guarded by sync and
        /// purged when their briefing is removed.
        /// </summary>
        Dictionary<Notam, NotamRepresentation> implicitRepresentations;

        public static readonly int CURRENTVERSION = 2;
        public event EventHandler NotamsChanged;
        public event EventHandler NotamHidingChanged;

        public NotamManager(MapDataManager mapData)
        {
            this.mapData = mapData;
            this.firBriefings = new List<FirBriefing>();
            this.mappedEntities = new AirspaceEntity[0];
            this.filteredNotams = new List<Notam>();
            this.hiddenNotams = new Dictionary<Notam, bool>();
            this.implicitRepresentations = new Dictionary<Notam, NotamRepresentation>();
            this.sync = new object();
            this.mappingOptions = new NotamMappingOptions();
            this.mappingOptions.OptionsChanged += OnMappingOptionsChanged;
        }

        protected virtual void OnNotamHidingChanged(EventArgs e)
        {
            if (NotamHidingChanged != null)
                NotamHidingChanged(this, e);
        }

        /// <summary>
        /// Only reads the stream and builds a result; the manager's state is untouched until
        /// LoadSerializedState is called with it.
        /// </summary>
        public SerializedNotamState Deserialize(Stream stream, MessageLog messageLog, DateTime minimumValidDate)
        {
            List<FirBriefing> firBriefings = new List<FirBriefing>();
            BinaryReader file = new BinaryReader(stream, Encoding.UTF8);
            int count = file.ReadInt32();
            bool hasSavedUpdatedDataTimestamps = false;
            int version = 0;
            // A negative leading int marks the newer layout: its magnitude is the version
            // (Serialize with version 2 writes -2), the real count follows, and each briefing
            // carries a second update timestamp; a non-negative count means version 0 with no
            // update timestamps.
            if( count < 0 )
            {
                version = -count;
                count = file.ReadInt32();
                hasSavedUpdatedDataTimestamps = true;
            }
            for (int i = 0; i < count; i++)
            {
                IcaoEntity fir = IcaoEntity.GetIcaoEntity(file.ReadString());
                DateTime timestamp = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(file.ReadInt64()), DateTimeKind.Utc);
                DateTime updateTimestamp = timestamp;
                if (hasSavedUpdatedDataTimestamps)
                    updateTimestamp = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(file.ReadInt64()), DateTimeKind.Utc);
                // Byte length of the NOTAM count and NOTAMs that follow, as written from the
                // buffer at serialization.
                int length = file.ReadInt32();
                // Briefings older than minimumValidDate are skipped, with a message, and never
                // reach the result.
                if (timestamp >= minimumValidDate)
                {
                    Notam[] notams = new Notam[file.ReadInt32()];
                    for (int j = 0; j < notams.Length; j++)
                        notams[j] = Notam.Deserialize(file, version);

                    FirBriefing firBriefing = new FirBriefing(fir, timestamp);
                    firBriefing.Notams.AddRange(notams);
                    firBriefing.LastDatabaseChanged = updateTimestamp;
                    firBriefings.Add(firBriefing);
                }
                else
                {
                    messageLog.ShowMessage(new Message("Skipped loading NOTAMs for " + fir.Identifier + ": data expired", MessageSeverity.Normal));
                    // Skips the NOTAM block without parsing it, which requires a seekable stream.
                    stream.Seek(length, SeekOrigin.Current);
                }
            }

            List<Notam> hiddenNotam = new List<Notam>();
            // The hidden list is an optional trailing section, so data ending after the briefings
            // loads with no hidden NOTAMs.
            if (stream.Position < stream.Length)
            {
                int numHidden = file.ReadInt32();
                hiddenNotam.Capacity = numHidden;
                for (int i = 0; i < numHidden; i++)
                {
                    // Hidden NOTAMs are always read as version 1, matching how Serialize writes
                    // them.
                    Notam n = Notam.Deserialize(file, 1);
                    hiddenNotam.Add(n);
                }
            }
            return new SerializedNotamState(firBriefings.ToArray(), hiddenNotam.ToArray());
        }

        /// <summary>
        /// Layout: the negated version, the briefing count, then for each briefing its FIR
        /// identifier, ValidAt and LastDatabaseChanged as file times, a byte length and the NOTAM
        /// block, followed by the hidden list.
        /// </summary>
        public void Serialize(Stream stream, int version)
        {
            List<FirBriefing> firBriefings = new List<FirBriefing>(this.GetPackages());
            BinaryWriter file = new BinaryWriter(stream, Encoding.UTF8);
            file.Write(-version);
            file.Write(firBriefings.Count);
            foreach (FirBriefing firBriefing in firBriefings)
            {
                file.Write(firBriefing.Fir.Identifier);
                file.Write(firBriefing.ValidAt.ToFileTimeUtc());
                file.Write(firBriefing.LastDatabaseChanged.ToFileTimeUtc());
                // The NOTAMs are written to a memory buffer first so their byte length can precede
                // them, which lets Deserialize skip expired briefings.
                using (MemoryStream buffer = new MemoryStream())
                {
                    BinaryWriter bufferedOutput = new BinaryWriter(buffer, Encoding.UTF8);
                    bufferedOutput.Write(firBriefing.Notams.Count);
                    foreach (Notam notam in firBriefing.Notams)
                        notam.Serialize(bufferedOutput, version);

                    byte[] bufferData = buffer.ToArray();

                    file.Write(bufferData.Length);
                    file.Write(bufferData);
                }
            }

            // Hidden NOTAMs are written with version 1 whatever version is requested.
            file.Write(hiddenNotams.Count);
            foreach (Notam notam in this.hiddenNotams.Keys)
                notam.Serialize(file, 1);

        }

        public bool IsNotamHidden(Notam notam)
        {
            return hiddenNotams.ContainsKey(notam);
        }

        /// <summary>
        /// Adding a NOTAM that is already hidden does nothing and raises no event.
        /// </summary>
        public void HideNotam(Notam notam)
        {
            if (!hiddenNotams.ContainsKey(notam))
            {
                hiddenNotams[notam] = true;
                // The map is rebuilt only when this NOTAM could be on it, either through an
                // airspace override or by passing the mapping filters.
                if( notam.OverrideRepresentation is NotamAirspaceRepresentation || NotamPassesGeneralMappingFilters(notam))
                    BuildMappedNotams();
                // Recording the hide time turns ShowSwipeRightHint off for 28 days.
                mappingOptions.LastNotamHideDate = DateTime.UtcNow;
                OnNotamHidingChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Mirrors HideNotam but leaves LastNotamHideDate unchanged.
        /// </summary>
        public void UnhideNotam(Notam notam)
        {
            if (hiddenNotams.ContainsKey(notam))
            {
                hiddenNotams.Remove(notam);
                if (notam.OverrideRepresentation is NotamAirspaceRepresentation || NotamPassesGeneralMappingFilters(notam))
                    BuildMappedNotams();
                OnNotamHidingChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resetting the hide date to MinValue makes ShowSwipeRightHint true again.
        /// </summary>
        public void UnhideAllNotams()
        {
            if (hiddenNotams.Count != 0)
            {
                hiddenNotams.Clear();
                BuildMappedNotams();
                mappingOptions.LastNotamHideDate = DateTime.MinValue;
                OnNotamHidingChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs for every OptionsChanged raised by the current options object, re-filtering before
        /// listeners are told.
        /// </summary>
        void OnMappingOptionsChanged(object sender, EventArgs e)
        {
            this.FilterNotams();
            OnNotamsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A NOTAM passes if its radius is within MaximumRadius (15 by default, never below 10), if
        /// it is a transponder area NOTAM, or if its representation is graphical; that last test
        /// may create and cache a representation.
        /// </summary>
        public bool NotamPassesSizeMappingFilters(Notam notam)
        {
            return notam.Radius <= this.mappingOptions.MaximumRadius || IsNotamTra(notam) || GetOrCreateRepresentation(notam) is NotamGraphicalRepresentation;
        }

        /// <summary>
        /// Scope decides the default result, but the exclusions below override it; for example, an
        /// Enroute NOTAM with Code1 "SA" returns false because of the S prefix.
        /// </summary>
        public bool NotamPassesGeneralMappingFilters(Notam notam)
        {
            bool result = false;

            switch( notam.Scope2)
            {
                case NotamScope2.AerodromeEnroute:
                case NotamScope2.Enroute:
                case NotamScope2.Warning:
                case NotamScope2.AerodromeWarning:
                    result = true;
                    break;
            }

            // A radius of 999 is excluded outright.
            if (notam.Radius == 999)
                return false;

            if (notam.Code2 == "AH")
                return false;

            if (notam.Code1 == "CA")         // CA = designated airway not available
                return false;

            if (notam.Code1[0] == 'S')      // S* = summary of, any category
                return false;

            if (notam.Code1[0] == 'N')      // N* = automatic terminal information service, any category
                return false;

            if (notam.Code1 == "AE" && notam.Code2 == "XX")     // AE XX = Any ATC facility, all categories
                return false;

            return result;
        }

        /// <summary>
        /// Returns true only for Code1 "RT" with Code2 CA, AK, AL or AO; every other code returns
        /// false.
        /// </summary>
        bool IsNotamTra(Notam notam)
        {
            if (notam.Code1 != "RT")
                return false;

            switch (notam.Code2)
            {
                case "CA":      // RT CA = Cancelled Transponder mand./Rec Area
                    return true;
                case "AK":      // RT AK = transponder mand./rec area established
                case "AL":      // RT AL = transponder mand./rec area activated
                case "AO":      // RT AO = transponder mand./rec area operational
                    return true;
                case "CH":      // RT CH = Transponder mand./rec area changed
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Traffic passes when the Vfr option admits Vfr or IfrVfr NOTAMs, or the Ifr option admits
        /// Ifr or IfrVfr ones; with the defaults (Vfr on, Ifr off), pure IFR NOTAMs fail. Dates
        /// pass when the NOTAM starts before MaxDate and ends at or after MinDate, or has an
        /// estimated end.
        /// </summary>
        public bool NotamPassesGeneralFilters(Notam notam)
        {
            // Check Traffic options
            bool passesTraffic = mappingOptions.Vfr && (notam.Traffic2 == NotamTraffic2.IfrVfr || notam.Traffic2 == NotamTraffic2.Vfr)
                                 || mappingOptions.Ifr && (notam.Traffic2 == NotamTraffic2.Ifr || notam.Traffic2 == NotamTraffic2.IfrVfr);

            // Check date options
            bool passesDate = notam.EffectiveDate < this.mappingOptions.MaxDate && (notam.UntilDate >= this.mappingOptions.MinDate || notam.UntilEstimated);

            // Unknown and Checklist scopes are rejected.
            bool passesScope = (notam.Scope2 != NotamScope2.Unknown && notam.Scope2 != NotamScope2.Checklist);

            bool passesSize = true;

            if (passesTraffic && passesDate && passesScope && passesSize)
                return true;
            return false;
        }

        /// <summary>
        /// Rebuilds filteredNotams from every briefing, keeping one copy of NOTAMs that compare
        /// equal, then refreshes the map.
        /// </summary>
        private void FilterNotams()
        {
            this.filteredNotams.Clear();

            Dictionary<Notam, FirBriefing> notamBriefings = new Dictionary<Notam, FirBriefing>();
            Dictionary<Notam, bool> notams = new Dictionary<Notam, bool>();
            foreach (FirBriefing firBriefing in firBriefings)
            {
                foreach (Notam notam in firBriefing.Notams)
                {
                    if (NotamPassesGeneralFilters(notam))
                    {
                        // A duplicate replaces the kept copy only when its briefing's ValidAt is
                        // strictly later; on a tie the first copy seen stays.
                        if (notams.ContainsKey(notam))
                        {
                            FirBriefing olderFirBriefing = notamBriefings[notam];
                            if (firBriefing.ValidAt > olderFirBriefing.ValidAt)
                            {
                                notams.Remove(notam);
                                notamBriefings.Remove(notam);
                            }
                            else
                                continue;
                        }

                        notams[notam] = true;
                        notamBriefings[notam] = firBriefing;
                    }
                }
            }

            // The filtered list is replaced in place, so holders of FilteredNotams see the new
            // contents.
            this.filteredNotams.AddRange(notams.Keys);

            BuildMappedNotams();
        }

        /// <summary>
        /// Hidden NOTAMs are skipped. A NOTAM with an airspace override contributes that override's
        /// Airspace entities instead of itself; otherwise the NOTAM is mapped only if it passes the
        /// general mapping filters. The size filter is not applied here.
        /// </summary>
        private void BuildMappedNotams()
        {
            // Bracketing the removal and addition lets the map data treat the swap as one change.
            mapData.BeginChanges();

            if (this.mappedEntities.Length != 0)
                mapData.RemoveEntities(mappedEntities);

            List<AirspaceEntity> newEntities = new List<AirspaceEntity>(filteredNotams.Count);
            foreach (Notam notam in filteredNotams)
                if (!IsNotamHidden(notam))
                {
                    var ar = notam.OverrideRepresentation as NotamAirspaceRepresentation;
                    if (ar != null)
                        newEntities.AddRange(ar.Airspace);
                    else if (NotamPassesGeneralMappingFilters(notam))
                        newEntities.Add(notam);
                }
            mappedEntities = newEntities.ToArray();
            mapData.AddEntities(mappedEntities);

            mapData.EndChanges();
        }

        protected virtual void OnNotamsChanged(EventArgs e)
        {
            if (NotamsChanged != null)
                NotamsChanged(this, e);
        }

        /// <summary>
        /// A timestamp counts as valid for under 24 hours after it.
        /// </summary>
        public static bool IsTimestampStillValid(DateTime timestamp)
        {
            return (DateTime.UtcNow - timestamp).TotalHours < 24;
        }

        /// <summary>
        /// Adds five minutes of slack; for example, a 60-minute refresh rate becomes eligible 65
        /// minutes after the timestamp.
        /// </summary>
        public static bool IsTimestampEligibleForRefresh(DateTime timestamp, int refreshRateMinutes)
        {
            return (DateTime.UtcNow - timestamp).TotalMinutes >= refreshRateMinutes + 5;
        }

        public FirBriefing GetPackageForFir(IcaoEntity fir)
        {
            foreach (FirBriefing firBriefing in firBriefings)
                if (firBriefing.Fir == fir)
                    return firBriefing;
            return null;
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while briefings are added or removed, as Add
        /// does.
        /// </summary>
        public IEnumerable<FirBriefing> GetPackages()
        {
            return firBriefings.ToArray();
        }

        /// <summary>
        /// Throws when the briefing is not held; otherwise it drops that briefing's cached
        /// representations, re-filters, and detaches its NOTAMs from this manager.
        /// </summary>
        public void Remove(FirBriefing package)
        {
            if (!firBriefings.Contains(package))
                throw new ArgumentOutOfRangeException();

            lock (sync)
            {
                foreach (Notam notam in package.Notams)
                    if (implicitRepresentations.ContainsKey(notam))
                        implicitRepresentations.Remove(notam);
            }

            firBriefings.Remove(package);
            FilterNotams();
            foreach (Notam notam in package.Notams)
                notam.manager = null;

            // Add sets suspendEvents while replacing a briefing, so only Add's own NotamsChanged
            // is raised.
            if (!suspendEvents)
                OnNotamsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A briefing whose FIR already has one that is at least as recent is ignored silently,
        /// with no event; an older one is removed first.
        /// </summary>
        public void Add(FirBriefing package)
        {
            // Enumerates the copy from GetPackages because Remove modifies firBriefings inside
            // this loop.
            foreach (FirBriefing existingBriefing in GetPackages())
                if (existingBriefing.Fir == package.Fir)
                {
                    if (existingBriefing.ValidAt >= package.ValidAt)
                        return;
                    else
                    {
                        this.suspendEvents = true;
                        try
                        {
                            Remove(existingBriefing);
                        }
                        finally
                        {
                            this.suspendEvents = false;
                        }
                    }
                }
            foreach (Notam notam in package.Notams)
                notam.manager = this;
            firBriefings.Add(package);
            // Must run before FilterNotams so NOTAMs whose hidden state is dropped can reappear on
            // the map in the same rebuild.
            RemoveHiddenNotamsBasedOnNewBriefing(package);
            FilterNotams();
            OnNotamsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A hidden NOTAM of this FIR that is absent from the new briefing is no longer hidden;
        /// matches are collected first because the dictionary cannot change while it is enumerated.
        /// </summary>
        void RemoveHiddenNotamsBasedOnNewBriefing(FirBriefing package)
        {
            List<Notam> toRemove = new List<Notam>();
            foreach (Notam hiddenNotam in this.hiddenNotams.Keys)
            {
                if (hiddenNotam.BelongsToFir(package.Fir) && !package.Notams.Contains(hiddenNotam))
                    toRemove.Add(hiddenNotam);
            }
            foreach (Notam implicitNotam in toRemove)
                this.hiddenNotams.Remove(implicitNotam);
        }

        /// <summary>
        /// Marks every airspace reference representation, both cached and override, as unresolved
        /// so it resolves again against the changed airspace.
        /// </summary>
        internal void NotifyAirspaceChanged()
        {
            lock (sync)
            {
                foreach (NotamRepresentation r in implicitRepresentations.Values)
                {
                    NotamAirspaceReferenceRepresentation refRepr = r as NotamAirspaceReferenceRepresentation;
                    if (refRepr != null)
                        refRepr.Resolved = false;
                }
                foreach (FirBriefing firBriefing in this.firBriefings)
                    foreach (Notam notam in firBriefing.Notams)
                    {
                        NotamAirspaceReferenceRepresentation refRepr = notam.OverrideRepresentation as NotamAirspaceReferenceRepresentation;
                        if (refRepr != null)
                            refRepr.Resolved = false;
                    }
            }
        }

        /// <summary>
        /// Precedence is the NOTAM's override, then a cached implicit representation, then a newly
        /// created one, which is cached for later calls.
        /// </summary>
        public NotamRepresentation GetOrCreateRepresentation(Notam notam)
        {
            NotamRepresentation result;

            lock (sync)
            {
                if (notam.OverrideRepresentation != null)
                    result = notam.OverrideRepresentation;
                else if (this.implicitRepresentations.TryGetValue(notam, out result))
                    ;
                else
                {
                    result = NotamExtensions.CreateImplicitGraphicalRepresentation(notam);
                    this.implicitRepresentations[notam] = result;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the internal array; it is replaced, not changed, on each rebuild.
        /// </summary>
        public AirspaceEntity[] MappedEntities
        {
            get { return this.mappedEntities; }
        }

        public List<Notam> FilteredNotams
        {
            get { return this.filteredNotams; }
        }

        public NotamMappingOptions MappingOptions
        {
            get { return this.mappingOptions; }
            // Only the event subscription moves to the new options; filtering runs again when the
            // new object raises OptionsChanged.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (value != mappingOptions)
                {
                    if (mappingOptions != null)
                        mappingOptions.OptionsChanged -= OnMappingOptionsChanged;

                    mappingOptions = value;

                    if (mappingOptions != null)
                        mappingOptions.OptionsChanged += OnMappingOptionsChanged;
                }
            }
        }

        /// <summary>
        /// Gets the total number of NOTAMs imported.
        /// </summary>
        /// <returns>
        /// Notam count including duplicates and NOTAMs filtered out of FilteredNotams.
        /// </returns>
        public int GetTotalNotamCount()
        {
            int result = 0;
            foreach (FirBriefing briefing in firBriefings)
                result += briefing.Notams.Count;
            return result;
        }

        /// <summary>
        /// Hidden NOTAMs are restored before the briefings are added, so Add prunes stale hidden
        /// entries and the map built by Add already excludes hidden ones; existing briefings are
        /// kept and are replaced only by newer ones.
        /// </summary>
        public void LoadSerializedState(SerializedNotamState state)
        {
            hiddenNotams.Clear();
            foreach (Notam notam in state.HiddenNotam)
                hiddenNotams[notam] = true;
            foreach (FirBriefing firBriefing in state.FirBriefings)
                Add(firBriefing);
            if (hiddenNotams.Count != 0)
                OnNotamHidingChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Lazily yields the airfield's filtered NOTAMs whose runway reference override applies to
        /// the designator; NOTAMs without that override are skipped.
        /// </summary>
        public IEnumerable<Notam> GetFilteredRunwayNotams(IcaoEntity airfield, string runwayDesignator)
        {
            foreach (Notam notam in GetFilteredAirfieldNotams(airfield))
            {
                NotamRunwayReferenceRepresentation runwayRepresentation = notam.OverrideRepresentation as NotamRunwayReferenceRepresentation;
                if (runwayRepresentation != null && runwayRepresentation.AppliesTo(runwayDesignator))
                    yield return notam;
            }
        }

        /// <summary>
        /// Enumerates the live filtered list, so it reflects the latest filtering and should not be
        /// held across a re-filter.
        /// </summary>
        public IEnumerable<Notam> GetFilteredAirfieldNotams(IcaoEntity airfield)
        {
            foreach (Notam notam in this.FilteredNotams)
                if (notam.AppliesTo(airfield))
                    yield return notam;
        }

        /// <summary>
        /// Guards implicitRepresentations and the resolved flags of representations.
        /// </summary>
        object sync;
        /// <summary>
        /// Set only by Add while it removes an older briefing.
        /// </summary>
        bool suspendEvents;
    }

    /// <summary>
    /// Carries a deserialized result until LoadSerializedState applies it.
    /// </summary>
    public class SerializedNotamState
    {
        public FirBriefing[] FirBriefings;
        public Notam[] HiddenNotam;

        public SerializedNotamState(FirBriefing[] firBriefings, Notam[] hiddenNotam)
        {
            this.FirBriefings = firBriefings;
            this.HiddenNotam = hiddenNotam;
        }
    }

    /// <summary>
    /// Mapping filter settings; property setters notify only on real change, and date updates are
    /// grouped between BeginChanges and EndChanges.
    /// </summary>
    public class NotamMappingOptions : BufferedOptions
    {
        public NotamMappingOptions()
        {
            this.SetUnspecifiedPlanningDates();
        }

        public DateTime LastNotamHideDate
        {
            get { return this.lastNotamHideDate; }
            set { this.lastNotamHideDate = value; }
        }

        /// <summary>
        /// True once the last hide is more than 28 days old, and always true while the hide date is
        /// MinValue.
        /// </summary>
        public bool ShowSwipeRightHint
        {
            get
            {
                return lastNotamHideDate.AddDays(28) < DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Manual dates are allowed only when the journey has no takeoff time, shown by MinValue.
        /// </summary>
        public static bool ShouldAllowManualDates(Journey journey)
        {
            return journey.TakeoffTime == DateTime.MinValue;
        }

        /// <summary>
        /// Example: at 14:37 UTC on day D, MinDate becomes D 14:00 and MaxDate D+1 23:59, and the
        /// dates count as not set manually.
        /// </summary>
        public void SetUnspecifiedPlanningDates()
        {
            this.BeginChanges();
            DateTime today = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, 0, 0);
            today = DateTime.SpecifyKind(today, DateTimeKind.Utc);
            this.SetMinDate(today);
            this.SetMaxDate(DateTime.UtcNow.Date.AddDays(2).AddMinutes(-1));
            this.datesSetManually = false;
            this.EndChanges();
        }

        public void SetGeneralDates(int hoursAhead, bool datesSetManually)
        {
            this.BeginChanges();
            DateTime today = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, 0, 0);
            today = DateTime.SpecifyKind(today, DateTimeKind.Utc);
            this.SetMinDate(today);
            // Example: six hours ahead at 14:37 UTC gives 14:00 to 19:59.
            this.SetMaxDate(today.AddHours(hoursAhead).AddMinutes(-1));
            this.datesSetManually = datesSetManually;
            this.EndChanges();
        }

        public void SetSpecificDates(DateTime start, DateTime finish, bool datesSetManually)
        {
            this.BeginChanges();
            this.SetMinDate(start);
            this.SetMaxDate(finish);
            this.datesSetManually = datesSetManually;
            this.EndChanges();
        }

        public bool DatesSetManually
        {
            get { return this.datesSetManually; }
        }

        public double MaximumRadius
        {
            get { return this.maximumRadius; }
            set
            {
                // Clamps to at least 10; for example, setting 5 stores 10.
                value = Math.Max(value, 10.0);
                if (value != this.maximumRadius)
                {
                    this.maximumRadius = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public bool Vfr
        {
            get { return vfr; }
            set
            {
                if (value != vfr)
                {
                    vfr = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool Ifr
        {
            get { return ifr; }
            set
            {
                if (value != ifr)
                {
                    ifr = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public DateTime MinDate
        {
            get { return this.minDate; }
        }

        void SetMinDate(DateTime value)
        {
            if (value != this.minDate)
            {
                this.minDate = value;
                NotifyPropertyChanged();
            }
        }

        public DateTime MaxDate
        {
            get { return maxDate; }
        }

        void SetMaxDate(DateTime value)
        {
            if (value != maxDate)
            {
                maxDate = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults admit VFR but not pure IFR NOTAMs, with a maximum radius of 15.
        /// </summary>
        bool vfr = true;
        bool ifr = false;
        bool datesSetManually = false;
        DateTime minDate, maxDate;
        double maximumRadius = 15;
        DateTime lastNotamHideDate = DateTime.MinValue;
    }
}
