namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the flight type.
	/// </summary>
	public enum FlightType
	{
		/// <summary>
		/// Scheduled air transport.
		/// </summary>
		Scheduled = 0,
		
		/// <summary>
		/// Non scheduled air transport.
		/// </summary>
		NonScheduled = 1,
		
		/// <summary>
		/// General aviation.
		/// </summary>
		General = 2,
		
		/// <summary>
		/// Military.
		/// </summary>
		Military = 3,
		
		/// <summary>
		/// Training.
		/// </summary>
		Training = 4
	}
}
