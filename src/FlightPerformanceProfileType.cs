namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of a flight performance profile.
	/// </summary>
	public enum FlightPerformanceProfileType
	{
		/// <summary>
		/// Climb.
		/// </summary>
		Climb = 0x00,
		
		/// <summary>
		/// Cruise.
		/// </summary>
		Cruise = 0x01,
		
		/// <summary>
		/// Descent.
		/// </summary>
		Descent = 0x02
	}
}
