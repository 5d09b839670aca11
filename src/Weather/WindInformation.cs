using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Represents wind information in a METAR.
	/// </summary>
	public class WindInformation
	{
		WindDirectionType directionType;
		int direction;
		int variableStart;
		int variableEnd;
		int speed;
		int gustSpeed;

		/// <summary>
		/// Initializes a new instance of the <see cref="WindInformation"/> class.
		/// </summary>
		/// <param name="direction">The direction.</param>
		/// <param name="speed">The speed.</param>
		public WindInformation(int direction, int speed)
		{
			directionType = WindDirectionType.Specific;

			this.direction = direction;
			this.speed = speed;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WindInformation"/> class.
		/// </summary>
		/// <param name="variableStart">The variable start.</param>
		/// <param name="variableEnd">The variable end.</param>
		/// <param name="speed">The speed.</param>
		public WindInformation(int variableStart, int variableEnd, int speed)
		{
			directionType = WindDirectionType.Variable;

			this.variableStart = variableStart;
			this.variableEnd = variableEnd;
			this.speed = speed;
		}


		/// <summary>
		/// Whole units get no padding; without units the number is zero-padded to two digits, so 5
		/// reads "05" in the short form.
		/// </summary>
		string FormatSpeedSpecial(double speed, bool units)
		{
			speed = FormattingOptions.Default.ConvertSpeed(speed);

			return speed.ToString(units ? "0" : "00") + (units ? " " + FormattingOptions.Default.GetSpeedUnits() : string.Empty);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance, with optionally.
		/// </summary>
		/// <param name="verbose">if set to <c>true</c>, renders the string verbose.</param>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public string ToString(bool verbose)
		{
			return ToString(verbose, ", ");
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance, with optionally.
		/// </summary>
		/// <param name="verbose">if set to <c>true</c>, renders the string verbose.</param>
		/// <param name="separator">The separator.</param>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public string ToString(bool verbose, string separator)
		{
			string result;

			if (DirectionType == WindDirectionType.Specific)
			{
				// A zero speed with a specific direction is shown as "NIL" and the direction is
				// not printed.
				if (Speed == 0)
				{
					result = "NIL";
				}
				else
				{
					result = FormattingOptions.Default.FormatAngle(Direction, verbose);
					result += verbose ? separator : "/";
					result += FormatSpeedSpecial(Speed, verbose);

					// A gust of zero means no gust was reported, so nothing is added.
					if (GustSpeed != 0)
					{
						result += verbose ? " G " : "G";
						result += FormattingOptions.Default.FormatSpeed(GustSpeed, verbose);
					}
				}

				return result;
			}

			// Variable winds show a range of directions instead of one.
			result = verbose ? "Variable " : "VRB ";
			result += FormattingOptions.Default.FormatAngle(VariableStart, verbose);
			result += verbose ? " - " : "-";
			result += FormattingOptions.Default.FormatAngle(VariableEnd, verbose);
			result += verbose ? separator : "/";

			result += FormatSpeedSpecial(Speed, verbose);

			return result;
		}

		/// <summary>
		/// Parses the specified wind data.
		/// </summary>
		/// <param name="windData">The wind data.</param>
		/// <returns></returns>
		public static WindInformation Parse(string windData)
		{
			// Missing wind speed and direction.
			if (windData.StartsWith("///"))
				return null;

			// Wind direction.
			WindDirectionType directionType = windData.StartsWith("VRB") ? WindDirectionType.Variable : WindDirectionType.Specific;
			// Stays zero for VRB, and the variable constructor also stores zero bounds;
			// ParseVariable can fill them in later.
			int directionMagnetic = 0;
			if (directionType != WindDirectionType.Variable)
			{
				directionMagnetic = int.Parse(windData.Substring(0, 3));
			}
			// Drops the three direction characters, whether digits or "VRB".
			windData = windData.Substring(3);

			// Wind speed.
			int digits = char.IsDigit(windData, 2) ? 3 : 2;
			string windSpeedString = windData.Substring(0, digits);

			// Missing speed.
			if (windSpeedString[0] == '/')
				return null;

			int speed = int.Parse(windSpeedString);
			windData = windData.Substring(digits);

			// Wind direction and wind speed.
			WindInformation windInformation;

			if (directionType == WindDirectionType.Specific)
				windInformation = new WindInformation(directionMagnetic, speed);
			else
				windInformation = new WindInformation(0, 0, speed);

			// Indexing windData[0] throws if nothing follows the speed.
			if (windData[0] == 'G')
			{
				// Gust.
				windData = windData.Substring(1);

				// A "G" directly followed by "KT" has no gust value, and the gust stays zero.
				if (!windData.StartsWith("KT"))
				{
					digits = char.IsDigit(windData, 2) ? 3 : 2;
					int gust = int.Parse(windData.Substring(0, digits));
					windData = windData.Substring(digits);

					windInformation.GustSpeed = gust;
				}
			}

			// Work out what unit we need to convert from.
			double correctionMultiplier = 1;
			// Only the unit suffix should remain at this point; any suffix other than MPS or KMH,
			// such as KT, keeps a multiplier of 1.
			switch (windData)
			{
				// For example, 10 MPS becomes Math.Round(19.488), which is 19.
				case "MPS": correctionMultiplier = 1.9488; break;
				// For example, 20 KMH becomes Math.Round(10.8141), which is 11.
				case "KMH": correctionMultiplier = 0.540705; break;
			}

			// Correct our wind speed and gust.
			windInformation.speed = (int)Math.Round(windInformation.Speed * correctionMultiplier);
			// A gust of zero stays zero after scaling, so "no gust" is kept.
			windInformation.gustSpeed = (int)Math.Round(windInformation.GustSpeed * correctionMultiplier);

			return windInformation;
		}

		/// <summary>
		/// Parses the variable wind data.
		/// </summary>
		/// <param name="variableInfo">The variable wind string.</param>
		public void ParseVariable(string variableInfo)
		{
			if (variableInfo == null)
				throw new ArgumentNullException("variableInfo");

			// The input must be exactly seven characters, such as "180V240".
			if (variableInfo.Length != 7)
				throw new ArgumentException("variableInfo");

			if (variableInfo[3] != 'V')
				throw new ArgumentException("variableInfo");

			int variableStart = int.Parse(variableInfo.Substring(0, 3));
			int variableEnd = int.Parse(variableInfo.Substring(4, 3));

			// The direction type is not changed, so a specific wind keeps showing its single
			// direction.
			this.variableStart = variableStart;
			this.variableEnd = variableEnd;
		}

		/// <summary>
		/// Gets the type orientation of the wind.
		/// </summary>
		/// <value>The type orientation of the wind.</value>
		public WindDirectionType DirectionType
		{
			get { return directionType; }
		}

		/// <summary>
		/// Gets the magnetic direction of the wind.
		/// </summary>
		/// <value>The wind direction.</value>
		public int Direction
		{
			get { return direction; }
		}

		/// <summary>
		/// Gets the start of the direction of a variable wind.
		/// </summary>
		/// <value>The variable start.</value>
		public int VariableStart
		{
			get { return variableStart; }
		}

		/// <summary>
		/// Gets the end of the direction of a variable wind.
		/// </summary>
		/// <value>The variable end.</value>
		public int VariableEnd
		{
			get { return variableEnd; }
		}

		/// <summary>
		/// Gets the speed in knots.
		/// </summary>
		/// <value>The speed.</value>
		public int Speed
		{
			get { return speed; }
		}

		/// <summary>
		/// Gets or sets the gust speed in knots.
		/// </summary>
		/// <value>The gust speed.</value>
		public int GustSpeed
		{
			get { return gustSpeed; }
			set { gustSpeed = value; }
		}
	}
}
