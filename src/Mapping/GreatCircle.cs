/*
 * Great-circle sums on a sphere of radius EarthRadius: distance, initial track, the position
 * reached from a start, and points part way along a course. GetPositionAtFraction hands its end
 * positions to InterpolateCourse. The base constructor gets the distance, worked out once from the
 * two end positions.
 */
using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// The shortest course between two positions over the earth's surface.
	/// </summary>
	public class GreatCircle : CourseBase
	{
		public GreatCircle(EarthPosition start, EarthPosition finish)
			: base(start, finish, CalculateDistance(start, finish))
		{
		}

		public override EarthPosition GetPositionAtFraction(double fraction)
		{
			return InterpolateCourse(this.Start, this.Finish, fraction);
		}

		public static double CalculateDistance(EarthPosition from, EarthPosition to)
		{
			double latitudeDifference = to.LatitudeInRadians - from.LatitudeInRadians;
			double longitudeDifference = to.LongitudeInRadians - from.LongitudeInRadians;
			// Haversine formula: a is the square of half the chord between the points on a unit
			// sphere, and atan2 of its root and the root of 1 - a gives half the central angle.
			// Example: from (0,0) to latitude 1, a = sin²(0.5°) and the angle is π/180, times
			// EarthRadius.
			double a = Math.Sin(latitudeDifference / 2) * Math.Sin(latitudeDifference / 2)
				+ Math.Cos(from.LatitudeInRadians) * Math.Cos(to.LatitudeInRadians) * Math.Sin(longitudeDifference / 2) * Math.Sin(longitudeDifference / 2);
			return 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)) * EarthRadius;
		}

		/// <summary>
		/// The initial true track in degrees.
		/// </summary>
		public static double CalculateHeading(EarthPosition from, EarthPosition to)
		{
			double longitudeDifference = to.LongitudeInRadians - from.LongitudeInRadians;
			double y = Math.Sin(longitudeDifference) * Math.Cos(to.LatitudeInRadians);
			double x = Math.Cos(from.LatitudeInRadians) * Math.Sin(to.LatitudeInRadians)
				- Math.Sin(from.LatitudeInRadians) * Math.Cos(to.LatitudeInRadians) * Math.Cos(longitudeDifference);
			// Atan2 gives an angle from -π to π, so a due-west track comes out as -90 before it is
			// normalized.
			return BearingUtilities.Normalize(ToDegrees(Math.Atan2(y, x)));
		}

		public static EarthPosition CalculatePosition(EarthPosition from, double heading, double distance)
		{
			double angularDistance = distance / EarthRadius;
			double track = ToRadians(BearingUtilities.Normalize(heading));
			double latitude1 = from.LatitudeInRadians;
			double latitude2 = Math.Asin(Math.Sin(latitude1) * Math.Cos(angularDistance) + Math.Cos(latitude1) * Math.Sin(angularDistance) * Math.Cos(track));
			double longitudeDifference = Math.Atan2(Math.Sin(track) * Math.Sin(angularDistance) * Math.Cos(latitude1),
				Math.Cos(angularDistance) - Math.Sin(latitude1) * Math.Sin(latitude2));
			return new EarthPosition(NormalizeLongitude(from.LongitudeInDegrees + ToDegrees(longitudeDifference)), ToDegrees(latitude2));
		}

		public static EarthPosition InterpolateCourse(EarthPosition from, EarthPosition to, double fraction)
		{
			double angularDistance = CalculateDistance(from, to) / EarthRadius;
			// For coincident or nearly coincident points, sin(angularDistance) would be zero in
			// the divisions below, so the start is returned for any fraction.
			if (angularDistance < 1e-12)
				return from;
			// Spherical linear interpolation: a and b weight the two points as unit vectors.
			// Fraction 0 gives a = 1 and b = 0, the start; fraction 1 gives the finish.
			double a = Math.Sin((1 - fraction) * angularDistance) / Math.Sin(angularDistance);
			double b = Math.Sin(fraction * angularDistance) / Math.Sin(angularDistance);
			double x = a * Math.Cos(from.LatitudeInRadians) * Math.Cos(from.LongitudeInRadians) + b * Math.Cos(to.LatitudeInRadians) * Math.Cos(to.LongitudeInRadians);
			double y = a * Math.Cos(from.LatitudeInRadians) * Math.Sin(from.LongitudeInRadians) + b * Math.Cos(to.LatitudeInRadians) * Math.Sin(to.LongitudeInRadians);
			double z = a * Math.Sin(from.LatitudeInRadians) + b * Math.Sin(to.LatitudeInRadians);
			// Turns the blended vector back into longitude and latitude with atan2.
			return new EarthPosition(ToDegrees(Math.Atan2(y, x)), ToDegrees(Math.Atan2(z, Math.Sqrt(x * x + y * y))));
		}
	}
}
