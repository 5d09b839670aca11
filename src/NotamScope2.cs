namespace Garvelix.Aviation
{
	/// <summary>
	/// Indicates the scope of a NOTAM.
	/// </summary>
	public enum NotamScope2
	{
		/// <summary>
		/// Unknown scope.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// The NOTAM concerns an aerodrome.
		/// </summary>
		Aerodrome = 1,

		/// <summary>
		/// The NOTAM concerns an aerodrome and the enroute phase.
		/// </summary>
		AerodromeEnroute,

		/// <summary>
		/// The NOTAM concerns the enroute phase.
		/// </summary>
		Enroute,

		/// <summary>
		/// The NOTAM is a navigation warning.
		/// </summary>
		Warning,

		/// <summary>
		/// The NOTAM concerns an aerodrome and is also a navigation warning.
		/// </summary>
		AerodromeWarning,

		/// <summary>
		/// Checklist.
		/// </summary>
		Checklist
	}
}
