using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using Garvelix.Mapping;
using System.Globalization;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents an aircraft or flight simulator profile
    /// </summary>
    public class Aircraft
    {
        static Aircraft _default;
        string name = string.Empty;
        string registration = string.Empty;
        FuelType fuelType;
        FuelType alternateFuelType = FuelType.None;
        FuelMeasurementType fuelMeasurementType;
        LiquidVolumeType fuelMeasurementVolumeType;
        MassType fuelMeasurementMassType;
        int bulkChangeCount;
        VerticalPosition defaultLevel = new VerticalPosition(3000);
        int serviceCeiling;

        double taxiFuel;
        double landingFuel;

        int holdingMinutes;
        double fuelContingencyMultiplier;
        double hourlyCost;
        bool hourlyCostIncludesFuel;

        WeightBalanceType weightBalanceType;
        double emptyWeight;
        double maximumWeight;
        double emptyArmLon;
        double emptyArmLat;

        AircraftLoadingPointCollection loadingPoints;
        List<KeyValuePair<double, double>> weightCogEnvelope;

        string type = string.Empty;
        string colourMarkings = string.Empty;
        string otherCommsEquipment = string.Empty;
        string otherNavEquipment = string.Empty;
        string pbnEquipment = string.Empty;

        FlightPerformanceClimbProfile climbProfile;
        FlightPerformanceDescentProfile descentProfile;
        List<FlightPerformanceCruiseProfile> performanceProfiles;
        double glideAirspeed;
        double glideRatio;

        AircraftEquipmentList equipmentListCna;
        AircraftEquipmentList equipmentListSurv;

        public event EventHandler PropertiesChanged;
        public event EventHandler WeightsChanged;

        static Aircraft()
        {
            // Default is never null before any caller sets it. It starts as a fresh profile named
            // "Simple Aircraft".
            _default = new Aircraft("Simple Aircraft");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Aircraft"/> class.
        /// </summary>
        /// <param name="name">The aircraft name.</param>
        public Aircraft(string name)
        {
            // Name is set first and rejects null. Properties set through their setters here raise
            // events, but no handler can be subscribed yet.
            Name = name;

            // The collection is given this aircraft as its owner, so loading points can report
            // weight-and-balance changes back to it.
            loadingPoints = new AircraftLoadingPointCollection(this);
            weightCogEnvelope = new List<KeyValuePair<double, double>>();
            equipmentListCna = AircraftEquipmentList.CreateStandardCna();
            equipmentListSurv = AircraftEquipmentList.CreateStandardSurv();
            performanceProfiles = new List<FlightPerformanceCruiseProfile>();

            FuelContingencyMultiplier = 0.05;
            HoldingMinutes = 45;

            TaxiFuel = 8;
            LandingFuel = 5;
            ServiceCeiling = 14300;

            // These fields are assigned directly, bypassing the clamps and the
            // empty-versus-maximum coupling. The values must keep empty weight at or below maximum
            // weight.
            emptyWeight = 669.5023;
            maximumWeight = 1054.6022;
            emptyArmLon = 87.42;
            glideRatio = 12;
            glideAirspeed = 76;

            LoadingPoints.Add(new FuelLoadingPoint("Fuel", 95, 0, 120, 182));
            LoadingPoints.Add(new WeightLoadingPoint("Pilot", 80, 0, 0));
            LoadingPoints.Add(new WeightLoadingPoint("Front Passenger", 80, 0, 0));
            LoadingPoints.Add(new WeightLoadingPoint("Rear Passenger 1", 118.1, 0, 0));
            LoadingPoints.Add(new WeightLoadingPoint("Rear Passenger 2", 118.1, 0, 0));
            LoadingPoints.Add(new WeightLoadingPoint("Baggage", 142.8, 0, 0));

            // The envelope points are listed in order around the boundary, and Find compares them
            // by position, so their order matters.
            WeightCogEnvelope = new List<KeyValuePair<double, double>>
            {
                new KeyValuePair<double, double>(83, 544.3108),
                new KeyValuePair<double, double>(83, 884.5051),
                new KeyValuePair<double, double>(87, 1054.6022),
                new KeyValuePair<double, double>(93, 1054.6022),
                new KeyValuePair<double, double>(93, 544.3108),
            };

            // The climb and descent profiles are assigned through their properties, so their
            // Aircraft back-reference is set and the climb interpolates up to the service ceiling.
            ClimbProfile = new FlightPerformanceClimbProfile("Default", 79, 660, 100, 40, 40);

            // The constructor guarantees at least one cruise profile, which
            // GetDefaultCruiseProfile relies on.
            AddPerformanceProfile(new FlightPerformanceCruiseProfile("2400 RPM", 108, AirspeedType.Indicated, 35));

            DescentProfile = new FlightPerformanceDescentProfile("Default", 95, 20, -1000);
        }

        /// <summary>
        /// Serializes this aircraft to an XML format
        /// </summary>
        /// <returns></returns>
        public byte[] Serialize()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The writer is disposed before ToArray so that its buffered output reaches the
                // stream.
                using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
                {
                    AircraftSerializationServices.SerializeAircraft(this, writer, "Aircraft");
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets the default aircraft. This is the most recently selected aircraft, NOT inter-application sharable
        /// </summary>
        /// <value>The default aircraft.</value>
        public static Aircraft Default
        {
            set
            {
                _default = value;
            }
            get
            {
                return _default;
            }
        }

        /// <summary>
        /// Gets a <see cref="string"/> representation of this aircraft
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string str = Name;

            if (Registration.Length > 0)
                str += " (" + Registration + ")";

            return str;
        }

        /// <summary>
        /// Finds a suitable match for an aircraft in the aircraft library with the specified properties
        /// </summary>
        /// <param name="aircraftLibrary">The aircraft library.</param>
        /// <param name="storedAircraft">The stored aircraft properties.</param>
        /// <param name="propertyMismatch"></param>
        /// <returns></returns>
        public static Aircraft Find(IEnumerable<Aircraft> aircraftLibrary, Aircraft storedAircraft, out bool propertyMismatch)
        {
            propertyMismatch = false;
            Aircraft nameMatch = null;
            Aircraft regMatch = null;
            Aircraft fullMatch = null;
            Aircraft match;

            foreach (var aircraft in aircraftLibrary)
            {
                // Both comparisons ignore case under the invariant culture, so "c172" and "C172"
                // count as the same name.
                int names = StringComparer.InvariantCultureIgnoreCase.Compare(storedAircraft.Name, aircraft.Name);
                int regs = StringComparer.InvariantCultureIgnoreCase.Compare(storedAircraft.Registration, aircraft.Registration);

                // A full match needs a non-empty registration. Two profiles that both have no
                // registration fall through to a name-only match.
                if (names == 0 && regs == 0 && storedAircraft.Registration.Length > 0)
                {
                    // Later library entries overwrite earlier ones, so when several entries
                    // qualify, the last one in enumeration order wins within each category.
                    fullMatch = aircraft;
                }
                else if (names == 0)
                {
                    nameMatch = aircraft;
                }
                else if (regs == 0 && storedAircraft.Registration.Length > 0)
                {
                    regMatch = aircraft;
                }
            }

            // The priority is name plus registration first, then registration alone, then name
            // alone. A registration match beats a name match because the registration identifies
            // the airframe.
            if (fullMatch != null)
            {
                match = fullMatch;
            }
            else
            {
                match = regMatch ?? nameMatch;
            }

            // With no match, propertyMismatch stays false, so callers must check for null before
            // reading the flag.
            if (match == null)
            {
                return null;
            }
            else
            {
                // Each check ORs into the flag, so any single difference marks the match as
                // mismatched. The matched library entry is still returned.
                propertyMismatch |= match.ColourMarkings != storedAircraft.ColourMarkings;
                propertyMismatch |= match.DefaultLevel != storedAircraft.DefaultLevel;
                propertyMismatch |= match.WeightBalanceType != storedAircraft.WeightBalanceType;
                propertyMismatch |= match.EmptyArmLat != storedAircraft.EmptyArmLat;
                propertyMismatch |= match.EmptyArmLon != storedAircraft.EmptyArmLon;
                // Weights allow a difference of less than one unit, so 669.5023 against 669.9
                // still counts as equal. The other doubles are compared exactly.
                propertyMismatch |= Math.Abs(match.EmptyWeight - storedAircraft.EmptyWeight) >= 1;
                propertyMismatch |= Math.Abs(match.MaximumWeight - storedAircraft.MaximumWeight) >= 1;
                propertyMismatch |= match.FuelContingencyMultiplier != storedAircraft.FuelContingencyMultiplier;
                propertyMismatch |= match.FuelMeasurementMassType != storedAircraft.FuelMeasurementMassType;
                propertyMismatch |= match.FuelMeasurementType != storedAircraft.FuelMeasurementType;
                propertyMismatch |= match.FuelMeasurementVolumeType != storedAircraft.FuelMeasurementVolumeType;
                propertyMismatch |= match.FuelType != storedAircraft.FuelType;
                propertyMismatch |= match.GlideAirspeed != storedAircraft.GlideAirspeed;
                propertyMismatch |= match.GlideRatio != storedAircraft.GlideRatio;
                propertyMismatch |= match.HoldingMinutes != storedAircraft.HoldingMinutes;
                propertyMismatch |= match.HourlyCost != storedAircraft.HourlyCost;
                propertyMismatch |= match.HourlyCostIncludesFuel != storedAircraft.HourlyCostIncludesFuel;
                propertyMismatch |= match.LandingFuel != storedAircraft.LandingFuel;
                // The count test comes first and short-circuits, so the per-index comparison only
                // runs on collections of equal length and cannot index past the end of the second
                // one.
                propertyMismatch |= match.LoadingPoints.Count != storedAircraft.LoadingPoints.Count || DoLoadingPointsDiffer(match.LoadingPoints, storedAircraft.LoadingPoints);
                propertyMismatch |= match.OtherCommsEquipment != storedAircraft.OtherCommsEquipment;
                propertyMismatch |= match.OtherNavEquipment != storedAircraft.OtherNavEquipment;
                propertyMismatch |= match.PbnEquipment != storedAircraft.PbnEquipment;
                propertyMismatch |= match.ServiceCeiling != storedAircraft.ServiceCeiling;
                propertyMismatch |= match.TaxiFuel != storedAircraft.TaxiFuel;
                propertyMismatch |= match.Type != storedAircraft.Type;
                // The count check short-circuits here as well, which gives the element-wise
                // comparison lists of equal length.
                propertyMismatch |= match.WeightCogEnvelope.Count != storedAircraft.WeightCogEnvelope.Count || DoesWeightCogEnvelopeDiffer(match.WeightCogEnvelope, storedAircraft.WeightCogEnvelope);

                return match;
            }
        }

        /// <summary>
        /// Compares envelope points pairwise by position, so the same points in a different order
        /// count as a difference. The caller must pass lists where the second is at least as long
        /// as the first.
        /// </summary>
        private static bool DoesWeightCogEnvelopeDiffer(List<KeyValuePair<double, double>> wc1, List<KeyValuePair<double, double>> wc2)
        {
            for (int i = 0; i < wc1.Count; i++)
            {
                if (wc1[i].Key != wc2[i].Key)
                    return true;

                if (wc1[i].Value != wc2[i].Value)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Loading points are compared by index on default value, both lever arms and name.
        /// Reordering the stations counts as a difference, and other members of a loading point are
        /// not compared.
        /// </summary>
        private static bool DoLoadingPointsDiffer(AircraftLoadingPointCollection lp1, AircraftLoadingPointCollection lp2)
        {
            for (int i = 0; i < lp1.Count; i++)
            {
                if (lp1[i].DefaultValue != lp2[i].DefaultValue)
                    return true;

                if (lp1[i].LeverArmLat != lp2[i].LeverArmLat || lp1[i].LeverArmLon != lp2[i].LeverArmLon)
                    return true;

                if (lp1[i].Name != lp2[i].Name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets or Sets the climb profile for the aircraft
        /// </summary>
        public FlightPerformanceClimbProfile ClimbProfile
        {
            get
            {
                return climbProfile;
            }
            set
            {
                // Assigning the current profile again does nothing. Without this check the profile
                // would be detached and then reattached.
                if (value != climbProfile)
                {
                    // The outgoing profile is detached before the new one is attached, so a
                    // profile refers back to at most this aircraft. No change notification is
                    // raised here.
                    if (climbProfile != null)
                        climbProfile.Aircraft = null;

                    climbProfile = value;

                    if (climbProfile != null)
                        climbProfile.Aircraft = this;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the descent profile for the aircraft
        /// </summary>
        public FlightPerformanceDescentProfile DescentProfile
        {
            get
            {
                return descentProfile;
            }
            set
            {
                if (value != descentProfile)
                {
                    if (descentProfile != null)
                        descentProfile.Aircraft = null;

                    descentProfile = value;

                    if (descentProfile != null)
                        descentProfile.Aircraft = this;
                }
            }
        }

        /// <summary>
        /// Gets the cheapest cruise profile
        /// </summary>
        /// <returns></returns>
        public FlightPerformanceCruiseProfile GetCheapestCruiseProfile()
        {
            double lowestFuelBurn = double.MaxValue;
            FlightPerformanceCruiseProfile cheapest = null;

            foreach (FlightPerformanceCruiseProfile profile in performanceProfiles)
            {
                // A strict less-than keeps the earliest profile when fuel burns tie. An empty list
                // returns null.
                if (profile != null && profile.FuelBurn < lowestFuelBurn)
                {
                    lowestFuelBurn = profile.FuelBurn;
                    cheapest = profile;
                }
            }

            return cheapest;
        }

        /// <summary>
        /// Gets the default cruise profile
        /// </summary>
        /// <returns></returns>
        public FlightPerformanceCruiseProfile GetDefaultCruiseProfile()
        {
            // The first profile in insertion order is the default. It throws only when the list is
            // empty, which RemovePerformanceProfile prevents by refusing to remove the last
            // profile.
            foreach (var cruise in performanceProfiles)
            {
                return cruise;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether the specified cruise profile is contained in the aircraft
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public bool HasCruiseProfile(FlightPerformanceCruiseProfile profile)
        {
            return performanceProfiles.Contains(profile);
        }

        /// <summary>
        /// Returns a Cruise profile with the specified text, or null if nothing is found
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public FlightPerformanceCruiseProfile FindCruiseProfile(string text)
        {
            foreach (var cruise in performanceProfiles)
            {
                // Matching ignores case under the invariant culture and returns the first profile
                // whose text matches.
                if (StringComparer.InvariantCultureIgnoreCase.Compare(cruise.Text, text) == 0)
                {
                    return cruise;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns all the Cruise profiles in this aircraft
        /// </summary>
        public IEnumerable<FlightPerformanceCruiseProfile> GetCruiseProfiles()
        {
            // The internal list is returned as is, so callers see later additions and removals.
            return performanceProfiles;
        }

        /// <summary>
        /// Adds a flight performance profile to the list of performance profiles.
        /// </summary>
        /// <param name="profile">The performance profile to add.</param>
        /// <exception cref="ArgumentNullException">profile is null.</exception>
        /// <exception cref="ArgumentException">profile has already been added to this aircraft.
        /// -or-
        /// profile has already been added to another avionics collection.</exception>
        public void AddPerformanceProfile(FlightPerformanceCruiseProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            // The same instance cannot be added twice.
            if (performanceProfiles.Contains(profile))
            {
                throw new ArgumentException("profile");
            }

            // A profile already owned by any aircraft is rejected, including one that has been
            // detached from its list but not cleared. The Aircraft back-reference defines
            // ownership.
            if (profile.Aircraft != null)
            {
                throw new ArgumentException("profile");
            }

            performanceProfiles.Add(profile);
            // The owner is set after the profile is in the list, and only then is the change
            // notification raised.
            profile.Aircraft = this;
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Removes a flight performance profile from this list.
        /// </summary>
        /// <param name="profile">The performance profile to remove.
        /// If this instance doesn't contain profile, no action is taken.</param>
        /// <exception cref="ArgumentNullException">profile is null.</exception>
        /// <exception cref="InvalidOperationException">profile is the only performance profile in the aircraft.
        /// An aircraft must have at least one performance profile in its list.</exception>
        public void RemovePerformanceProfile(FlightPerformanceCruiseProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            // The count is checked before membership. With a single profile this throws even when
            // the argument is not in the list.
            if (performanceProfiles.Count < 2)
            {
                throw new InvalidOperationException();
            }

            // When the profile is not found, nothing happens and no notification is raised.
            if (performanceProfiles.Remove(profile))
            {
                profile.Aircraft = null;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Notifications are suppressed while a bulk change is open, and EndBulkChanges raises one
        /// in their place.
        /// </summary>
        private void NotifyPropertyChanged()
        {
            if (bulkChangeCount == 0)
            {
                OnPropertiesChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts a bulk of changes. Use EndBulkChanges to notify the library in one go
        /// </summary>
        public void BeginBulkChanges()
        {
            // Bulk changes nest. Only the outermost EndBulkChanges raises the event.
            bulkChangeCount++;
        }

        /// <summary>
        /// Ends a bulk of changes
        /// </summary>
        public void EndBulkChanges()
        {
            // The count is clamped at zero, so an unmatched EndBulkChanges cannot drive it
            // negative. Such a call still raises PropertiesChanged.
            bulkChangeCount = Math.Max(bulkChangeCount - 1, 0);
            if (bulkChangeCount == 0)
            {
                // This fires whenever the outermost bulk ends, even if nothing changed inside it.
                OnPropertiesChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PropertiesChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnPropertiesChanged(EventArgs e)
        {
            if (PropertiesChanged != null)
            {
                PropertiesChanged(this, e);
            }
        }

        /// <summary>
        /// Gets or sets the speed that the aircraft can glide with zero power
        /// </summary>
        /// <value>The glide airspeed.</value>
        public double GlideAirspeed
        {
            set
            {
                // The value is clamped to 1 through 500 before comparing. Setting 800 when the
                // stored value is already 500 therefore raises no notification.
                value = Math.Max(value, 1);
                value = Math.Min(value, 500);

                if (value != glideAirspeed)
                {
                    glideAirspeed = value;
                    NotifyPropertyChanged();
                }
            }
            get
            {
                return glideAirspeed;
            }
        }

        /// <summary>
        /// Gets or sets the gliding efficiency ratio
        /// </summary>
        /// <value>The glide ratio.</value>
        public double GlideRatio
        {
            set
            {
                // Clamped to 1 through 100. A ratio of 12 means 12 units forward per unit of
                // height lost.
                value = Math.Max(value, 1);
                value = Math.Min(value, 100);

                if (value != glideRatio)
                {
                    glideRatio = value;
                    NotifyPropertyChanged();
                }
            }
            get
            {
                return glideRatio;
            }
        }

        /// <summary>
        /// Gets the equipment list for CNA
        /// </summary>
        /// <value>The equipment list CNA.</value>
        public AircraftEquipmentList EquipmentListCna
        {
            get
            {
                return equipmentListCna;
            }
        }

        /// <summary>
        /// Gets the equipment list for SURV
        /// </summary>
        /// <value>The equipment list SURV.</value>
        public AircraftEquipmentList EquipmentListSurv
        {
            get
            {
                return equipmentListSurv;
            }
        }

        /// <summary>
        /// Gets or sets the string of letters to be shown when filing a flight plan in the PBN input field
        /// </summary>
        /// <value>The PBN equipment.</value>
        public string PbnEquipment
        {
            get
            {
                return pbnEquipment;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // The value is stored upper-cased, so setting "b2" reads back as "B2". A change of
                // case alone raises no notification.
                value = value.ToUpper(CultureInfo.InvariantCulture);
                if (value != pbnEquipment)
                {
                    pbnEquipment = value;
                    // This has the same effect as NotifyPropertyChanged, which suppresses the
                    // event during bulk changes.
                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the string of letters to be shown when filing a flight plan in the OTHER:N/S input field
        /// </summary>
        /// <value>The other comms equipment.</value>
        public string OtherCommsEquipment
        {
            get
            {
                return otherCommsEquipment;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                value = value.ToUpper(CultureInfo.InvariantCulture);
                if (value != otherCommsEquipment)
                {
                    otherCommsEquipment = value;
                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the string of letters to be shown when filing a flight plan in the OTHER:Y/Z input field
        /// </summary>
        /// <value>The other nav equipment.</value>
        public string OtherNavEquipment
        {
            get
            {
                return otherNavEquipment;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                value = value.ToUpper(CultureInfo.InvariantCulture);
                if (value != otherNavEquipment)
                {
                    otherNavEquipment = value;
                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the hourly operational cost of this aircraft
        /// </summary>
        /// <value>The hourly cost.</value>
        public double HourlyCost
        {
            get
            {
                return hourlyCost;
            }
            set
            {
                // Clamped to 0 through 100000, so negative costs become zero.
                value = Math.Max(value, 0);
                value = Math.Min(value, 100000);

                if (value != hourlyCost)
                {
                    hourlyCost = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Specifies whether the hourly cost includes the fuel consumption cost
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [hourly cost includes fuel]; otherwise, <c>false</c>.
        /// </value>
        public bool HourlyCostIncludesFuel
        {
            get
            {
                return hourlyCostIncludesFuel;
            }
            set
            {
                if (value != hourlyCostIncludesFuel)
                {
                    hourlyCostIncludesFuel = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the required fuel contingency mulitplier
        /// </summary>
        /// <value>The fuel contingency multiplier.</value>
        public double FuelContingencyMultiplier
        {
            get
            {
                return fuelContingencyMultiplier;
            }
            set
            {
                // Clamped to 0.05 through 0.25. Setting 0.3 stores 0.25, and setting 0 stores
                // 0.05.
                value = Math.Max(value, 0.05);
                value = Math.Min(value, 0.25);

                if (value != fuelContingencyMultiplier)
                {
                    fuelContingencyMultiplier = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minutes for holding
        /// </summary>
        /// <value>The holding minutes.</value>
        public int HoldingMinutes
        {
            get
            {
                return holdingMinutes;
            }
            set
            {
                // Clamped to 10 through 60 minutes. The constructor's 45 lies inside this range.
                value = Math.Max(value, 10);
                value = Math.Min(value, 60);

                if (value != holdingMinutes)
                {
                    holdingMinutes = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the default level of this aircraft
        /// </summary>
        public VerticalPosition DefaultLevel
        {
            get
            {
                return defaultLevel;
            }
            set
            {
                // A level of type None is rejected outright rather than clamped.
                if (value.Type == VerticalPositionType.None)
                {
                    throw new ArgumentException();
                }

                // Negative levels are raised to zero before the equality test, so -500 is stored
                // as 0.
                value.Value = Math.Max(value.Value, 0);

                if (value != defaultLevel)
                {
                    defaultLevel = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the aircraft type (ICAO code)
        /// </summary>
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // The value is truncated to four characters before upper-casing. For example,
                // "c172sp" becomes "C172".
                if (value.Length > 4)
                    value = value.Substring(0, 4);
                value = value.ToUpper(CultureInfo.InvariantCulture);

                if (value != type)
                {
                    type = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the colour markings of the aircraft.
        /// Used when filing a flight plan
        /// </summary>
        public string ColourMarkings
        {
            get
            {
                return colourMarkings;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // The value is truncated to 60 characters, then upper-cased.
                if (value.Length > 60)
                    value = value.Substring(0, 60);
                value = value.ToUpper(CultureInfo.InvariantCulture);

                if (value != colourMarkings)
                {
                    colourMarkings = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Registration of the aircraft
        /// </summary>
        public string Registration
        {
            get
            {
                return registration;
            }
            set
            {
                // The registration is stored upper-cased. Find compares registrations ignoring
                // case in any event.
                value = value.ToUpper(CultureInfo.InvariantCulture);

                if (value != registration)
                {
                    registration = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of this aircraft
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // The name is stored as given, without changing case. Find compares names ignoring
                // case.
                if (value != name)
                {
                    name = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Called by owned sub-objects so that their edits surface as a change of this aircraft,
        /// and these are also held back during bulk changes.
        /// </summary>
        internal void NotifySubPropertyChanged()
        {
            if (bulkChangeCount == 0)
            {
                OnPropertiesChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the service ceiling in feet
        /// </summary>
        public int ServiceCeiling
        {
            get
            {
                return serviceCeiling;
            }
            set
            {
                // Clamped to 5000 through 60000 feet.
                value = Math.Max(value, 5000);
                value = Math.Min(value, 60000);

                if (value != serviceCeiling)
                {
                    serviceCeiling = value;
                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Fuel measurement unit text, e.g. gal or kg
        /// </summary>
        public string GetFuelUnits()
        {
            FormattingOptions fo = CreateFuelFormatting();
            // Any measurement type other than Volume is labelled with mass units here.
            return this.FuelMeasurementType == FuelMeasurementType.Volume ? fo.GetLiquidVolumeUnits() : fo.GetMassUnits();
        }

        /// <summary>
        /// Creates a dedicated formatting options object for this aircraft profile
        /// </summary>
        /// <returns></returns>
        public FormattingOptions CreateFuelFormatting()
        {
            // A new options object is built on every call, so the current unit settings are always
            // picked up.
            return new FormattingOptions { LiquidVolumeType = FuelMeasurementVolumeType, MassType = FuelMeasurementMassType };
        }

        /// <summary>
        /// Formats a fuel quantity using volume or mass units according to the fuelMeasurementType property
        /// </summary>
        public string FormatFuel(double fuel)
        {
            return FormatFuel(fuel, true);
        }

        /// <summary>
        /// Formats a fuel quantity using volume or mass units according to the fuelMeasurementType property
        /// </summary>
        /// <param name="fuel">the amount to format</param>
        /// <param name="showUnits">whether to add fuel units</param>
        public string FormatFuel(double fuel, bool showUnits)
        {
            FormattingOptions fo = CreateFuelFormatting();

            // Only Weight selects mass. Every other measurement type formats as liquid volume.
            if (this.FuelMeasurementType == FuelMeasurementType.Weight)
                return fo.FormatMass(fuel, showUnits);
            else
                return fo.FormatLiquidVolume(fuel, showUnits);
        }

        /// <summary>
        /// Converts the specified fuel in US gallons to the unit defined in this aircraft profile
        /// </summary>
        /// <param name="fuel"></param>
        /// <returns></returns>
        public double ConvertFuel(double fuel)
        {
            FormattingOptions fo = CreateFuelFormatting();

            // Weight converts as mass, and every other type converts as liquid volume. The input
            // is in US gallons, as the summary states.
            if (this.FuelMeasurementType == FuelMeasurementType.Weight)
                return fo.ConvertMass(fuel);
            else
                return fo.ConvertLiquidVolume(fuel);
        }

        /// <summary>
        /// Converts the specified fuel in aircraft profile fuel units back to US gallons
        /// </summary>
        /// <param name="fuel"></param>
        /// <returns></returns>
        public double ConvertFuelBack(string fuel)
        {
            FormattingOptions fo = CreateFuelFormatting();

            if (this.FuelMeasurementType == FuelMeasurementType.Weight)
                return fo.ConvertMassBack(fuel);
            else
                return fo.ConvertLiquidVolumeBack(fuel);
        }

        /// <summary>
        /// Converts the specified fuel in aircraft profile fuel units back to US gallons
        /// </summary>
        /// <param name="fuel"></param>
        public double ConvertFuelBack(double fuel)
        {
            FormattingOptions fo = CreateFuelFormatting();

            if (this.FuelMeasurementType == FuelMeasurementType.Weight)
                return fo.ConvertMassBack(fuel);
            else
                return fo.ConvertLiquidVolumeBack(fuel);
        }

        /// <summary>
        /// Gets or Sets the unit of measurement to be used for Mass
        /// </summary>
        public MassType FuelMeasurementMassType
        {
            get
            {
                return fuelMeasurementMassType;
            }
            set
            {
                // Undefined enum values, such as a cast integer, are rejected rather than stored.
                if (!Enum.IsDefined(typeof(MassType), value))
                    throw new ArgumentException("value");

                if (value != fuelMeasurementMassType)
                {
                    fuelMeasurementMassType = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or Sets the unit of measurement to be used for Liquid Volume
        /// </summary>
        public LiquidVolumeType FuelMeasurementVolumeType
        {
            get
            {
                return fuelMeasurementVolumeType;
            }
            set
            {
                if (!Enum.IsDefined(typeof(LiquidVolumeType), value))
                    throw new ArgumentException("value");

                if (value != fuelMeasurementVolumeType)
                {
                    fuelMeasurementVolumeType = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or Sets the type of measurement to be used for fuel
        /// </summary>
        public FuelMeasurementType FuelMeasurementType
        {
            get
            {
                return fuelMeasurementType;
            }
            set
            {
                if (!Enum.IsDefined(typeof(FuelMeasurementType), value))
                    throw new ArgumentException("value");

                if (value != fuelMeasurementType)
                {
                    fuelMeasurementType = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the fuel category
        /// </summary>
        public FuelType FuelType
        {
            get
            {
                return fuelType;
            }
            set
            {
                if (!Enum.IsDefined(typeof(FuelType), value))
                    throw new ArgumentException("value");

                if (value != fuelType)
                {
                    fuelType = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the alternate fuel category
        /// </summary>
        public FuelType AlternateFuelType
        {
            get
            {
                return alternateFuelType;
            }
            set
            {
                if (!Enum.IsDefined(typeof(FuelType), value))
                    throw new ArgumentException("value");

                if (value != alternateFuelType)
                {
                    alternateFuelType = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the amount of fuel required for taxiing before takeoff
        /// </summary>
        public double TaxiFuel
        {
            get
            {
                return taxiFuel;
            }
            set
            {
                // The lower bound is 0.1 and there is no upper bound. Zero or negative input
                // becomes 0.1.
                value = Math.Max(value, 0.1);

                if (value != taxiFuel)
                {
                    taxiFuel = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the amount of fuel required for final reserve
        /// </summary>
        public double LandingFuel
        {
            get
            {
                return landingFuel;
            }
            set
            {
                // Zero or negative reserve fuel is raised to 0.1. There is no upper bound.
                value = Math.Max(value, 0.1);

                if (value != landingFuel)
                {
                    landingFuel = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Called by loading points and other weight-and-balance parts. It raises the general
        /// PropertiesChanged event, not WeightsChanged.
        /// </summary>
        internal void NotifyWeightBalanceChanged()
        {
            if (bulkChangeCount == 0)
            {
                OnPropertiesChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the type of weight and balance calculation to perform
        /// </summary>
        public WeightBalanceType WeightBalanceType
        {
            get
            {
                return weightBalanceType;
            }
            set
            {
                if (value != weightBalanceType)
                {
                    weightBalanceType = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the weight of this aircraft when empty
        /// </summary>
        public double EmptyWeight
        {
            get
            {
                return emptyWeight;
            }
            set
            {
                // Clamped to 1 through 100000 before the empty-versus-maximum coupling is applied.
                value = Math.Max(value, 1);
                value = Math.Min(value, 100000);

                if (value != emptyWeight)
                {
                    emptyWeight = value;

                    // Empty weight never exceeds maximum weight. Setting 1200 while the maximum is
                    // 1054.6 raises the maximum to 1200, and only one notification is raised for
                    // both changes.
                    if (emptyWeight > maximumWeight)
                    {
                        maximumWeight = emptyWeight;
                    }

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum weight of this aircraft
        /// </summary>
        public double MaximumWeight
        {
            get
            {
                return maximumWeight;
            }
            set
            {
                value = Math.Max(value, 1);
                value = Math.Min(value, 100000);

                if (value != maximumWeight)
                {
                    maximumWeight = value;

                    // This is the mirror rule. Lowering the maximum below the empty weight pulls
                    // the empty weight down to match.
                    if (maximumWeight < emptyWeight)
                    {
                        emptyWeight = maximumWeight;
                    }

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the empty weight lever arm, i.e. location of empty weight CG on the plane
        /// </summary>
        public double EmptyArmLon
        {
            get
            {
                return emptyArmLon;
            }
            set
            {
                // No range is enforced on the lever arms, so negative or zero values are stored as
                // given.
                if (value != emptyArmLon)
                {
                    emptyArmLon = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the empty weight lever arm, i.e. location of empty weight CG on the plane
        /// </summary>
        public double EmptyArmLat
        {
            get
            {
                return emptyArmLat;
            }
            set
            {
                if (value != emptyArmLat)
                {
                    emptyArmLat = value;

                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the collection of this aircraft's loading points
        /// </summary>
        public AircraftLoadingPointCollection LoadingPoints
        {
            get
            {
                return loadingPoints;
            }
        }

        /// <summary>
        /// Gets the fuel tanks from the loading points, in order of ascending longitude
        /// </summary>
        public IEnumerable<FuelLoadingPoint> GetFuelTanks()
        {
            List<FuelLoadingPoint> list = new List<FuelLoadingPoint>();
            foreach (var point in LoadingPoints)
            {
                var fuelPoint = point as FuelLoadingPoint;
                if (fuelPoint != null)
                {
                    list.Add(fuelPoint);
                }
            }

            // Tanks are sorted by longitudinal arm. List.Sort is not stable, so tanks with equal
            // arms may come back in any order.
            list.Sort((s1, s2) => s1.LeverArmLon.CompareTo(s2.LeverArmLon));
            
            return list;
        }

        /// <summary>
        /// Gets the weight points from the loading points, in order of ascending longitude
        /// </summary>
        public IEnumerable<WeightLoadingPoint> GetWeightPoints()
        {
            List<WeightLoadingPoint> list = new List<WeightLoadingPoint>();
            foreach (var point in LoadingPoints)
            {
                var weightPoint = point as WeightLoadingPoint;
                if (weightPoint != null)
                {
                    list.Add(weightPoint);
                }
            }

            // The same unstable sort applies to weight stations. Stations with equal arms, such as
            // the default pilot and front passenger at 80, have no guaranteed order.
            list.Sort((s1, s2) => s1.LeverArmLon.CompareTo(s2.LeverArmLon));

            return list;
        }

        /// <summary>
        /// Gets or sets the weight-centre of gravity envelope as a set of ordered pairs
        /// </summary>
        public List<KeyValuePair<double, double>> WeightCogEnvelope
        {
            get
            {
                return weightCogEnvelope;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // The comparison is by reference. Editing the current list in place, or assigning
                // the same list again, raises no notification. The list is stored, not copied.
                if (value != weightCogEnvelope)
                {
                    weightCogEnvelope = value;
                    if (bulkChangeCount == 0)
                    {
                        OnPropertiesChanged(EventArgs.Empty);
                    }
                }
            }
        }
    }
}
