using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Flies a journey from its take-off time: from the ground elevation at the start it climbs
	/// (or descends) at the start of each leg to the leg's level, cruises, and descends from where
	/// it meets the descent path worked out back from the finish, so as to reach the ground
	/// elevation there, with the aircraft's climb, cruise and descent profiles and the wind that
	/// the data supply gives along the way (for the descent path, at the take-off time).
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
		private double[] pathEnd;
		private double[] pathSlope;
		private double[] pathSpeed;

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
			this.PlanDescent(count > 0 ? this.GetGroundElevation(this.journey.FinishPosition) : this.altitude);
			RhumbLineLegFlightModel[] legModels = new RhumbLineLegFlightModel[count];
			TimeSpan extraTime = TimeSpan.Zero;
			double totalFuel = 0;
			for (int i = 0; i < count; i++)
			{
				RhumbLineLeg leg = this.journey.Legs[i];
				legModels[i] = this.FlyLeg(leg, i);
				totalFuel += legModels[i].FuelBurn;
				extraTime += leg.ExtraTimeAtStart;
			}
			return new FlightModel(legModels, this.profileDistances, this.profileAltitudes, this.time - this.takeoffTime + extraTime, totalFuel);
		}

		/// <summary>
		/// Works out the descent path back from the finish over the whole route: the highest
		/// altitude at each point from which the aircraft still descends to the finish elevation,
		/// rising on each leg by the descent rate at that leg's descent ground speed.
		/// </summary>
		private void PlanDescent(double finishElevation)
		{
			int count = this.journey.Legs.Count;
			this.pathEnd = new double[count];
			this.pathSlope = new double[count];
			this.pathSpeed = new double[count];
			double pathAltitude = finishElevation;
			for (int i = count - 1; i >= 0; i--)
			{
				RhumbLineLeg leg = this.journey.Legs[i];
				double top = leg.EffectiveLevel.GetAltitude(0);
				if (double.IsNaN(top) || top < pathAltitude)
					top = pathAltitude;
				double middle = (pathAltitude + top) / 2;
				this.pathEnd[i] = pathAltitude;
				this.pathSpeed[i] = LegModelBase.GetGroundSpeed(this.descentProfile.GetTrueAirspeed(middle), leg.Track, this.GetWind(leg, 1, middle));
				this.pathSlope[i] = Math.Abs(this.descentProfile.GetDescentFpm(middle)) * 60 / this.pathSpeed[i];
				pathAltitude += this.pathSlope[i] * leg.Distance;
			}
		}

		/// <summary>
		/// How far into the leg a piece can go from the present altitude, at a slope in feet a mile,
		/// before a climb or the cruise meets the descent path (a descent goes down at much the
		/// path's own rate).
		/// </summary>
		private double GetRoomBelowDescentPath(RhumbLineLeg leg, int index, double flown, double slope)
		{
			double room = leg.Distance - flown;
			if (slope >= 0)
				room = Math.Min(room, (this.pathEnd[index] + this.pathSlope[index] * (leg.Distance - flown) - this.altitude) / (slope + this.pathSlope[index]));
			return Math.Max(room, 0);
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

		private RhumbLineLegFlightModel FlyLeg(RhumbLineLeg leg, int index)
		{
			DateTime legStartTime = this.time;
			double fuel = 0;
			double flown = 0;
			double target = leg.EffectiveLevel.GetAltitude(0);
			if (double.IsNaN(target))
				target = this.altitude;

			// Level change at the start of the leg.
			if (target != this.altitude)
				fuel += this.ChangeLevel(leg, index, target, ref flown);

			// Cruise, until the descent path is met.
			double cruiseDistance = this.GetRoomBelowDescentPath(leg, index, flown, 0);
			if (cruiseDistance > 0)
			{
				FlightPerformanceCruiseProfile profile = leg.EffectiveCruiseProfile;
				double groundSpeed = LegModelBase.GetGroundSpeed(profile.GetTrueAirspeed(this.altitude), leg.Track, this.GetWind(leg, (flown + cruiseDistance / 2) / leg.Distance, this.altitude));
				double hours = cruiseDistance / groundSpeed;
				fuel += profile.GetCruiseFuel(this.altitude) * hours;
				this.Advance(cruiseDistance, hours * 60, this.altitude);
				flown += cruiseDistance;
			}

			// Descent along the path to the end of the leg.
			if (flown < leg.Distance && this.altitude > this.pathEnd[index])
			{
				double minutes = (leg.Distance - flown) / this.pathSpeed[index] * 60;
				fuel += this.descentProfile.GetDescentFuel((this.altitude + this.pathEnd[index]) / 2) * minutes / 60;
				this.Advance(leg.Distance - flown, minutes, this.pathEnd[index]);
			}

			return new RhumbLineLegFlightModel(this.time - legStartTime, fuel);
		}

		/// <summary>
		/// Climbs or descends towards the target altitude, going no further than the end of the
		/// leg or the descent path; returns the fuel burnt.
		/// </summary>
		private double ChangeLevel(RhumbLineLeg leg, int index, double target, ref double flown)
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
			double room = this.GetRoomBelowDescentPath(leg, index, flown, (target - this.altitude) / changeDistance);
			if (changeDistance > room)
			{
				double fraction = room / changeDistance;
				minutes *= fraction;
				changeDistance = room;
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
