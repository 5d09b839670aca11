namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Specifies cloud coverage amounts.
	/// </summary>
	public enum CloudCoverage
	{
		/// <summary>
		/// Few.
		/// </summary>
		Few = 0,

		/// <summary>
		/// Scattered.
		/// </summary>
		Scattered = 1,

		/// <summary>
		/// Broken.
		/// </summary>
		Broken = 2,

		/// <summary>
		/// Overcast.
		/// </summary>
		Overcast = 3
	}
}
