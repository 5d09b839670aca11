namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Defines the descriptors of a weather group (MI, BC, PR, DR, BL, FZ).
	/// </summary>
	public enum WeatherVariant
	{
		/// <summary>
		/// No descriptor.
		/// </summary>
		Normal,

		Shallow,

		Patches,

		PartialCoveringAerodrome,

		Drifting,

		Blowing,

		Supercooled
	}
}
