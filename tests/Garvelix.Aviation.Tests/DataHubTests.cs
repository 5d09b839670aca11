/*
 * Runs the full data manager against a private copy of the test charts and custom files, driving
 * loads through a test host until they settle. xUnit creates a new instance for each test, so each
 * test gets a fresh temporary tree. Charts can then be written, replaced or deleted without
 * affecting other tests. InitialLoad and Reload both wait on the host; they differ in the manager
 * call they start and the flag they pass. Tests then count what each manager holds after loads,
 * reloads, custom data changes, refused charts and disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class DataHubTests
	{
		/// <summary>
		/// These folder paths are handed to the DataManager, and tests change files under them to
		/// trigger reloads.
		/// </summary>
		string resources, charts, custom;
		/// <summary>
		/// The host decides whether charts are accepted and runs the queued operations.
		/// </summary>
		TestHost host = new TestHost();
		/// <summary>
		/// Collects the messages the manager logs; tests read it back to find errors.
		/// </summary>
		MessageLog log = new MessageLog();
		DataManager dataManager;

		/// <summary>
		/// Copies the test data into folders of the test's own: a resources folder with the
		/// coefficients and a world.skg, the charts and the custom data.
		/// </summary>
		public DataHubTests()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			// The test data lies under the test project's data folder, reached from the parent of
			// the resources folder.
			string data = Path.Combine(Path.GetDirectoryName(TestData.ResourcesFolder), "tests", "Garvelix.Aviation.Tests", "data");
			this.resources = Directory.CreateDirectory(Path.Combine(folder, "resources")).FullName;
			File.Copy(Path.Combine(TestData.ResourcesFolder, "WMM2015.COF"), Path.Combine(this.resources, "WMM2015.COF"));
			// The world.skg holds a single terrain triangle named Europe. That is why Europe
			// appears among the terrain names after the initial load.
			File.WriteAllBytes(Path.Combine(this.resources, "world.skg"), GeographyTests.CreateSkg(new TerrainGeography("Europe", "", new PolygonGeometry(new EarthPosition[] { new EarthPosition(-10, 35), new EarthPosition(-10, 60), new EarthPosition(30, 60) }, GeometryLabelHint.None))));
			this.charts = Directory.CreateDirectory(Path.Combine(folder, "charts")).FullName;
			foreach (string file in Directory.GetFiles(Path.Combine(data, "charts")))
				File.Copy(file, Path.Combine(this.charts, Path.GetFileName(file)));
			this.custom = Directory.CreateDirectory(Path.Combine(folder, "custom")).FullName;
			foreach (string file in Directory.GetFiles(Path.Combine(data, "custom")))
				File.Copy(file, Path.Combine(this.custom, Path.GetFileName(file)));
			this.dataManager = new DataManager(this.host, this.log, this.resources, this.charts, this.custom);
		}

		void InitialLoad()
		{
			this.host.RunUntilLoaded(this.dataManager, this.dataManager.PerformInitialChartLoad, false);
		}

		void Reload()
		{
			this.host.RunUntilLoaded(this.dataManager, this.dataManager.NotifyChartFilesChanged, true);
		}

		string[] ChartNames()
		{
			// Names are sorted so the assertions do not depend on package order.
			string[] names = Array.ConvertAll(this.dataManager.GetPackages(), p => p.Headers.Name);
			Array.Sort(names);
			return names;
		}

		static int Count<T>(IEnumerable<T> items)
		{
			return new List<T>(items).Count;
		}

		[Fact]
		public void TheInitialLoadBringsEveryChartAndCustomFileToItsManager()
		{
			int packagesChanged = 0, statusChanges = 0;
			this.dataManager.PackagesChanged += delegate { packagesChanged++; };
			this.dataManager.BackgroundLoadingStatusChanged += delegate { statusChanges++; };

			this.InitialLoad();

			Assert.Equal(2, this.dataManager.LoadedChartCount);
			Assert.Equal(new string[] { "UK Aviation", "UK Geography" }, this.ChartNames());
			// Status is expected to change at least twice, and background loading has ended by the
			// time RunUntilLoaded returns.
			Assert.True(packagesChanged > 0 && statusChanges >= 2);
			Assert.False(this.dataManager.IsBackgroundLoading);
			Assert.Equal(3, Count(this.dataManager.WaypointManager.AerodromeManager));
			Assert.Equal(3 + 1 + 1 + 1, Count(this.dataManager.AirspaceManager));
			Assert.Equal(new string[] { "L9", "V1", "V2" }, new List<Airway>(this.dataManager.AirwayManager).ConvertAll(a => a.Identifier).ToArray());
			Assert.Single(this.dataManager.ObstructionManager);
			Assert.Single(this.dataManager.WaypointManager.RadioAidManager.Find("CPT"));
			Assert.Single(this.dataManager.WaypointManager.InstrumentReportingPointManager);
			Assert.Single(this.dataManager.WaypointManager.VisualReportingPointManager);
			Assert.Equal(2, Count(this.dataManager.WaypointManager.TownManager));
			Assert.Single(this.dataManager.SpotElevationManager);
			Assert.Equal(2, Count(this.dataManager.PointGeographyManager));
			List<string> terrain = new List<string>();
			foreach (GeographyEntity entity in this.dataManager.GeographyManager)
				if (entity is TerrainGeography)
					terrain.Add(entity.Name);
			terrain.Sort();
			Assert.Equal(new string[] { "Cotswolds", "Europe", "Isle of Wight" }, terrain.ToArray());
		}

		[Fact]
		public void ANewerChartReplacesTheOlderAndARemovedChartIsUnloaded()
		{
			this.InitialLoad();

			// The replacement chart carries only a points file. After the reload, the towns from
			// the older geography chart are gone, while the point geography count stays at 2.
			TestData.WriteChart(Path.Combine(this.charts, "uk-geography-2.skydata"), "UK Geography Update", "GB", 2, new DateTime(2026, 12, 24, 0, 0, 0, DateTimeKind.Utc), new List<KeyValuePair<string, byte[]>> {
				new KeyValuePair<string, byte[]>("uk.points.skg", GeographyTests.CreatePoints()) });
			this.Reload();
			Assert.Equal(new string[] { "UK Aviation", "UK Geography Update" }, this.ChartNames());
			Assert.Empty(this.dataManager.WaypointManager.TownManager);
			Assert.Equal(2, Count(this.dataManager.PointGeographyManager));

			// Deleting the aviation chart and reloading leaves one chart and a single aerodrome.
			File.Delete(Path.Combine(this.charts, "uk-aviation.skydata"));
			this.Reload();
			Assert.Equal(1, this.dataManager.LoadedChartCount);
			Assert.Equal(1, Count(this.dataManager.WaypointManager.AerodromeManager));

			File.Delete(Path.Combine(this.custom, "my.obstructions.csv"));
			// NotifyCustomDataChanged queues the rescan and RunOperations carries it out. The
			// obstructions from the deleted file go, and the aerodrome stays.
			this.dataManager.NotifyCustomDataChanged();
			this.host.RunOperations();
			Assert.Empty(this.dataManager.ObstructionManager);
			Assert.Single(this.dataManager.WaypointManager.AerodromeManager);
		}

		[Fact]
		public void SearchFindsAirwaysAirspaceAndPlaces()
		{
			this.InitialLoad();

			// The search ignores case: "l9" finds the L9 segment group, and "valley" matches part
			// of a name.
			Assert.IsType<AirwaySegmentGroupEntity>(Assert.Single(this.dataManager.SearchEntities("l9")));
			Assert.Equal(2, Count(this.dataManager.SearchEntities("EGD001")));
			Assert.Equal("Rhine Valley", Assert.Single(this.dataManager.SearchEntities("valley")).Name);
		}

		[Fact]
		public void ARefusedChartIsNotLoadedAndABrokenFileIsLoggedAndSkipped()
		{
			// With AcceptCharts off, the first load takes no chart. The aviation chart is removed,
			// and a chart is written whose obstruction file holds bytes that are not valid
			// obstruction data, next to a valid points file.
			this.host.AcceptCharts = false;
			File.Delete(Path.Combine(this.charts, "uk-aviation.skydata"));
			TestData.WriteChart(Path.Combine(this.charts, "broken.skydata"), "Broken", "FR", 1, DateTime.UtcNow, new List<KeyValuePair<string, byte[]>> {
				new KeyValuePair<string, byte[]>("fr.binaryobstructions", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }),
				new KeyValuePair<string, byte[]>("fr.points.skg", GeographyTests.CreatePoints()) });

			this.InitialLoad();
			Assert.Equal(0, this.dataManager.LoadedChartCount);

			// Once charts are accepted, both load. The broken obstruction file is logged as a
			// severe message naming it, and its points file still loads, bringing point geography
			// to 4.
			this.host.AcceptCharts = true;
			this.Reload();
			Assert.Equal(2, this.dataManager.LoadedChartCount);
			Assert.Equal(4, Count(this.dataManager.PointGeographyManager));
			Message error = new List<Message>(this.log.GetMessagesSynchronized()).Find(m => m.Severity == MessageSeverity.Severe);
			Assert.Contains("fr.binaryobstructions", error.Text);
		}

		[Fact]
		public void DisposeReleasesTheTerrainAndDeletesTheTemporaryFiles()
		{
			// A terrain tile holding one elevation of 100 at (1, 51) is placed in the charts
			// folder for the manager to read.
			TerrainTests.WriteTile(Path.Combine(this.charts, "W020N90.DEM"), 57600000, new long[] { TerrainTests.Srtm30Offset(1, 51) }, new short[] { 100 });
			string temporary = this.dataManager.GetNewTempFile();
			Assert.Equal(100, this.dataManager.TerrainElevation.Srtm30.GetElevationMetres(new EarthPosition(1, 51)));

			((IDisposable)this.dataManager).Dispose();

			// Dispose deletes the files handed out by GetNewTempFile and releases the terrain, so
			// lookups give NaN. After disposal, ProcessDataFile returns null.
			Assert.False(File.Exists(temporary));
			Assert.True(double.IsNaN(this.dataManager.TerrainElevation.Srtm30.GetElevationMetres(new EarthPosition(1, 51))));
			Assert.Null(this.dataManager.ProcessDataFile(null, "x.obstructions.csv", new MemoryStream(), true));
		}
	}
}
