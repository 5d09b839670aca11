namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a cruising level type.
	/// </summary>
	public enum CruisingLevelType
	{
		/// <summary>
		/// Flight level.
		/// </summary>
		FlightLevel = 0,
		
		/// <summary>
		/// Altitude.
		/// </summary>
		Altitude = 1,
		
		/// <summary>
		/// Standard level.
		/// </summary>
		StandardLevel = 2,
		
		/// <summary>
		/// Metric.
		/// </summary>
		Metric = 3,
		
		/// <summary>
		/// Vfr.
		/// </summary>
		Vfr = 4
	}
}
