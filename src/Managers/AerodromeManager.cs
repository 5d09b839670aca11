using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// Manages the loading of Aerodrome data.
    /// </summary>
    public class AerodromeManager : PositionEntityManager<Aerodrome>
    {
        // Lookup for all Aerodromes (used for runway lookups)
        Dictionary<IcaoEntity, Aerodrome> aerodromesByIcao;

        /// <summary>
        /// Creates a new <see cref="AerodromeManager"/> instance.
        /// </summary>
        /// <param name="entityLoader"> The <see cref="MapDataManager"/> that is responsible for drawing entities that are
        /// managed by this manager on a <see cref="MapControl"/> (or <see cref="MapRenderer"/> if it is being
        /// drawn using <see cref="GdiMapGraphics"/>).</param>
        public AerodromeManager(MapDataManager entityLoader)
            : base(entityLoader)
        {
            // Keyed by IcaoEntity, so a later aerodrome with the same ICAO code replaces the
            // earlier one.
            aerodromesByIcao = new Dictionary<IcaoEntity, Aerodrome>();
        }

        /// <summary>
        /// Merges databases together, granting priority to the primary manager.
        /// </summary>
        /// <param name="primaryManager">The primary manager, which takes priority if a conflicting
        /// entry is found</param>
        /// <param name="secondaryManager">The secondary manager, which will use its entry if
        /// there is no conflicting entry in the primary manager</param>
        /// <param name="conflictThreshold">The distance under which a waypoint is considered
        /// to be conflicting with one in the primary manager</param>
        /// <returns>The merged manager</returns>
        public static IEnumerable<Aerodrome> Merge(AerodromeManager primaryManager, AerodromeManager secondaryManager, double conflictThreshold)
        {
            // Start by creating an array containing all the data from the primary manager
            List<Aerodrome> entities = new List<Aerodrome>(primaryManager);

            // Look through all airports in the secondary manager, ensuring that they are
            // not in the primary manager or too close to an existing one, then add them to the array
            foreach (Aerodrome aerodrome in secondaryManager)
            {
                // Check if this is already in the first database
                Aerodrome foundAirport = primaryManager.FindNearest(aerodrome.Position,
                    conflictThreshold);

                // A secondary aerodrome is added only when no primary aerodrome lies within
                // conflictThreshold of it; matching ICAO codes alone do not count.
                if (foundAirport == null)
                {
                    entities.Add(aerodrome);
                }
            }

            return entities;
        }

        protected override void EntitiesAdded(Aerodrome[] entities)
        {
            foreach (Aerodrome aerodrome in entities)
            {
                if (aerodrome.IcaoEntity != null)
                {
                    // Aerodromes without an ICAO entity are not indexed and cannot be found by
                    // FindByIcao.
                    aerodromesByIcao[aerodrome.IcaoEntity] = aerodrome;
                }
            }
        }

        protected override void EntitiesRemoved(Aerodrome[] entities)
        {
            foreach (Aerodrome aerodrome in entities)
            {
                // Removing an aerodrome drops its ICAO entry only while the entry is this
                // aerodrome, not a different one added later with the same code.
                Aerodrome indexed;
                if ((aerodrome.IcaoEntity != null) && aerodromesByIcao.TryGetValue(aerodrome.IcaoEntity, out indexed) && indexed == aerodrome)
                {
                    aerodromesByIcao.Remove(aerodrome.IcaoEntity);
                }
            }
        }

        /// <summary>
        /// Finds the aerodrome corresponding to the given ICAO entity
        /// </summary>
        /// <param name="icao">The ICAO of the aerodrome to find</param>
        /// <returns>The aerodrome, or null if not found</returns>
        public Aerodrome FindByIcao(IcaoEntity icao)
        {
            Aerodrome foundAerodrome;

            // Passing null throws, because Dictionary does not accept null keys.
            if (aerodromesByIcao.TryGetValue(icao, out foundAerodrome))
            {
                return foundAerodrome;
            }

            return null;
        }
    }
}
