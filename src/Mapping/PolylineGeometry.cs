/*
 * Stores an open line's points; Points and GetPoints both return the array passed to the
 * constructor, not a copy.
 */
namespace Garvelix.Mapping
{
	/// <summary>
	/// An open line through points.
	/// </summary>
	public class PolylineGeometry : TwoDimensionalGeometry
	{
		private EarthPosition[] points;

		public PolylineGeometry(EarthPosition[] points)
		{
			this.points = points;
		}

		public EarthPosition[] Points
		{
			get { return this.points; }
		}

		public override EarthPosition[] GetPoints()
		{
			return this.points;
		}
	}
}
