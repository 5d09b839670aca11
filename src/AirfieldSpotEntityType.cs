namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of an airfield spot entity.
	/// </summary>
	public enum AirfieldSpotEntityType
	{
		/// <summary>
		/// A windsock.
		/// </summary>
		Windsock = 0,
		
		/// <summary>
		/// A yellow c.
		/// </summary>
		YellowC,
		
		/// <summary>
		/// A beacon.
		/// </summary>
		Beacon,
		
		/// <summary>
		/// A fuel pump.
		/// </summary>
		FuelPump,
		
		/// <summary>
		/// A helicopter landing area.
		/// </summary>
		HelicopterLandingArea,
		
		/// <summary>
		/// A business.
		/// </summary>
		Business,
		
		/// <summary>
		/// Reserved 1.
		/// </summary>
		Reserved1,
		
		/// <summary>
		/// Reserved 2.
		/// </summary>
		Reserved2,
		
		/// <summary>
		/// Reserved 3.
		/// </summary>
		Reserved3,
		
		/// <summary>
		/// Reserved 4.
		/// </summary>
		Reserved4,
		
		/// <summary>
		/// Reserved 5.
		/// </summary>
		Reserved5,
		
		/// <summary>
		/// Reserved byte 1.
		/// </summary>
		ReservedByte1,

		/// <summary>
		/// Reserved byte 2.
		/// </summary>
		ReservedByte2,

		/// <summary>
		/// Reserved byte 3.
		/// </summary>
		ReservedByte3,

		/// <summary>
		/// Reserved string 1.
		/// </summary>
		ReservedString1,

		/// <summary>
		/// Reserved string 2.
		/// </summary>
		ReservedString2,

		/// <summary>
		/// Reserved string 3.
		/// </summary>
		ReservedString3,

		/// <summary>
		/// Reserved byte string 1.
		/// </summary>
		ReservedByteString1,

		/// <summary>
		/// Reserved byte string 2.
		/// </summary>
		ReservedByteString2,

		/// <summary>
		/// Reserved byte string 3.
		/// </summary>
		ReservedByteString3,

		/// <summary>
		/// Reserved obstacle.
		/// </summary>
		ReservedObstacle,

		/// <summary>
		/// Reserved empty 1.
		/// </summary>
		ReservedEmpty1,

		/// <summary>
		/// Reserved empty 2.
		/// </summary>
		ReservedEmpty2,

		/// <summary>
		/// Reserved empty 3.
		/// </summary>
		ReservedEmpty3
	}
}
