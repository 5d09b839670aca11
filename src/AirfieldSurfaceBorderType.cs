namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of a the border of an airfield surface.
	/// </summary>
	/// <remarks>
	/// Defines the border for <see cref="AirfieldDetailBorderedSurface"/>.
	/// </remarks>
	public enum AirfieldSurfaceBorderType : byte
	{
		/// <summary>
		/// Not specified.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Black Fence.
		/// </summary>
		BlackFence = 1,

		/// <summary>
		/// Brown Fence.
		/// </summary>
		BrownFence = 2,

		/// <summary>
		/// Footpath.
		/// </summary>
		Footpath = 3,

		/// <summary>
		/// Hedge.
		/// </summary>
		Hedge = 4,

		/// <summary>
		/// Embankment Ditch.
		/// </summary>
		EmbankmentDitch = 5
	}
}
