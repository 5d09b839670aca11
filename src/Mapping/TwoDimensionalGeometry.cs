using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// A geometry with extent: a line or an outline, given by its points.
	/// </summary>
	public abstract class TwoDimensionalGeometry : Geometry
	{
		private EarthClippingRegion clippingRegion;

		/// <summary>
		/// The points of the line or of the outer outline, or null when it has none.
		/// </summary>
		public abstract EarthPosition[] GetPoints();

		/// <summary>
		/// The region that holds the geometry.
		/// </summary>
		public virtual EarthClippingRegion ClippingRegion
		{
			get
			{
				if (this.clippingRegion == null)
				{
					EarthClippingRegion region = new EarthClippingRegion(EarthPosition.Unknown);
					EarthPosition[] points = this.GetPoints();
					if (points != null)
						foreach (EarthPosition point in points)
							region.AddRangePoint(point);
					this.clippingRegion = region;
				}
				return this.clippingRegion;
			}
		}

		/// <summary>
		/// The larger of the clipping region's width and height, in nautical miles.
		/// </summary>
		public double LargestDimension
		{
			get
			{
				EarthClippingRegion region = this.ClippingRegion;
				double middleLatitude = (region.FurthestNorth + region.FurthestSouth) / 2.0;
				double height = (region.FurthestNorth - region.FurthestSouth) * 60.0;
				double width = (region.FurthestEast - region.FurthestWest) * 60.0 * Math.Cos(middleLatitude * Math.PI / 180.0);
				return Math.Max(width, height);
			}
		}

		/// <summary>
		/// A position that stands for the geometry: the middle of its clipping region.
		/// </summary>
		public virtual EarthPosition GetPosition()
		{
			EarthClippingRegion region = this.ClippingRegion;
			return new EarthPosition((region.FurthestWest + region.FurthestEast) / 2.0, (region.FurthestNorth + region.FurthestSouth) / 2.0);
		}

		/// <summary>
		/// Turns an outline's points to run clockwise. Lines, circles and outlines with arcs have
		/// no stored winding to turn; <see cref="PolygonGeometry"/> and
		/// <see cref="HolyPolygonGeometry"/> override this.
		/// </summary>
		public virtual void EnsureClockwise()
		{
		}
	}
}
