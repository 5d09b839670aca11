using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the types of traffic for which an <see cref="AirfieldTrafficGuidanceRoute"/> applies.
	/// </summary>
	[Flags]
	public enum AirfieldTrafficGuidanceTrafficType : byte
	{
		/// <summary>
		/// Specifies traffic with unspecified traffic types for which this route applies.
		/// </summary>
		Unspecified = 0x00,
		
		/// <summary>
		/// Specifies normal powered aircraft traffic.
		/// </summary>
		NormalPoweredAircraft = 0x01,
		
		/// <summary>
		/// Specifies microlight aircraft traffic.
		/// </summary>
		Microlights	= 0x02,
		
		/// <summary>
		/// Specifies helicopter traffic.
		/// </summary>
		Helicopters	= 0x04,
		
		/// <summary>
		/// Specifies glider traffic.
		/// </summary>
		Gliders = 0x08,
		
		/// <summary>
		/// Specifies auto gyro aircraft traffic.
		/// </summary>
		AutoGyros = 0x10
	}
}
