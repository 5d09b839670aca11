namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies an airspeed type.
	/// </summary>
	public enum AirspeedType
	{
		/// <summary>
		/// The indicated airspeed.
		/// </summary>
		Indicated = 0,

		/// <summary>
		/// The true airspeed.
		/// </summary>
		True
	}
}
