namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// The options of the warnings that a penetration analysis gives, as the caller's
	/// IPenetrationDataSupply hands them in.
	/// </summary>
	public class WarningThresholdOptions : BufferedOptions
	{
	}
}
