namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a wake turbulence category.
	/// </summary>
	public enum WakeTurbulenceCategory
	{
		/// <summary>
		/// Light.
		/// </summary>
		Light = 0,

		/// <summary>
		/// Medium.
		/// </summary>
		Medium = 1,

		/// <summary>
		/// Heavy.
		/// </summary>
		Heavy = 2,

		/// <summary>
		/// Jumbo.
		/// </summary>
		Jumbo = 3
	}
}
