namespace Garvelix.Mapping
{
	/// <summary>
	/// An arc of a <see cref="ComplexGeometry"/>'s outline round the centre (Point), with its
	/// radius in nautical miles, to ToPoint.
	/// </summary>
	public class ComplexGeometryArcStep : ComplexGeometryStep
	{
		private double radius;
		private EarthPosition toPoint;
		private bool clockwise;

		public ComplexGeometryArcStep(EarthPosition centre, double radius, EarthPosition toPoint, bool clockwise)
			: base(centre)
		{
			this.radius = radius;
			this.toPoint = toPoint;
			this.clockwise = clockwise;
		}

		public double Radius
		{
			get { return this.radius; }
		}

		public EarthPosition ToPoint
		{
			get { return this.toPoint; }
		}

		public bool Clockwise
		{
			get { return this.clockwise; }
		}
	}
}
