/*
 * Entity managers for radio aids, visual and instrument reporting points, and spot elevations,
 * each built on the shared position-entity manager base. Instrument reporting points are not
 * mapped as they load. Instead, every change of the loaded set rebuilds a position lookup and
 * replaces the map entities with one point per position. Spot elevations answer region queries for
 * the highest point.
 */
using System;
using System.Collections;
using Garvelix.Aviation;
using System.Collections.Generic;
using Garvelix.Mapping.Managers;
using Garvelix.Mapping;

#pragma warning disable 1591

namespace Garvelix.Aviation.Managers
{
    public class RadioAidManager : PositionEntityManager<RadioAid>
    {
        public RadioAidManager(MapDataManager entityLoader)
			: base(entityLoader)
        {
        }

        /// <summary>
        /// Scans every loaded aid and matches identifiers exactly, so several aids can share one
        /// identifier; an empty list is returned when none match.
        /// </summary>
        public IList<RadioAid> Find(string identifier)
        {
            List<RadioAid> found = new List<RadioAid>();
            foreach (RadioAid rad in this)
                if (rad.Identifier == identifier)
                    found.Add(rad);
            return found;
        }
    }

    public class VisualReportingPointManager : PositionEntityManager<VisualReportingPoint>
    {
        public VisualReportingPointManager(MapDataManager entityLoader)
			: base(entityLoader)
        {
        }
    }

    public class InstrumentReportingPointManager : PositionEntityManager<InstrumentReportingPoint>
    {
        public InstrumentReportingPointManager(MapDataManager entityLoader)
			: base(entityLoader)
        {
            // Holds one point per position; it is also the exact set this manager has added to the
            // map data.
            mappedEntities = new Dictionary<EarthPosition, InstrumentReportingPoint>();
        }

        public InstrumentReportingPoint Find(EarthPosition position)
        {
            InstrumentReportingPoint result;
            if (mappedEntities.TryGetValue(position, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Removes the previously added points first, so the map never holds stale ones, then
        /// rebuilds the lookup and adds the new set before raising the base event.
        /// </summary>
        protected override void OnEntitiesChanged(EventArgs e)
        {
            MapDataManager.RemoveEntities(new List<InstrumentReportingPoint>(mappedEntities.Values).ToArray());

            mappedEntities.Clear();
            // When two points share a position, the one enumerated later overwrites the earlier,
            // so only it can be found or drawn.
            foreach (InstrumentReportingPoint irp in this)
                mappedEntities[irp.Position] = irp;

            MapDataManager.AddEntities(new List<InstrumentReportingPoint>(mappedEntities.Values).ToArray());

            base.OnEntitiesChanged(e);
        }

        /// <summary>
        /// Together with the empty unmap override, this leaves map membership entirely to
        /// OnEntitiesChanged.
        /// </summary>
        protected override void MapEntities(InstrumentReportingPoint[] entities)
        {
            // by default, we don't map what we load
        }

        protected override void UnmapEntities(InstrumentReportingPoint[] entities)
        {
            // by default, we don't unmap anything
        }

        public bool Equals(EarthPosition x, EarthPosition y)
        {
            return x == y;
        }

        public int GetHashCode(EarthPosition obj)
        {
            return obj.GetHashCode();
        }

        private Dictionary<EarthPosition, InstrumentReportingPoint> mappedEntities;
    }

    public class SpotElevationManager : PositionEntityManager<SpotElevation>
    {
		public SpotElevationManager(MapDataManager entityLoader)
			: base(entityLoader)
		{
		}

        /// <summary>
        /// Scans every loaded spot under the manager's sync lock and tests elevation before the
        /// costlier containment check.
        /// </summary>
        public SpotElevation GetHighestSpotElevation(EarthClippingRegion region)
        {
            SpotElevation highestSpotElevation = null;
            // Starting at zero means only elevations above zero can be returned, ties keep the
            // first found, and null is returned when no spot in the region qualifies.
            int mostFt = 0;
            lock (sync)
            {
                foreach (SpotElevation spotElevation in this)
                    if (spotElevation.Elevation > mostFt)
                    {
                        PositionGeometry test = (PositionGeometry)spotElevation.Geometry;
                        if (region.Contains(test.Position))
                        {
                            mostFt = spotElevation.Elevation;
                            highestSpotElevation = spotElevation;
                        }
                    }
            }
            return highestSpotElevation;
        }
    }
}
