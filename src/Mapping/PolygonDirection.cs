namespace Garvelix.Mapping
{
	/// <summary>
	/// The way an outline's points run round it.
	/// </summary>
	public enum PolygonDirection
	{
		Clockwise,
		Anticlockwise
	}
}
