namespace Garvelix.Mapping
{
	/// <summary>
	/// The shape of an entity: a position (<see cref="PositionGeometry"/>) or an outline or line
	/// (<see cref="TwoDimensionalGeometry"/>).
	/// </summary>
	public abstract class Geometry
	{
	}
}
