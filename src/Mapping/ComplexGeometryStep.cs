namespace Garvelix.Mapping
{
	/// <summary>
	/// One step of a <see cref="ComplexGeometry"/>'s outline: a straight line to Point.
	/// </summary>
	public class ComplexGeometryStep
	{
		private EarthPosition point;

		public ComplexGeometryStep(EarthPosition point)
		{
			this.point = point;
		}

		/// <summary>
		/// The point the step goes to; for an arc, the arc's centre.
		/// </summary>
		public EarthPosition Point
		{
			get { return this.point; }
		}
	}
}
