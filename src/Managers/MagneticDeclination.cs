using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Internal.
	/// </summary>
	internal struct MagneticDeclinationModelData
	{
		/// <summary>
		/// One record of the coefficient file: degree, order, the Gauss coefficients g and h, and
		/// their yearly changes; LineNumber holds the input line the record came from.
		/// </summary>
		public int Degree;
		public int Order;
		public float G;
		public float H;
		public float GSecularVariation;
		public float HSecularVariation;
		public String Irat;
		public int LineNumber;
	}

	/// <summary>
	/// Specifies the magnetic declination warning level.
	/// </summary>
	public enum MagneticDeclinationWarning
	{
		/// <summary>
		/// No warning.
		/// </summary>
		None,

		/// <summary>
		/// Weak force warning.
		/// </summary>
		WeakForce,

		/// <summary>
		/// Very weak force warning.
		/// </summary>
		VeryWeakForce,

		/// <summary>
		/// Pole warning.
		/// </summary>
		Pole
	}
	/// <summary>
	/// Calculates the magnetic declination with the World Magnetic Model, from the coefficients of
	/// a .COF file. Without a file there is no model, and the declination is 0.
	/// </summary>
	public class MagneticDeclination
	{
		private const int MaximumOrder = 12;
		private const double SemiMajorAxis = 6378.137;
		private const double SemiMinorAxis = 6356.7523142;
		private const double ReferenceRadius = 6371.2;

		private double epoch;
		private bool hasModel;
		private double[,] coefficients = new double[MaximumOrder + 1, MaximumOrder + 1];
		private double[,] secularVariation = new double[MaximumOrder + 1, MaximumOrder + 1];
		private double[,] recursionFactors = new double[MaximumOrder + 1, MaximumOrder + 1];
		private object syncRoot = new object();

		/// <summary>
		/// Reads the model from a World Magnetic Model coefficient file: a header line with the
		/// epoch, then one record a line (degree, order, g, h, and their yearly changes), ended by
		/// a line of nines. A null stream gives a calculator without a model.
		/// </summary>
		public MagneticDeclination(Stream coefficients)
		{
			if (coefficients == null)
				return;
			List<MagneticDeclinationModelData> records = new List<MagneticDeclinationModelData>();
			using (StreamReader reader = new StreamReader(coefficients))
			{
				string[] header = reader.ReadLine().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				this.epoch = double.Parse(header[0], CultureInfo.InvariantCulture);
				string line;
				int lineNumber = 1;
				while ((line = reader.ReadLine()) != null)
				{
					lineNumber++;
					if (line.StartsWith("9999", StringComparison.Ordinal))
						break;
					string[] fields = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (fields.Length < 6)
						continue;
					MagneticDeclinationModelData record = new MagneticDeclinationModelData();
					record.Degree = int.Parse(fields[0], CultureInfo.InvariantCulture);
					record.Order = int.Parse(fields[1], CultureInfo.InvariantCulture);
					record.G = float.Parse(fields[2], CultureInfo.InvariantCulture);
					record.H = float.Parse(fields[3], CultureInfo.InvariantCulture);
					record.GSecularVariation = float.Parse(fields[4], CultureInfo.InvariantCulture);
					record.HSecularVariation = float.Parse(fields[5], CultureInfo.InvariantCulture);
					record.Irat = fields.Length > 6 ? fields[6] : null;
					record.LineNumber = lineNumber;
					records.Add(record);
				}
			}
			this.SetUpModel(records);
			this.hasModel = true;
		}

		/// <summary>
		/// Stores the Gauss coefficients (g in [m, n], h in [n, m - 1]) scaled from Schmidt
		/// semi-normalised to unnormalised form, and the factors of the Legendre recursion.
		/// </summary>
		private void SetUpModel(List<MagneticDeclinationModelData> records)
		{
			foreach (MagneticDeclinationModelData record in records)
			{
				int n = record.Degree;
				int m = record.Order;
				if (n > MaximumOrder || m > n)
					continue;
				this.coefficients[m, n] = record.G;
				this.secularVariation[m, n] = record.GSecularVariation;
				if (m != 0)
				{
					this.coefficients[n, m - 1] = record.H;
					this.secularVariation[n, m - 1] = record.HSecularVariation;
				}
			}
			double[,] schmidt = new double[MaximumOrder + 1, MaximumOrder + 1];
			schmidt[0, 0] = 1.0;
			for (int n = 1; n <= MaximumOrder; n++)
			{
				schmidt[0, n] = schmidt[0, n - 1] * (2 * n - 1) / n;
				int j = 2;
				for (int m = 0; m <= n; m++)
				{
					this.recursionFactors[m, n] = (double)((n - 1) * (n - 1) - m * m) / ((2 * n - 1) * (2 * n - 3));
					if (m > 0)
					{
						double factor = (double)((n - m + 1) * j) / (n + m);
						schmidt[m, n] = schmidt[m - 1, n] * Math.Sqrt(factor);
						j = 1;
						this.coefficients[n, m - 1] *= schmidt[m, n];
						this.secularVariation[n, m - 1] *= schmidt[m, n];
					}
					this.coefficients[m, n] *= schmidt[m, n];
					this.secularVariation[m, n] *= schmidt[m, n];
				}
			}
			this.recursionFactors[1, 1] = 0.0;
		}

		/// <summary>
		/// The declination in degrees (east positive) at a date, a geodetic latitude and longitude
		/// in degrees and an altitude in feet above mean sea level. The warning tells when the
		/// horizontal field is too weak for a compass to be trusted, or the position is at a pole.
		/// </summary>
		public float CalculateDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning)
		{
			warning = MagneticDeclinationWarning.None;
			if (!this.hasModel)
				return 0;
			double years = date.Year + (date.DayOfYear - 1 + date.TimeOfDay.TotalDays) / (DateTime.IsLeapYear(date.Year) ? 366.0 : 365.0);
			double north, east, down;
			lock (this.syncRoot)
				this.CalculateField(years - this.epoch, latitude, longitude, altitude * 0.0003048, out north, out east, out down);
			double horizontal = Math.Sqrt(north * north + east * east);
			if (Math.Abs(latitude) >= 90)
				warning = MagneticDeclinationWarning.Pole;
			else if (horizontal < 1000)
				warning = MagneticDeclinationWarning.VeryWeakForce;
			else if (horizontal < 5000)
				warning = MagneticDeclinationWarning.WeakForce;
			return (float)(Math.Atan2(east, north) * 180.0 / Math.PI);
		}

		/// <summary>
		/// The field's north, east and down components in nanotesla, by the spherical harmonic
		/// expansion of the model at a time in years from its epoch and an altitude in kilometres.
		/// </summary>
		private void CalculateField(double years, double latitude, double longitude, double altitude, out double north, out double east, out double down)
		{
			double a2 = SemiMajorAxis * SemiMajorAxis;
			double b2 = SemiMinorAxis * SemiMinorAxis;
			double c2 = a2 - b2;
			double a4 = a2 * a2;
			double c4 = a4 - b2 * b2;
			double radiansLatitude = latitude * Math.PI / 180.0;
			double radiansLongitude = longitude * Math.PI / 180.0;
			double sinLatitude = Math.Sin(radiansLatitude);
			double cosLatitude = Math.Cos(radiansLatitude);
			double sinLatitude2 = sinLatitude * sinLatitude;
			double cosLatitude2 = cosLatitude * cosLatitude;

			// Geodetic to spherical coordinates.
			double q = Math.Sqrt(a2 - c2 * sinLatitude2);
			double q1 = altitude * q;
			double q2 = ((q1 + a2) / (q1 + b2)) * ((q1 + a2) / (q1 + b2));
			double ct = sinLatitude / Math.Sqrt(q2 * cosLatitude2 + sinLatitude2);
			double st = Math.Sqrt(1.0 - ct * ct);
			double r = Math.Sqrt(altitude * altitude + 2.0 * q1 + (a4 - c4 * sinLatitude2) / (q * q));
			double d = Math.Sqrt(a2 * cosLatitude2 + b2 * sinLatitude2);
			double ca = (altitude + d) / r;
			double sa = c2 * cosLatitude * sinLatitude / (r * d);

			double[] sp = new double[MaximumOrder + 1];
			double[] cp = new double[MaximumOrder + 1];
			cp[0] = 1.0;
			sp[1] = Math.Sin(radiansLongitude);
			cp[1] = Math.Cos(radiansLongitude);
			for (int m = 2; m <= MaximumOrder; m++)
			{
				sp[m] = sp[1] * cp[m - 1] + cp[1] * sp[m - 1];
				cp[m] = cp[1] * cp[m - 1] - sp[1] * sp[m - 1];
			}

			double[,] p = new double[MaximumOrder + 1, MaximumOrder + 1];
			double[,] dp = new double[MaximumOrder + 1, MaximumOrder + 1];
			double[] pp = new double[MaximumOrder + 1];
			p[0, 0] = 1.0;
			pp[0] = 1.0;
			double aor = ReferenceRadius / r;
			double ar = aor * aor;
			double br = 0, bt = 0, bp = 0, bpp = 0;
			for (int n = 1; n <= MaximumOrder; n++)
			{
				ar *= aor;
				for (int m = 0; m <= n; m++)
				{
					// Unnormalised associated Legendre functions and their derivatives.
					if (n == m)
					{
						p[m, n] = st * p[m - 1, n - 1];
						dp[m, n] = st * dp[m - 1, n - 1] + ct * p[m - 1, n - 1];
					}
					else if (n == 1 && m == 0)
					{
						p[m, n] = ct * p[m, n - 1];
						dp[m, n] = ct * dp[m, n - 1] - st * p[m, n - 1];
					}
					else
					{
						if (m > n - 2)
						{
							p[m, n - 2] = 0.0;
							dp[m, n - 2] = 0.0;
						}
						p[m, n] = ct * p[m, n - 1] - this.recursionFactors[m, n] * p[m, n - 2];
						dp[m, n] = ct * dp[m, n - 1] - st * p[m, n - 1] - this.recursionFactors[m, n] * dp[m, n - 2];
					}

					// The coefficients at the time asked for.
					double g = this.coefficients[m, n] + years * this.secularVariation[m, n];
					double h = m != 0 ? this.coefficients[n, m - 1] + years * this.secularVariation[n, m - 1] : 0;
					double par = ar * p[m, n];
					double temp1 = g * cp[m] + h * sp[m];
					double temp2 = g * sp[m] - h * cp[m];
					bt -= ar * temp1 * dp[m, n];
					bp += m * temp2 * par;
					br += (n + 1) * temp1 * par;

					// At the geographic poles the east component needs its own recursion.
					if (st == 0.0 && m == 1)
					{
						pp[n] = n == 1 ? pp[n - 1] : ct * pp[n - 1] - this.recursionFactors[m, n] * pp[n - 2];
						bpp += m * temp2 * ar * pp[n];
					}
				}
			}
			bp = st == 0.0 ? bpp : bp / st;

			// Spherical to geodetic components.
			north = -bt * ca - br * sa;
			east = bp;
			down = bt * sa - br * ca;
		}
	}
}
