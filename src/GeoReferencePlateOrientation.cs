namespace Garvelix.Aviation
{
	/// <summary>
	/// Determines the orientation of a <see cref="GeoReferencePlate"/>.
	/// </summary>
	public enum GeoReferencePlateOrientation : byte
	{
		/// <summary>
		/// North up.
		/// </summary>
		NorthUp = 0,
		
		/// <summary>
		/// West up.
		/// </summary>
		WestUp = 1,
		
		/// <summary>
		/// East up.
		/// </summary>
		EastUp = 2,
		
		/// <summary>
		/// North up fine.
		/// </summary>
		NorthUpFine = 3,
		
		/// <summary>
		/// West up fine.
		/// </summary>
		WestUpFine = 4,
		
		/// <summary>
		/// East up fine.
		/// </summary>
		EastUpFine = 5
	}
}
