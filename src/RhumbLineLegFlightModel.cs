using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// One leg of a <see cref="FlightModel"/>: its time and fuel with the climbs and descents flown
	/// on it.
	/// </summary>
	public class RhumbLineLegFlightModel : LegModelBase
	{
		public RhumbLineLegFlightModel(TimeSpan time, double fuelBurn)
			: base(time, fuelBurn)
		{
		}
	}
}
