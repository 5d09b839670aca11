/*
 * Constant-track course sums on a sphere. Distance, track and destination all rest on the
 * stretched latitude difference and longitude factor from GetLongitudeFactor. InterpolateCourse
 * moves from the start along the course's track for the given fraction of its distance.
 */
using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// A course of constant true track (a loxodrome).
	/// </summary>
	public class RhumbLine : CourseBase
	{
		public RhumbLine(EarthPosition start, EarthPosition finish)
			: base(start, finish, CalculateDistance(start, finish))
		{
		}

		public override EarthPosition GetPositionAtFraction(double fraction)
		{
			return InterpolateCourse(this.Start, this.Finish, fraction);
		}

		/// <summary>
		/// The stretched latitude difference and the factor that turns a longitude difference
		/// into a distance along the course.
		/// </summary>
		private static double GetLongitudeFactor(double latitude1, double latitude2, out double stretchedLatitudeDifference)
		{
			// The stretched difference is the change in ln tan(π/4 + φ/2), the Mercator northing.
			// The factor is the true latitude change over it, in effect the mean cosine of
			// latitude. On an east-west course the ratio would divide by zero, so the factor falls
			// back to the cosine of the start latitude.
			stretchedLatitudeDifference = Math.Log(Math.Tan(Math.PI / 4 + latitude2 / 2) / Math.Tan(Math.PI / 4 + latitude1 / 2));
			return Math.Abs(stretchedLatitudeDifference) > 1e-12 ? (latitude2 - latitude1) / stretchedLatitudeDifference : Math.Cos(latitude1);
		}

		public static double CalculateDistance(EarthPosition from, EarthPosition to)
		{
			double latitude1 = from.LatitudeInRadians;
			double latitude2 = to.LatitudeInRadians;
			double longitudeDifference = ToRadians(NormalizeLongitude(to.LongitudeInDegrees - from.LongitudeInDegrees));
			double stretched;
			double factor = GetLongitudeFactor(latitude1, latitude2, out stretched);
			double latitudeDifference = latitude2 - latitude1;
			// Pythagoras on the flattened course: the north-south angle, and the east-west angle
			// scaled by the factor.
			return Math.Sqrt(latitudeDifference * latitudeDifference + factor * factor * longitudeDifference * longitudeDifference) * EarthRadius;
		}

		/// <summary>
		/// The true track in degrees.
		/// </summary>
		public static double CalculateHeading(EarthPosition from, EarthPosition to)
		{
			double longitudeDifference = ToRadians(NormalizeLongitude(to.LongitudeInDegrees - from.LongitudeInDegrees));
			double stretched;
			GetLongitudeFactor(from.LatitudeInRadians, to.LatitudeInRadians, out stretched);
			// Atan2 of the longitude change over the stretched difference gives the track; due
			// east gives 90.
			return BearingUtilities.Normalize(ToDegrees(Math.Atan2(longitudeDifference, stretched)));
		}

		public static EarthPosition CalculatePosition(EarthPosition from, double heading, double distance)
		{
			double angularDistance = distance / EarthRadius;
			double track = ToRadians(heading);
			double latitude1 = from.LatitudeInRadians;
			double latitude2 = latitude1 + angularDistance * Math.Cos(track);
			// A course that runs past a pole is folded back; for example 95 degrees north becomes
			// 85.
			if (Math.Abs(latitude2) > Math.PI / 2)
				latitude2 = latitude2 > 0 ? Math.PI - latitude2 : -Math.PI - latitude2;
			double stretched;
			double factor = GetLongitudeFactor(latitude1, latitude2, out stretched);
			// Divides the east-west share of the angular distance by the factor to get the change
			// in longitude.
			double longitudeDifference = angularDistance * Math.Sin(track) / factor;
			return new EarthPosition(NormalizeLongitude(from.LongitudeInDegrees + ToDegrees(longitudeDifference)), ToDegrees(latitude2));
		}

		public static EarthPosition InterpolateCourse(EarthPosition from, EarthPosition to, double fraction)
		{
			return CalculatePosition(from, CalculateHeading(from, to), CalculateDistance(from, to) * fraction);
		}
	}
}
