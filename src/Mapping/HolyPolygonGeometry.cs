/*
 * Keeps an outer outline and its holes in one shared array, split by StartIndices. GetRingEnd
 * finds where each outline stops; GetPoints copies out the first outline only, ClippingRegion
 * spans every point, and EnsureClockwise reverses outlines in place.
 */
using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// Outlines stored one after another in one array: the outer outline first, then its holes.
	/// StartIndices holds the index at which each outline starts.
	/// </summary>
	public class HolyPolygonGeometry : TwoDimensionalGeometry
	{
		private EarthPosition[] points;
		private EarthPosition labelPosition;
		private int[] startIndices;

		public HolyPolygonGeometry(EarthPosition[] points, EarthPosition labelPosition, int[] startIndices)
		{
			this.points = points;
			this.labelPosition = labelPosition;
			this.startIndices = startIndices;
		}

		public EarthPosition[] Points
		{
			get { return this.points; }
		}

		public EarthPosition LabelPosition
		{
			get { return this.labelPosition; }
		}

		public int[] StartIndices
		{
			get { return this.startIndices; }
		}

		private int GetRingEnd(int ring)
		{
			// The last outline runs to the end of the array: with startIndices {0, 5, 9} and 12
			// points, outline 2 covers 9 to 11.
			return ring + 1 < this.startIndices.Length ? this.startIndices[ring + 1] : this.points.Length;
		}

		/// <summary>
		/// The outer outline.
		/// </summary>
		public override EarthPosition[] GetPoints()
		{
			// With no start indices, the whole array counts as the outer outline.
			int start = this.startIndices.Length > 0 ? this.startIndices[0] : 0;
			int end = this.startIndices.Length > 0 ? GetRingEnd(0) : this.points.Length;
			EarthPosition[] outer = new EarthPosition[end - start];
			Array.Copy(this.points, start, outer, 0, outer.Length);
			return outer;
		}

		public override EarthClippingRegion ClippingRegion
		{
			get
			{
				// Starting from Unknown makes the first added point set all four bounds. The
				// region is built anew on each read.
				EarthClippingRegion region = new EarthClippingRegion(EarthPosition.Unknown);
				foreach (EarthPosition point in this.points)
					region.AddRangePoint(point);
				return region;
			}
		}

		/// <summary>
		/// Turns each outline to run clockwise.
		/// </summary>
		public override void EnsureClockwise()
		{
			for (int ring = 0; ring < this.startIndices.Length; ring++)
			{
				int start = this.startIndices[ring];
				int length = GetRingEnd(ring) - start;
				EarthPosition[] outline = new EarthPosition[length];
				// GetPolygonDirection takes a whole array, so each outline is copied out first.
				Array.Copy(this.points, start, outline, 0, length);
				// Outlines of two points or fewer are left alone. Reversing in place keeps each
				// outline at the same start and length, so StartIndices stays correct.
				if (length > 2 && GeometryUtilities.GetPolygonDirection(outline) == PolygonDirection.Anticlockwise)
					Array.Reverse(this.points, start, length);
			}
		}
	}
}
