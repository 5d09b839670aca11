namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies airway direction.
	/// </summary>
	public enum AirwayDirection : byte
	{
		/// <summary>
		/// Uni-directional airway.
		/// </summary>
		Unidirectional = 0x00,

		/// <summary>
		/// Bi-directional airway moving forwards.
		/// </summary>
		Forwards = 0x01,

		/// <summary>
		/// Bi-directional airway moving backwards.
		/// </summary>
		Backwards = 0x02,

		/// <summary>
		/// Bi-directional airway.
		/// </summary>
		ForwardsAndBackwards = 0x03
	}
}
