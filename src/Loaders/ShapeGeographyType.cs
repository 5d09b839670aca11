namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Represents different shape geography types.
	/// </summary>
	internal enum ShapeGeographyType
	{
		/// <summary>
		/// Scenery label.
		/// </summary>
		SceneryLabel,

		/// <summary>
		/// Ground cover.
		/// </summary>
		GroundCover,

		/// <summary>
		/// Riverstream.
		/// </summary>
		River,

		/// <summary>
		/// A road.
		/// </summary>
		Road,

		/// <summary>
		/// A railway.
		/// </summary>
		Railway,

		/// <summary>
		/// A built up area.
		/// </summary>
		BuiltUp,

		/// <summary>
		/// A sandy area.
		/// </summary>
		Sand,

		/// <summary>
		/// A land mass.
		/// </summary>
		Land
	}
}
