namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Specifies a military color code.
	/// </summary>
	public enum MilitaryColorCode
	{
		/// <summary>
		/// Undetermined.
		/// </summary>
		NotSpecified = 0,

		/// <summary>
		/// Color codes start at 1; zero is NotSpecified.
		/// </summary>
		Black = 1,

		Blue = 2,

		White = 3,

		Green = 4,

		Yellow = 5,

		Amber = 6,

		Red = 7
	}
}
