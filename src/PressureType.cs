namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a pressure type.
	/// </summary>
	public enum PressureType
	{
		/// <summary>
		/// Hectopascals.
		/// </summary>
		Hpa = 0,

		/// <summary>
		/// Inches of Mercury.
		/// </summary>
		Inches = 1
	}
}
