namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a liquid volume type.
	/// </summary>
	public enum LiquidVolumeType
	{
		/// <summary>
		/// Litres.
		/// </summary>
		Litres = 0,

		/// <summary>
		/// US gallons.
		/// </summary>
		USGallons = 1,

		/// <summary>
		/// Imperial gallons.
		/// </summary>
		ImperialGallons = 2
	}
}
