using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// The time and fuel of one leg, by a flight model.
	/// </summary>
	public abstract class LegModelBase
	{
		private TimeSpan time;
		private double fuelBurn;

		protected LegModelBase(TimeSpan time, double fuelBurn)
		{
			this.time = time;
			this.fuelBurn = fuelBurn;
		}

		public TimeSpan Time
		{
			get { return this.time; }
		}

		public double FuelBurn
		{
			get { return this.fuelBurn; }
		}

		/// <summary>
		/// The ground speed in knots for a true airspeed on a track in degrees, with the wind
		/// (the direction it blows from, and its speed); at least one knot.
		/// </summary>
		internal static double GetGroundSpeed(double trueAirspeed, double track, Velocity wind)
		{
			if (wind == Velocity.Invalid)
				return Math.Max(trueAirspeed, 1);
			double angle = (wind.Direction - track) * Math.PI / 180.0;
			double crosswind = wind.Speed * Math.Sin(angle);
			double headwind = wind.Speed * Math.Cos(angle);
			double correction = Math.Asin(Math.Max(-1, Math.Min(1, crosswind / trueAirspeed)));
			return Math.Max(trueAirspeed * Math.Cos(correction) - headwind, 1);
		}
	}
}
