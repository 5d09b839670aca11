using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	/// <summary>
	/// The result of a <see cref="FlightModelSimulation"/>: each leg's model, the totals, and the
	/// vertical profile (altitude at distances along the route).
	/// </summary>
	public class FlightModel
	{
		private RhumbLineLegFlightModel[] legs;
		private double[] profileDistances;
		private double[] profileAltitudes;
		private TimeSpan totalTime;
		private double totalFuel;

		internal FlightModel(RhumbLineLegFlightModel[] legs, List<double> profileDistances, List<double> profileAltitudes, TimeSpan totalTime, double totalFuel)
		{
			this.legs = legs;
			this.profileDistances = profileDistances.ToArray();
			this.profileAltitudes = profileAltitudes.ToArray();
			this.totalTime = totalTime;
			this.totalFuel = totalFuel;
		}

		/// <summary>
		/// The model of each leg of the journey, in order.
		/// </summary>
		public RhumbLineLegFlightModel[] RhumbLineVerticalNavigation
		{
			get { return this.legs; }
		}

		public double TotalDistance
		{
			get { return this.profileDistances[this.profileDistances.Length - 1]; }
		}

		public TimeSpan TotalTime
		{
			get { return this.totalTime; }
		}

		public double TotalFuel
		{
			get { return this.totalFuel; }
		}

		/// <summary>
		/// The altitude in feet at a distance in nautical miles from the start, between the points
		/// of the profile.
		/// </summary>
		public double GetAltitudeFromDistance(double distance)
		{
			if (distance <= this.profileDistances[0])
				return this.profileAltitudes[0];
			for (int i = 1; i < this.profileDistances.Length; i++)
			{
				if (distance <= this.profileDistances[i])
				{
					double span = this.profileDistances[i] - this.profileDistances[i - 1];
					double fraction = span > 0 ? (distance - this.profileDistances[i - 1]) / span : 1;
					return this.profileAltitudes[i - 1] + (this.profileAltitudes[i] - this.profileAltitudes[i - 1]) * fraction;
				}
			}
			return this.profileAltitudes[this.profileAltitudes.Length - 1];
		}
	}
}
