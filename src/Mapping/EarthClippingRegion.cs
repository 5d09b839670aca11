/*
 * Holds a longitude and latitude rectangle that grows in place as points and other regions are
 * merged into it, and answers containment and overlap tests. A region built from Unknown has NaN
 * bounds and counts as empty; Union, AddRangePoint and Inflate all change the instance itself, so
 * Clone is the way to keep a copy.
 */
using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// A rectangle of longitude and latitude that holds an entity or a view. A region built from
	/// an unknown position is empty: it contains nothing until a point is added.
	/// </summary>
	public class EarthClippingRegion
	{
		private double furthestWest;
		private double furthestNorth;
		private double furthestEast;
		private double furthestSouth;

		public EarthClippingRegion(EarthPosition position)
			: this(position.LongitudeInDegrees, position.LatitudeInDegrees, position.LongitudeInDegrees, position.LatitudeInDegrees)
		{
		}

		public EarthClippingRegion(double furthestWest, double furthestNorth, double furthestEast, double furthestSouth)
		{
			this.furthestWest = furthestWest;
			this.furthestNorth = furthestNorth;
			this.furthestEast = furthestEast;
			this.furthestSouth = furthestSouth;
		}

		public double FurthestWest
		{
			get { return this.furthestWest; }
		}

		public double FurthestNorth
		{
			get { return this.furthestNorth; }
		}

		public double FurthestEast
		{
			get { return this.furthestEast; }
		}

		public double FurthestSouth
		{
			get { return this.furthestSouth; }
		}

		/// <summary>
		/// West or north being NaN marks a region seeded from Unknown; NaN comparisons are false,
		/// so Contains and IntersectsWith are false for it.
		/// </summary>
		private bool IsEmpty
		{
			get { return double.IsNaN(this.furthestWest) || double.IsNaN(this.furthestNorth); }
		}

		public bool Contains(EarthPosition position)
		{
			return position.LongitudeInDegrees >= this.furthestWest && position.LongitudeInDegrees <= this.furthestEast
				&& position.LatitudeInDegrees >= this.furthestSouth && position.LatitudeInDegrees <= this.furthestNorth;
		}

		public bool Contains(EarthClippingRegion region)
		{
			return region.furthestWest >= this.furthestWest && region.furthestEast <= this.furthestEast
				&& region.furthestSouth >= this.furthestSouth && region.furthestNorth <= this.furthestNorth;
		}

		public bool IntersectsWith(EarthClippingRegion other)
		{
			return other.furthestWest <= this.furthestEast && other.furthestEast >= this.furthestWest
				&& other.furthestSouth <= this.furthestNorth && other.furthestNorth >= this.furthestSouth;
		}

		/// <summary>
		/// Widens this region to take in the other one, and returns it.
		/// </summary>
		public EarthClippingRegion Union(EarthClippingRegion other)
		{
			// An empty region adds nothing, so AddRangePoint with Unknown leaves this region as it
			// was.
			if (other.IsEmpty)
				return this;
			// Copying is needed here because Math.Min and Math.Max return NaN when either side is
			// NaN, which would keep the region empty forever.
			if (this.IsEmpty)
			{
				this.furthestWest = other.furthestWest;
				this.furthestNorth = other.furthestNorth;
				this.furthestEast = other.furthestEast;
				this.furthestSouth = other.furthestSouth;
				return this;
			}
			this.furthestWest = Math.Min(this.furthestWest, other.furthestWest);
			this.furthestNorth = Math.Max(this.furthestNorth, other.furthestNorth);
			this.furthestEast = Math.Max(this.furthestEast, other.furthestEast);
			this.furthestSouth = Math.Min(this.furthestSouth, other.furthestSouth);
			return this;
		}

		/// <summary>
		/// Widens this region to take in the position.
		/// </summary>
		public void AddRangePoint(EarthPosition position)
		{
			this.Union(new EarthClippingRegion(position));
		}

		/// <summary>
		/// Widens the region by a distance in nautical miles on every side.
		/// </summary>
		public void Inflate(double miles)
		{
			if (this.IsEmpty)
				return;
			// One nautical mile is one minute of latitude, so 60 miles gives 1 degree of latitude.
			double latitudeDelta = miles / 60.0;
			// Longitude degrees shrink with latitude, so the edge furthest from the equator sets
			// the widening; the cap at 89 keeps the cosine away from zero.
			double widestLatitude = Math.Min(Math.Max(Math.Abs(this.furthestNorth), Math.Abs(this.furthestSouth)), 89.0);
			// At 60 degrees latitude, 60 miles gives 1 / cos 60 = 1 / 0.5 = 2 degrees of
			// longitude.
			double longitudeDelta = latitudeDelta / Math.Cos(widestLatitude * Math.PI / 180.0);
			// Edges stop at the poles and at ±180 rather than wrapping round.
			this.furthestNorth = Math.Min(this.furthestNorth + latitudeDelta, 90);
			this.furthestSouth = Math.Max(this.furthestSouth - latitudeDelta, -90);
			this.furthestWest = Math.Max(this.furthestWest - longitudeDelta, -180);
			this.furthestEast = Math.Min(this.furthestEast + longitudeDelta, 180);
		}

		public EarthClippingRegion Clone()
		{
			return new EarthClippingRegion(this.furthestWest, this.furthestNorth, this.furthestEast, this.furthestSouth);
		}
	}
}
