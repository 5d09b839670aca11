namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the availability of an airport to civilian traffic.
	/// </summary>
	public enum AirfieldAvailability
	{
		/// <summary>
		/// Private.
		/// </summary>
		Private = 0x00,

		/// <summary>
		/// Public.
		/// </summary>
		Public = 0x01,

		/// <summary>
		/// Unknown.
		/// </summary>
		Unknown = 0x02
	}
}
