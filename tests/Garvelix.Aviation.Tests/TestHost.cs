using System;
using System.Collections.Generic;
using System.Threading;
using Garvelix.Aviation.Loaders;

namespace Garvelix.Aviation.Tests
{
	/// <summary>
	/// Plays the program that hands a DataManager its host: operations are queued and run in
	/// order when the test calls RunOperations, as a UI thread would.
	/// </summary>
	internal class TestHost : IDataManagerHost
	{
		private Queue<PelroZoAction> operations = new Queue<PelroZoAction>();

		public bool AcceptCharts = true;

		public void EnqueueOperation(PelroZoAction operation, bool immediate)
		{
			lock (this.operations)
				this.operations.Enqueue(operation);
		}

		public bool RunOnUIThread(PelroZoAction action)
		{
			this.EnqueueOperation(action, true);
			return false;
		}

		public bool CanLoadChart(MessageLog messageLog, SkyDataHeaders chart)
		{
			return this.AcceptCharts;
		}

		public bool CanLoadData(MessageLog messageLog, SkyDataPackedFile file)
		{
			return true;
		}

		public void RunOperations()
		{
			while (true)
			{
				PelroZoAction operation;
				lock (this.operations)
				{
					if (this.operations.Count == 0)
						return;
					operation = this.operations.Dequeue();
				}
				operation();
			}
		}
	
		/// <summary>
		/// Starts a background load and runs the operations it queues until it reports that it
		/// has finished. A reload asked for while the last load is still closing is dropped, so
		/// the start is repeated until loading begins.
		/// </summary>
		public void RunUntilLoaded(DataManager dataManager, PelroZoAction start, bool repeatStart)
		{
			bool started = false, finished = false;
			EventHandler handler = delegate
			{
				if (dataManager.IsBackgroundLoading)
					started = true;
				else if (started)
					finished = true;
			};
			dataManager.BackgroundLoadingStatusChanged += handler;
			DateTime deadline = DateTime.UtcNow.AddSeconds(60);
			DateTime nextStart = DateTime.UtcNow.AddMilliseconds(500);
			start();
			while (!finished)
			{
				if (DateTime.UtcNow > deadline)
					throw new TimeoutException();
				if (repeatStart && !started && DateTime.UtcNow > nextStart)
				{
					start();
					nextStart = DateTime.UtcNow.AddMilliseconds(500);
				}
				Thread.Sleep(5);
				this.RunOperations();
			}
			dataManager.BackgroundLoadingStatusChanged -= handler;
		}
	}
}
