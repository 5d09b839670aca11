using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Conversions based on the standard atmosphere. Altitudes are in feet, pressures in hPa.
	/// </summary>
	public static class Altimetry
	{
		#region Members

		public const double TemperatureSeaLevel = 288.15; // Kelvin
		public const double PressureSeaLevel = 1013.25; // hPa (mBar)
		public const double GravityAcceleration = 9.80665; // m/s^2
		public const double RealGasConstantAir = 287.04; // N * M / (kg * K)

		#endregion	

		public static double CalibratedAirspeedToTrueAirspeed(double cas, double densityAltitude)
		{
			// The ratio is below 1 above sea level; for example at 10000 ft it is about 0.74, so
			// 100 CAS gives about 135 TAS.
			double density = Math.Pow(1 - 6.8755856 * Math.Pow(10, -6) * densityAltitude, 2.12794);
			return cas / density;
		}

		public static double TrueAirspeedToCalibratedAirspeed(double tas, double densityAltitude)
		{
			double density = Math.Pow(1 - 6.8755856 * Math.Pow(10, -6) * densityAltitude, 2.12794);
			return tas * density;
		}

		public static double ConvertImperialFlightLevelToPressure(int flightLevel)
		{
			if (flightLevel < 0) throw new ArgumentOutOfRangeException("flightLevel");
			double heightInFeet = flightLevel * 100;
			return ConvertAltitudeToPressure(heightInFeet);
		}

		public static double ConvertAltitudeToPressure(double altitudeFeet)
		{
			double altitudeMeters = altitudeFeet * 0.3048;
			// Above 36000 ft it uses the isothermal layer from 11000 m, where the base pressure is
			// 226.32 hPa.
			if (altitudeFeet > 36000)
			{
				// Equation for stratosphere
				double a = 0.00015769559454148903 * (altitudeMeters - 11000);
				return 226.32 * Math.Exp(-a);
			}
			else
			{
				// Equation for troposphere
				return (Math.Pow(1 - 0.0065 * altitudeMeters / TemperatureSeaLevel, 5.2561)) * PressureSeaLevel;
			}
		}

		/// <summary>
		/// Can be used for calculating real imperial flight levels.
		/// </summary>
		/// <param name="pressure">Pressure measured at a reference station (corrected for temperature errors), expressed in hPa (mBar).</param>
		public static int ConvertPressureToImperialFlightLevel(double pressure)
		{
			// The range covers sea level up to roughly 32000 ft, within the troposphere formula
			// this method inverts.
			if (pressure < 262 || pressure > PressureSeaLevel) throw new ArgumentOutOfRangeException("pressure");

			double fac = pressure / PressureSeaLevel;
			fac = Math.Pow(fac, 0.19026);
			fac = 1 - fac;
			fac /= 0.0065;
			fac *= TemperatureSeaLevel;
			double feet = fac / 0.3048;
			// Rounded to the nearest 500 ft; for example 1013.25 hPa gives 0 and about 697 hPa
			// gives 10000.
			return (int)(Math.Round(feet / 500) * 500);
		}
	}
}
