/*
 * Lists the weather phenomena a METAR or TAF weather group can report. Each member carries a
 * [Description] whose text is what is shown for it, and a lookup such as
 * Obstruction.GetFriendlyEnum reads that text, falling back to the member name.
 */
using System.ComponentModel;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Defines the weather phenomena of a METAR or TAF weather group; the descriptions are the
	/// text shown for each.
	/// </summary>
	public enum WeatherType
	{
		/// <summary>
		/// No member has an explicit number, so values run from 0 in declaration order (Drizzle 0,
		/// Rain 1 and so on), and inserting a member shifts every later value.
		/// </summary>
		[Description("Drizzle")]
		Drizzle,

		[Description("Rain")]
		Rain,

		[Description("Snow")]
		Snow,

		[Description("Hail")]
		Hail,

		[Description("Squalls")]
		Squalls,

		[Description("Small Hail")]
		SmallHail,

		[Description("Snow Grains")]
		SnowGrains,

		[Description("Diamond Dust")]
		DiamondDust,

		[Description("Ice Pellets")]
		IcePellets,

		[Description("Mist")]
		Mist,

		[Description("Fog")]
		Fog,

		[Description("Smoke")]
		Smoke,

		[Description("Haze")]
		Haze,

		[Description("Volcanic Ash")]
		VolcanicAsh,

		[Description("Widespread Dust")]
		WidespreadDust,

		[Description("Sand")]
		Sand,

		[Description("Sandstorm")]
		Sandstorm,

		[Description("Duststorm")]
		Duststorm,

		[Description("Funnel Cloud")]
		FunnelCloud,

		[Description("Showers")]
		Showers,

		[Description("Thunderstorm")]
		Thunderstorm,

		[Description("Unknown Precipitation")]
		UnknownPrecipitation,

		/// <summary>
		/// As the last member DustDevil has the value 22.
		/// </summary>
		[Description("Dust Devil")]
		DustDevil
	}
}
