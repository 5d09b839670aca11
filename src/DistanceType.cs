namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a unit of measurement for distance.
	/// </summary>
	public enum DistanceType
	{
		/// <summary>
		/// Nautical miles (M).
		/// </summary>
		NauticalMiles = 0,

		/// <summary>
		/// Statute miles.
		/// </summary>
		StatuteMiles = 1,

		/// <summary>
		/// Kilometres (K)
		/// </summary>
		Kilometres = 2
	}
}
