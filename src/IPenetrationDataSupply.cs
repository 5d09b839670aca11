using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides data for penetration calculations.
	/// </summary>
	public interface IPenetrationDataSupply
	{
		/// <summary>
		/// Gets the terrain elevation helper class.
		/// </summary>
		/// <value>The terrain elevation helper class.</value>
		TerrainElevationProvider TerrainElevation { get; }

		/// <summary>
		/// Marshals a call to the UI-thread.
		/// </summary>
		/// <param name="method">The method to call to marshal the event to the UI thread.</param>
		void Invoke(PelroZoAction method);

		/// <summary>
		/// Signals that the calculation is completed.
		/// </summary>
		/// <param name="results">The penetration calculation results.</param>
		void SignalCalculationComplete(PenetrationCalculationResults results);
        
        /// <summary>
        /// Gets the threshold options.
        /// </summary>
        /// <value>The threshold options.</value>
        WarningThresholdOptions ThresholdOptions { get; }
	}
}
