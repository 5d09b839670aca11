namespace Garvelix.Mapping
{
	/// <summary>
	/// What a <see cref="VerticalPosition"/>'s value measures. Some meanings go by more than one
	/// name in the code; each name of one meaning has the same value.
	/// </summary>
	public enum VerticalPositionType
	{
		/// <summary>
		/// No level is given.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// No level is given (same as Unknown).
		/// </summary>
		None = 0,

		/// <summary>
		/// No level is given (same as Unknown).
		/// </summary>
		Unspecified = 0,

		/// <summary>
		/// An altitude in feet above mean sea level.
		/// </summary>
		MeanSeaLevel = 1,

		/// <summary>
		/// An altitude in feet above mean sea level (same as MeanSeaLevel).
		/// </summary>
		Metres = 1,

		/// <summary>
		/// An altitude in feet above mean sea level (same as MeanSeaLevel).
		/// </summary>
		AltitudeInHundredsOfFeet = 1,

		/// <summary>
		/// A flight level, in hundreds of feet on the standard pressure setting.
		/// </summary>
		FlightLevel = 2,

		/// <summary>
		/// A height in feet above the ground.
		/// </summary>
		AboveGroundLevel = 3,

		/// <summary>
		/// A height in feet above the aerodrome.
		/// </summary>
		AboveAerodromeLevel = 4,

		/// <summary>
		/// No upper limit.
		/// </summary>
		Unlimited = 5
	}
}
