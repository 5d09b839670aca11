namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the primary traffic type of an airport.
	/// </summary>
	public enum AirfieldPrimaryTrafficType
	{
		/// <summary>
		/// An airfield.
		/// </summary>
		Airfield = 0,
		
		/// <summary>
		/// A heliport.
		/// </summary>
		Heliport,
		
		/// <summary>
		/// A seaplane base.
		/// </summary>
		SeaplaneBase,
		
		/// <summary>
		/// A microlight site.
		/// </summary>
		MicrolightSite,
		
		/// <summary>
		/// A gliding site.
		/// </summary>
		GlidingSite,
		
		/// <summary>
		/// A disused site.
		/// </summary>
		Disused,
		
		/// <summary>
		/// A ballooning site.
		/// </summary>
		BallooningSite
	}
}
