namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a cruising speed type.
	/// </summary>
	public enum CruisingSpeedType
	{
		/// <summary>
		/// Knots.
		/// </summary>
		Knots = 0,
		
		/// <summary>
		/// Mach.
		/// </summary>
		Mach = 1,
		
		/// <summary>
		/// Kilometres per hour.
		/// </summary>
		Kmph = 2
	}
}
