namespace Garvelix.Mapping
{
	/// <summary>
	/// The geometry of an entity that stands at one position.
	/// </summary>
	public class PositionGeometry : Geometry
	{
		private EarthPosition position;

		public PositionGeometry(EarthPosition position)
		{
			this.position = position;
		}

		public EarthPosition Position
		{
			get { return this.position; }
		}
	}
}
