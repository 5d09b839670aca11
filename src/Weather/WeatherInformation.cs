using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Represents weather information in a METAR.
	/// </summary>
	public class WeatherInformation
	{
		/// <summary>
		/// Maps each two-letter weather code to its type; filled once in the static constructor and
		/// only read afterwards.
		/// </summary>
		static Dictionary<string, WeatherType> weatherTypes;
		/// <summary>
		/// Maps each two-letter descriptor code to a variant; a descriptor applies to every type
		/// that follows it in the same group.
		/// </summary>
		static Dictionary<string, WeatherVariant> weatherVariants;
		WeatherStrength strength;
		WeatherVariant variant;
		WeatherType type;
		bool vicinity;
		bool recent;

		static WeatherInformation()
		{
			weatherTypes = new Dictionary<string, WeatherType>();
			weatherVariants = new Dictionary<string, WeatherVariant>();

			weatherTypes["DZ"] = WeatherType.Drizzle;
			weatherTypes["RA"] = WeatherType.Rain;
			weatherTypes["SN"] = WeatherType.Snow;
			weatherTypes["GR"] = WeatherType.Hail;
			weatherTypes["SQ"] = WeatherType.Squalls;
			weatherTypes["GS"] = WeatherType.SmallHail;
			weatherTypes["SG"] = WeatherType.SnowGrains;
			weatherTypes["IC"] = WeatherType.DiamondDust;
			weatherTypes["PE"] = WeatherType.IcePellets;
			// Both PE and PL resolve to IcePellets, so either spelling gives the same result.
			weatherTypes["PL"] = WeatherType.IcePellets;
			weatherTypes["BR"] = WeatherType.Mist;
			weatherTypes["FG"] = WeatherType.Fog;
			weatherTypes["FU"] = WeatherType.Smoke;
			weatherTypes["HZ"] = WeatherType.Haze;
			weatherTypes["VA"] = WeatherType.VolcanicAsh;
			weatherTypes["DU"] = WeatherType.WidespreadDust;
			weatherTypes["SA"] = WeatherType.Sand;
			weatherTypes["SS"] = WeatherType.Sandstorm;
			weatherTypes["DS"] = WeatherType.Duststorm;
			weatherTypes["FC"] = WeatherType.FunnelCloud;
			weatherTypes["SH"] = WeatherType.Showers;
			weatherTypes["TS"] = WeatherType.Thunderstorm;
			weatherTypes["UP"] = WeatherType.UnknownPrecipitation;
			weatherTypes["PO"] = WeatherType.DustDevil;

			weatherVariants["MI"] = WeatherVariant.Shallow;
			weatherVariants["BC"] = WeatherVariant.Patches;
			weatherVariants["PR"] = WeatherVariant.PartialCoveringAerodrome;
			weatherVariants["DR"] = WeatherVariant.Drifting;
			weatherVariants["BL"] = WeatherVariant.Blowing;
			weatherVariants["FZ"] = WeatherVariant.Supercooled;
		}

		WeatherInformation(WeatherStrength strength, WeatherVariant variant, WeatherType type, bool vicinity, bool recent)
		{
			this.strength = strength;
			this.variant = variant;
			this.type = type;
			this.vicinity = vicinity;
			this.recent = recent;
		}

		/// <summary>
		/// Parses the given weather data.
		/// </summary>
		/// <param name="weatherData">The weather data.</param>
		public static WeatherInformation[] Parse(string weatherData)
		{
			List<WeatherInformation> list = new List<WeatherInformation>();

			WeatherVariant variant = WeatherVariant.Normal;
			WeatherStrength strength = WeatherStrength.Moderate;
			bool vicinity = false;
			bool recent = false;

			// VC must come before RE here; a group written with RE first keeps its VC prefix and
			// does not parse as vicinity.
			if (weatherData.StartsWith("VC"))
			{
				vicinity = true;
				weatherData = weatherData.Substring(2);
			}

			if (weatherData.StartsWith("RE"))
			{
				recent = true;
				weatherData = weatherData.Substring(2);
			}

			// Strength and variant carry forward to every later type in the group, so "+SHRA"
			// gives Heavy for both Showers and Rain.
			for (int i = 0; i < weatherData.Length; i++)
			{
				// Specifying strength.
				if (weatherData[i] == '-')
				{
					strength = WeatherStrength.Light;
					continue;
				}

				if (weatherData[i] == '+')
				{
					strength = WeatherStrength.Heavy;
					continue;
				}

				// Specifying variant.
				WeatherVariant v;
				// Substring(i, 2) throws when only one character is left, so an odd trailing
				// character ends the parse with an exception.
				if (weatherVariants.TryGetValue(weatherData.Substring(i, 2), out v))
				{
					variant = v;
					// Skips the second character of the two-letter code, together with the loop's
					// own increment.
					i++;
					continue;
				}

				// Specifying type.
				WeatherType t;
				if (weatherTypes.TryGetValue(weatherData.Substring(i, 2), out t))
				{
					list.Add(new WeatherInformation(strength, variant, t, vicinity, recent));
					i++;
					continue;
				}

				// Unknown codes are passed over one character at a time, so the next pair is tried
				// at an offset of one; only an attached debugger stops here.
				if (Debugger.IsAttached)
					Debugger.Break();
			}

			return list.ToArray();
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			string result = string.Empty;

			if (Recent) result += "Recent ";
			// Moderate is the default and is left out of the text, so "RA" reads "Rain" and "-RA"
			// reads "Light Rain".
			if (Strength != WeatherStrength.Moderate) result += Strength + " ";
			if (Variant != WeatherVariant.Normal) result += Variant + " ";

			result += Obstruction.GetFriendlyEnum(typeof(WeatherType), Type);

			// Vicinity goes last so the text reads like "Rain in vicinity".
			if (Vicinity) result += " in vicinity";

			return result;
		}

		/// <summary>
		/// Gets a value indicating whether the weather is recent.
		/// </summary>
		/// <value>
		/// <c>true</c> if the weather is recent; otherwise, <c>false</c>.
		/// </value>
		public bool Recent
		{
			get { return recent; }
		}

		/// <summary>
		/// Gets a value indicating whether the weather is in the vicinity.
		/// </summary>
		/// <value>
		/// <c>true</c> if the weather is in the vicinity; otherwise, <c>false</c>.
		/// </value>
		public bool Vicinity
		{
			get { return vicinity; }
		}

		/// <summary>
		/// Gets the strength of the weather.
		/// </summary>
		/// <value>The strength of the weather.</value>
		public WeatherStrength Strength
		{
			get { return strength; }
		}

		/// <summary>
		/// Gets the variant of the weather.
		/// </summary>
		/// <value>The variant of the weather.</value>
		public WeatherVariant Variant
		{
			get { return variant; }
		}

		/// <summary>
		/// Gets the type of the weather.
		/// </summary>
		/// <value>The type of the weather.</value>
		public WeatherType Type
		{
			get { return type; }
		}
	}
}
