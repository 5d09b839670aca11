namespace Garvelix.Mapping
{
	/// <summary>
	/// An entity drawn as a symbol at one position.
	/// </summary>
	public abstract class SpotEntity : Entity
	{
		protected SpotEntity(EarthPosition position)
			: base(new PositionGeometry(position))
		{
		}
	}
}
