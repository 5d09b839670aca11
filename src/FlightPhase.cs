namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a flight phase.
	/// </summary>
	public enum FlightPhase
	{
		/// <summary>
		/// Cruise phase.
		/// </summary>
		Cruise = 0,

		/// <summary>
		/// Climb phase.
		/// </summary>
		Climb = 1,

		/// <summary>
		/// Descent phase.
		/// </summary>
		Descent = 2
	}
}
