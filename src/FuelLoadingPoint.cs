namespace Garvelix.Aviation
{
	/// <summary>
	/// A fuel tank: the value is the fuel in it, up to its capacity.
	/// </summary>
	public class FuelLoadingPoint : LoadingPointBase
	{
		private double capacity;

		public FuelLoadingPoint(string name, double leverArmLon, double leverArmLat, double defaultValue, double capacity)
			: base(name, leverArmLon, leverArmLat, defaultValue)
		{
			this.capacity = capacity;
		}

		public double Capacity
		{
			get { return this.capacity; }
		}
	}
}
