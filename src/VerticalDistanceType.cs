namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of a vertical distance.
	/// </summary>
	public enum VerticalDistanceType
	{
		/// <summary>
		/// Feet.
		/// </summary>
		Feet = 0,

		/// <summary>
		/// Metres.
		/// </summary>
		Metres = 1
	}
}
