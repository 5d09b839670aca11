namespace Garvelix.Mapping
{
	/// <summary>
	/// A circle round a centre, with its radius in nautical miles.
	/// </summary>
	public class CircleGeometry : TwoDimensionalGeometry
	{
		private EarthPosition centre;
		private double radius;

		public CircleGeometry(EarthPosition centre, double radius)
		{
			this.centre = centre;
			this.radius = radius;
		}

		public EarthPosition Centre
		{
			get { return this.centre; }
		}

		public double Radius
		{
			get { return this.radius; }
		}

		/// <summary>
		/// The circle as an outline of 72 points, running clockwise from north.
		/// </summary>
		public override EarthPosition[] GetPoints()
		{
			EarthPosition[] points = new EarthPosition[72];
			for (int i = 0; i < points.Length; i++)
				points[i] = GreatCircle.CalculatePosition(this.centre, i * 5.0, this.radius);
			return points;
		}

		public override EarthPosition GetPosition()
		{
			return this.centre;
		}
	}
}
