using System.ComponentModel;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of an <see cref="AirfieldDetailSurface"/> or <see cref="AirfieldDetailBorderedSurface"/>.
	/// </summary>
	public enum AirfieldSurfaceType : byte
	{
		/// <summary>
		/// Paved Movement Area.
		/// </summary>
		[Description("Paved Movement Area")]
		PavedMovementArea = 0x00,

		/// <summary>
		/// Paved Apron.
		/// </summary>
		[Description("Paved Apron")]
		PavedApron = 0x01,

		/// <summary>
		/// Grass Movement Area.
		/// </summary>
		[Description("Grass Movement Area")]
		GrassMovementArea = 0x04,

		/// <summary>
		/// Disused Paved Area.
		/// </summary>
		[Description("Disused Paved Area")]
		PavedDisused = 0x0B,

		/// <summary>
		/// Inland Water.
		/// </summary>
		[Description("Inland Water")]
		InlandWater = 0x84,

		/// <summary>
		/// Sand.
		/// </summary>
		Sand = 0x85,
		
		/// <summary>
		/// Trees.
		/// </summary>
		Trees = 0x86,
		
		/// <summary>
		/// Buildings.
		/// </summary>
		Buildings = 0x88,
	}
}
