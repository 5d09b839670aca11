namespace Garvelix.Aviation 
{
	/// <summary>
	/// Specifies flight rules.
	/// </summary>
	public enum FlightRules
	{
		/// <summary>
		/// Instrument flight rules.
		/// </summary>
		Ifr = 0,
		
		/// <summary>
		/// Visual flight rules.
		/// </summary>
		Vfr = 1,
		
		/// <summary>
		/// IFR to VFR.
		/// </summary>
		IfrToVfr = 2,
		
		/// <summary>
		/// VFR to IFR.
		/// </summary>
		VfrToIfr = 3
	}
}
