/*
 * Hosts a DataManager from the console. Work the manager hands its host goes into a locked queue,
 * and the main thread runs it until background loading has started and then stopped. Main then
 * prints the count kept by each manager, the logged messages and, given a fourth argument, the
 * search matches, and disposes of the manager last.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Examples
{
	/// <summary>
	/// Plays the program that uses the library: it hosts a DataManager, loads the charts and the
	/// custom data, and prints what was loaded.
	/// Usage: LoadData resources-folder charts-folder custom-data-folder [search-text]
	/// </summary>
	public class Program : IDataManagerHost
	{
		/// <summary>
		/// Filled by whichever thread calls EnqueueOperation and emptied by RunUntilLoaded on the
		/// main thread, so every access locks the queue itself.
		/// </summary>
		Queue<PelroZoAction> operations = new Queue<PelroZoAction>();

		/// <summary>
		/// The immediate flag is not read: every operation joins the back of the queue and waits
		/// its turn.
		/// </summary>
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
			return true;
		}

		public bool CanLoadData(MessageLog messageLog, SkyDataPackedFile file)
		{
			return true;
		}

		/// <summary>
		/// Runs the queued operations on this (the main) thread until the loading has finished.
		/// </summary>
		void RunUntilLoaded(DataManager dataManager)
		{
			bool started = false, finished = false;
			// Subscribed before PerformInitialChartLoad so the first status change cannot be
			// missed. The loop ends only after a change with loading on is followed by one with it
			// off, so a change reported before loading begins does not end it.
			dataManager.BackgroundLoadingStatusChanged += delegate
			{
				if (dataManager.IsBackgroundLoading)
					started = true;
				else if (started)
					finished = true;
			};
			dataManager.PerformInitialChartLoad();
			while (!finished)
			{
				PelroZoAction operation = null;
				// The lock is held only to take one operation, so that operation runs outside it
				// and other threads can queue more work meanwhile.
				lock (this.operations)
				{
					if (this.operations.Count != 0)
						operation = this.operations.Dequeue();
				}
				if (operation != null)
					operation();
				else
					Thread.Sleep(10);
			}
		}

		static int Count<T>(IEnumerable<T> items)
		{
			return new List<T>(items).Count;
		}

		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("Usage: LoadData resources-folder charts-folder custom-data-folder [search-text]");
				return 1;
			}

			Program host = new Program();
			MessageLog messageLog = new MessageLog();
			DataManager dataManager = new DataManager(host, messageLog, args[0], args[1], args[2]);
			host.RunUntilLoaded(dataManager);

			Console.WriteLine();
			Console.WriteLine("Charts: " + dataManager.LoadedChartCount);
			Console.WriteLine("Aerodromes: " + Count(dataManager.WaypointManager.AerodromeManager));
			Console.WriteLine("Airspaces: " + Count(dataManager.AirspaceManager));
			Console.WriteLine("Airways: " + Count(dataManager.AirwayManager));
			Console.WriteLine("Obstructions: " + Count(dataManager.ObstructionManager));
			Console.WriteLine("Radio aids: " + Count(dataManager.WaypointManager.RadioAidManager));
			Console.WriteLine("Reporting points: " + (Count(dataManager.WaypointManager.VisualReportingPointManager) + Count(dataManager.WaypointManager.InstrumentReportingPointManager)));
			Console.WriteLine("Towns: " + Count(dataManager.WaypointManager.TownManager));
			Console.WriteLine("Spot elevations: " + Count(dataManager.SpotElevationManager));
			Console.WriteLine("Geography items: " + (Count(dataManager.GeographyManager) + Count(dataManager.PointGeographyManager)));

			Console.WriteLine();
			Console.WriteLine("Messages:");
			foreach (Message message in messageLog.GetMessagesSynchronized())
				Console.WriteLine("  " + message.Severity + ": " + message.Text);

			if (args.Length > 3)
			{
				Console.WriteLine();
				Console.WriteLine("Found for \"" + args[3] + "\":");
				// Each match prints on one line, its plain-text description's line breaks replaced
				// by "; ".
				foreach (Entity entity in dataManager.SearchEntities(args[3]))
					Console.WriteLine("  " + entity.ToString(EntityInformationFormattingType.PlainText).Replace("\n", "; "));
			}

			((IDisposable)dataManager).Dispose();
			return 0;
		}
	}
}
