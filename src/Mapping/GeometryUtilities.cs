using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// Plane geometry on longitude and latitude, for outlines small enough to treat as flat.
	/// </summary>
	public static class GeometryUtilities
	{
		/// <summary>
		/// Twice the signed area in square degrees: positive when the points run anticlockwise
		/// (east is x, north is y).
		/// </summary>
		private static double GetDoubleSignedArea(EarthPosition[] polygon)
		{
			double sum = 0;
			for (int i = 0; i < polygon.Length; i++)
			{
				EarthPosition a = polygon[i];
				EarthPosition b = polygon[(i + 1) % polygon.Length];
				sum += a.LongitudeInDegrees * b.LatitudeInDegrees - b.LongitudeInDegrees * a.LatitudeInDegrees;
			}
			return sum;
		}

		/// <summary>
		/// The area of the outline in square degrees.
		/// </summary>
		public static double AreaOfPolygon(EarthPosition[] polygon)
		{
			return Math.Abs(GetDoubleSignedArea(polygon)) / 2.0;
		}

		public static PolygonDirection GetPolygonDirection(EarthPosition[] points)
		{
			return GetDoubleSignedArea(points) > 0 ? PolygonDirection.Anticlockwise : PolygonDirection.Clockwise;
		}

		/// <summary>
		/// Whether the point lies inside the outline (even-odd rule).
		/// </summary>
		public static bool PointInPolygon(EarthPosition[] polygon, EarthPosition point)
		{
			bool inside = false;
			double x = point.LongitudeInDegrees;
			double y = point.LatitudeInDegrees;
			for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
			{
				double xi = polygon[i].LongitudeInDegrees, yi = polygon[i].LatitudeInDegrees;
				double xj = polygon[j].LongitudeInDegrees, yj = polygon[j].LatitudeInDegrees;
				if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
					inside = !inside;
			}
			return inside;
		}
	}
}
