namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a weight and balance type.
	/// </summary>
	public enum WeightBalanceType
	{
		/// <summary>
		/// Simple.
		/// </summary>
		Simple = 0,

		/// <summary>
		/// Standard.
		/// </summary>
		Standard = 1,

		/// <summary>
		/// Helicopter.
		/// </summary>
		Helicopter = 2
	}
}
