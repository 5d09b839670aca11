using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies options for a waypoint.
	/// </summary>
	[Flags]
	public enum WaypointFlags : byte
	{
		/// <summary>
		/// No options.
		/// </summary>
		None = 0x00,

		/// <summary>
		/// The waypoint is mandatory.
		/// </summary>
		Mandatory = 0x01
	}
}
