namespace Garvelix.Aviation.Weather.Forecasts
{
	/// <summary>
	/// Defines what a model epoch file holds.
	/// </summary>
	public enum ModelEpochFileType
	{
		/// <summary>
		/// A grid of winds, as <see cref="WindGrid"/> reads it.
		/// </summary>
		Wind
	}
}
