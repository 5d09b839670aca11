namespace Garvelix.Aviation
{
	/// <summary>
	/// Holds information about an enroute elevation entry.
	/// </summary>
	public struct EnrouteElevationEntry
	{
		/// <summary>
		/// The index of the route.
		/// </summary>
		public int RouteIndex;

		/// <summary>
		/// The distance along the path.
		/// </summary>
		public float Distance;

		/// <summary>
		/// The maximum elevation.
		/// </summary>
		public float MaximumElevation;
	}
}
