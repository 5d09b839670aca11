using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// One leg of a <see cref="FlightModel"/>: its time and fuel with the climbs and descents flown
	/// on it, and the altitudes at its start and finish.
	/// </summary>
	public class RhumbLineLegFlightModel : LegModelBase
	{
		private RhumbLineLeg leg;
		private double startAltitude;
		private double finishAltitude;

		public RhumbLineLegFlightModel(RhumbLineLeg leg, TimeSpan time, double fuelBurn, double startAltitude, double finishAltitude)
			: base(time, fuelBurn)
		{
			this.leg = leg;
			this.startAltitude = startAltitude;
			this.finishAltitude = finishAltitude;
		}

		public RhumbLineLeg Leg
		{
			get { return this.leg; }
		}

		/// <summary>
		/// The altitude in feet at the start of the leg.
		/// </summary>
		public double StartAltitude
		{
			get { return this.startAltitude; }
		}

		/// <summary>
		/// The altitude in feet at the finish of the leg.
		/// </summary>
		public double FinishAltitude
		{
			get { return this.finishAltitude; }
		}
	}
}
