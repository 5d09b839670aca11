namespace Garvelix.Mapping
{
	/// <summary>
	/// A set of points, each drawn as a small circle of the given radius in nautical miles.
	/// </summary>
	public class MultiPointGeometry : TwoDimensionalGeometry
	{
		private EarthPosition[] points;
		private double radius;

		public MultiPointGeometry(EarthPosition[] points, double radius)
		{
			this.points = points;
			this.radius = radius;
		}

		public double Radius
		{
			get { return this.radius; }
		}

		public override EarthPosition[] GetPoints()
		{
			return this.points;
		}
	}
}
