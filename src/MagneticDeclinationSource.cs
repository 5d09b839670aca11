namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the source of a magnetic declination.
	/// </summary>
	public enum MagneticDeclinationSource
	{
		/// <summary>
		/// Unknown source.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// The declination was specified.
		/// </summary>
		Specified = 1,

		/// <summary>
		/// The declination was calculated.
		/// </summary>
		Calculated = 2
	}
}
