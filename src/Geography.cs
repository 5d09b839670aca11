/*
 * Describes area and line map features built on two-dimensional geometry. Each feature reports a
 * map layer and decides whether to be culled at a given scale. Most ShouldCull overrides first
 * apply their own scale window for the feature type: a ceiling, and for some types a floor. Only
 * when the feature passes that window do they defer to the base GeometryEntity test with the same
 * arguments. TerrainGeography instead runs its own polygon-against-region test for large shapes.
 * NameLine's label ceilings are shared with NamePoint.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Abstract base with a protected constructor. It passes the geometry straight to
	/// GeometryEntity and adds no state.
	/// </summary>
	public abstract class GeographyEntity : GeometryEntity
	{
		protected GeographyEntity (TwoDimensionalGeometry geometry)
			: base (geometry)
		{
		}
	}

	public class GroundCover : GeographyEntity
	{
		private GroundCoverType type;
		/// <summary>
		/// 255 means "not yet computed". MapLayer fills this in from type on its first read and
		/// returns the cached value afterwards.
		/// </summary>
		private byte mapLayer = 255;

		public GroundCover (TwoDimensionalGeometry geometry, GroundCoverType type)
			: base (geometry)
		{
			this.type = type;
		}

		public override int MapLayer
		{
			get
			{
				if (mapLayer == 255)
				{
					// Sand gets layer 0, both inland water types get 5, and every other cover type
					// gets 2. For example, a Trees cover reads 2.
					switch (type)
					{
						case GroundCoverType.Sand:
							mapLayer = 0;
							break;
						case GroundCoverType.InlandWaterBody:
						case GroundCoverType.InlandWaterRiver:
							mapLayer = 5;
							break;
						default:
							mapLayer = 2;
							break;
					}
				}
				return mapLayer;
			}
		}

		public GroundCoverType Type
		{
			get { return type; }
		}

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
		{
			// Each cover type has its own window. For example, Urban at scale 40000 is culled by
			// its floor, at 600000 it passes on to the base test, and at 1200000 it is culled by
			// its ceiling.
			switch (type)
			{
				case GroundCoverType.Sand:
					if (scale > 750000)
						return true;
					break;
				case GroundCoverType.InlandWaterBody:
				case GroundCoverType.InlandWaterRiver:
					if (scale > 2000000)
						return true;
					break;
				case GroundCoverType.Trees:
					if (scale > 2000000 || scale < 50000)
						return true;
					break;
				case GroundCoverType.Urban:
					if (scale > 1000000 || scale < 50000)
						return true;
					break;
				default:
					if (scale > 2000000)
						return true;
					break;
			}

			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}
	}

	public class NameLine : GeographyEntity
	{
		private SceneryLabelType type;
		private string name;

		public NameLine (PolylineGeometry line, SceneryLabelType type, string name)
			: base (line)
		{
			this.type = type;
			this.name = name;
		}

		public override int MapLayer
		{ get { return 6; } }

		public SceneryLabelType Type
		{ get { return type; } }

		public override string Name
		{ get { return name; } }

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
		{
			// Country labels work the other way round from the rest: they are culled below 3000000
			// instead of above a ceiling, so they appear only at 3000000 and above.
			if (type == SceneryLabelType.Country)
			{
				if (scale < 3000000)
					return true;
			}
			else if (scale > GetScaleLimitForLabelInclusion (type))
				return true;

			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}

		/// <summary>
		/// Returns the ceiling scale for a label type; NamePoint uses the same table. Any type not
		/// listed, Country included, falls back to 1000000. NameLine never uses that value for
		/// Country, but NamePoint does.
		/// </summary>
		internal static double GetScaleLimitForLabelInclusion (SceneryLabelType type)
		{
			switch (type)
			{
				case SceneryLabelType.MountainSummit:
					return 250000;
				case SceneryLabelType.Landscape1:
				case SceneryLabelType.Waterscape1:
				case SceneryLabelType.River1:
					return 350000;
				case SceneryLabelType.Landscape2:
				case SceneryLabelType.Waterscape2:
				case SceneryLabelType.River2:
					return 500000;
				case SceneryLabelType.Landscape3:
				case SceneryLabelType.Waterscape3:
				case SceneryLabelType.River3:
					return 750000;
				case SceneryLabelType.Landscape6:
				case SceneryLabelType.Waterscape6:
					return 1500000;
				default:
					return 1000000;
			}
		}
	}

	public class River : GeographyEntity
	{
		private RiverType type;

		/// <summary>
		/// The size argument becomes the river type, which picks the scale ceiling in ShouldCull.
		/// </summary>
		public River (RiverType size, PolylineGeometry geometry)
			: base (geometry)
		{
			this.type = size;
		}

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile,
			double scale, float smallestDetailSize)
		{
			// SmallLE500K shares its case with default, so any unlisted river type gets the 500000
			// ceiling. TinyLE350K still matches its own case even though it comes after default,
			// because case order does not affect matching in C#.
			switch (type)
			{
				case RiverType.LargeLE1M:
					if (scale > 1000000)
						return true;
					break;
				case RiverType.MediumLE750K:
					if (scale > 750000)
						return true;
					break;
				case RiverType.SmallLE500K:
				default:
					if (scale > 500000)
						return true;
					break;
				case RiverType.TinyLE350K:
					if (scale > 350000)
						return true;
					break;
			}

			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}

		public override int MapLayer
		{ get { return 4; } }

		public RiverType Type
		{ get { return type; } }
	}

	public class Road : GeographyEntity
	{
		private RoadType type;
		private bool median;

		public Road (RoadType type, bool median, PolylineGeometry geometry)
			: base (geometry)
		{
			this.type = type;
			this.median = median;
		}

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile,
			double scale, float smallestDetailSize)
		{
			// Road types not listed here have no ceiling of their own and go straight to the base
			// test.
			switch (type)
			{
				case RoadType.Motorway:
				case RoadType.Trunk:
				case RoadType.Primary:
				case RoadType.Tunnel:
					if (scale > 1000000)
						return true;
					break;
				case RoadType.Secondary:
					if (scale > 350000)
						return true;
					break;
				case RoadType.SlipRoad:
				case RoadType.Local:
					if (scale > 250000)
						return true;
					break;
			}

			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}

		/// <summary>
		/// Slip roads get layer 5; every other road type gets 6.
		/// </summary>
		public override int MapLayer
		{ get { return Type == RoadType.SlipRoad ? 5 : 6; } }

		public RoadType Type
		{ get { return type; } }

		public bool Median
		{ get { return median; } }
	}

	public class Railway : GeographyEntity
	{
		private RailwayFlags flags;

		public Railway (RailwayFlags flags, TwoDimensionalGeometry geometry)
			: base (geometry)
		{
			this.flags = flags;
		}

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile,
			double scale, float smallestDetailSize)
		{
			// One ceiling applies whatever the flags are; the flags play no part in culling.
			if (scale > 1000000)
				return true;
			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}

		public override int MapLayer
		{ get { return 7; } }

		public RailwayFlags Flags
		{ get { return flags; } }
	}

	public class BuiltUpGeography : GeographyEntity
	{
		public BuiltUpGeography (TwoDimensionalGeometry geometry)
			: base (geometry)
		{
		}

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile,
			double scale, float smallestDetailSize)
		{
			// Culled outside the band 50000..1000000. Because || short-circuits, the base test
			// runs only when the scale is inside the band.
			return scale > 1000000 || scale < 50000
				|| base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}

		public override int MapLayer
		{ get { return 3; } }
	}

	public class TreesGeography : GeographyEntity
	{
		public TreesGeography (TwoDimensionalGeometry geometry)
			: base (geometry)
		{
		}

		public override int MapLayer
		{ get { return 2; } }

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile,
			double scale, float smallestDetailSize)
		{
			// The floor here is inclusive and higher than GroundCover's Trees floor. A scale of
			// exactly 100000 is culled here, while a GroundCover of type Trees at 100000 is not.
			if (scale > 1000000 || scale <= 100000)
				return true;
			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}
	}

	public class Sand : GeographyEntity
	{
		public Sand (TwoDimensionalGeometry geometry)
			: base (geometry)
		{
		}

		public override int MapLayer
		{ get { return 0; } }

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile,
			double scale, float smallestDetailSize)
		{
			// Uses the same 750000 ceiling as a GroundCover of type Sand.
			if (scale > 750000)
				return true;
			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}
	}

	public class TerrainGeography : GeographyEntity
	{
		private string name;
		private string countryCode;
		private bool isWorldView = false;
		/// <summary>
		/// Defaults to AllViews, so neither view check in ShouldCull applies unless the internal
		/// setter changes it.
		/// </summary>
		private TerrainClipping clipping = TerrainClipping.AllViews;

		public TerrainGeography (string name, string countryCode, TwoDimensionalGeometry geometry)
			: base (geometry)
		{
			this.name = name;
			this.countryCode = countryCode;
		}

		public override string Name
		{ get { return name; } }

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
		{
			// The view checks run first. WorldViewOnly shapes are culled at 3000000 and below;
			// LocalViewOnly shapes are culled above 3000000.
			if (Clipping == TerrainClipping.WorldViewOnly && scale <= 3000000)
				return true;
			else if (Clipping == TerrainClipping.LocalViewOnly && scale > 3000000)
				return true;

			// Only test if we're big enough
			if (Geometry.LargestDimension > 500)
			{
				// For large shapes this replaces the base test. The shape counts as visible if any
				// region corner lies inside the polygon (the region sits within the shape) or if
				// any vertex lies inside the region.
				if (!IsInside (clippingRegion))
					return true;
				EarthPosition[] positions = Geometry.GetPoints ();
				// A shape that returns no point list is culled.
				if (positions == null)
					return true;

				if (GeometryUtilities.PointInPolygon (positions, new EarthPosition (clippingRegion.FurthestWest, clippingRegion.FurthestNorth))
					|| GeometryUtilities.PointInPolygon (positions, new EarthPosition (clippingRegion.FurthestEast, clippingRegion.FurthestNorth))
					|| GeometryUtilities.PointInPolygon (positions, new EarthPosition (clippingRegion.FurthestEast, clippingRegion.FurthestSouth))
					|| GeometryUtilities.PointInPolygon (positions, new EarthPosition (clippingRegion.FurthestWest, clippingRegion.FurthestSouth)))
					return false;
				foreach (EarthPosition position in positions)
				{
					if (clippingRegion.Contains (position))
						return false;
				}
				// Reached only when no region corner is inside the polygon and no vertex is inside
				// the region.
				return true;
			}
			else
				return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}

		protected override void GetInformation (List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation (information, serviceProvider);
		}

		public string CountryCode
		{
			get { return countryCode; }
			// The internal setters let code in the same assembly change these after construction;
			// outside callers can only read them.
			internal set { countryCode = value; }
		}

		public bool IsWorldView
		{
			get { return isWorldView; }
			internal set { isWorldView = value; }
		}

		public TerrainClipping Clipping
		{
			get { return clipping; }
			internal set { clipping = value; }
		}

		public override int MapLayer
		{
			get { return 1; }
		}
	}
}
