namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides a list of symbols that may be applied to user waypoints
	/// </summary>
	public enum UserWaypointSymbol
	{
		/// <summary>
		/// Waypoint symbol in the shape of a circle.
		/// </summary>
		Circle = 0,

		/// <summary>
		/// Waypoint symbol in the shape of a square.
		/// </summary>
		Square,

		/// <summary>
		/// Waypoint symbol in the shape of a diamond.
		/// </summary>
		Diamond,

		/// <summary>
		/// Waypoint symbol in the shape of a simple cross.
		/// </summary>
		CrossHorizontal,

		/// <summary>
		/// Waypoint symbol in the shape of a cross.
		/// </summary>
		CrossDiagonal,

		/// <summary>
		/// Waypoint symbol in the shape of a dot.
		/// </summary>
		BlueDot
	}
}
