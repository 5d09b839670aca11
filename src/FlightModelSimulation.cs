using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Flies a journey from its take-off time: from the ground elevation at the start it climbs
	/// (or descends) at the start of each leg to the leg's level, cruises, and descends so as to
	/// reach the ground elevation at the finish, with the aircraft's climb, cruise and descent
	/// profiles and the wind that the data supply gives along the way.
	/// </summary>
	public class FlightModelSimulation
	{
		private Journey journey;
		private IFlightModelDataSupply dataSupply;
		private FlightPerformanceClimbProfile climbProfile;
		private FlightPerformanceDescentProfile descentProfile;
		private DateTime takeoffTime;

		private DateTime time;
		private double altitude;
		private double distance;
		private List<double> profileDistances;
		private List<double> profileAltitudes;

		public FlightModelSimulation(Journey journey, IFlightModelDataSupply dataSupply, FlightPerformanceClimbProfile climbProfile, FlightPerformanceDescentProfile descentProfile, DateTime takeoffTime)
		{
			this.journey = journey;
			this.dataSupply = dataSupply;
			this.climbProfile = climbProfile;
			this.descentProfile = descentProfile;
			this.takeoffTime = takeoffTime;
		}

		public FlightModel RunFlightModel()
		{
			this.time = this.takeoffTime;
			this.altitude = this.GetGroundElevation(this.journey.Start.Position);
			this.distance = 0;
			this.profileDistances = new List<double>();
			this.profileAltitudes = new List<double>();
			this.AddProfilePoint();

			int count = this.journey.Legs.Count;
			double finishElevation = count > 0 ? this.GetGroundElevation(this.journey.FinishPosition) : this.altitude;
			RhumbLineLegFlightModel[] legModels = new RhumbLineLegFlightModel[count];
			TimeSpan extraTime = TimeSpan.Zero;
			double totalFuel = 0;
			for (int i = 0; i < count; i++)
			{
				RhumbLineLeg leg = this.journey.Legs[i];
				legModels[i] = this.FlyLeg(leg, i == count - 1, finishElevation);
				totalFuel += legModels[i].FuelBurn;
				extraTime += leg.ExtraTimeAtStart;
			}
			return new FlightModel(legModels, this.profileDistances, this.profileAltitudes, this.time - this.takeoffTime + extraTime, totalFuel);
		}

		private double GetGroundElevation(EarthPosition position)
		{
			double elevation = this.dataSupply.GetAltitude(position);
			return double.IsNaN(elevation) ? 0 : elevation;
		}

		private void AddProfilePoint()
		{
			this.profileDistances.Add(this.distance);
			this.profileAltitudes.Add(this.altitude);
		}

		private Velocity GetWind(RhumbLineLeg leg, double fraction, double windAltitude)
		{
			if (leg.OverrideWind != Velocity.Invalid)
				return leg.OverrideWind;
			return this.dataSupply.GetWind(this.time, leg.GetPositionAtFraction(fraction), windAltitude, leg);
		}

		private RhumbLineLegFlightModel FlyLeg(RhumbLineLeg leg, bool last, double finishElevation)
		{
			DateTime legStartTime = this.time;
			double fuel = 0;
			double flown = 0;
			double target = leg.EffectiveLevel.GetAltitude(0);
			if (double.IsNaN(target))
				target = this.altitude;

			// Level change at the start of the leg.
			if (target != this.altitude)
				fuel += this.ChangeLevel(leg, target, ref flown);

			// Room for the descent to the finish, flown at the end of the last leg.
			double descentDistance = 0;
			double descentRate = Math.Abs(this.descentProfile.GetDescentFpm(this.altitude));
			if (last && this.altitude > finishElevation && descentRate > 0)
			{
				double middle = (this.altitude + finishElevation) / 2;
				double groundSpeed = LegModelBase.GetGroundSpeed(this.descentProfile.GetTrueAirspeed(middle), leg.Track, this.GetWind(leg, 1, middle));
				double descentMinutes = (this.altitude - finishElevation) / descentRate;
				descentDistance = Math.Min(groundSpeed * descentMinutes / 60, leg.Distance - flown);
			}

			// Cruise.
			double cruiseDistance = leg.Distance - flown - descentDistance;
			if (cruiseDistance > 0)
			{
				FlightPerformanceCruiseProfile profile = leg.EffectiveCruiseProfile;
				double groundSpeed = LegModelBase.GetGroundSpeed(profile.GetTrueAirspeed(this.altitude), leg.Track, this.GetWind(leg, (flown + cruiseDistance / 2) / leg.Distance, this.altitude));
				double hours = cruiseDistance / groundSpeed;
				fuel += profile.GetCruiseFuel(this.altitude) * hours;
				this.Advance(cruiseDistance, hours * 60, this.altitude);
				flown += cruiseDistance;
			}

			// Descent to the finish.
			if (descentDistance > 0)
				fuel += this.ChangeLevel(leg, finishElevation, ref flown);

			return new RhumbLineLegFlightModel(this.time - legStartTime, fuel);
		}

		/// <summary>
		/// Climbs or descends towards the target altitude, going no further than the end of the
		/// leg; returns the fuel burnt.
		/// </summary>
		private double ChangeLevel(RhumbLineLeg leg, double target, ref double flown)
		{
			double middle = (this.altitude + target) / 2;
			bool climbing = target > this.altitude;
			double rate = climbing ? this.climbProfile.GetClimbFpm(middle) : Math.Abs(this.descentProfile.GetDescentFpm(middle));
			if (rate <= 0 || flown >= leg.Distance)
				return 0;
			double trueAirspeed = climbing ? this.climbProfile.GetTrueAirspeed(middle) : this.descentProfile.GetTrueAirspeed(middle);
			double groundSpeed = LegModelBase.GetGroundSpeed(trueAirspeed, leg.Track, this.GetWind(leg, leg.Distance > 0 ? flown / leg.Distance : 0, middle));
			double minutes = Math.Abs(target - this.altitude) / rate;
			double changeDistance = groundSpeed * minutes / 60;
			double reached = target;
			if (changeDistance > leg.Distance - flown)
			{
				double fraction = (leg.Distance - flown) / changeDistance;
				minutes *= fraction;
				changeDistance = leg.Distance - flown;
				reached = this.altitude + (target - this.altitude) * fraction;
			}
			double fuelFlow = climbing ? this.climbProfile.GetClimbFuel(middle) : this.descentProfile.GetDescentFuel(middle);
			this.Advance(changeDistance, minutes, reached);
			flown += changeDistance;
			return fuelFlow * minutes / 60;
		}

		private void Advance(double miles, double minutes, double newAltitude)
		{
			this.distance += miles;
			this.time = this.time.AddMinutes(minutes);
			this.altitude = newAltitude;
			this.AddProfilePoint();
		}
	}
}
