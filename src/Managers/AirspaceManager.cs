using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// Manages the loading of airspace data.
    /// </summary>
    /// <remarks>
    /// This manager also provides lookup methods for radio frequencies and flight information regions that are
    /// covered by this manager's airspaces.
    /// </remarks>
    public class AirspaceManager : EntityManager<AirspaceEntity>
    {
        // Lookup for all flight information regions managed by this manager (used for lookups)
        Dictionary<IcaoEntity, AirspaceEntity> flightInformationRegions;

        /// <summary>
        /// Creates a new <see cref="AirspaceManager"/> instance.
        /// </summary>
        /// <param name="entityLoader"> The <see cref="MapDataManager"/> that is responsible for drawing entities that are
        /// managed by this manager on a <see cref="MapControl"/> (or <see cref="MapRenderer"/> if it is being
        /// drawn using <see cref="GdiMapGraphics"/>).</param>
        public AirspaceManager(MapDataManager entityLoader)
            : base(entityLoader)
        {
            flightInformationRegions = new Dictionary<IcaoEntity, AirspaceEntity>();
        }

        /// <summary>
        /// Finds the <see cref="AirspaceEntity">airspace</see>s in the database that have a certain designator.
        /// </summary>
        /// <returns>The airspaces with a certain designator.</returns>
        public IEnumerable<AirspaceEntity> FindAirspace(string designator)
        {
            // This is a linear scan over all airspaces with an exact, case-sensitive comparison.
            foreach (AirspaceEntity airspace in this)
            {
                if (airspace.Identifier == designator)
                {
                    yield return airspace;
                }
            }
        }

        /// <summary>
        /// Finds the FIR that the specified position is within
        /// </summary>
        /// <param name="position">The position to search for a FIR at</param>
        /// <returns>If the position is in a FIR, the ICAO entity designating that FIR; if not, null.</returns>
        public IcaoEntity GetFirFromPoint(EarthPosition position)
        {
            // Try finding an FIR that the point is in
            foreach (AirspaceEntity airspace in this)
            {
                // Check if it is an FIR
                if (airspace.Type == AirspaceType.Fir && IcaoEntity.IsValidIdentifier(airspace.Identifier))
                {
                    // Check if the FIR contains the position
                    if (airspace.Geometry.ClippingRegion.Contains(position))
                    {
                        // The clipping region test only narrows the search; the polygon test below
                        // decides whether the point is inside.
                        EarthPosition[] points = airspace.Geometry.GetPoints();

                        // Do a more extensive check using the untransformed coordinates
                        if ((points != null) && GeometryUtilities.PointInPolygon(points, position))
                        {
                            // Return the FIR's identifier
                            return IcaoEntity.GetIcaoEntity(airspace.Identifier);
                        }
                    }
                }
            }

            // The first matching FIR in enumeration order wins when FIRs overlap.
            return null;
        }

        /// <summary>
        /// Populates the radio services of all airspaces managed by this manager.
        /// </summary>
        /// <param name="airfieldManager">The <see cref="AerodromeManager"/> to search airfield information from</param>
        /// <param name="returnWarnings">Whether to return warnings or not</param>
        /// <returns>The warning messages, or null if warnings were not requested</returns>
        public IEnumerable<string> PopulateRadioServices(AerodromeManager airfieldManager, bool returnWarnings)
        {
            List<string> warningMessages = returnWarnings ? new List<string>() : null;

            foreach (AirspaceEntity airspace in this)
            {
                // Airspaces that already have stations or have no radio contact text are left
                // unchanged.
                if (!airspace.HasRadioStations && (airspace.RadioContact.Length > 0))
                {
                    PopulateRadioService(airspace, airfieldManager, warningMessages);
                }
            }

            return warningMessages;
        }

        private static void PopulateRadioService(AirspaceEntity airspace, AerodromeManager airfieldManager, List<string> warningMessages)
        {
            // Check for an airfield lookup
            IcaoEntity identifier;
            string serviceDesignation;

            // Check if this is a radio station lookup
            if (IsRadioStationLookup(airspace.RadioContact, out identifier, out serviceDesignation))
            {
                // Find the airfield
                Aerodrome airfield = airfieldManager.FindByIcao(identifier);

                if (airfield != null)
                {
                    // Check the radio frequencies
                    foreach (RadioStation frequency in airfield.Frequencies)
                    {
                        // Designations must match exactly, case included.
                        if (frequency.Designation == serviceDesignation)
                        {
                            airspace.RadioStations.Add(frequency);
                        }
                    }

                    // If no radio stations were added, add a warning message
                    if ((airspace.RadioStations.Count == 0) && warningMessages != null)
                    {
                        warningMessages.Add("Radio lookup \"" + airspace.RadioContact + "\" for airspace \"" + airspace.ToString(default(EntityInformationFormattingType)) +
                            "\" failed: airfield " + identifier.Identifier + " has no " + serviceDesignation + " frequency");
                    }
                }
                else if (warningMessages != null)
                {
                    warningMessages.Add("Radio lookup \"" + airspace.RadioContact + "\" for airspace \"" + airspace.ToString(default(EntityInformationFormattingType)) +
                        "\" failed: airfield " + identifier.Identifier + " not found");
                }
            }
            else
            {
                airspace.PopulateDefaultRadioStation();

                // Check if anything was added
                if ((airspace.RadioStations.Count == 0) && warningMessages != null)
                {
                    warningMessages.Add("Radio lookup \"" + airspace.RadioContact + "\" for airspace \"" + airspace.ToString(default(EntityInformationFormattingType)) +
                        "\" failed: input was not in the correct format");
                }
            }
        }

        /// <summary>
        /// Finds wether a string is a radio station lookup query
        /// </summary>
        /// <param name="radioInfo">The value to find</param>
        /// <param name="identifier">The ICAO identifier that is designated by the radio info</param>
        /// <param name="serviceDesignation">The radio service that is called for</param>
        /// <returns>Wether the input value is a valid lookup query</returns>
        public static bool IsRadioStationLookup(string radioInfo, out IcaoEntity identifier, out string serviceDesignation)
        {
            // The check needs four uppercase characters forming a valid ICAO code, then a space,
            // then at least one more character.
            if ((radioInfo.Length >= 6) && (radioInfo[4] == ' ') &&
                IcaoEntity.IsValidIdentifier(radioInfo.Substring(0, 4)) && Char.IsUpper(radioInfo, 0) &&
                    Char.IsUpper(radioInfo, 1) && Char.IsUpper(radioInfo, 2) && Char.IsUpper(radioInfo, 3))
            {
                identifier = IcaoEntity.GetIcaoEntity(radioInfo.Substring(0, 4));
                serviceDesignation = radioInfo.Substring(5);

                // If there's more than one element, chop that off
                if (serviceDesignation.IndexOf(' ') != -1)
                {
                    // Only the first word after the ICAO code is used; "EGLL TWR WEST" gives TWR.
                    serviceDesignation = serviceDesignation.Substring(0, serviceDesignation.IndexOf(' '));
                }

                return true;
            }
            else
            {
                identifier = null;
                serviceDesignation = null;
                return false;
            }
        }

        protected override void EntitiesAdded(AirspaceEntity[] entities)
        {
            base.EntitiesAdded(entities);

            foreach (AirspaceEntity airspace in entities)
            {
                // Check if it is an FIR
                if (airspace.Type == AirspaceType.Fir && IcaoEntity.IsValidIdentifier(airspace.Identifier))
                {
                    // An FIR with the same code as one added earlier replaces it.
                    flightInformationRegions[IcaoEntity.GetIcaoEntity(airspace.Identifier)] = airspace;
                }
            }
        }

        protected override void EntitiesRemoved(AirspaceEntity[] entities)
        {
            base.EntitiesRemoved(entities);

            foreach (AirspaceEntity airspace in entities)
            {
                if (airspace.Type == AirspaceType.Fir && IcaoEntity.IsValidIdentifier(airspace.Identifier))
                {
                    // As with aerodromes, the entry goes only while it is this FIR, not a
                    // different one registered later with the same code.
                    IcaoEntity icao = IcaoEntity.GetIcaoEntity(airspace.Identifier);

                    AirspaceEntity registered;
                    if (flightInformationRegions.TryGetValue(icao, out registered) && registered == airspace)
                    {
                        flightInformationRegions.Remove(icao);
                    }
                }
            }
        }

        /// <summary>
        /// Searches for the flight information region matching a given identifier
        /// </summary>
        /// <param name="identifier">The designator to search for</param>
        /// <returns>The <see cref="AirspaceEntity"/> if found, or null if not</returns>
        public AirspaceEntity GetFlightInformationRegion(IcaoEntity identifier)
        {
            AirspaceEntity foundFlightInformationRegion;

            if (flightInformationRegions.TryGetValue(identifier, out foundFlightInformationRegion))
            {
                return foundFlightInformationRegion;
            }

            return null;
        }
    }
}
