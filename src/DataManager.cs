/*
 * Owns one shared map data store and the per-type managers built on it, loads chart packages from
 * disk into those managers, and reports loading progress. A chart reload runs on a background
 * thread. Each pass compares the *.skydata headers on disk with the loaded packages and unloads or
 * loads one chart. Each load parses the chart's packed files through ProcessDataFile, turns each
 * result into an add or remove action with GenerateAddDataDelegate, and hands those actions to the
 * host's EnqueueOperation. The packages list is shared between threads and is guarded by locking
 * the list itself, while the loadingCharts flag keeps a second reload from starting during one.
 * PerformInitialChartLoad may be called once; that first run also loads world geography and the
 * user's custom data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation
{
	/// <summary>
	/// DataManager doesn't seem to do very much but everyone depends on it, so it actually provides all the data managers.
	/// </summary>
	public class DataManager : IDisposable
	{
		/// <summary>
		/// The host decides which charts and packed files may load (CanLoadChart, CanLoadData) and
		/// receives every deferred action through EnqueueOperation.
		/// </summary>
		IDataManagerHost host;

		/// <summary>
		/// Destination for chart validity notices and for load and parse errors, which are reported
		/// here instead of being thrown to callers.
		/// </summary>
		MessageLog messageLog;

		/// <summary>
		/// Folder of resources shipped with the program; the magnetic declination coefficient file
		/// and world.skg are read from it.
		/// </summary>
		string packagedResourcesPath;

		/// <summary>
		/// Folder scanned for *.skydata chart files; it is also handed to the terrain elevation
		/// provider.
		/// </summary>
		string chartsTerrainPath;

		/// <summary>
		/// Folder of user data files, read by NotifyCustomDataChanged and by the initial load; the
		/// initial load reads its Length, so it must not be null there.
		/// </summary>
		string customDataPath;

		/// <summary>
		/// Set at the end of Dispose; once set, ProcessDataFile returns null and a second Dispose
		/// does nothing.
		/// </summary>
		bool disposed;

		/// <summary>
		/// Written only by SetBackgroundLoadingStatus, which this class reaches only through
		/// operations enqueued on the host.
		/// </summary>
		bool isBackgroundLoading = false;
		
		/// <summary>
		/// Marks the running analysis as the initial one; it is set just before the analysis thread
		/// starts and decides whether world geography, custom data and the pre and post events are
		/// handled.
		/// </summary>
		bool loadingChartsInitial = false;
		
		/// <summary>
		/// Set by PerformInitialChartLoad before its load starts, so a second call throws even
		/// while the first load is still running.
		/// </summary>
		bool initialLoadCompleted;

		//we set a flag/lock it so we always know if we're actively loading charts or not
		//the priority level of our thread may take a while to lower (even when setting it always to below normal)
		//so the next time we try and load charts (for whatever reason) we might end-up asynchronously screwing things up
		//this was happening with the default chart at startup being loaded and then instantly unloaded again because
		//the main AIP list was empty... an incorrect tree results in the default chart never being cleared/removed
		//when the list loads, causing a bunch of duplicates.
		volatile bool loadingCharts = false;
	
		/// <summary>
		/// Status text for the UI; it is null until the first status arrives, and the finish step
		/// sets it to an empty string.
		/// </summary>
		string backgroundLoadingStatus = null;

		/// <summary>
		/// Loaded chart packages, shared between the analysis thread and callers, so every access
		/// locks this list itself; the custom data package is not added to it.
		/// </summary>
		List<SkyDataPackage> packages;
		/// <summary>
		/// Package built from the user's custom data files; it is kept out of packages, so chart
		/// reloads never unload it, and its headers are null.
		/// </summary>
		SkyDataPackage customPackage;

		// WAYPOINT MANAGERS
		MapDataManager mapDataManager;
		/// <summary>
		/// Each manager below is constructed on the shared MapData instance; chart data reaches
		/// them through the actions built in GenerateAddDataDelegate.
		/// </summary>
		WaypointManager waypointManager;
		ObstructionManager obstructionManager;
		SpotElevationManager spotElevationManager;
		/// <summary>
		/// Also passed to the airway manager, and its EntitiesChanged event drives notam updates
		/// through OnAirspaceChanged.
		/// </summary>
		AirspaceManager airspaceManager;
		GeographyManager geographyManager;
		PointGeographyManager pointGeographyManager;

		// TERRAIN ELEVATION
		TerrainElevationProvider terrainElevation;

		// NOTAMS
		NotamManager notamManager;

		// AIRWAYS
		AirwayManager airwayManager;

		// MAG DECLINATION
		MagneticDeclination magneticDeclination;

		// MEF
		GridMefService mefService;

		// TEMP files
		List<string> tempFiles;


		/// <summary>
		/// MapData is built first because every manager takes it, and the airspace manager is built
		/// before the airway manager, which takes it as well. The geography manager must exist
		/// before AddCountryNameLines adds labels to it. No chart loading starts here; that waits
		/// for PerformInitialChartLoad or NotifyChartFilesChanged.
		/// </summary>
		public DataManager(
			IDataManagerHost host,
			MessageLog messageLog,
			string packagedResourcesPath,
			string chartsTerrainPath,
			string customDataPath)
		{
			this.host = host;
			this.messageLog = messageLog;
			this.packagedResourcesPath = packagedResourcesPath;
			this.chartsTerrainPath = chartsTerrainPath;
			this.customDataPath = customDataPath;

			this.packages = new List<SkyDataPackage>();

			this.mapDataManager = new MapDataManager();
			this.waypointManager = new WaypointManager(this.MapData);
			this.obstructionManager = new ObstructionManager(this.MapData);
			this.spotElevationManager = new SpotElevationManager(this.MapData);
			this.airspaceManager = new AirspaceManager(this.MapData);
			// Subscribed before the notam manager is created on the lines below; the handler
			// forwards every airspace change to it.
			this.airspaceManager.EntitiesChanged += this.OnAirspaceChanged;
			this.airwayManager = new AirwayManager(this.MapData, this.airspaceManager);
			this.geographyManager = new GeographyManager(this.MapData);
			this.AddCountryNameLines();
			this.pointGeographyManager = new PointGeographyManager(this.MapData);
			this.notamManager = new NotamManager(this.MapData);

			// The terrain provider is built from the charts folder; MefService later picks up
			// whichever provider is current on its first access.
			this.terrainElevation = new TerrainElevationProvider(this.messageLog, this.ChartsTerrainPath);

			string magDeclinationFile = Path.Combine(this.PackagedResourcesPath, "WMM2015.COF");
			// If the coefficient file is missing, the declination object is still created, with a
			// null stream, so construction does not fail.
			if (FileSystem.FileExists(magDeclinationFile)) {
				using (Stream stream = FileSystem.OpenReadStream(magDeclinationFile)) {
					this.magneticDeclination = new MagneticDeclination(stream);
				}
			} else {
				this.magneticDeclination = new MagneticDeclination(null);
			}

			// These are static setters on RadioAid and AerodromeLoader, so the value reaches code
			// outside this instance, and a later DataManager calls them again. The
			// MagneticDeclination setter repeats both calls.
			RadioAid.SetMagneticDeclinationCalculator(this.magneticDeclination);
			Garvelix.Aviation.Loaders.AerodromeLoader.SetMagneticDeclinationCalculator(this.magneticDeclination);

			// Adds a single MaximumElevationFigureEntity to the map data at construction.
			this.mapDataManager.AddEntities(new Entity[] { new MaximumElevationFigureEntity() });
		}

		/// <summary>
		/// Builds one NameLine per country from hard-coded coordinate strings and adds them all as
		/// loose geography items. They exist before any chart loads, and SearchEntities finds them
		/// by name.
		/// </summary>
		void AddCountryNameLines()
		{
			// We may want to do something really fancy here in future, but for now we're just going to 
			// make up coordinates that make sense to the people who will be using the program.
			GeographyEntity[] items = {
				CreateCountryLabel("United Kingdom", "N572931.40 W0050222.90,N561134.85 W0034324.95,N544841.30 W0022818.10,N533053.35 W0013618.00,N513346.25 W0004417.85"),
				CreateCountryLabel("Ireland", "N534800.60 W0091832.30,N533853.60 W0081458.85,N532618.25 W0071907.60,N530752.90 W0062120.80"),
				CreateCountryLabel("Portugal", "N374528.85 W0080325.50,N391254.90 W0081458.85,N402651.80 W0080325.50,N411916.90 W0073041.00"),
				CreateCountryLabel("Spain", "N402059.80 W0055618.55,N410908.60 W0032018.20,N414347.65 W0010333.45,N420351.90 E0010137.90"),
				CreateCountryLabel("France", "N463505.70 W0001720.05,N471710.65 E0021449.20,N474822.70 E0041805.00,N481759.30 E0064427.55"),
				CreateCountryLabel("Belgium", "N505813.30 E0032018.20,N504224.60 E0043427.25,N502059.05 E0053956.30"),
				CreateCountryLabel("Netherlands", "N515215.95 E0044013.95,N522004.05 E0051005.10,N524659.85 E0054445.20,N531155.40 E0063058.60"),
				CreateCountryLabel("Germany", "N505056.10 E0071223.15,N510641.90 E0083316.65,N511958.05 E0100152.40,N513046.55 E0112637.05,N513945.05 E0124828.35,N514654.60 E0135846.25"),
				CreateCountryLabel("Switzerland", "N464102.75 E0063840.85,N464659.20 E0073041.00,N465135.95 E0083023.30,N465334.40 E0093552.35"),
				CreateCountryLabel("Austria", "N470603.15 E0124828.35,N471710.65 E0140041.80,N473328.00 E0150415.30,N475803.90 E0160202.10"),
				CreateCountryLabel("Czech Republic", "N495503.50 E0125903.90,N495234.60 E0141704.05,N494736.50 E0153210.90,N493930.90 E0164033.30,N492353.35 E0175735.65"),
				CreateCountryLabel("Poland", "N525727.65 E0153602.00,N524330.05 E0175051.20,N522114.60 E0195602.60,N514431.50 E0223358.50"),
				CreateCountryLabel("Italy", "N450350.20 E0103632.50,N435017.15 E0112734.80,N424755.90 E0123557.20,N415350.55 E0135650.70,N410908.60 E0152330.90"),
				CreateCountryLabel("Norway", "N590738.70 E0071907.60,N603731.20 E0080325.50,N615043.70 E0085330.05,N630345.20 E0101423.55"),
				CreateCountryLabel("Sweden", "N594000.05 E0135552.90,N613322.80 E0143033.00,N632342.40 E0152819.80,N645916.05 E0165108.85,N662231.50 E0184251.30"),
				CreateCountryLabel("Finland", "N610155.70 E0225118.50,N615138.20 E0244456.55,N624520.10 E0262505.65,N634559.20 E0272839.10,N645600.40 E0275145.85,N661400.65 E0273621.35,N672047.60 E0264421.25"),
				CreateCountryLabel("Estonia", "N585744.30 E0235256.45,N585046.50 E0250021.00,N583646.75 E0260550.05,N581939.40 E0265945.70"),
				CreateCountryLabel("Latvia", "N570123.90 E0243714.30,N565156.60 E0254438.90,N563916.50 E0263443.45,N561447.60 E0273425.80"),
				CreateCountryLabel("Lithuania", "N554017.60 E0213807.25,N554017.60 E0223749.60,N553451.40 E0233340.85,N552356.70 E0242932.05,N550304.40 E0253305.55"),
				CreateCountryLabel("Belarus", "N525837.25 E0244456.55,N532142.70 E0263834.55,N534110.55 E0282625.90,N535557.60 E0303528.40"),
				CreateCountryLabel("Ukraine", "N492238.10 E0241954.25,N493353.95 E0264421.25,N493623.80 E0292608.25,N492738.80 E0320013.05,N490732.95 E0343613.40,N482813.25 E0372542.65"),
				CreateCountryLabel("Moldova", "N480821.80 E0273523.60,N474743.85 E0280905.85,N472539.50 E0283603.70,N470207.05 E0285030.40,N464023.10 E0285519.30"),
				CreateCountryLabel("Romania", "N454946.65 E0214353.95,N455348.10 E0230643.00,N454826.10 E0242345.40,N453338.05 E0254830.00,N450511.80 E0272643.55,N445418.10 E0275732.50"),
				CreateCountryLabel("Slovakia", "N481251.50 E0173331.15,N483435.95 E0184446.90,N484835.00 E0194624.80,N485339.15 E0204411.60,N485726.95 E0214002.80"),
				CreateCountryLabel("Hungary", "N465215.40 E0170437.75,N465334.40 E0182335.70,N470642.50 E0194820.35,N473406.95 E0211656.10"),
				CreateCountryLabel("Slovenia", "N455307.85 E0135748.50,N460109.90 E0142935.20,N461310.80 E0150904.20,N462748.40 E0154344.25"),
				CreateCountryLabel("Croatia", "N454544.95 E0160202.10,N453700.25 E0164033.30,N452814.20 E0173331.15,N452410.90 E0183704.65"),
				CreateCountryLabel("Bosnia & Herzegovina", "N444850.40 E0161042.10,N443427.90 E0163446.60,N441839.10 E0170633.35,N440532.05 E0173917.85,N435427.05 E0180713.45,N434114.65 E0184642.45"),
				CreateCountryLabel("Bulgaria", "N423346.40 E0230154.10,N423138.70 E0240723.10,N423554.00 E0251545.50,N424631.10 E0263639.00,N425706.40 E0272936.90"),
				CreateCountryLabel("Greece", "N400745.85 E0211011.65,N392106.85 E0212340.55,N383742.15 E0214100.60,N375305.25 E0220211.75,N371151.30 E0222811.80"),
				CreateCountryLabel("Serbia", "N454014.15 E0193733.20,N450544.45 E0201103.95,N442825.35 E0204032.00,N434657.00 E0210925.40,N424920.70 E0213600.15"),
				CreateCountryLabel("Montenegro", "N423130.15 E0183911.75,N424117.05 E0185338.45,N424855.25 E0190949.15,N425334.80 E0192818.50,N425723.30 E0195453.25"),
				CreateCountryLabel("Albania", "N421425.85 E0194245.20,N412731.10 E0200039.95,N405006.00 E0200735.95,N401219.60 E0200701.30"),
				CreateCountryLabel("Macedonia", "N412705.10 E0204728.00,N413845.60 E0214221.50,N414814.85 E0223933.60"),
				CreateCountryLabel("Turkey", "N381504.45 E0283017.05,N384943.35 E0310519.60,N391424.40 E0341755.55,N392151.55 E0373031.50,N391125.35 E0421045.50"),
				CreateCountryLabel("Denmark", "N560508.50 E0081458.85,N555736.45 E0093552.35,N554543.10 E0105254.75,N553029.90 E0120957.15"),
				CreateCountryLabel("Luxembourg", "N500428.10 E0060055.90,N495632.80 E0060009.65,N494806.30 E0060251.45,N494222.90 E0060705.70,N493239.00 E0061815.95"),
				CreateCountryLabel("Iceland", "N644952.50 W0213611.70,N644001.00 W0200833.70,N643732.50 W0181944.60,N644611.10 W0163251.05,N650408.75 W0145437.50"),
				CreateCountryLabel("Greenland", "N690057.80 W0481935.15,N691420.65 W0433921.20,N692432.65 W0371800.40,N692412.35 W0294817.20"),
				CreateCountryLabel("Morocco", "N234311.75 W0142446.30,N262851.80 W0123303.85,N284341.00 W0095703.50,N304046.70 W0065952.00,N321740.50 W0040827.20"),
				CreateCountryLabel("Cyprus", "N345151.05 E0323038.90,N345538.55 E0325236.25,N350409.70 E0332129.65,N351405.00 E0334436.40"),
				CreateCountryLabel("DR Congo", "S020900.70 E0185033.55,S022228.95 E0215918.40,S025902.20 E0243323.20,S042140.95 E0273621.35"),
				CreateCountryLabel("Kenya", "N024338.85 E0360058.00,N011310.95 E0373520.40,S001915.60 E0385027.25,S020118.75 E0400338.55"),
				CreateCountryLabel("Tanzania", "S051720.25 E0310617.35,S065500.20 E0330346.50,S083414.30 E0353400.15,S095017.05 E0382916.10"),
				CreateCountryLabel("Angola", "S121549.45 E0143619.65,S120431.70 E0171220.00,S115852.60 E0193647.00,S120045.65 E0214940.60"),
				CreateCountryLabel("Zambia", "S152249.25 E0241016.45,S150222.60 E0263834.55,S142507.40 E0290106.00,S131403.45 E0313119.65"),
				CreateCountryLabel("Malawi", "S121742.40 E0335937.75,S131940.85 E0340328.85,S141355.60 E0342048.90,S152632.05 E0350506.75"),
				CreateCountryLabel("Mozambique", "S190710.55 E0335155.50,S175557.35 E0353751.30,S162738.65 E0371213.70,S143618.65 E0381000.50,S122321.05 E0384636.15"),
				CreateCountryLabel("Zimbabwe", "S184518.90 E0265554.60,S191427.15 E0281843.65,S192521.40 E0294915.00,S192710.35 E0315230.80"),
				CreateCountryLabel("Botswana", "S235346.10 E0210522.75,S232904.60 E0225900.75,S225007.20 E0245238.80,S214036.20 E0264616.80"),
				CreateCountryLabel("Namibia", "S184329.45 E0151842.00,S205920.45 E0160104.30,S231828.25 E0170242.20,S255601.90 E0184838.00"),
				CreateCountryLabel("South Africa", "S310852.10 E0190206.90,S304046.70 E0220856.20,S295232.65 E0243909.85,S282141.35 E0272056.90,S254537.90 E0302746.20"),
			};

			this.GeographyManager.AddLooseItems(items);
		}

		/// <summary>
		/// Splits the text on commas and parses each piece with EarthPosition.Parse into one vertex
		/// of a polyline, in the order given; three comma-separated positions give a three-point
		/// line. An empty string or a trailing comma gives an empty piece that still goes to Parse.
		/// </summary>
		NameLine CreateCountryLabel(string countryName, string concatenatedCoordinates)
		{
			string[] coordStrings = concatenatedCoordinates.Split(new char[] { ',' });
			EarthPosition[] coordinates = new EarthPosition[coordStrings.Length];
			for (int i = 0; i < coordStrings.Length; ++i)
			{
				coordinates[i] = EarthPosition.Parse(coordStrings[i]);
			}
			return new NameLine(
				new PolylineGeometry(coordinates),
				SceneryLabelType.Country,
				countryName);
		}

		/// <summary>
		/// Results are yielded lazily, so no regex or manager is touched until the caller
		/// enumerates, and a null searchText only throws then, from Regex.IsMatch. Results come in
		/// four groups in this order: airways, airspace, named lines, named points. An empty string
		/// matches every NameLine and NamePoint, because IndexOf with an empty value returns 0.
		/// </summary>
		public IEnumerable<Entity> SearchEntities(string searchText)
		{
			// Airway designator: one or two letters, then one to three digits, anchored at both
			// ends. For example "ul9" becomes "UL9" for FindAirways, while "UL9X" fails the end
			// anchor and skips this group.
			if (Regex.IsMatch(searchText, "^([A-Za-z]{1,2})([0-9]{1,3})$")) {
				string designator = searchText.ToUpper(CultureInfo.InvariantCulture);
				foreach (Airway airway in this.AirwayManager.FindAirways(designator)) {
					// Each airway found is returned as one synthetic segment group entity holding
					// all of its segments.
					yield return this.CreateFakeAirwaySegmentGroup(airway);
				}
			}

			// Airspace designator: two letters, then D, R or P in either case, one to four digits
			// and an optional letter; "egd201a" becomes "EGD201A". Only the start is anchored, so
			// longer text still matches and is passed on whole. The third character must be a
			// letter here but cannot be one in the airway pattern, so no text matches both.
			if (Regex.IsMatch(searchText, "^([A-Za-z]{2})(D|R|P|d|r|p)([0-9]{1,4})([A-Za-z]{1})?"))
			{
				string designator = searchText.ToUpperInvariant();
				foreach (AirspaceEntity airspace in this.AirspaceManager.FindAirspace(designator))
				{
					yield return airspace;
				}
			}

			// Case-insensitive substring match, so "land" finds the country labels "Poland",
			// "Ireland" and others added by the constructor.
			foreach (GeographyEntity ge in this.GeographyManager)
			{
				NameLine nl = ge as NameLine;
				if (nl != null && nl.Name.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					yield return nl;
				}
			}

			foreach (PointGeography pg in this.PointGeographyManager)
			{
				NamePoint np = pg as NamePoint;
				if (np != null && np.Name.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					yield return np;
				}
			}
		}

		/// <summary>
		/// Copies the airway's segments into an array and wraps them in a single group with Airway
		/// set, so the whole airway comes back as one entity.
		/// </summary>
		AirwaySegmentGroupEntity CreateFakeAirwaySegmentGroup(Airway airway)
		{
			List<AirwayRawSegment> segments = new List<AirwayRawSegment>(airway.Segments);
			AirwaySegmentGroup segmentGroup = new AirwaySegmentGroup(segments.ToArray());
			segmentGroup.Airway = airway;
			return new AirwaySegmentGroupEntity(segmentGroup);
		}

		/// <summary>
		/// Runs on every airspace EntitiesChanged event and tells the notam manager that airspace
		/// has changed.
		/// </summary>
		void OnAirspaceChanged(object sender, EventArgs e)
		{
			this.notamManager.NotifyAirspaceChanged();
		}

		// Fired when the background loading state or its status text changes
		public event EventHandler BackgroundLoadingStatusChanged;
		
		// Fired when one or more charts are loaded or unloaded
		public event EventHandler PackagesChanged;

		/// <summary>
		/// Raised only for the initial load, directly on the analysis thread rather than through
		/// the host queue, before world geography is read.
		/// </summary>
		public event EventHandler PreBackgroundLoad;
		/// <summary>
		/// Raised only for the initial load, on the analysis thread, after the finish status has
		/// been enqueued and loadingCharts has been cleared.
		/// </summary>
		public event EventHandler PostBackgroundLoad;

		/// <summary>
		/// When false, AnalyseCharts skips the scan and chart loading, on the initial load and on
		/// reloads alike; on the initial run, world geography and custom data are still loaded.
		/// </summary>
		bool autoLoadCharts = true;

		protected virtual void OnPreBackgroundLoad(EventArgs e) {
			if (this.PreBackgroundLoad != null) {
				this.PreBackgroundLoad(this, e);
			}
		}

		protected virtual void OnPostBackgroundLoad(EventArgs e) {
			if (this.PostBackgroundLoad != null) {
				this.PostBackgroundLoad(this, e);
			}
		}

		/// <summary>
		/// Counts chart packages only; the custom data package is not in the list.
		/// </summary>
		public int LoadedChartCount {
			get {
				int count;
				lock (this.packages) {
					count = this.packages.Count;
				}
				return count;
			}
		}

		/// <summary>
		/// Returns a copy taken under the lock, so callers can iterate it while the analysis thread
		/// adds or removes packages.
		/// </summary>
		public SkyDataPackage[] GetPackages() {
			SkyDataPackage[] pkgs;
			lock (this.packages) {
				pkgs = this.packages.ToArray();
			}
			return pkgs;	
		}

		/// <summary>
		/// In this class it is called from operations enqueued on the host, not directly from the
		/// analysis thread.
		/// </summary>
		protected virtual void OnPackagesChanged(EventArgs e)
		{
			if (PackagesChanged != null) {
				PackagesChanged(this, e);
			}
		}

		/// <summary>
		/// Reached through SetBackgroundLoadingStatus, so subscribers are called from host
		/// operations.
		/// </summary>
		protected virtual void OnBackgroundLoadingStatusChanged(EventArgs e)
		{
			if (BackgroundLoadingStatusChanged != null)
				BackgroundLoadingStatusChanged(this, e);
		}

		/// <summary>
		/// Path.GetTempFileName creates an empty file and returns its path, which is remembered so
		/// Dispose can delete it. The list is created on first use and is not locked.
		/// </summary>
		public string GetNewTempFile()
		{
			string filename = System.IO.Path.GetTempFileName();
			if (this.tempFiles == null)
				this.tempFiles = new List<string>();
			this.tempFiles.Add(filename);
			return filename;
		}


		/// <summary>
		/// Forces a garbage collection only when loading ends, and raises the status event in both
		/// cases.
		/// </summary>
		void SetBackgroundLoadingStatus(bool isBackgroundLoading, string status)
		{
			this.isBackgroundLoading = isBackgroundLoading;
			this.backgroundLoadingStatus = status;
			if (!isBackgroundLoading)
				GC.Collect();
			OnBackgroundLoadingStatusChanged(EventArgs.Empty);
		}

		public string BackgroundLoadingStatus
		{
			get
			{
				return this.backgroundLoadingStatus;
			}
		}

		public bool IsBackgroundLoading
		{
			get
			{
				return this.isBackgroundLoading;
			}
		}

		public IDataManagerHost Host
		{
			get { return this.host; }
		}

		public string PackagedResourcesPath
		{
			get { return this.packagedResourcesPath; }
		}

		public string ChartsTerrainPath
		{
			get { return this.chartsTerrainPath; }
		}

		/// <summary>
		/// The value is also read by RadioAidLoader calls in ProcessDataFile, so a new value
		/// affects radio aids parsed afterwards.
		/// </summary>
		public MagneticDeclination MagneticDeclination
		{
			get { return this.magneticDeclination; }
			set {
				// Null is rejected before any of the static setters are reached.
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.magneticDeclination = value;
				RadioAid.SetMagneticDeclinationCalculator(this.magneticDeclination);
				Garvelix.Aviation.Loaders.AerodromeLoader.SetMagneticDeclinationCalculator(this.magneticDeclination);
			}
		}

		public MapDataManager MapData
		{
			get { return this.mapDataManager; }
		}

		public NotamManager NotamManager
		{
			get { return this.notamManager; }
		}

		public TerrainElevationProvider TerrainElevation
		{
			get { return this.terrainElevation; }
			// Null is rejected; a MefService that has already been created keeps the provider it
			// was built with.
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.terrainElevation = value;
			}
		}

		/// <summary>
		/// Created on first access from the obstruction and spot elevation managers and the terrain
		/// provider current at that moment; creation is not locked.
		/// </summary>
		public GridMefService MefService
		{
			get
			{
				if (this.mefService == null)
				{
					this.mefService = new GridMefService(this.ObstructionManager, this.SpotElevationManager, this.TerrainElevation);
				}
				return this.mefService;
			}
		}

		public GeographyManager GeographyManager
		{
			get { return this.geographyManager; }
		}

		public PointGeographyManager PointGeographyManager
		{
			get { return this.pointGeographyManager; }
		}

		public AirspaceManager AirspaceManager
		{
			get { return this.airspaceManager; }
		}

		public AirwayManager AirwayManager
		{
			get { return this.airwayManager; }
		}

		public ObstructionManager ObstructionManager
		{
			get { return this.obstructionManager; }
		}

		public SpotElevationManager SpotElevationManager
		{
			get { return this.spotElevationManager; }
		}

		public WaypointManager WaypointManager
		{
			get { return this.waypointManager; }
		}

		/// <summary>
		/// Unloads the current custom package at once on the calling thread, because
		/// onBackgroundThread false runs the remove actions directly. It then rescans
		/// customDataPath and enqueues add actions for the new package. If the folder has no
		/// matching files, customPackage stays null.
		/// </summary>
		public void NotifyCustomDataChanged()
		{
			if (this.customPackage != null) {
				this.UnloadChart(this.customPackage, false);
				this.customPackage = null;
			}
			this.LoadCustomData(this.customDataPath);
		}
			
		/// <summary>
		/// Collects the files that match each fixed pattern, in pattern order. A missing folder
		/// gives an empty array, and an IOException part way through returns the files found so
		/// far; other exception types propagate.
		/// </summary>
		public static string[] GetCustomDataFiles(string path)
		{
			List<string> customDataFiles = new List<string>();
			try {
				if (FileSystem.DirectoryExists(path)) {
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airfields.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airfields.frequencies.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airfields.runways.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.obstructions.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.radioaids.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.irps.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.vrps.csv"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airspace"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.binaryairspace"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airways"));
					customDataFiles.AddRange(FileSystem.GetFiles(path, "*.airfields.xml"));
				}
			} catch (IOException) {
			}
			return customDataFiles.ToArray();
		}

		/// <summary>
		/// Each file is parsed through ProcessDataFile with user set to true and no packed-file
		/// entry. Files it cannot recognise, or fails on, come back null and are skipped. Every
		/// parsed package is kept in the new package, and its add action is enqueued on its own
		/// rather than batched with the others.
		/// </summary>
		void LoadCustomData(string path)
		{
			string[] customDataFiles = GetCustomDataFiles(path);
			if (customDataFiles.Length > 0)
			{
				// Built with null headers, so UnloadChart skips its log line for it; UnloadChart
				// accepts it by comparing against customPackage.
				SkyDataPackage package = new SkyDataPackage(null);
				foreach (string filename in customDataFiles)
				{
					using (Stream inputStream = FileSystem.OpenReadStream(filename))
					{
						EntityPackageBase entityPackage = this.ProcessDataFile(null, Path.GetFileName(filename), inputStream, true);
						if (entityPackage != null)
						{
							package.EntityPackages.Add(entityPackage);
							PelroZoAction action = this.GenerateAddDataDelegate(entityPackage, true);
							if (action != null)
							{
								this.host.EnqueueOperation(action, false);
							}
						}
					}
				}
				// Assigned only after every add action has been enqueued; when no matching files
				// exist, it is left as it was.
				this.customPackage = package;
			}
		}

		/// <summary>
		/// The status is enqueued on the host rather than set here, so the property and its event
		/// change when the host runs the operation. Start and Update enqueue the same call.
		/// </summary>
		public void BackgroundLoadStatusStart(string status)
		{
			this.host.EnqueueOperation(new PelroZoAction(delegate { this.SetBackgroundLoadingStatus(true, status); }), false);
		}
		
		public void BackgroundLoadStatusUpdate(string status)
		{
			this.host.EnqueueOperation(new PelroZoAction(delegate { this.SetBackgroundLoadingStatus(true, status); }), false);
		}
		
		/// <summary>
		/// Enqueues the end of loading with an empty status, which also triggers the garbage
		/// collection in SetBackgroundLoadingStatus.
		/// </summary>
		public void BackgroundLoadStatusFinish()
		{
			this.host.EnqueueOperation(new PelroZoAction(delegate { this.SetBackgroundLoadingStatus(false, string.Empty); }), false);
		}


		public bool LoadAllChartsOnStartup
		{
			get { return this.autoLoadCharts; }
			set { this.autoLoadCharts = value; }
		}

		public bool InitialLoadCompleted
		{
			get { return this.initialLoadCompleted; }
		}

		/// <summary>
		/// May run once; a second call throws InvalidOperationException. If a reload is already
		/// running, this initial request is dropped by the loadingCharts check, even though
		/// initialLoadCompleted is already set.
		/// </summary>
		public void PerformInitialChartLoad()
		{
			if (this.initialLoadCompleted)
				throw new InvalidOperationException();

			this.initialLoadCompleted = true;
			this.NotifyChartFilesChanged(true);
		}

		public void NotifyChartFilesChanged()
		{
			this.NotifyChartFilesChanged(false);
		}

		/// <summary>
		/// Returns at once while a load is running, so requests made during a load are dropped, not
		/// queued. Otherwise it starts a background thread, which does not keep the process alive.
		/// The initial load keeps normal priority; later reloads run BelowNormal.
		/// </summary>
		void NotifyChartFilesChanged(bool initial)
		{
			if (this.loadingCharts)
				return;

			this.loadingCharts = true;
			// Written before the thread starts, so AnalyseCharts sees the right value from its
			// first line.
			this.loadingChartsInitial = initial;
			
			Thread analysisThread = new Thread(delegate() {
				try {
					this.AnalyseCharts();
				} catch {
					// A failed analysis must not block every later reload.
					this.loadingCharts = false;
					throw;
				}
			});
			analysisThread.IsBackground = true;
			if (!initial)
				analysisThread.Priority = ThreadPriority.BelowNormal;
			analysisThread.Start();
		}

		/// <summary>
		/// Holds the start tick count and later the elapsed milliseconds. Both writes happen inside
		/// enqueued host operations, so it times the queued work between those two operations.
		/// </summary>
		int startTime = 0;
		/// <summary>
		/// Runs on the analysis thread and keeps this order: start status; on the initial load, the
		/// pre event and world geography; the start-time mark; the unload and load loop; one
		/// completion action if anything changed; the elapsed-time print; custom data on the
		/// initial load; the finish status; clearing loadingCharts; then the post event.
		/// </summary>
		void AnalyseCharts()
		{
			PelroZoAction lastAction = null;

			this.BackgroundLoadStatusStart(string.Empty);
			if (this.loadingChartsInitial)
			{
				this.OnPreBackgroundLoad(EventArgs.Empty);

				// WRITE ONTO THE INITIAL CHART LIST
				EntityPackage<GeographyEntity> worldPackage = null;
				// The world geography comes from the packaged resources folder and is loaded under
				// a fixed name; a missing file skips it silently.
				string worldChart = Path.Combine(this.PackagedResourcesPath, "world.skg");
				if (FileSystem.FileExists(worldChart)) {
					using (Stream worldData = FileSystem.OpenReadStream(worldChart)) {
						worldPackage = SkgLoader.LoadGeography("WORLD.SKG", worldData);
					}
				}

				if (worldPackage != null) {
					this.host.EnqueueOperation(new PelroZoAction(delegate { this.GeographyManager.AddWorldTerrain(worldPackage); }), false);
				}
			} 
			
			// measure performance of the recent chart loading
			this.host.EnqueueOperation(new PelroZoAction(delegate { startTime =  Environment.TickCount; }), false);

			bool anyChartsLoaded = false;
			if (this.LoadAllChartsOnStartup)
			{
				// Holds headers that failed to load in this run. Without it,
				// FindNextChartLoadingOperation would offer the same failing chart on every pass
				// and the loop would not end.
				List<SkyDataHeaders> ignoreCharts = new List<SkyDataHeaders>();
				while (true)
				{
					SkyDataPackage unloadChart;
					SkyDataHeaders loadChart;
					// Each pass rescans the charts folder and returns at most one unload and one
					// load.
					this.FindNextChartLoadingOperation(ignoreCharts, out unloadChart, out loadChart);
					if (unloadChart != null)
					{
						this.UnloadChart(unloadChart, true);
						// An unload counts as a change too, so the completion action still runs.
						anyChartsLoaded = true;
					}
					if (loadChart != null)
					{
						using (Stream inputStream = FileSystem.OpenReadStream(loadChart.Filename)) {
							//seek past the HeaderSize offset - we've already read the header
							inputStream.Seek(loadChart.HeaderSize, SeekOrigin.Begin);
							// The filename is passed as parent, and showUpdates posts a status
							// line. The per-chart PackagesChanged is suppressed because one is
							// enqueued after the loop.
							if (this.LoadChart(loadChart, inputStream, loadChart.Filename, true, false))
							{
								anyChartsLoaded = true;
							}
							else
							{
								ignoreCharts.Add(loadChart);
							}
						}
					}
					// Both null means the loaded set matches the charts on disk, apart from
					// ignored charts.
					if (unloadChart == null && loadChart == null)
					{
						break;
					}
				}
			}
			// Enqueued after every operation from the loop; it repopulates radio services against
			// the loaded aerodromes and raises PackagesChanged once for the whole batch.
			if (anyChartsLoaded) {
				this.host.EnqueueOperation(lastAction ?? (lastAction = new PelroZoAction(delegate {
					this.AirspaceManager.PopulateRadioServices(this.WaypointManager.AerodromeManager, false);

					this.OnPackagesChanged(EventArgs.Empty);
				})), false);
			}

			// measure performance of the chart loading
			this.host.EnqueueOperation(new PelroZoAction(delegate {this.startTime = Environment.TickCount - this.startTime; Console.WriteLine("charts: " + this.startTime);}), false);

			if (this.loadingChartsInitial) {
				// Custom data is read only on the initial load; later changes come through
				// NotifyCustomDataChanged.
				if (this.customDataPath.Length != 0) {
					if (FileSystem.DirectoryExists(this.customDataPath)) {
						// Load user's custom data into a new "package"
						this.LoadCustomData(this.customDataPath);
					}
				}
			}
			// Enqueued after all load operations, so the finish status follows them in the host
			// queue.
			this.BackgroundLoadStatusFinish();
			// Cleared only after the finish status has been enqueued; an exception thrown earlier
			// in this method is cleared by the thread's catch. A reload may start as soon as the
			// flag is cleared, so whether this load was the initial one is read first.
			bool initial = this.loadingChartsInitial;
			this.loadingCharts = false;

			if(initial) {
				this.OnPostBackgroundLoad(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Finds one step of work. First, a loaded package with no disk header of the same country,
		/// part and production time is chosen for unloading. It is paired, as its replacement, with
		/// a disk header of the same country and part if one exists, and that replacement is not
		/// checked against ignoreCharts. Only when nothing needs unloading is the first disk header
		/// that is neither loaded nor ignored chosen for loading.
		/// </summary>
		void FindNextChartLoadingOperation(List<SkyDataHeaders> ignoreCharts, out SkyDataPackage unloadChart, out SkyDataHeaders loadChart)
		{
			unloadChart = null;
			loadChart = null;

			List<string> filenames = new List<string>();
			if (FileSystem.DirectoryExists(this.ChartsTerrainPath)) {
				filenames.AddRange(FileSystem.GetFiles(this.ChartsTerrainPath, "*.skydata"));
			}
			// The header list is built from whatever SkyDataManager.GetLatestCharts returns for
			// the files found; an absent folder gives an empty list, and then every loaded chart
			// is unloaded one pass at a time.
			List<SkyDataHeaders> cacheChartHeaders = new List<SkyDataHeaders>(SkyDataManager.GetLatestCharts(filenames));

			foreach (SkyDataPackage d in this.GetPackages())
			{
				if (!ChartListContainsChart(cacheChartHeaders, d.Headers))
				{
					unloadChart = d;
					foreach (SkyDataHeaders updateChart in cacheChartHeaders)
					{
						if (updateChart.Country == d.Headers.Country && updateChart.Part == d.Headers.Part)
						{
							loadChart = updateChart;
							break;
						}
					}
					return;
				}
			}

			foreach (SkyDataHeaders header in cacheChartHeaders)
			{
				// A fresh snapshot of packages is taken for each header checked.
				if (!ChartListContainsChart(this.GetPackages(), header))
				{
					if (!ChartListContainsChart(ignoreCharts, header))
					{
						loadChart = header;
						return;
					}
				}
			}
		}

		/// <summary>
		/// A chart counts as present when country and part match and the production times differ by
		/// under 10 seconds either way. 12:00:00 against 12:00:07 matches, but against 12:00:10 it
		/// does not, so that chart is treated as a different edition.
		/// </summary>
		static bool ChartListContainsChart(SkyDataPackage[] chartList, SkyDataHeaders chart)
		{
			for (int j = 0; j < chartList.Length; j++)
			{
				if ((chartList[j].Headers.Country == chart.Country) && (chartList[j].Headers.Part == chart.Part))
				{
					if (Math.Abs((chartList[j].Headers.Produced - chart.Produced).TotalSeconds) < 10)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The same test as above, applied to a sequence of headers; it is used for the disk list
		/// and for ignoreCharts.
		/// </summary>
		static bool ChartListContainsChart(IEnumerable<SkyDataHeaders> chartList, SkyDataHeaders chart)
		{
			foreach (SkyDataHeaders listElement in chartList)
			{
				if ((listElement.Country == chart.Country) && (listElement.Part == chart.Part))
				{
					if (Math.Abs((listElement.Produced - chart.Produced).TotalSeconds) < 10.0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Performs the entire process of loading chart data for the given data file
		/// </summary>
		public bool LoadChart(SkyDataHeaders chart, Stream stream, bool showUpdates, bool triggerPackagesChangedEvent)
		{
			// Forwards to the overload below, passing false as its parent argument.
			return this.LoadChart(chart, stream, false, showUpdates, triggerPackagesChangedEvent);
		}

		/// <summary>
		/// Logs the validity dates first, even for a chart the host then refuses. A refusal by
		/// CanLoadChart returns false without an error message. Any exception is logged as Severe
		/// and also returns false, which makes AnalyseCharts add the chart to its ignore list.
		/// </summary>
		public bool LoadChart(SkyDataHeaders chart, Stream stream, object parent, bool showUpdates, bool triggerPackagesChangedEvent)
		{
			int time;
			try {
				time = Environment.TickCount;

				this.messageLog.ShowMessage(new Message(chart.Name + " chart valid from " + chart.ValidFrom.ToShortDateString() + " to " + chart.ValidTo.ToShortDateString(), MessageSeverity.Information));

				if (this.host.CanLoadChart(this.messageLog, chart)) {
					if (showUpdates) {
						this.BackgroundLoadStatusUpdate("Loading " + chart.Name + " Chart...");
					}
					this.LoadChartCore(chart, stream, parent, triggerPackagesChangedEvent);
				} else {
					return false;
				}
				
				time = Environment.TickCount - time;

				return true;
			} catch (Exception e) {
				this.messageLog.ShowMessage(new Message("Failed to load \"" + chart.Name + "\" chart: " + e.Message, MessageSeverity.Severe));
		        return false;
			}
		}

		/// <summary>
		/// Throws for null, or for a package that is neither loaded nor the custom package. The
		/// remove actions either run at once on the caller's thread or are enqueued. In both cases
		/// the package leaves the packages list straight away, without waiting for queued removals.
		/// PackagesChanged is always enqueued, with the host flag set to true.
		/// </summary>
		public void UnloadChart(SkyDataPackage package, bool onBackgroundThread) {
			if (package == null) {
				throw new ArgumentNullException("package");
			}
		
			lock (this.packages) {
				if (!this.packages.Contains(package) && package != this.customPackage) {
					throw new ArgumentOutOfRangeException("package");
				}
			}

			if (package.Headers != null) {
				Console.WriteLine("Unloading " + package.Headers.Name + " Chart");
			}

			// Generate a queue of operations to perform, then invoke them all as a batch.
			foreach (EntityPackageBase p in package.EntityPackages) {
				// Built with add set to false, so the same type dispatch produces the matching
				// RemovePackage call.
				PelroZoAction action = this.GenerateAddDataDelegate(p, false);
				if (onBackgroundThread) {
					this.host.EnqueueOperation(action, false);
				} else {
					action();
				}
			}

			lock (this.packages) {
				if (this.packages.Contains(package)) {
					this.packages.Remove(package);
				}
			}

			this.host.EnqueueOperation(new PelroZoAction(delegate { this.OnPackagesChanged(EventArgs.Empty); }), true);
		}


		/// <summary>
		/// Seeks past the header and reads the packed file list. For each file the host allows, it
		/// extracts the file's stream, parses it, and keeps the result only if an add action exists
		/// for its type. The package joins packages after its adds are enqueued, whether or not
		/// they have run yet.
		/// </summary>
		SkyDataPackage LoadChartCore(SkyDataHeaders headers, Stream inputStream, object parent, bool triggerPackagesChangedEvent)
		{
			SkyDataPackage package = new SkyDataPackage(headers);

			inputStream.Seek(headers.HeaderSize, SeekOrigin.Begin);
			IEnumerable<SkyDataPackedFile> list = SkyDataManager.ReadFilesFromStream(inputStream, parent);
			List<PelroZoAction> outerLoadQueue = new List<PelroZoAction>();
			foreach (SkyDataPackedFile file in list)
			{
				if (!this.host.CanLoadData(this.messageLog, file))
					continue;

				// An in-memory extraction is requested unless the chart stream is a FileStream.
				PackedFileStreamType streamType = inputStream is FileStream ? PackedFileStreamType.Disk : PackedFileStreamType.Memory;
				Stream fileStream = SkyDataManager.ReadFileFromStream(inputStream, file, streamType);
				EntityPackageBase dataPackage = this.ProcessDataFile(file, file.Filename, fileStream, false);
				// The extracted stream is closed right after parsing, so loaders must finish
				// reading it within ProcessDataFile.
				fileStream.Close();
				if (dataPackage != null)
				{
					PelroZoAction item = this.GenerateAddDataDelegate(dataPackage, true);
					if (item != null)
					{
						package.EntityPackages.Add(dataPackage);
						// Land terrain adds are enqueued one by one as they are found; all other
						// adds go into one batch enqueued after the loop, so land terrain comes
						// ahead of the rest of the chart in the queue.
						if (file.Filename.EndsWith(".LAND.SKG", StringComparison.InvariantCultureIgnoreCase)) {
							this.host.EnqueueOperation(item, false);
						} else {
							outerLoadQueue.Add(item);
						}
					}
				}
			}
			if (outerLoadQueue.Count > 0) {
				this.EnqueueQueue(outerLoadQueue);
			}

			lock (this.packages) {
				this.packages.Add(package);
			}
			if (triggerPackagesChangedEvent) {
				this.host.EnqueueOperation(new PelroZoAction(delegate { this.OnPackagesChanged(EventArgs.Empty); }), true);
			}

			return package;
		}

		/// <summary>
		/// Copies the actions to an array and clears the list, so the enqueued closure owns its own
		/// snapshot. Inside that single operation, the actions run between MapData.BeginChanges and
		/// EndChanges.
		/// </summary>
		void EnqueueQueue(List<PelroZoAction> queue)
		{
			PelroZoAction[] queueArray = queue.ToArray();
			queue.Clear();
			this.host.EnqueueOperation(new PelroZoAction(delegate
			{
				this.MapData.BeginChanges();
				foreach (PelroZoAction a in queueArray)
				{
					a();
				}
				this.MapData.EndChanges();
			}), false);
		}

		/// <summary>
		/// Picks the manager from the package's runtime type and returns a closure that calls
		/// AddPackage or RemovePackage according to add; types it does not know give null.
		/// Geography packages are split by filename: .LAND.SKG goes to local terrain and must be
		/// tested before .SKG, which it also ends with. A geography package with any other suffix
		/// falls through the remaining type tests and gets null.
		/// </summary>
		PelroZoAction GenerateAddDataDelegate(EntityPackageBase dataPackage, bool add)
		{
			PelroZoAction pointGeographyAction = null;
			PelroZoAction localLandGeographyAction = null;
			PelroZoAction geographyAction = null;

			EntityPackage<PointGeography> pointsGeographyPackage = dataPackage as EntityPackage<PointGeography>;
			if (pointsGeographyPackage != null)
			{
				return (pointGeographyAction ?? (pointGeographyAction = new PelroZoAction(delegate { if (add) { this.PointGeographyManager.AddPackage(pointsGeographyPackage); } else { this.PointGeographyManager.RemovePackage(pointsGeographyPackage); } })));
			}

			EntityPackage<GeographyEntity> geographyPackage = dataPackage as EntityPackage<GeographyEntity>;
			if (geographyPackage != null)
			{
				if (dataPackage.Filename.EndsWith(".LAND.SKG", StringComparison.InvariantCultureIgnoreCase))
				{
					return (localLandGeographyAction ?? (localLandGeographyAction = new PelroZoAction(delegate { if (add) { this.GeographyManager.AddLocalTerrain(geographyPackage); } else { this.GeographyManager.RemoveLocalTerrain(geographyPackage); } })));
				}
				else if (dataPackage.Filename.EndsWith(".SKG", StringComparison.InvariantCultureIgnoreCase) || dataPackage.Filename.EndsWith(".SKG2", StringComparison.InvariantCultureIgnoreCase))
				{
					return (geographyAction ?? (geographyAction = new PelroZoAction(delegate { if (add) { this.GeographyManager.AddPackage(geographyPackage); } else { this.GeographyManager.RemovePackage(geographyPackage); } })));
				}
			}

			EntityPackage<SpotElevation> spotElevationPackage = dataPackage as EntityPackage<SpotElevation>;
			if (spotElevationPackage != null)
			{
				return new PelroZoAction(delegate { if (add) { this.SpotElevationManager.AddPackage(spotElevationPackage); } else { this.SpotElevationManager.RemovePackage(spotElevationPackage); } });
			}

			EntityPackage<AirspaceEntity> airspacePackage = dataPackage as EntityPackage<AirspaceEntity>;
			if (airspacePackage != null)
			{
				return new PelroZoAction(delegate { if (add) { this.AirspaceManager.AddPackage(airspacePackage); } else { this.AirspaceManager.RemovePackage(airspacePackage); } });
			}

			// Airways arrive as ExtraDataPackage rather than EntityPackage, so this test differs
			// from the others.
			ExtraDataPackage<Airway> airwayPackage = dataPackage as ExtraDataPackage<Airway>;
			if (airwayPackage != null)
			{
				return new PelroZoAction(delegate { if (add) { this.AirwayManager.AddPackage(airwayPackage); } else { this.AirwayManager.RemovePackage(airwayPackage); } } );
			}

			EntityPackage<Aerodrome> airfieldPackage = dataPackage as EntityPackage<Aerodrome>;
			if (airfieldPackage != null)
			{
				// Aerodromes, towns, radio aids and both reporting point kinds go to sub-managers
				// of the waypoint manager.
				return new PelroZoAction(delegate { if (add) { this.WaypointManager.AerodromeManager.AddPackage(airfieldPackage); } else { this.WaypointManager.AerodromeManager.RemovePackage(airfieldPackage); } });
			}

			EntityPackage<Obstruction> obstructionPackage = dataPackage as EntityPackage<Obstruction>;
			if (obstructionPackage != null)
			{
				return new PelroZoAction(delegate { if (add) { this.ObstructionManager.AddPackage(obstructionPackage); } else { this.ObstructionManager.RemovePackage(obstructionPackage); } });
			}

			EntityPackage<Town> townPackage = dataPackage as EntityPackage<Town>;
			if (townPackage != null)
			{
				return new PelroZoAction(delegate { if (add) { this.WaypointManager.TownManager.AddPackage(townPackage); } else { this.WaypointManager.TownManager.RemovePackage(townPackage); } });
			}

			EntityPackage<RadioAid> radioAidPackage = dataPackage as EntityPackage<RadioAid>;
			if (radioAidPackage != null)
			{
				return new PelroZoAction(delegate { if (add) { this.WaypointManager.RadioAidManager.AddPackage(radioAidPackage); } else { this.WaypointManager.RadioAidManager.RemovePackage(radioAidPackage); } });
			}

			EntityPackage<VisualReportingPoint> visualReportingPointPackage = dataPackage as EntityPackage<VisualReportingPoint>;
			if (visualReportingPointPackage != null)
			{
				return new PelroZoAction(delegate { if (add) { this.WaypointManager.VisualReportingPointManager.AddPackage(visualReportingPointPackage); } else { this.WaypointManager.VisualReportingPointManager.RemovePackage(visualReportingPointPackage); } });
			}

			EntityPackage<InstrumentReportingPoint> instrumentReportingPointPackage = dataPackage as EntityPackage<InstrumentReportingPoint>;
			if (instrumentReportingPointPackage != null)
			{
				return new PelroZoAction(delegate { if (add) { this.WaypointManager.InstrumentReportingPointManager.AddPackage(instrumentReportingPointPackage); } else { this.WaypointManager.InstrumentReportingPointManager.RemovePackage(instrumentReportingPointPackage); } });
			}

			return null;
		}

		/// <summary>
		/// Chooses a loader by case-insensitive filename suffix, and the first match wins, so
		/// .POINTS.SKG and .SHAPES.SKG must stay ahead of the general .SKG test. For example,
		/// "x.points.skg" uses PointGeographyLoader, while "x.land.skg" falls through to SkgLoader.
		/// Unknown suffixes, loaders returning null and exceptions all give null, and exceptions
		/// are logged as Severe. file is null for custom data and is passed on only to the binary
		/// airfield loader.
		/// </summary>
		public EntityPackageBase ProcessDataFile(SkyDataPackedFile file, string filename, Stream stream, bool user)
		{
			if (this.disposed)
				return null;

			int time = Environment.TickCount;
			try
			{
				EntityPackageBase entityPackage = null;
				if (filename.EndsWith(".POINTS.SKG", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = PointGeographyLoader.ReadBinaryGeography(filename, stream, null);
				} else if (filename.EndsWith(".SHAPES.SKG", StringComparison.InvariantCultureIgnoreCase)) {
					entityPackage = ShapeGeographyLoader.ReadBinaryGeography(filename, stream, null, float.NaN);
				}
				else if (filename.EndsWith(".SKG", StringComparison.InvariantCultureIgnoreCase) || filename.EndsWith(".SKG2", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = SkgLoader.LoadGeography(filename, stream);
				}
				else if (filename.EndsWith(".SPOTELEVATIONS", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = SpotElevationLoader.LoadSpotElevations(stream);
				}
				else if (filename.EndsWith(".AIRSPACE", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = AirspaceLoader.LoadData(stream);
				}
				else if (filename.EndsWith(".AIRWAYS", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = AirwayLoader.LoadAirways(stream);
				}
				else if (filename.EndsWith(".BINARYAIRWAYS", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = AirwayLoader.LoadBinaryAirwaysOld(stream);
				}
				else if (filename.EndsWith(".BINARYROUTES", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = AirwayLoader.LoadBinaryAirwaysNew(stream);
				}
				else if (filename.EndsWith(".BINARYAIRSPACE", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = AirspaceLoader.LoadBinaryData(stream);
				}
				else if (filename.EndsWith(".AIRFIELDS.BIN", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = AerodromeLoader.LoadAirfieldsFromBinary(file, stream);
				}
				else if (filename.EndsWith(".AIRFIELDS.XML", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = AerodromeLoader.LoadAirfieldsFromXml(stream);
				}
				else if (filename.EndsWith(".OBSTRUCTIONS.CSV", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = ObstructionLoader.LoadObstructions(stream);
				}
				else if (filename.EndsWith(".BINARYOBSTRUCTIONS", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = ObstructionLoader.LoadBinaryObstructions(stream);
				}
				else if (filename.EndsWith(".TOWNS", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = TownLoader.LoadTowns(stream);
				}
				else if (filename.EndsWith(".RADIOAIDS.CSV", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = RadioAidLoader.LoadRadioAids(stream, this.MagneticDeclination);
				}
				else if (filename.EndsWith(".IRPS.CSV", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = InstrumentReportingPointLoader.LoadInstrumentReportingPoints(stream);
				}
				else if (filename.EndsWith(".VRPS.CSV", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = VisualReportingPointLoader.LoadReportingPointsFromCsv(stream);
				}
				else if (filename.EndsWith(".IRPS.BIN", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = InstrumentReportingPointLoader.LoadIrpsFromBinary(stream);
				}
				else if (filename.EndsWith(".VRPS.BIN", StringComparison.InvariantCultureIgnoreCase))
				{
					entityPackage = VisualReportingPointLoader.LoadVrpsFromBinary(stream);
				}

				if (entityPackage != null)
				{
					// Filename is set here because GenerateAddDataDelegate reads it to route
					// geography packages.
					entityPackage.Filename = filename;
					entityPackage.User = user;
					return entityPackage;
				}
			}
			catch (Exception ex)
			{
				this.messageLog.ShowMessage(new Message("Error while processing file \"" + filename + "\": " + ex.Message, MessageSeverity.Severe));
			}
			finally
			{
				time = Environment.TickCount - time;
			}
			return null;
		}

		/// <summary>
		/// An explicit implementation, so it is reached only through an IDisposable reference. It
		/// disposes the terrain provider and deletes the recorded temp files, ignoring any failure.
		/// It then sets disposed, so ProcessDataFile stops parsing and a repeat call does nothing.
		/// An analysis thread that is already running is not stopped.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (this.disposed)
				return;

			// This conversion compiles only because TerrainElevationProvider implements
			// IDisposable.
			IDisposable terrainDisposable = TerrainElevation;
			if (terrainDisposable != null) {
				terrainDisposable.Dispose();				
			}

			if (this.tempFiles != null)
			{
				foreach (string filename in this.tempFiles)
				{
					try
					{
						File.Delete(filename);
					}
					catch
					{
					}
				}
			}

			this.disposed = true;
		}
	}
}
