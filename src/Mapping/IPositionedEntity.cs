namespace Garvelix.Mapping
{
	/// <summary>
	/// Something with a position on the earth.
	/// </summary>
	public interface IPositionedEntity
	{
		EarthPosition Position { get; }
	}
}
