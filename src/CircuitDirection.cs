namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies circuit direction.
	/// </summary>
	public enum CircuitDirection : byte
	{
		/// <summary>
		/// Anti clockwise.
		/// </summary>
		LeftHand = 0x00,

		/// <summary>
		/// Clockwise.
		/// </summary>
		RightHand = 0x01
	}
}
