/*
 * Holds a temperature and a dewpoint in whole degrees read from a group such as "M05/M12", which
 * gives −5 and −12 because M marks a minus sign. A dewpoint given as nothing or "//" is stored as
 * Int32.MinValue. HasDewpoint tests for that value, and RelativeHumidity then returns NaN.
 */
using System;

namespace Garvelix.Aviation.Weather {

	public class TemperatureInformation {

		private int temperature;
		private int dewpoint;


		public TemperatureInformation(int temperature, int dewpoint) {
			this.temperature = temperature;
			this.dewpoint = dewpoint;
		}

		public static TemperatureInformation Parse(string temperatureData) {

			if (temperatureData == null) throw new ArgumentNullException("temperatureData");

			string temp = temperatureData.Substring(0, temperatureData.IndexOf('/'));
			int tempVal = ParseValueCore(temp);
			string dew = temperatureData.Substring(temperatureData.IndexOf('/')+1);
			int dewVal = Int32.MinValue;
			if (!(dew.Length == 0 || dew == "//")) {
				dewVal = ParseValueCore(dew);
			}

			return new TemperatureInformation(tempVal, dewVal);
		}
		
		private static int ParseValueCore(string value) {

			bool minus = false;
			if (value.StartsWith("M")) {
				minus = true;
				value = value.Substring(1);
			}
			int temp = Int32.Parse(value);
			if (minus) {
				temp = -temp;
			}
			return temp;
		}

		/// <summary>
		/// Relative humidity from the vapour pressures at temperature and dewpoint (MIL-HDBK-210 atmospheric models).
		/// </summary>
		public static double CalculateHumidity(double temperature, double dewpoint) {
			double vpT = 6.11 * Math.Pow(10.0, 7.5 * temperature / (237.7 + temperature));
			double vpDewpoint = 6.11 * Math.Pow(10.0, 7.5 * dewpoint / (237.7 + dewpoint));
			// The result is a fraction, not a percentage: 20 °C with a 10 °C dewpoint gives about
			// 12.3 / 23.3 ≈ 0.53.
			return vpDewpoint / vpT;
		}



		public bool HasDewpoint {
			get { return (dewpoint != Int32.MinValue); }	
		}

		public double RelativeHumidity {
			get { return HasDewpoint ? TemperatureInformation.CalculateHumidity(this.Temperature, this.Dewpoint) : Double.NaN; }
		}

		public int Temperature {
			get { return temperature; }	
		}

		public int Dewpoint {
			get { return dewpoint; }
		}

		public static readonly string Regex = @"(M?[0-9]{2})/((M?[0-9]{2})|//)";


	}
	
}
