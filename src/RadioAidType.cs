namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of a <see cref="RadioAid"/>.
	/// </summary>
	public enum RadioAidType
	{
		/// <summary>
		/// VOR NavAid.
		/// </summary>
		Vor = 0,
		
		/// <summary>
		/// NDB NavAid.
		/// </summary>
		Ndb = 1,
		
		/// <summary>
		/// DME NavAid.
		/// </summary>
		Dme = 2,
		
		/// <summary>
		/// VOR DME NavAid.
		/// </summary>
		VorDme = 3,
		
		/// <summary>
		/// Locator NavAid.
		/// </summary>
		Locator = 4,
		
		/// <summary>
		/// Tacan NavAid.
		/// </summary>
		Tacan = 5,
		
		/// <summary>
		/// VOR and Tac NavAids combined.
		/// </summary>
		VorTac = 6,
		
		/// <summary>
		/// Instrument approach navaid.
		/// </summary>
		InstrumentApproachFan = 7,
		
		/// <summary>
		/// ILS navaid.
		/// </summary>
		Ils = 8
	}
}
