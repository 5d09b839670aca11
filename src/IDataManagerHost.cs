namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides the host services used by the data manager.
	/// </summary>
	public interface IDataManagerHost
	{
		/// <summary>
		/// Enqueues an operation to be run.
		/// </summary>
		/// <param name="operation">The operation to run.</param>
		/// <param name="immediate"><c>true</c> to indicate immediate processing; <c>false</c> to indicate non-immediate processing.</param>
		void EnqueueOperation(PelroZoAction operation, bool immediate);

		/// <summary>
		/// Runs the specified action on the UI thread.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <returns><c>true</c> if the action was run on the UI thread; otherwise <c>false</c>.</returns>
		bool RunOnUIThread(PelroZoAction action);

		/// <summary>
		/// Determines whether the specified data pack chart can be loaded into the data set
		/// </summary>
		/// <param name="messageLog">Message log in which any messages will be posted if loading refused.</param>
		/// <param name="chart">The chart to be loaded.</param>
		/// <returns>
		/// <c>true</c> if can load chart; otherwise, <c>false</c>.
		/// </returns>
		bool CanLoadChart(MessageLog messageLog, Loaders.SkyDataHeaders chart);

		/// <summary>
		/// Determines whether the specifies SkyData package can be loaded by the application.
		/// </summary>
		/// <param name="messageLog">The message log.</param>
		/// <param name="file">The file to be loaded.</param>
		/// <returns>
		/// <c>true</c> if can load data; otherwise, <c>false</c>.
		/// </returns>
		bool CanLoadData(MessageLog messageLog, Loaders.SkyDataPackedFile file);
	}
}
