namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the accuracy of an airport runway.
	/// </summary>
	public enum RunwayAccuracy : byte
	{
		/// <summary>
		/// Unknown accuracy.
		/// </summary>
		Unknown = 0x00,
		
		/// <summary>
		/// Official accuracy.
		/// </summary>
		Official = 0x01,
		
		/// <summary>
		/// Aerial survey accuracy.
		/// </summary>
		AerialSurvey = 0x02,
		
		/// <summary>
		/// Reported accuracy.
		/// </summary>
		Reported = 0x03
	}
}
