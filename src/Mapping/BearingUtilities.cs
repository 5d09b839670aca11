namespace Garvelix.Mapping
{
	/// <summary>
	/// Helpers for bearings in degrees.
	/// </summary>
	public static class BearingUtilities
	{
		private static readonly string[] compassPoints = new string[] {
			"N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW" };

		/// <summary>
		/// Brings a bearing into 0 (inclusive) to 360 (exclusive).
		/// </summary>
		public static double Normalize(double bearing)
		{
			bearing = bearing % 360.0;
			if (bearing < 0)
				bearing += 360.0;
			return bearing;
		}

		/// <summary>
		/// The shortest turn from one bearing to another: positive clockwise, from -180 to 180.
		/// </summary>
		public static double GetDifference(double from, double to)
		{
			double difference = Normalize(to - from);
			return difference > 180.0 ? difference - 360.0 : difference;
		}

		/// <summary>
		/// The nearest of the sixteen compass points, e.g. 50 gives "NE".
		/// </summary>
		public static string GetCompassPoint(double bearing)
		{
			return compassPoints[(int)((Normalize(bearing) + 11.25) / 22.5) % 16];
		}
	}
}
