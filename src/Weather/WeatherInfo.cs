using System;
using System.ComponentModel;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Defined weather strengths.
	/// </summary>
	public enum WeatherStrength
	{
		/// <summary>
		/// The weather is light.
		/// </summary>
		Light = 0,

		/// <summary>
		/// The weather is moderate.
		/// </summary>
		Moderate = 1,

		/// <summary>
		/// The weather is heavy.
		/// </summary>
		Heavy = 2
	}

	/// <summary>
	/// Defines cloud types.
	/// </summary>
	public enum CloudType
	{
		/// <summary>
		/// Members have no explicit values, so they count from 0 and inserting one shifts every
		/// later value.
		/// </summary>
		Unknown,

		Cumulus,

		ToweringCumulus,

		Altocumulus,

		Cumulonimbus,

		Cirrus,

		Stratocumulus
	}

	/// <summary>
	/// Defines a TAF's message type.
	/// </summary>
	public enum TafPartType
	{
		/// <summary>
		/// Represents the main part of the TAF.
		/// </summary>
		Main = 0,

		/// <summary>
		/// Represents the temporary part of the TAF.
		/// </summary>
		Temporary = 1,

		/// <summary>
		/// Represents the becoming part of the TAF.
		/// </summary>
		Becoming = 2
	}

	/// <summary>
	/// Specifies structured cloud coverage information
	/// </summary>
	[Flags]
	public enum CloudCoverageDescription
	{
		/// <summary>
		/// No structured cloud coverage.
		/// </summary>
		None = 0,

		/// <summary>
		/// CAVOK conditions.
		/// </summary>
		Cavok = 1,

		/// <summary>
		/// No significant cloud cover.
		/// </summary>
		NoSignificantCloud = 2,

		/// <summary>
		/// Skies are clear.
		/// </summary>
		SkyClear = 4
	}

	/// <summary>
	/// Defines the compass points.
	/// </summary>
	public enum CompassPoint
	{
		/// <summary>
		/// The values go clockwise in steps of 45 degrees, so a value times 45 gives the bearing;
		/// SouthWest, 5, gives 225.
		/// </summary>
		North = 0,
		NorthEast = 1,
		East = 2,
		SouthEast = 3,
		South = 4,
		SouthWest = 5,
		West = 6,
		NorthWest = 7
	}

	/// <summary>
	/// Defines the intensities of different types of icing.
	/// </summary>
	public enum IcingIntensity
	{
		/// <summary>
		/// There is no icing.
		/// </summary>
		[Description("No icing")]
		None = 0,

		/// <summary>
		/// There is light ice.
		/// </summary>
		[Description("Light icing")]
		Light = 1,

		/// <summary>
		/// There is light ice in a cloud.
		/// </summary>
		[Description("Light icing in cloud")]
		LightInCloud,

		/// <summary>
		/// There is light ice in precipitation.
		/// </summary>
		[Description("Light icing in precipitation")]
		LightInPrecipitation,

		/// <summary>
		/// There is moderate ice.
		/// </summary>
		[Description("moderate icing")]
		Moderate,

		/// <summary>
		/// There is moderate ice in a cloud.
		/// </summary>
		[Description("moderate icing in cloud")]
		ModerateInCloud,

		/// <summary>
		/// There is moderate ice in precipitation.
		/// </summary>
		[Description("moderate icing in precipitation")]
		ModerateInPrecipitation,

		/// <summary>
		/// There is severe ice.
		/// </summary>
		[Description("severe icing")]
		Severe,

		/// <summary>
		/// There is severe ice in a cloud.
		/// </summary>
		[Description("severe icing in cloud")]
		SevereInCloud,

		/// <summary>
		/// There is severe ice in precipitation.
		/// </summary>
		[Description("severe icing in precipitation")]
		SevereInPrecipitation
	}

	/// <summary>
	/// Defines comparison for run way visual range value.
	/// </summary>
	public enum RunwayVisualRangeValueQuantifier
	{
		/// <summary>
		/// The value is appended with a less than symbol.
		/// </summary>
		LessThan,

		/// <summary>
		/// The value is not appended by any symbol.
		/// </summary>
		Exactly,

		/// <summary>
		/// The value is appended with a greater than symbol.
		/// </summary>
		MoreThan
	}

	/// <summary>
	/// Defines the tendency of the runway visual range.
	/// </summary>
	public enum RunwayVisualRangeTendency
	{
		/// <summary>
		/// There is no visibility change on the runway.
		/// </summary>
		NoChange,

		/// <summary>
		/// There is a decrease in runway visibility.
		/// </summary>
		Down,

		/// <summary>
		/// There is an increase in runway visibility.
		/// </summary>
		Up
	}
}
