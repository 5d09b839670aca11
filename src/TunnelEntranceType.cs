namespace Garvelix.Aviation
{
	/// <summary>
	/// Types of tunnel entrance supported by AirfieldTunnelEntrance.
	/// </summary>
	public enum TunnelEntranceType : byte
	{
		/// <summary>
		/// Entrance to railway tunnel.
		/// </summary>
		Railway = 0,

		/// <summary>
		/// Entrance to road tunnel.
		/// </summary>
		Road = 1
	}
}
