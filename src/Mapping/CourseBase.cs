namespace Garvelix.Mapping
{
	/// <summary>
	/// A course from one position to another; distances are in nautical miles.
	/// </summary>
	public abstract class CourseBase
	{
		/// <summary>
		/// The earth's mean radius in nautical miles.
		/// </summary>
		public const double EarthRadius = 3440.065;

		private EarthPosition start;
		private EarthPosition finish;
		private double distance;
		private EarthClippingRegion clippingRegion;

		protected CourseBase(EarthPosition start, EarthPosition finish, double distance)
		{
			this.start = start;
			this.finish = finish;
			this.distance = distance;
		}

		public EarthPosition Start
		{
			get { return this.start; }
		}

		public EarthPosition Finish
		{
			get { return this.finish; }
		}

		/// <summary>
		/// The length of the course in nautical miles.
		/// </summary>
		public double Distance
		{
			get { return this.distance; }
		}

		/// <summary>
		/// The position at a fraction (0 at the start, 1 at the finish) of the course.
		/// </summary>
		public abstract EarthPosition GetPositionAtFraction(double fraction);

		/// <summary>
		/// The region that holds the course, taken from positions every tenth of its length.
		/// </summary>
		public EarthClippingRegion ClippingRegion
		{
			get
			{
				if (this.clippingRegion == null)
				{
					EarthClippingRegion region = new EarthClippingRegion(this.start);
					for (int i = 1; i <= 10; i++)
						region.AddRangePoint(this.GetPositionAtFraction(i / 10.0));
					this.clippingRegion = region;
				}
				return this.clippingRegion;
			}
		}

		internal static double ToRadians(double degrees)
		{
			return degrees * System.Math.PI / 180.0;
		}

		internal static double ToDegrees(double radians)
		{
			return radians * 180.0 / System.Math.PI;
		}

		internal static double NormalizeLongitude(double longitude)
		{
			return BearingUtilities.Normalize(longitude + 180.0) - 180.0;
		}
	}
}
