namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of a document which is associated with an airfield.
	/// </summary>
	public enum AirfieldDocumentType : byte
	{
		/// <summary>
		/// Unknown.
		/// </summary>
		Unknown = 0x00,
		
		/// <summary>
		/// Aerodrome Chart.
		/// </summary>
		AerodromeChart,
		
		/// <summary>
		/// Document with textual information.
		/// </summary>
		TextualInformation,
		
		/// <summary>
		/// Instrument Approach Chart.
		/// </summary>
		InstrumentApproachChart,
		
		/// <summary>
		/// Visual Approach Chart.
		/// </summary>
		VisualApproachChart,
		
		/// <summary>
		/// With Aircraft Departure Chart. (SID).
		/// </summary>
		SidChart,
		
		/// <summary>
		/// With Aircraft Arrival Chart. (STAR).
		/// </summary>
		StarChart,
		
		/// <summary>
		/// Parking and docking chart.
		/// </summary>
		ParkingDockingChart,
		
		/// <summary>
		/// General AIP document.
		/// </summary>
		AipDocument,
		
		/// <summary>
		/// AIP chart.
		/// </summary>
		AipChart
	}
}
