using System.Collections.Generic;

namespace Garvelix.Mapping
{
	/// <summary>
	/// An outline made of straight steps and arcs.
	/// </summary>
	public class ComplexGeometry : TwoDimensionalGeometry
	{
		private ComplexGeometryStep[] steps;
		private EarthPosition[] points;

		public ComplexGeometry(ComplexGeometryStep[] steps)
		{
			this.steps = steps;
		}

		public ComplexGeometryStep[] Steps
		{
			get { return this.steps; }
		}

		/// <summary>
		/// The outline with each arc drawn as points every five degrees round its centre, from
		/// the point before the arc to its ToPoint.
		/// </summary>
		public override EarthPosition[] GetPoints()
		{
			if (this.points == null)
			{
				List<EarthPosition> outline = new List<EarthPosition>();
				foreach (ComplexGeometryStep step in this.steps)
				{
					ComplexGeometryArcStep arc = step as ComplexGeometryArcStep;
					if (arc == null)
					{
						outline.Add(step.Point);
						continue;
					}
					double startBearing = outline.Count > 0 ? GreatCircle.CalculateHeading(arc.Point, outline[outline.Count - 1]) : 0;
					double turn = BearingUtilities.Normalize(GreatCircle.CalculateHeading(arc.Point, arc.ToPoint) - startBearing);
					if (!arc.Clockwise)
						turn = turn - 360.0;
					int count = (int)(System.Math.Abs(turn) / 5.0);
					for (int i = 1; i <= count; i++)
						outline.Add(GreatCircle.CalculatePosition(arc.Point, startBearing + turn * i / (count + 1), arc.Radius));
					outline.Add(arc.ToPoint);
				}
				this.points = outline.ToArray();
			}
			return this.points;
		}
	}
}
