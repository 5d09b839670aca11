using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Mapping
{
	/// <summary>
	/// A level: an altitude, height or flight level, with the type that says what its value
	/// measures.
	/// </summary>
	public struct VerticalPosition
	{
		public static readonly VerticalPosition Invalid = new VerticalPosition(VerticalPositionType.Unknown, 0);
		public static readonly VerticalPosition SeaLevel = new VerticalPosition(VerticalPositionType.MeanSeaLevel, 0);
		public static readonly VerticalPosition Surface = new VerticalPosition(VerticalPositionType.AboveGroundLevel, 0);
		public static readonly VerticalPosition Unlimited = new VerticalPosition(VerticalPositionType.Unlimited, 0);

		private static readonly Regex levelPattern = new Regex(@"^([0-9]+)\s*(FT|FEET)?\s*(AMSL|MSL|AGL|ASFC|AAL)?$", RegexOptions.Compiled);

		private VerticalPositionType type;
		private int value;

		/// <summary>
		/// An altitude in feet above mean sea level.
		/// </summary>
		public VerticalPosition(int feet)
			: this(VerticalPositionType.MeanSeaLevel, feet)
		{
		}

		public VerticalPosition(VerticalPositionType type, int value)
		{
			this.type = type;
			this.value = value;
		}

		public VerticalPositionType Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		/// <summary>
		/// Feet for altitudes and heights, hundreds of feet for flight levels.
		/// </summary>
		public int Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		/// <summary>
		/// The altitude in feet; heights are added to the ground elevation given. Unlimited is
		/// above every altitude and an unknown level gives NaN.
		/// </summary>
		public float GetAltitude(float groundElevation)
		{
			switch (this.type)
			{
				case VerticalPositionType.MeanSeaLevel:
					return this.value;
				case VerticalPositionType.FlightLevel:
					return this.value * 100f;
				case VerticalPositionType.AboveGroundLevel:
				case VerticalPositionType.AboveAerodromeLevel:
					return groundElevation + this.value;
				case VerticalPositionType.Unlimited:
					return float.MaxValue;
				default:
					return float.NaN;
			}
		}

		/// <summary>
		/// Reads what ToPlainString writes: "SFC", "UNL", "FL65", "3000" (feet above mean sea
		/// level), "1500AGL" and "1000AAL"; "GND", "FT" and "MSL"/"AMSL" are accepted as well.
		/// Throws a FormatException otherwise.
		/// </summary>
		public static VerticalPosition Parse(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");
			string level = text.Trim().ToUpperInvariant();
			if (level == "SFC" || level == "GND")
				return Surface;
			if (level == "UNL" || level == "UNLIMITED")
				return Unlimited;
			if (level == "MSL")
				return SeaLevel;
			if (level.StartsWith("FL", StringComparison.Ordinal))
				return new VerticalPosition(VerticalPositionType.FlightLevel, int.Parse(level.Substring(2).Trim(), NumberStyles.None, CultureInfo.InvariantCulture));
			Match match = levelPattern.Match(level);
			if (!match.Success)
				throw new FormatException("Invalid level: " + text);
			int value = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
			switch (match.Groups[3].Value)
			{
				case "AGL":
				case "ASFC":
					return new VerticalPosition(VerticalPositionType.AboveGroundLevel, value);
				case "AAL":
					return new VerticalPosition(VerticalPositionType.AboveAerodromeLevel, value);
				default:
					return new VerticalPosition(VerticalPositionType.MeanSeaLevel, value);
			}
		}

		/// <summary>
		/// Writes the level in the form that Parse reads.
		/// </summary>
		public string ToPlainString()
		{
			string number = this.value.ToString(CultureInfo.InvariantCulture);
			switch (this.type)
			{
				case VerticalPositionType.MeanSeaLevel:
					return number;
				case VerticalPositionType.FlightLevel:
					return "FL" + number;
				case VerticalPositionType.AboveGroundLevel:
					return this.value == 0 ? "SFC" : number + "AGL";
				case VerticalPositionType.AboveAerodromeLevel:
					return number + "AAL";
				case VerticalPositionType.Unlimited:
					return "UNL";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Packs the level into 16 bits: the type in the top three, the value (0 to 8191) in the
		/// rest. FromShort unpacks it.
		/// </summary>
		public ushort ToShort()
		{
			if (this.value < 0 || this.value > 0x1FFF)
				throw new InvalidOperationException("The level " + this.ToString() + " does not fit in 16 bits.");
			return (ushort)(((int)this.type << 13) | this.value);
		}

		public static VerticalPosition FromShort(ushort value)
		{
			return new VerticalPosition((VerticalPositionType)(value >> 13), value & 0x1FFF);
		}

		public override string ToString()
		{
			string number = this.value.ToString(CultureInfo.CurrentCulture);
			switch (this.type)
			{
				case VerticalPositionType.MeanSeaLevel:
					return number + " ft";
				case VerticalPositionType.FlightLevel:
					return "FL" + this.value.ToString("000", CultureInfo.CurrentCulture);
				case VerticalPositionType.AboveGroundLevel:
					return this.value == 0 ? "SFC" : number + " ft AGL";
				case VerticalPositionType.AboveAerodromeLevel:
					return number + " ft AAL";
				case VerticalPositionType.Unlimited:
					return "UNL";
				default:
					return "Unknown";
			}
		}

		public override bool Equals(object obj)
		{
			return obj is VerticalPosition && this == (VerticalPosition)obj;
		}

		public override int GetHashCode()
		{
			return ((int)this.type << 24) ^ this.value;
		}

		public static bool operator ==(VerticalPosition a, VerticalPosition b)
		{
			return a.type == b.type && a.value == b.value;
		}

		public static bool operator !=(VerticalPosition a, VerticalPosition b)
		{
			return !(a == b);
		}
	}
}
