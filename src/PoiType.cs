namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a point of interest type.
	/// </summary>
	public enum PoiType : byte
	{
		/// <summary>
		/// Lighthouse.
		/// </summary>
		Lighthouse,

		/// <summary>
		/// Castle.
		/// </summary>
		Castle,

		/// <summary>
		/// Race track.
		/// </summary>
		RaceTrack,

		/// <summary>
		/// Stately home.
		/// </summary>
		StatelyHome,

		/// <summary>
		/// Monument.
		/// </summary>
		Monument
	}
}
