namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies altitude change direction.
	/// </summary>
	public enum AltitudeChangeDirection
	{
		/// <summary>
		/// No change.
		/// </summary>
		None,
		
		/// <summary>
		/// Forward change.
		/// </summary>
		Forward,
		
		/// <summary>
		/// Backward change.
		/// </summary>
		Backward
	}
}
