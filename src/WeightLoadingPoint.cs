namespace Garvelix.Aviation
{
	/// <summary>
	/// A seat or baggage station: the value is a weight.
	/// </summary>
	public class WeightLoadingPoint : LoadingPointBase
	{
		public WeightLoadingPoint(string name, double leverArmLon, double leverArmLat, double defaultValue)
			: base(name, leverArmLon, leverArmLat, defaultValue)
		{
		}
	}
}
