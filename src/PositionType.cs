using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies position types.
	/// </summary>
	public enum PositionType
	{
		/// <summary>
		/// Deg-Min-Sec.
		/// </summary>
		Dms = 0,
		
		/// <summary>
		/// Deg-Min.
		/// </summary>
		Dm = 1,
		
		/// <summary>
		/// Decimal Degrees.
		/// </summary>
		Degrees = 2
	}
}
