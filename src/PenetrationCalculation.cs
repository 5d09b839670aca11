using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Delegates a method which returns the altitude at a given position.
	/// </summary>
	public delegate float GetAltitudeDelegate(PenetrationCalculationParameters parameters, EarthPosition position, double distance);
}
