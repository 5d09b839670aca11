/*
 * Describes map features anchored at a single position. Each has a fixed map layer and a scale
 * window for culling. Several store an angle as a byte in half-degrees and double it when read.
 * Every ShouldCull override applies its own scale checks before falling back to the base Entity
 * test. InstrumentApproachFan also widens IsInside to include its far end. Its GetInformation
 * looks up the aerodrome's approach radio through a DataManager passed in as the service provider.
 * PointOfInterest and MountainPass change the displayed name, and NamePoint reuses NameLine's
 * label ceilings.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Abstract base with a protected constructor that passes the position geometry straight to
	/// Entity.
	/// </summary>
	public abstract class PointGeography : Entity
	{
		protected PointGeography (PositionGeometry position)
			: base (position)
		{
		}
	}

	public class InstrumentApproachFan : PointGeography
	{
		public static int LENGTHNM = 8;

		private IcaoEntity icao;
		/// <summary>
		/// Stored in half-degrees so that one byte can hold the bearing. AngleInDegrees doubles it,
		/// so a stored 135 reads back as 270.
		/// </summary>
		private byte angle;
		private EarthPosition endPosition;

		public InstrumentApproachFan (PositionGeometry position, IcaoEntity icao, byte angleInHalfDegrees)
			: base (position)
		{
			this.icao = icao;
			this.angle = angleInHalfDegrees;
			// Computed once here. The end point is projected from the anchor along the reverse
			// bearing, at distance 8. For example, a stored 45 (90 degrees) passes a bearing of
			// -90.
			endPosition = GreatCircle.CalculatePosition (position.Position, AngleInDegrees - 180, 8);
		}

		public IcaoEntity Icao
		{ get { return icao; } }

		public int AngleInDegrees
		{ get { return angle * 2; } }

		public EarthPosition EndPosition
		{ get { return endPosition; } }

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
		{
			// Kept only for scales from 100000 to 500000 inclusive.
			if (scale > 500000 || scale < 100000)
				return true;
			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}

		public override bool IsInside (EarthClippingRegion clippingRegion)
		{
			// Replaces the base test: the fan counts as inside when either its anchor or its far
			// end is in the region.
			return clippingRegion.Contains (Position) || clippingRegion.Contains (EndPosition);
		}

		protected override void GetInformation (List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation (information, serviceProvider);

			// The as cast yields null instead of throwing. Any other provider, including null,
			// adds no radio entry.
			DataManager dataManager = serviceProvider as DataManager;
			if (dataManager != null)
			{
				Aerodrome airfield = dataManager.WaypointManager.AerodromeManager.FindByIcao (Icao);
				if (airfield != null)
				{
					RadioStation freq = FindApproachFrequency (airfield);
					if (freq != null)
						information.Add (new KeyValuePair<string, string> ("Radio", freq.Callsign + " on " + freq.Frequency.ToString ("000.000")));
				}
			}
		}

		/// <summary>
		/// Uses two passes so an APP station wins over a RAD one whatever the list order. Matching
		/// is exact and case-sensitive, and the method returns null when neither designation is
		/// present.
		/// </summary>
		private static RadioStation FindApproachFrequency (Aerodrome airfield)
		{
			foreach (RadioStation frequency in airfield.Frequencies)
			{
				if (frequency.Designation == "APP")
					return frequency;
			}
			foreach (RadioStation frequency in airfield.Frequencies)
			{
				if (frequency.Designation == "RAD")
					return frequency;
			}
			return null;
		}

		public override int MapLayer
		{ get { return 25; } }
		public override string Name
		{ get { return "Instrument Approach Track"; } }
	}

	public class PointOfInterest : PointGeography
	{
		private PoiType type;
		private string name;

		public PointOfInterest (PositionGeometry position, PoiType type, string name)
			   : base (position)
		{ this.type = type; this.name = name; }

		protected override string GetNameForDisplay ()
		{
			// Expects Name to be non-null, because Length is read directly. An empty name is
			// replaced by a friendly form of the type.
			if (Name.Length == 0)
				return Obstruction.GetFriendlyEnum (typeof (PoiType), Type);
			else
				return Name;
		}

		public PoiType Type
		{ get { return type; } }

		public override string Name
		{ get { return name; } }

		public override int MapLayer
		{ get { return 6; } }

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
		{
			// The general 500000 ceiling is checked first, so the cases below only add tighter
			// limits: 250000 for StatelyHome and 350000 for Castle, RaceTrack and Monument.
			if (scale > 500000)
				return true;
			switch (Type)
			{
				case PoiType.StatelyHome:
					if (scale > 250000)
						return true;
					break;
				case PoiType.Castle:
				case PoiType.RaceTrack:
				case PoiType.Monument:
					if (scale > 350000)
						return true;
					break;
			}
			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}
	}

	public class NamePoint : PointGeography
	{
		private SceneryLabelType type;
		private string name;

		public NamePoint (PositionGeometry position, SceneryLabelType type, string name)
			: base (position)
		{ this.type = type; this.name = name; }

		public override int MapLayer
		{ get { return 6; } }

		public SceneryLabelType Type
		{ get { return type; } }

		public override string Name
		{ get { return name; } }

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
		{
			// Uses the same table as NameLine, but Country gets no special case here and falls to
			// the table's 1000000 default.
			if (scale > NameLine.GetScaleLimitForLabelInclusion (type))
				return true;
			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}
	}

	public class RoadLabel : PointGeography
	{
		private RoadType type;
		private string label;
		private byte halfAngle;

		/// <summary>
		/// Uses a half-angle of 0, which reads back as 0 degrees.
		/// </summary>
		public RoadLabel (PositionGeometry position, RoadType type, string label)
			: this (position, type, label, 0)
		{
		}

		public RoadLabel (PositionGeometry position, RoadType type, string label, byte halfAngle)
			: base (position)
		{
			this.type = type;
			this.label = label;
			this.halfAngle = halfAngle;
		}

		public static byte GetHalfAngle (float angle)
		{
			// Normalizes the bearing, truncates it to whole degrees, then halves it with integer
			// division. An odd whole degree loses one when AngleInDegrees doubles it back, e.g.
			// 271 is stored as 135 and reads as 270.
			return (byte) ((int) BearingUtilities.Normalize (angle) / 2);
		}

		public int AngleInDegrees
		{ get { return halfAngle * 2; } }
		public RoadType Type
		{ get { return type; } }
		public string Label
		{ get { return label; } }

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
		{
			// Types without a case, such as Local or SlipRoad, have no ceiling here and go
			// straight to the base test.
			switch (Type)
			{
				case RoadType.Motorway:
					if (scale > 500000)
						return true;
					break;
				case RoadType.Trunk:
					if (scale > 350000)
						return true;
					break;
				case RoadType.Primary:
					if (scale > 250000)
						return true;
					break;
				case RoadType.Secondary:
					if (scale > 100000)
						return true;
					break;
			}
			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}

		public override int MapLayer
		{ get { return 7; } }
	}

	public class MountainPass : PointGeography
	{
		private string name;
		private short elevationFeet;
		private short recommendedAltitudeFeet;
		private byte angleInHalfDegrees;

		public MountainPass (PositionGeometry position, string name, short elevationFeet,
			short recommendedAltitudeFeet, byte angleInHalfDegrees)
			: base (position)
		{
			this.name = name;
			this.elevationFeet = elevationFeet;
			this.recommendedAltitudeFeet = recommendedAltitudeFeet;
			this.angleInHalfDegrees = angleInHalfDegrees;
		}

		protected override string GetNameForDisplay ()
		{
			// The suffix is always appended, so a pass named "X" displays as "X Pass".
			return Name + " Pass";
		}

		protected override void GetInformation (List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation (information, serviceProvider);
			information.Add (new KeyValuePair<string, string> ("Elevation", FormattingOptions.Default.FormatVerticalDistance (ElevationFeet)));
			// A recommended altitude of 0 is treated as absent, so no Min Alt entry is added.
			if (RecommendedAltitudeFeet != 0)
				information.Add (new KeyValuePair<string, string> ("Min Alt", FormattingOptions.Default.FormatVerticalDistance (RecommendedAltitudeFeet)));
		}

		public override string Name
		{ get { return name; } }
		public short ElevationFeet
		{ get { return elevationFeet; } }
		public short RecommendedAltitudeFeet
		{ get { return recommendedAltitudeFeet; } }
		public bool HasAngle
		{ get { return angleInHalfDegrees != 255; } }
		public short AngleInDegrees
		{ get { return (short) (angleInHalfDegrees * 2); } }

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
		{
			// Kept only at scales of 750000 and below.
			if (scale > 750000)
				return true;
			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}

		public override int MapLayer
		{ get { return 7; } }
	}

	public class TunnelEntrance : PointGeography
	{
		private TunnelEntranceType type;
		private byte angle;

		public TunnelEntrance (PositionGeometry position, TunnelEntranceType type, byte angleInHalfDegrees)
			: base (position)
		{
			// Uses the same half-degree encoding; AngleInDegrees doubles it.
			this.angle = angleInHalfDegrees;
			this.type = type;
		}

		public TunnelEntranceType Type
		{ get { return type; } }
		public int AngleInDegrees
		{ get { return angle * 2; } }

		public override bool ShouldCull (EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
		{
			// Kept only at scales of 500000 and below.
			if (scale > 500000)
				return true;
			return base.ShouldCull (clippingRegion, pixelsPerMile, scale, smallestDetailSize);
		}

		public override int MapLayer
		{ get { return 7; } }
	}
}
