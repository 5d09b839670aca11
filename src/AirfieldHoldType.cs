namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies an airfield hold type.
	/// </summary>
	public enum AirfieldHoldType : byte
	{
		/// <summary>
		/// The unidirectional runway hold type.
		/// </summary>
		UnidirectionalRunwayHold = 0x00,

		/// <summary>
		/// The intermediate runway hold type.
		/// </summary>
		IntermediateRunwayHold = 0x01,

		/// <summary>
		/// The bidirectional runway hold type.
		/// </summary>
		BidirectionalRunwayHold = 0x02,

		/// <summary>
		/// The standard hold type.
		/// </summary>
		StandardHold = 0x03
	}
}
