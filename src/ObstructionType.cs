using System.ComponentModel;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of an obstruction.
	/// </summary>
	public enum ObstructionType : byte
	{
		/// <summary>
		/// A building.
		/// </summary>
		[Description("Building")]
		Building = 0x00,
		
		/// <summary>
		/// A bridge.
		/// </summary>
		[Description("Bridge")]
		Bridge = 0x01,
		
		/// <summary>
		/// A cathedral.
		/// </summary>
		[Description("Cathedral")]
		Cathedral = 0x02,
		
		/// <summary>
		/// A chimney.
		/// </summary>
		[Description("Chimney")]
		Chimney = 0x03,
		
		/// <summary>
		/// A cooling tower.
		/// </summary>
		[Description("Cooling Tower")]
		CoolingTower = 0x04,
		
		/// <summary>
		/// A crane.
		/// </summary>
		[Description("Crane")]
		Crane = 0x05,
		
		/// <summary>
		/// A gas flare.
		/// </summary>
		[Description("Gas Flare")]
		GasFlare = 0x06,
		
		/// <summary>
		/// A mine.
		/// </summary>
		[Description("Mining")]
		Mining = 0x07,
		
		/// <summary>
		/// A refinery.
		/// </summary>
		[Description("Refinery")]
		Refinery = 0x08,
		
		/// <summary>
		/// A factory.
		/// </summary>
		[Description("Industrial")]
		Industrial = 0x09,
		
		/// <summary>
		/// A high tension pylon.
		/// </summary>
		[Description("HighTensionPylon")]
		HighTensionPylon = 0x0A,
		
		/// <summary>
		/// An antenna.
		/// </summary>
		[Description("Antenna")]
		Antenna = 0x0B,
		
		/// <summary>
		/// A wind turbine.
		/// </summary>
		[Description("Wind Turbine")]
		Turbine = 0x0C,
		
		/// <summary>
		/// A waste disposal.
		/// </summary>
		[Description("Waste")]
		Waste = 0x0D,
		
		/// <summary>
		/// A church or cathedral.
		/// </summary>
		[Description("Place of Worship")]
		PlaceOfWorship = 0x0E,
		
		/// <summary>
		/// A lighthouse.
		/// </summary>
		[Description("Lighthouse")]
		Lighthouse = 0x0F,
		
		/// <summary>
		/// A cablecar.
		/// </summary>
		[Description("Cableway")]
		Cableway = 0x10,
		
		/// <summary>
		/// Undefined obstruction.
		/// </summary>
		[Description("Unknown")]
		Unknown = 0x11,
		
		/// <summary>
		/// An open power line.
		/// </summary>
		[Description("Power Line")]
		PowerLine = 0x12,
		
		/// <summary>
		/// An open telephone line.
		/// </summary>
		[Description("Phone Line")]
		PhoneLine = 0x13
	}
}
