using System.Collections.Generic;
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
	}
}
