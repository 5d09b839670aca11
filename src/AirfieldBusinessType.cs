namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of a business at an airfield.
	/// </summary>
	public enum AirfieldBusinessType : byte
	{
		/// <summary>
		/// A flying club.
		/// </summary>
		FlyingClub = 0x00,

		/// <summary>
		/// A cafe or restaurant.
		/// </summary>
		CafeRestaurant = 0x01
	}
}
