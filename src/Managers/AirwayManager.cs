using System;
using System.Collections;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// Manages the loading of airway data.
    /// </summary>
    public class AirwayManager : IEnumerable<Airway>
    {
        MapDataManager mapData;
        AirspaceManager airspaceManager;
        List<Airway> airways;
        List<ExtraDataPackage<Airway>> airwayPackages;
        /// <summary>
        /// Each package maps to the generated airspaces and segment entities, so RemovePackage can
        /// take back exactly what AddPackage added.
        /// </summary>
        Dictionary<ExtraDataPackage<Airway>, EntityPackage<AirspaceEntity>> mappedAirspace;
        Dictionary<ExtraDataPackage<Airway>, AirwaySegmentGroupEntity[]> mappedSegmentGroups;

        Dictionary<AirwaySegmentGroup, AirwaySegmentGroupEntity> segmentGroupEntityLookup;

        /// <summary>
        /// Creates a new <see cref="AirwayManager"/> instance.
        /// </summary>
        /// <param name="mapData">The <see cref="MapDataManager"/> that is responsible for drawing entities that are
        /// managed by this manager on a <see cref="MapControl"/> (or <see cref="MapRenderer"/> if it is being
        /// drawn using <see cref="GdiMapGraphics"/>).</param>
        /// <param name="airspaceManager">The <see cref="AirspaceManager"/> that manages the airspaces that airways are composed of.</param>
        public AirwayManager(MapDataManager mapData, AirspaceManager airspaceManager)
        {
            this.mapData = mapData;
            this.airspaceManager = airspaceManager;

            airways = new List<Airway>();
            airwayPackages = new List<ExtraDataPackage<Airway>>();
            mappedAirspace = new Dictionary<ExtraDataPackage<Airway>, EntityPackage<AirspaceEntity>>();
            mappedSegmentGroups = new Dictionary<ExtraDataPackage<Airway>, AirwaySegmentGroupEntity[]>();
            segmentGroupEntityLookup = new Dictionary<AirwaySegmentGroup, AirwaySegmentGroupEntity>();
        }

        public event EventHandler AirwaysChanged;

        protected virtual void OnAirwaysChanged(EventArgs e)
        {
            if (AirwaysChanged != null)
            {
                AirwaysChanged(this, e);
            }
        }

        /// <summary>
        /// Searches for airways matching a given designator
        /// </summary>
        /// <param name="designator">The designator to search for</param>
        /// <returns>The <see cref="Airway"/>s matching the given criteria</returns>
        public IEnumerable<Airway> FindAirways(string designator)
        {
            foreach (Airway airway in airways)
            {
                if (airway.Identifier == designator)
                {
                    yield return airway;
                }
            }
        }

        /// <summary>
        /// Finds the <see cref="AirwaySegmentGroupEntity"/> corresponding to a given <see cref="AirwaySegmentGroup"/>
        /// </summary>
        /// <param name="segmentGroup">The segment group to find the corresponding entity for</param>
        /// <returns>The corresponding entity, or null if not found</returns>
        public AirwaySegmentGroupEntity FindSegmentGroupMapping(AirwaySegmentGroup segmentGroup)
        {
            AirwaySegmentGroupEntity segmentGroupEntity;

            if (segmentGroupEntityLookup.TryGetValue(segmentGroup, out segmentGroupEntity))
            {
                return segmentGroupEntity;
            }

            return null;
        }

        static void GetAirwayMappingOutput(ExtraDataPackage<Airway> airwayPackage, out EntityPackage<AirspaceEntity> airspacesToMap,
            out AirwaySegmentGroupEntity[] segmentGroupsToMap)
        {
            List<AirspaceEntity> airspaceList = new List<AirspaceEntity>();
            List<AirwaySegmentGroupEntity> segmentGroupList = new List<AirwaySegmentGroupEntity>();

            foreach (Airway airway in airwayPackage.Entities)
            {
                foreach (AirwaySegmentGroup segmentGroup in airway.SegmentGroups)
                {
                    // Routes (helicopter, VFR, ATS, military and GAFOR) are drawn as lines of their own
                    if (segmentGroup.Type >= AirwayType.HeliRoute && segmentGroup.Type <= AirwayType.GaforRoute)
                    {
                        AirwaySegmentGroupEntity entity = new AirwaySegmentGroupEntity(segmentGroup);
                        segmentGroupList.Add(entity);
                    }

                    // The corridor of a class A to E airway that isn't embedded is loaded as a seperate airspace
                    if (((segmentGroup.Type >= AirwayType.ClassA && segmentGroup.Type <= AirwayType.ClassE) || segmentGroup.Type == AirwayType.ClassETmz) &&
                        !segmentGroup.IsEmbedded)
                    {
                        AirspaceEntity entity = segmentGroup.GetAirspace();
                        airspaceList.Add(entity);
                    }
                }
            }

            // Load correct entities into output arrays
            airspacesToMap = new EntityPackage<AirspaceEntity>(airspaceList.ToArray());
            segmentGroupsToMap = segmentGroupList.ToArray();
        }

        /// <summary>
        /// Adds an airway package to this manager.
        /// </summary>
        /// <param name="airwayPackage">The airway package to add.</param>
        public void AddPackage(ExtraDataPackage<Airway> airwayPackage)
        {
            airwayPackages.Add(airwayPackage);
            airways.AddRange(airwayPackage.Entities);
            // The airway list is updated before mapping, and the change event fires only after the
            // airspaces and entities are registered.
            AddAirwaysToMap(airwayPackage, false);     // Map the changed airway set

            OnAirwaysChanged(EventArgs.Empty);
        }

        void AddAirwaysToMap(ExtraDataPackage<Airway> airways, bool optionsChange)
        {
            EntityPackage<AirspaceEntity> airspacesToMap;
            AirwaySegmentGroupEntity[] segmentGroupsToMap;

            GetAirwayMappingOutput(airways, out airspacesToMap, out segmentGroupsToMap);

            // Adding the same package twice overwrites its mapping, so a later removal takes back
            // only the second set.
            mappedAirspace[airways] = airspacesToMap;
            airspaceManager.AddPackage(airspacesToMap);

            mappedSegmentGroups[airways] = segmentGroupsToMap;
            mapData.AddEntities(segmentGroupsToMap);

            // Also ensure the segment group lookup is updated accordingly
            foreach (AirwaySegmentGroupEntity entity in segmentGroupsToMap)
            {
                // A segment group shared between packages points at the most recently added
                // entity.
                segmentGroupEntityLookup[entity.SegmentGroup] = entity;
            }
        }

        /// <summary>
        /// Removes an airway package from this manager.
        /// </summary>
        public void RemovePackage(ExtraDataPackage<Airway> airwayPackage)
        {
            airwayPackages.Remove(airwayPackage);

            foreach (Airway airway in airwayPackage.Entities)
            {
                airways.Remove(airway);
            }

            // Update airspaces
            EntityPackage<AirspaceEntity> airspacePackageToRemove = mappedAirspace[airwayPackage];
            airspaceManager.RemovePackage(airspacePackageToRemove);
            mappedAirspace.Remove(airwayPackage);

            AirwaySegmentGroupEntity[] segmentGroupsToRemove = mappedSegmentGroups[airwayPackage];

            // Update virtual airspaces
            mapData.RemoveEntities(segmentGroupsToRemove);
            mappedSegmentGroups.Remove(airwayPackage);

            // Ensure airway segment group lookup is updated aswell
            // An entry that a newer package has taken over for the same group stays.
            foreach (AirwaySegmentGroupEntity entity in segmentGroupsToRemove)
            {
                AirwaySegmentGroupEntity mapped;
                if (segmentGroupEntityLookup.TryGetValue(entity.SegmentGroup, out mapped) && mapped == entity)
                    segmentGroupEntityLookup.Remove(entity.SegmentGroup);
            }

            OnAirwaysChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the airway collection.
        /// </summary>
        /// <returns>An enumerator that iterates through the airway collection.</returns>
        public IEnumerator<Airway> GetEnumerator()
        {
            return airways.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return airways.GetEnumerator();
        }
    }
}
