namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines the possible surface types of a Runway or RunwayEnd object.
	/// </summary>
	public enum RunwaySurfaceType
	{
		/// <summary>
		/// Concrete runway surface.
		/// </summary>
		Concrete = 0,

		/// <summary>
		/// Asphalt runway surface.
		/// </summary>
		Asphalt = 1,

		/// <summary>
		/// Gravel runway surface.
		/// </summary>
		Gravel = 2,

		/// <summary>
		/// Water runway surface.
		/// </summary>
		Water = 3,

		/// <summary>
		/// Grass runway surface.
		/// </summary>
		Grass = 4,

		/// <summary>
		/// Ice runway surface.
		/// </summary>
		Ice = 5,

		/// <summary>
		/// Metal runway surface.
		/// </summary>
		Metal = 6,

		/// <summary>
		/// Sand runway surface.
		/// </summary>
		Sand = 7,

		/// <summary>
		/// Not defined runway surface.
		/// </summary>
		Unknown = 8,

		/// <summary>
		/// Snow runway surface.
		/// </summary>
		Snow = 9,

		/// <summary>
		/// Earth runway surface.
		/// </summary>
		Earth = 10,

		/// <summary>
		/// Mixed runway surface.
		/// </summary>
		Mixed = 11
	}
}
