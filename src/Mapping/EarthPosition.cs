using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Mapping
{
	/// <summary>
	/// A position on the earth, in degrees of longitude and latitude. Positions are values: two
	/// positions are equal when both coordinates are.
	/// </summary>
	public struct EarthPosition
	{
		/// <summary>
		/// The position that stands for "no position"; it is not valid.
		/// </summary>
		public static readonly EarthPosition Unknown = new EarthPosition(double.NaN, double.NaN);

		/// <summary>
		/// The fixed reference position of the program, used where a position is needed and none
		/// is known yet (the meeting of the prime meridian and the equator).
		/// </summary>
		public static readonly EarthPosition PelroZo = new EarthPosition(0, 0);

		private static readonly Regex coordinatePattern = new Regex(
			@"^([NS])?\s*([0-9]+(?:\.[0-9]+)?)\s*([NS])?[\s,/]*([EW])?\s*([0-9]+(?:\.[0-9]+)?)\s*([EW])?$",
			RegexOptions.Compiled);

		private double longitude;
		private double latitude;

		/// <summary>
		/// Creates a position from its longitude and latitude in degrees (east and north positive).
		/// </summary>
		public EarthPosition(double longitude, double latitude)
		{
			this.longitude = longitude;
			this.latitude = latitude;
		}

		public double LatitudeInDegrees
		{
			get { return this.latitude; }
		}

		public double LongitudeInDegrees
		{
			get { return this.longitude; }
		}

		public double LatitudeInRadians
		{
			get { return this.latitude * Math.PI / 180.0; }
		}

		public double LongitudeInRadians
		{
			get { return this.longitude * Math.PI / 180.0; }
		}

		/// <summary>
		/// A position is valid when both coordinates are numbers within their ranges.
		/// </summary>
		public static bool IsValid(EarthPosition position)
		{
			return !double.IsNaN(position.latitude) && !double.IsNaN(position.longitude)
				&& Math.Abs(position.latitude) <= 90 && Math.Abs(position.longitude) <= 180;
		}

		/// <summary>
		/// Packs a position into a long, to a millionth of a degree; ConvertFromLong unpacks it.
		/// </summary>
		public static long ConvertToLong(EarthPosition position)
		{
			long latitudePart = (long)Math.Round((position.latitude + 90) * 1000000);
			long longitudePart = (long)Math.Round((position.longitude + 180) * 1000000);
			return (latitudePart << 32) | longitudePart;
		}

		public static EarthPosition ConvertFromLong(long value)
		{
			double latitude = (value >> 32) / 1000000.0 - 90;
			double longitude = (value & 0xFFFFFFFFL) / 1000000.0 - 180;
			return new EarthPosition(longitude, latitude);
		}

		/// <summary>
		/// Reads a position in the form that ToPlainString writes ("N572931.40 W0050222.90", or
		/// "Unknown" for Unknown), or any form that ParseForgiving accepts; throws a
		/// FormatException otherwise.
		/// </summary>
		public static EarthPosition Parse(string text)
		{
			EarthPosition position = ParseForgiving(text);
			if (position == Unknown && text != "Unknown")
				throw new FormatException("Invalid position: " + text);
			return position;
		}

		/// <summary>
		/// Reads a latitude and a longitude, each with its hemisphere letter before or after it,
		/// given as degrees (DD / DDD), degrees and minutes (DDMM / DDDMM) or degrees, minutes and
		/// seconds (DDMMSS / DDDMMSS), each with optional decimals, separated by a space, comma or
		/// slash. Returns Unknown when the text is not such a position.
		/// </summary>
		public static EarthPosition ParseForgiving(string text)
		{
			if (text == null)
				return Unknown;
			Match match = coordinatePattern.Match(text.Trim().ToUpperInvariant());
			if (!match.Success)
				return Unknown;
			string latitudeHemisphere = match.Groups[1].Value + match.Groups[3].Value;
			string longitudeHemisphere = match.Groups[4].Value + match.Groups[6].Value;
			if (latitudeHemisphere.Length != 1 || longitudeHemisphere.Length != 1)
				return Unknown;
			double latitude = ParseAngle(match.Groups[2].Value, 2);
			double longitude = ParseAngle(match.Groups[5].Value, 3);
			if (double.IsNaN(latitude) || double.IsNaN(longitude) || latitude > 90 || longitude > 180)
				return Unknown;
			return new EarthPosition(longitudeHemisphere == "W" ? -longitude : longitude, latitudeHemisphere == "S" ? -latitude : latitude);
		}

		/// <summary>
		/// Reads an angle whose whole part has the given number of degree digits, followed by
		/// none, two (minutes) or four (minutes and seconds) more digits.
		/// </summary>
		private static double ParseAngle(string text, int degreeDigits)
		{
			int point = text.IndexOf('.');
			string whole = point == -1 ? text : text.Substring(0, point);
			string fraction = point == -1 ? string.Empty : text.Substring(point);
			double degrees;
			double minutes = 0;
			double seconds = 0;
			if (whole.Length <= degreeDigits)
			{
				degrees = double.Parse(whole + fraction, CultureInfo.InvariantCulture);
			}
			else if (whole.Length == degreeDigits + 2)
			{
				degrees = int.Parse(whole.Substring(0, degreeDigits), CultureInfo.InvariantCulture);
				minutes = double.Parse(whole.Substring(degreeDigits) + fraction, CultureInfo.InvariantCulture);
			}
			else if (whole.Length == degreeDigits + 4)
			{
				degrees = int.Parse(whole.Substring(0, degreeDigits), CultureInfo.InvariantCulture);
				minutes = int.Parse(whole.Substring(degreeDigits, 2), CultureInfo.InvariantCulture);
				seconds = double.Parse(whole.Substring(degreeDigits + 2) + fraction, CultureInfo.InvariantCulture);
			}
			else
			{
				return double.NaN;
			}
			if (minutes >= 60 || seconds >= 60)
				return double.NaN;
			return degrees + minutes / 60.0 + seconds / 3600.0;
		}

		/// <summary>
		/// Writes the position as degrees, minutes and seconds to two decimals, the form that Parse
		/// reads: "N572931.40 W0050222.90".
		/// </summary>
		public string ToPlainString()
		{
			if (!IsValid(this))
				return "Unknown";
			return FormatDms(this.latitude, "N", "S", 2, CultureInfo.InvariantCulture, 2, string.Empty, string.Empty, string.Empty)
				+ " " + FormatDms(this.longitude, "E", "W", 3, CultureInfo.InvariantCulture, 2, string.Empty, string.Empty, string.Empty);
		}

		/// <summary>
		/// Writes the position as degrees and decimal minutes, e.g. "N51°30.00' W000°07.50'".
		/// </summary>
		public string ToStringDm(IFormatProvider provider, int decimals)
		{
			return FormatDm(this.latitude, "N", "S", 2, provider, decimals) + " " + FormatDm(this.longitude, "E", "W", 3, provider, decimals);
		}

		/// <summary>
		/// Writes the position as degrees, minutes and seconds, e.g. "N51°30'00" W000°07'30"".
		/// </summary>
		public string ToStringDms(IFormatProvider provider, int decimals)
		{
			return FormatDms(this.latitude, "N", "S", 2, provider, decimals, "°", "'", "\"")
				+ " " + FormatDms(this.longitude, "E", "W", 3, provider, decimals, "°", "'", "\"");
		}

		private static string FormatDm(double angle, string positive, string negative, int degreeDigits, IFormatProvider provider, int decimals)
		{
			double scale = Math.Pow(10, decimals);
			double totalMinutes = Math.Round(Math.Abs(angle) * 60 * scale) / scale;
			int degrees = (int)(totalMinutes / 60);
			double minutes = totalMinutes - degrees * 60.0;
			string minuteFormat = decimals > 0 ? "00." + new string('0', decimals) : "00";
			return (angle < 0 ? negative : positive) + degrees.ToString(new string('0', degreeDigits), provider) + "°" + minutes.ToString(minuteFormat, provider) + "'";
		}

		private static string FormatDms(double angle, string positive, string negative, int degreeDigits, IFormatProvider provider, int decimals, string degreeMark, string minuteMark, string secondMark)
		{
			double scale = Math.Pow(10, decimals);
			double totalSeconds = Math.Round(Math.Abs(angle) * 3600 * scale) / scale;
			int degrees = (int)(totalSeconds / 3600);
			int minutes = (int)((totalSeconds - degrees * 3600.0) / 60);
			double seconds = totalSeconds - degrees * 3600.0 - minutes * 60.0;
			string secondFormat = decimals > 0 ? "00." + new string('0', decimals) : "00";
			return (angle < 0 ? negative : positive) + degrees.ToString(new string('0', degreeDigits), provider) + degreeMark
				+ minutes.ToString("00", provider) + minuteMark + seconds.ToString(secondFormat, provider) + secondMark;
		}

		public override string ToString()
		{
			return ToStringDms(CultureInfo.CurrentCulture, 0);
		}

		public override bool Equals(object obj)
		{
			return obj is EarthPosition && this == (EarthPosition)obj;
		}

		public override int GetHashCode()
		{
			return this.latitude.GetHashCode() ^ (this.longitude.GetHashCode() * 31);
		}

		public static bool operator ==(EarthPosition a, EarthPosition b)
		{
			return a.latitude.Equals(b.latitude) && a.longitude.Equals(b.longitude);
		}

		public static bool operator !=(EarthPosition a, EarthPosition b)
		{
			return !(a == b);
		}
	}
}
