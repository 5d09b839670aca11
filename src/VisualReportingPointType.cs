using System.ComponentModel;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of a visual reporting point.
	/// </summary>
	public enum VisualReportingPointType
	{
		/// <summary>
		/// A visual reporting point.
		/// </summary>
		[Description("Visual Reporting Point")]
		VisualReportingPoint = 0,

		/// <summary>
		/// A disused airfield.
		/// </summary>
		[Description("Disused Airfield")]
		DisusedAirfield = 1,

		/// <summary>
		/// A mandatory VFR reporting point.
		/// </summary>
		[Description("Mandatory VFR Reporting Point")]
		Mandatory = 2,

		/// <summary>
		/// A helicopter reporting point.
		/// </summary>
		[Description("Helicopter Reporting Point")]
		HelicopterReportingPoint = 3,

		/// <summary>
		/// An airways reporting point.
		/// </summary>
		[Description("Airways Reporting Point")]
		AirwaysReportingPoint = 4,

		/// <summary>
		/// A glider turning point.
		/// </summary>
		[Description("Glider Turning Point")]
		GliderTurningPoint = 5
	}
}
