namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a fuel measurement type.
	/// </summary>
	public enum FuelMeasurementType
	{
		/// <summary>
		/// Volume.
		/// </summary>
		Volume = 0,

		/// <summary>
		/// Weight.
		/// </summary>
		Weight = 1
	}
}
