namespace Garvelix.Aviation
{
	/// <summary>
	/// Different road types supported by AirfieldDetailRoad.
	/// </summary>
	public enum RoadType : byte
	{
		/// <summary>
		/// Motorway.
		/// </summary>
		Motorway,

		/// <summary>
		/// Trunk.
		/// </summary>
		Trunk,

		/// <summary>
		/// Primary.
		/// </summary>
		Primary,

		/// <summary>
		/// Secondary.
		/// </summary>
		Secondary,

		/// <summary>
		/// Tunnel.
		/// </summary>
		Tunnel,

		/// <summary>
		/// Slip road.
		/// </summary>
		SlipRoad,

		/// <summary>
		/// Local.
		/// </summary>
		Local
	}
}
