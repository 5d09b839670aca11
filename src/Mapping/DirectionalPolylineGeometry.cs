namespace Garvelix.Mapping
{
	/// <summary>
	/// A line drawn with arrows that show its direction, one every ArrowSpacing nautical miles.
	/// </summary>
	public class DirectionalPolylineGeometry : PolylineGeometry
	{
		private float arrowSpacing;

		public DirectionalPolylineGeometry(EarthPosition[] points, float arrowSpacing)
			: base(points)
		{
			this.arrowSpacing = arrowSpacing;
		}

		public float ArrowSpacing
		{
			get { return this.arrowSpacing; }
		}
	}
}
