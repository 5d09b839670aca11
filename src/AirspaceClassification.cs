using System.ComponentModel;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines the classification of an airspace.
	/// </summary>
	public enum AirspaceClassification
	{
		/// <summary>
		/// The airspace has an unknown classification.
		/// </summary>
		[Description("Unknown")]
		Unknown = 0,

		/// <summary>
		/// Airspace with class A designation.
		/// </summary>
		[Description("A")]
		A = 1,

		/// <summary>
		/// Airspace with class B designation.
		/// </summary>
		[Description("B")]
		B = 2,

		/// <summary>
		/// Airspace with class C designation.
		/// </summary>
		[Description("C")]
		C = 3,

		/// <summary>
		/// Airspace with class D designation.
		/// </summary>
		[Description("D")]
		D = 4,

		/// <summary>
		/// Airspace with class E designation.
		/// </summary>
		[Description("E")]
		E = 5,

		/// <summary>
		/// Airspace with class F designation.
		/// </summary>
		[Description("F")]
		F = 6,

		/// <summary>
		/// Airspace with class G designation.
		/// </summary>
		[Description("G")]
		G = 7,	
	}
}
