/*
 * Builds the lateral outline of an airway from its raw centreline segments. Each AirwayRawSegment
 * holds one leg with altitude limits and a packed width, type and direction.
 * AirwayUtilities.CalculateSegmentJunctionPoints must run over the ordered list first, filling
 * each segment's left-side and right-side offset points. An AirwaySegmentGroup wraps a non-empty
 * run of those segments, reads its shared attributes from the first one, and on demand joins the
 * offset points into a polygon airspace that it caches. Groups can be chained through previous and
 * next links.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirwaySegmentGroup
	{
		private Airway airway;
		private AirwayRawSegment[] segments;
		private AirspaceEntity airspace;

		private bool isEmbedded;
		private AirwaySegmentGroup previousSegmentGroup;
		private AirwaySegmentGroup nextSegmentGroup;

		/// <summary>
		/// Rejects a null or empty array because FirstSegment and every attribute property index
		/// element zero.
		/// </summary>
		internal AirwaySegmentGroup(AirwayRawSegment[] segments)
		{
			if (segments == null || segments.Length == 0) {
				throw new InvalidOperationException();
			}
			this.segments = segments;
		}

		/// <summary>
		/// An airspace set here is returned as is by GetAirspace, which then skips building its
		/// own.
		/// </summary>
		internal void SetAirspace(AirspaceEntity airspace)
		{
			this.airspace = airspace;
		}

		public string GetChartNameLabel()
		{
			VerticalGeometry geometry = new VerticalGeometry(this.MinimumAltitude, this.MaximumAltitude);
			return this.Airway.Identifier + " " + geometry.ToFriendlyVfrString();
		}

		/// <summary>
		/// The airspace is built once and cached, so later calls return the same object and ignore
		/// any later change to the segments' offset points.
		/// </summary>
		public AirspaceEntity GetAirspace()
		{
			if (airspace == null) {
				List<EarthPosition> positionsInward = new List<EarthPosition>();
				List<EarthPosition> positionsOutward = new List<EarthPosition>();
				// The forward pass walks the outward side, taking each segment's start offset and
				// adding its finish offset only where it differs from the next segment's start
				// offset, so a shared junction point appears once.
				for (int i = 0; i < segments.Length; ++i) {
					positionsInward.Add(segments[i].StartPosition);
					positionsOutward.Add(segments[i].OutwardPosition1);
					if (i == segments.Length - 1 || segments[i].OutwardPosition2 != segments[i + 1].OutwardPosition1) {
						positionsInward.Add(segments[i].FinishPosition);
						positionsOutward.Add(segments[i].OutwardPosition2);
					}
				}
				// The backward pass walks the inward side. Inward points are computed on the
				// reversed list, so InwardPosition1 lies at a segment's finish end and
				// InwardPosition2 at its start end, and this walk runs from the far end back to
				// the first segment.
				for (int i = segments.Length - 1; i >= 0; --i) {
					positionsInward.Add(segments[i].FinishPosition);
					positionsOutward.Add(segments[i].InwardPosition1);
					if (i == 0 || segments[i].InwardPosition2 != segments[i - 1].InwardPosition1) {
						positionsInward.Add(segments[i].StartPosition);
						positionsOutward.Add(segments[i].InwardPosition2);
					}
				}

				VerticalGeometry verticalGeometry = new VerticalGeometry(this.MinimumAltitude, this.MaximumAltitude);
				// positionsOutward by now holds both sides, outward points going forward and then
				// inward points coming back, which together trace the closed outline.
				PolygonGeometry geometry = new PolygonGeometry(positionsOutward.ToArray(), GeometryLabelHint.None);

				// The airway type is cast to the classification enum by numeric value, and the
				// airway identifier fills both of the first two identifier slots.
				airspace = new AirspaceEntity(
					AirspaceType.Airway,//type
					(AirspaceClassification)this.Type,//classification
					AirspaceActive.Unknown,//active
					airway.Identifier, airway.Identifier, string.Empty, string.Empty, string.Empty, string.Empty,//identifiers
					geometry, verticalGeometry);//geometry
			}

			return airspace;
		}

		public Airway Airway
		{
			get { return airway; }
			internal set { airway = value; }
		}

		public AirwayRawSegment FirstSegment
		{
			get { return segments[0]; }
		}

		public AirwayRawSegment LastSegment
		{
			get { return segments[segments.Length - 1]; }
		}

		public AirwaySegmentGroup PreviousSegmentGroup
		{
			get { return previousSegmentGroup; }
			internal set { previousSegmentGroup = value; }
		}

		public AirwaySegmentGroup NextSegmentGroup
		{
			get { return nextSegmentGroup; }
			internal set { nextSegmentGroup = value; }
		}

		public AirwayRawSegment[] Segments
		{
			get { return segments; }
		}

		public bool IsEmbedded
		{
			get { return isEmbedded; }
			set { isEmbedded = value; }
		}

		/// <summary>
		/// Altitudes, widths, type and direction of the group are read from the first segment only;
		/// the other segments' values are never consulted.
		/// </summary>
		public VerticalPosition MinimumAltitude
		{
			get { return segments[0].MinimumAltitude; }
		}

		public VerticalPosition MaximumAltitude
		{
			get { return segments[0].MaximumAltitude; }
		}

		public double LeftWidth
		{
			get { return segments[0].LeftWidth; }
		}

		public double RightWidth
		{
			get { return segments[0].RightWidth; }
		}

		public AirwayType Type
		{
			get { return segments[0].Type; }
		}

		public AirwayDirection Direction
		{
			get { return segments[0].Direction; }
		}
	}

	/// <summary>
	/// A single centreline leg. The start is set on construction, the finish later through its
	/// internal setter, and the four offset points are written by AirwayUtilities.
	/// </summary>
	public class AirwayRawSegment
	{
		private int packedData; // low byte: left width; next byte: right width; next byte: type; high byte: direction
		private EarthPosition startPosition;
		private EarthPosition finishPosition;

		private VerticalPosition minimumAltitude;
		private VerticalPosition maximumAltitude;

		/// <summary>
		/// Offsets to the left of the track at the start (1) and at the finish (2), written by the
		/// outward pass.
		/// </summary>
		internal EarthPosition OutwardPosition1;
		internal EarthPosition OutwardPosition2;
		/// <summary>
		/// Offsets to the right of the track; because they are computed on the reversed list, 1 is
		/// at the finish end and 2 at the start end.
		/// </summary>
		internal EarthPosition InwardPosition1;
		internal EarthPosition InwardPosition2;

		/// <summary>
		/// Gives a minimal segment: both altitudes invalid, both widths missing (NaN), type Unknown
		/// and direction Unidirectional.
		/// </summary>
		public AirwayRawSegment(EarthPosition position)
		{
			startPosition = position;
			minimumAltitude = VerticalPosition.Invalid;
			maximumAltitude = VerticalPosition.Invalid;
			PackData(float.NaN, float.NaN, AirwayType.Unknown, AirwayDirection.Unidirectional);
		}

		public AirwayRawSegment(EarthPosition startPosition, VerticalPosition minimumAltitude, VerticalPosition maximumAltitude,
			float leftWidth, float rightWidth, AirwayType type, AirwayDirection direction)
		{
			this.startPosition = startPosition;
			this.minimumAltitude = minimumAltitude;
			this.maximumAltitude = maximumAltitude;
			PackData(leftWidth, rightWidth, type, direction);
		}

		/// <summary>
		/// Takes an already packed value as produced by PackedData, so a segment can be copied
		/// without unpacking and packing again.
		/// </summary>
		public AirwayRawSegment(EarthPosition startPosition, VerticalPosition minimumAltitude, VerticalPosition maximumAltitude, int packedData)
		{
			this.startPosition = startPosition;
			this.minimumAltitude = minimumAltitude;
			this.maximumAltitude = maximumAltitude;
			this.packedData = packedData;
		}

		/// <summary>
		/// Widths are stored in truncated tenths, so 4.57 becomes byte 45 and reads back as 4.5.
		/// 0xFF marks a missing (NaN) width, which leaves 0 to 25.4 as the usable range.
		/// </summary>
		private void PackData(float leftWidth, float rightWidth, AirwayType type, AirwayDirection direction)
		{
			byte leftByte = float.IsNaN(leftWidth) ? (byte)(0xFF) : (byte)(leftWidth * 10);
			byte rightByte = float.IsNaN(rightWidth) ? (byte)(0xFF) : (byte)(rightWidth * 10);
			// The direction fills the top byte, so packedData can be negative. The getters cast to
			// byte after shifting, which drops the sign bits.
			packedData = leftByte | (rightByte << 8) | ((byte)type << 16) | ((byte)direction << 24);
		}

		internal int PackedData
		{
			get { return packedData; }
		}

		public EarthPosition FinishPosition
		{
			get { return finishPosition; }
			internal set { finishPosition = value; }
		}

		public EarthPosition StartPosition
		{
			get { return startPosition; }
			internal set { startPosition = value; }
		}

		public VerticalPosition MinimumAltitude
		{
			get { return minimumAltitude; }
		}

		public VerticalPosition MaximumAltitude
		{
			get { return maximumAltitude; }
		}

		public float LeftWidth
		{
			get
			{
				byte leftByte = (byte)packedData;
				if (leftByte != 0xFF) {
					return leftByte / 10f;
				}
				else {
					return float.NaN;
				}
			}
		}

		public float RightWidth
		{
			get
			{
				byte rightByte = (byte)(packedData >> 8);
				if (rightByte != 0xFF) {
					return rightByte / 10f;
				}
				else {
					return float.NaN;
				}
			}
		}

		/// <summary>
		/// Computed afresh on each call, so FinishPosition must be set first.
		/// </summary>
		public double TrueTrack
		{
			get { return GreatCircle.CalculateHeading(this.StartPosition, this.FinishPosition); }
		}

		public AirwayType Type
		{
			get { return (AirwayType)((byte)(packedData >> 16)); }
		}

		public AirwayDirection Direction
		{
			get { return (AirwayDirection)((byte)(packedData >> 24)); }
		}
	}

	internal static class AirwayUtilities
	{
		/// <summary>
		/// If the outward pass fails, this returns false at once without reversing the list, and
		/// the inward points are left untouched.
		/// </summary>
		public static bool CalculateSegmentJunctionPoints(List<AirwayRawSegment> segments)
		{
			// calculate outward first, then reverse and calculate inward
			if (!CalculateSegmentJunctionPoints(segments, false)) {
				return false;
			}
			// Reversing the list and swapping each segment's ends lets the same routine offset to
			// the left of the reversed track, which is the right side of the original track.
			segments.Reverse();
			for (int i = 0; i < segments.Count; ++i) {
				EarthPosition swap = segments[i].FinishPosition;
				segments[i].FinishPosition = segments[i].StartPosition;
				segments[i].StartPosition = swap;
			}
			// The list is put back in order even when the inward pass fails.
			bool inwardCalculated = CalculateSegmentJunctionPoints(segments, true);
			segments.Reverse();
			for (int i = 0; i < segments.Count; ++i) {
				EarthPosition swap = segments[i].FinishPosition;
				segments[i].FinishPosition = segments[i].StartPosition;
				segments[i].StartPosition = swap;
			}
			return inwardCalculated;
		}

		/// <summary>
		/// Offsets each segment's ends to the left of its track by LeftWidth on the outward pass,
		/// or by RightWidth on the inward pass, mitring the corners between consecutive legs. A
		/// turn of 160 degrees or more returns false, and points already set on earlier segments
		/// stay in place.
		/// </summary>
		private static bool CalculateSegmentJunctionPoints(List<AirwayRawSegment> segments, bool inward)
		{
			for (int i = 0; i < segments.Count; ++i) {
				double width = inward ? segments[i].RightWidth : segments[i].LeftWidth;
				if (i == 0) {
					// first segment, calculate just start position
					double heading12 = GreatCircle.CalculateHeading(segments[i].StartPosition, segments[i].FinishPosition) - 90.0;
					EarthPosition turningPoint = GreatCircle.CalculatePosition(segments[i].StartPosition, heading12, width);
					SetSegmentStartPosition(segments[i], inward, turningPoint);
				}
				else {
					// The incoming heading runs from the previous segment's start to this
					// segment's start.
					double heading01 = GreatCircle.CalculateHeading(segments[i - 1].StartPosition, segments[i].StartPosition);
					double heading12 = GreatCircle.CalculateHeading(segments[i].StartPosition, segments[i].FinishPosition);
					// Brings the two headings within 180 degrees of each other. For 350 in and 10
					// out, heading12 becomes 370 and the difference is 20.
					if (heading12 < heading01 - 180.0) {
						heading12 += 360.0;
					}
					if (heading01 < heading12 - 180.0) {
						heading01 += 360.0;
					}
					double difference = heading12 - heading01;
					double width2 = inward ? segments[i - 1].RightWidth : segments[i - 1].LeftWidth;
					if (difference < 160 && difference > -160) {
						// we can cope with this
						double rangeScaleFactor = difference / 2.0;
						double scaledWidth = width / Math.Cos(rangeScaleFactor * 0.0174532);
						double scaledWidth2 = width2 / Math.Cos(rangeScaleFactor * 0.0174532);
						double newHeading = heading01 - 90.0 + difference / 2.0;
						EarthPosition turningPoint = GreatCircle.CalculatePosition(segments[i].StartPosition, newHeading, scaledWidth);
						// The previous segment's finish uses its own width, so a width change at
						// the junction yields two distinct points, which GetAirspace keeps
						// separately.
						SetSegmentFinishPosition(segments[i - 1], inward, GreatCircle.CalculatePosition(segments[i - 1].FinishPosition, newHeading, scaledWidth2));
						SetSegmentStartPosition(segments[i], inward, turningPoint);
					}
					else {
						// we can't do this, so cancel the whole operation
						return false;
					}
				}
				// The last leg gets a plain perpendicular offset at its finish, as the first leg
				// does at its start.
				if (i == (segments.Count - 1)) {
					// last segment! just calculate its finish position and leave it at that!
					double heading12 = GreatCircle.CalculateHeading(segments[i].StartPosition, segments[i].FinishPosition) - 90.0;
					SetSegmentFinishPosition(segments[i], inward, GreatCircle.CalculatePosition(segments[i].FinishPosition, heading12, width));
				}
			}
			return true;
		}

		private static void SetSegmentStartPosition(AirwayRawSegment airwaySegment, bool inward, EarthPosition position)
		{
			if (inward) {
				airwaySegment.InwardPosition1 = position;
			}
			else {
				airwaySegment.OutwardPosition1 = position;
			}
		}

		private static void SetSegmentFinishPosition(AirwayRawSegment airwaySegment, bool inward, EarthPosition position)
		{
			if (inward) {
				airwaySegment.InwardPosition2 = position;
			}
			else {
				airwaySegment.OutwardPosition2 = position;
			}
		}
	}
}
