/*
 * Holds a closed outline's points and its label hint; EnsureClockwise can reorder the points array
 * in place.
 */
using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// A closed outline through points; the last point joins the first.
	/// </summary>
	public class PolygonGeometry : TwoDimensionalGeometry
	{
		private EarthPosition[] points;
		private GeometryLabelHint labelHint;

		public PolygonGeometry(EarthPosition[] points, GeometryLabelHint labelHint)
		{
			this.points = points;
			this.labelHint = labelHint;
		}

		public EarthPosition[] Points
		{
			get { return this.points; }
		}

		public GeometryLabelHint LabelHint
		{
			get { return this.labelHint; }
		}

		public override EarthPosition[] GetPoints()
		{
			return this.points;
		}

		public override void EnsureClockwise()
		{
			// Fewer than three points enclose no area, so they are left alone. Reversing changes
			// the very array passed to the constructor, and so what Points and GetPoints return.
			if (this.points.Length > 2 && GeometryUtilities.GetPolygonDirection(this.points) == PolygonDirection.Anticlockwise)
				Array.Reverse(this.points);
		}
	}
}
