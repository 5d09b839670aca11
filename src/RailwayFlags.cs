using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies options for a railway element.
	/// </summary>
	[Flags]
	public enum RailwayFlags
	{
		/// <summary>
		/// Representing the default behaviour of an element.
		/// </summary>
		Default = 0x00,
		
		/// <summary>
		/// The element is disused.
		/// </summary>
		Disused = 0x01,
		
		/// <summary>
		/// The element is double.
		/// </summary>
		Double = 0x02,
		
		/// <summary>
		/// The element is a tunnel.
		/// </summary>
		Tunnel = 0x04
	}
}
