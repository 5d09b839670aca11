namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines how terrain is clipped.
	/// </summary>
	public enum TerrainClipping : byte
	{
		/// <summary>
		/// Local view only.
		/// </summary>
		LocalViewOnly = 0x00,

		/// <summary>
		/// World view only.
		/// </summary>
		WorldViewOnly = 0x01,

		/// <summary>
		/// All views.
		/// </summary>
		AllViews = 0x02
	}
}
