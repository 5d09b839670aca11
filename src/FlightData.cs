using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// The simple model of a leg: cruise all the way at the leg's level, with the wind at its
	/// middle.
	/// </summary>
	public class FlightData : LegModelBase
	{
		private FlightData(TimeSpan time, double fuelBurn)
			: base(time, fuelBurn)
		{
		}

		/// <summary>
		/// Time and fuel from the wind triangle with the leg's cruise profile (the one given when
		/// the leg has none), starting at the time given.
		/// </summary>
		public static FlightData Calculate(RhumbLineLeg leg, IFlightModelDataSupply dataSupply, FlightPerformanceCruiseProfile cruiseProfile, DateTime time)
		{
			FlightPerformanceCruiseProfile profile = leg.CruiseProfile ?? cruiseProfile;
			double altitude = leg.EffectiveLevel.GetAltitude(0);
			Velocity wind = leg.OverrideWind != Velocity.Invalid ? leg.OverrideWind
				: dataSupply.GetWind(time, leg.GetPositionAtFraction(0.5), altitude, leg);
			double groundSpeed = GetGroundSpeed(profile.GetTrueAirspeed(altitude), leg.Track, wind);
			double hours = leg.Distance / groundSpeed;
			return new FlightData(TimeSpan.FromHours(hours), profile.GetCruiseFuel(altitude) * hours);
		}
	}
}
