using System.ComponentModel;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of an airway.
	/// </summary>
	public enum AirwayType : byte
	{
		/// <summary>
		/// Undefined airway.
		/// </summary>
		Unknown = 0x00,

		/// <summary>
		/// Class A airway.
		/// </summary>
		[Description("Class A")]
		ClassA = 0x01,

		/// <summary>
		/// Class B airway.
		/// </summary>
		[Description("Class B")]
		ClassB = 0x02,

		/// <summary>
		/// Class C airway.
		/// </summary>
		[Description("Class C")]
		ClassC = 0x03,

		/// <summary>
		/// Class D airway.
		/// </summary>
		[Description("Class D")]
		ClassD = 0x04,

		/// <summary>
		/// Class E airway.
		/// </summary>
		[Description("Class E")]
		ClassE = 0x05,

		/// <summary>
		/// Defined passage for helicopters.
		/// </summary>
		[Description("Helicopter Route")]
		HeliRoute = 0x06,

		/// <summary>
		/// Defines a route for VFR pilots.
		/// </summary>
		[Description("VFR Route")]
		VfrRoute = 0x07,

		/// <summary>
		/// Defines a route for ATS (Air Traffic Service).
		/// </summary>
		[Description("ATS Route")]
		AtsRoute = 0x08,

		/// <summary>
		/// Defines a path for military aircraft.
		/// </summary>
		[Description("Military Route")]
		MilitaryRoute = 0x09,

		/// <summary>
		/// GAFOR route.
		/// </summary>
		[Description("GAFOR Route")]
		GaforRoute = 0x0A,

		/// <summary>
		/// Combines Class E with a transponder mandatory zone. This is the only member here with no
		/// summary, and its description text is what gets displayed.
		/// </summary>
		[Description("Class E and TMZ")]
		ClassETmz = 0x0B
	}
}
