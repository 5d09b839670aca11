namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines whether an airspace is active.
	/// </summary>
	public enum AirspaceActive
	{
		/// <summary>
		/// Indicates that the airspace's status with respect to time is unknown.
		/// </summary>
		Unknown = 0,
		
		/// <summary>
		/// The airspace is active on every day.
		/// </summary>
		EveryDay = 1,
		
		/// <summary>
		/// The airspace is active only on week days.
		/// </summary>
		WeekDay = 2,
		
		/// <summary>
		/// The airspace is only active by NOTAM.
		/// </summary>
		ByNotam = 3
	}
}
