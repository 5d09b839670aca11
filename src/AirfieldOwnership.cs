namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the ownership of an airport.
	/// </summary>
	public enum AirfieldOwnership
	{
		/// <summary>
		/// Civilian ownership.
		/// </summary>
		Civilian = 0x00,
		
		/// <summary>
		/// Military ownership.
		/// </summary>
		Military = 0x01,
		
		/// <summary>
		/// Farm ownership.
		/// </summary>
		Farm 	 = 0x02
	}
}
