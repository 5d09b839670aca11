namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the types of guidance provided by an <see cref="AirfieldTrafficGuidanceRoute"/>.
	/// </summary>
	public enum AirfieldTrafficGuidanceType : byte
	{
		/// <summary>
		/// A circuit diagram.
		/// </summary>
		CircuitDiagram = 0x00,
		
		/// <summary>
		/// A departure route.
		/// </summary>
		DepartureRoute = 0x01,
		
		/// <summary>
		/// An arrival route.
		/// </summary>
		ArrivalRoute = 0x02,
		
		/// <summary>
		/// A bidirectional route.
		/// </summary>
		BiDirectionalRoute = 0x03
	}
}
