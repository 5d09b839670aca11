namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Defines whether a reported wind has a direction or is variable (VRB).
	/// </summary>
	public enum WindDirectionType
	{
		Specific,

		Variable
	}
}
