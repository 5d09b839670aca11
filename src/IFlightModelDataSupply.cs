using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines the methods used to supply weather, altitude and magnetic declination to the flight model.
	/// </summary>
	public interface IFlightModelDataSupply
	{
		/// <summary>
		/// Gets the wind vector at a given position, time and altitude.
		/// </summary>
		/// <param name="time">The time.</param>
		/// <param name="position">The position.</param>
		/// <param name="altitude">The altitude.</param>
		/// <param name="leg">The leg on which the aircraft is flying.</param>
		/// <returns>A <see cref="Velocity"/> representing the wind.</returns>
		Velocity GetWind(DateTime time, EarthPosition position, double altitude, RhumbLineLeg leg);
		
		/// <summary>
		/// Gets the altitude at a given position.
		/// </summary>
		/// <param name="position">The position.</param>
		/// <returns>The altitude.</returns>
		double GetAltitude(EarthPosition position);

		/// <summary>
		/// Calculates the magnetic declination for the given data.
		/// </summary>
		/// <param name="date">The date.</param>
		/// <param name="latitude">The latitude.</param>
		/// <param name="longitude">The longitude.</param>
		/// <param name="altitude">The altitude.</param>
		/// <param name="warning">The warning.</param>
		/// <returns>The magnetic declination.</returns>
		double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning);

		/// <summary>
		/// Gets the type of course to use.
		/// </summary>
		/// <value>The type of the course.</value>
		CourseType CourseType { get; }

		/// <summary>
		/// Begins a session.
		/// </summary>
		void BeginSession();

		/// <summary>
		/// Ends a session.
		/// </summary>
		void EndSession();
	}
}
