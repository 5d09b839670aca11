namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Represents different point geography types.
	/// </summary>
	internal enum PointGeographyType
	{
		/// <summary>
		/// A railway tunnel entrance.
		/// </summary>
		RailwayTunnelEntrance = 0,

		/// <summary>
		/// Scenery label.
		/// </summary>
		SceneryLabel = 2,

		/// <summary>
		/// An instrument fan.
		/// </summary>
		InstrumentFan = 3,

		/// <summary>
		/// A mountain pass.
		/// </summary>
		MountainPass = 4,

		/// <summary>
		/// A road tunnel entrance.
		/// </summary>
		RoadTunnelEntrance = 5,

		/// <summary>
		/// A road label.
		/// </summary>
		RoadLabel2 = 6,

		/// <summary>
		/// A point of interest.
		/// </summary>
		PointOfInterest = 7
	}
}
