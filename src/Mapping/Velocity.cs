namespace Garvelix.Mapping
{
	/// <summary>
	/// A direction in degrees true with a speed in knots, such as a wind.
	/// </summary>
	public struct Velocity
	{
		/// <summary>
		/// The velocity that stands for "no value".
		/// </summary>
		public static readonly Velocity Invalid = new Velocity(double.NaN, double.NaN);

		private double direction;
		private double speed;

		public Velocity(double direction, double speed)
		{
			this.direction = direction;
			this.speed = speed;
		}

		public double Direction
		{
			get { return this.direction; }
		}

		public double Speed
		{
			get { return this.speed; }
		}

		public override bool Equals(object obj)
		{
			return obj is Velocity && this == (Velocity)obj;
		}

		public override int GetHashCode()
		{
			return this.direction.GetHashCode() ^ (this.speed.GetHashCode() * 31);
		}

		public static bool operator ==(Velocity a, Velocity b)
		{
			return a.direction.Equals(b.direction) && a.speed.Equals(b.speed);
		}

		public static bool operator !=(Velocity a, Velocity b)
		{
			return !(a == b);
		}
	}
}
