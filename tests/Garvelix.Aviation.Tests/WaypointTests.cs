/*
 * Builds one small file for each waypoint kind, feeds each through DataManager.ProcessDataFile and
 * hands the resulting package to the manager for its entity type. The tests then check what the
 * managers hold and answer. CreateFiles writes some files by hand in text or binary layouts and
 * others through the loaders' own writers. LoadInto routes the packages, and CreateDataManager
 * combines both over a charts folder that may also hold a terrain tile. Further tests cover
 * searching, nearest waypoints and position reports, the highest elevation and obstruction per
 * grid cell, and the GPX and XML round trip of user waypoints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class WaypointTests
	{
		/// <summary>
		/// The first radio aid's position, so searches and position reports can be checked against
		/// it.
		/// </summary>
		internal static readonly EarthPosition Compton = EarthPosition.Parse("N512930 W0011310");

		static byte[] Bytes(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		/// <summary>
		/// Writes a key, a record count, the floats in order and then the remaining bytes as given,
		/// in BinaryWriter's little-endian layout.
		/// </summary>
		static byte[] Binary(int key, int count, float[] pairs, byte[] rest)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write(key);
			writer.Write(count);
			foreach (float value in pairs)
				writer.Write(value);
			writer.Write(rest);
			return stream.ToArray();
		}

		/// <summary>
		/// One file of each waypoint kind, in the loaders' layouts, by file name.
		/// </summary>
		internal static Dictionary<string, byte[]> CreateFiles()
		{
			Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
			// Only the first line carries type and lit fields. The test expects two obstructions
			// in all, this line at 1200 and the binary one at 900, so the two-field line yields
			// none.
			files["test.obstructions.csv"] = Bytes("N513000 W0011000,1200,11,1\nN513000 W0011000,1200\n");
			// The pair is longitude then latitude, placing the obstruction at 1.5W 51.7N, inside
			// the grid cell tested for the highest obstruction.
			files["test.binaryobstructions"] = Binary(1187351317, 1, new float[] { -1.5f, 51.7f }, new byte[] { 132, 3, 0, 0, 3, 0 });
			// The first radio aid states no variation and gets one from the declination model; the
			// second states -1.5, which is kept.
			files["test.radioaids.csv"] = Bytes("N512930 W0011310,Compton,CPT,0,114.35\nN513000 E0000000,Detling,DET,3,117.3,-1.5\n");
			files["test.irps.csv"] = Bytes("N513000 W0010000,KENET\n");
			MemoryStream irps = new MemoryStream();
			BinaryWriter irpWriter = new BinaryWriter(irps, Encoding.UTF8);
			// Written field by field: key, count, two floats, a byte, then the identifier with
			// BinaryWriter's own length prefix.
			irpWriter.Write(-1093620563);
			irpWriter.Write(1);
			irpWriter.Write(-0.8f);
			irpWriter.Write(51.6f);
			irpWriter.Write((byte)5);
			irpWriter.Write("ABBOT");
			files["test.irps.bin"] = irps.ToArray();
			VisualReportingPoint vrp = new VisualReportingPoint(new EarthPosition(-1.3, 51.39), "Newbury Racecourse", "NRC", VisualReportingPointType.VisualReportingPoint, WaypointFlags.Mandatory, "EGLL, Heathrow");
			MemoryStream vrpCsv = new MemoryStream();
			// The VRP files go through the loader's own writers, so their layout matches what
			// ProcessDataFile reads.
			VisualReportingPointLoader.SaveReportingPointsToCsv(vrpCsv, new VisualReportingPoint[] { vrp });
			files["test.vrps.csv"] = vrpCsv.ToArray();
			MemoryStream vrpBin = new MemoryStream();
			VisualReportingPointLoader.SaveVrpsToBinary(vrpBin, new VisualReportingPoint[] { new VisualReportingPoint(new EarthPosition(-1.4, 51.35), "Kingsclere", "KGC", VisualReportingPointType.DisusedAirfield, WaypointFlags.None, "") });
			files["test.vrps.bin"] = vrpBin.ToArray();
			MemoryStream towns = new MemoryStream();
			// Town importance decides which towns GetTownsForVirtualRadar returns; only Reading is
			// expected there.
			TownLoader.WriteTowns2(towns, new Town[] { new Town("Reading", new EarthPosition(-0.97, 51.45), TownImportance.ShowBelow1Mil), new Town("Hamlet", new EarthPosition(-1.1, 51.6), TownImportance.ShowBelow100k) });
			files["test.towns"] = towns.ToArray();
			// Here the pair is latitude then longitude, 51.8N 1.6W, the reverse of the obstruction
			// file's order.
			files["test.spotelevations"] = Binary(1350530837, 1, new float[] { 51.8f, -1.6f }, new byte[] { 188, 2 });
			return files;
		}

		/// <summary>
		/// Loads the files through ProcessDataFile and hands each package to its manager.
		/// </summary>
		internal static void LoadInto(DataManager dataManager, Dictionary<string, byte[]> files)
		{
			foreach (KeyValuePair<string, byte[]> file in files)
			{
				// ProcessDataFile picks the loader from the file name, and the package's entity
				// type then picks the manager. Any package not matched below is cast to spot
				// elevations.
				EntityPackageBase package = dataManager.ProcessDataFile(null, file.Key, new MemoryStream(file.Value), true);
				if (package is EntityPackage<Obstruction>)
					dataManager.ObstructionManager.AddPackage((EntityPackage<Obstruction>)package);
				else if (package is EntityPackage<RadioAid>)
					dataManager.WaypointManager.RadioAidManager.AddPackage((EntityPackage<RadioAid>)package);
				else if (package is EntityPackage<InstrumentReportingPoint>)
					dataManager.WaypointManager.InstrumentReportingPointManager.AddPackage((EntityPackage<InstrumentReportingPoint>)package);
				else if (package is EntityPackage<VisualReportingPoint>)
					dataManager.WaypointManager.VisualReportingPointManager.AddPackage((EntityPackage<VisualReportingPoint>)package);
				else if (package is EntityPackage<Town>)
					dataManager.WaypointManager.TownManager.AddPackage((EntityPackage<Town>)package);
				else
					dataManager.SpotElevationManager.AddPackage((EntityPackage<SpotElevation>)package);
			}
		}

		static DataManager CreateDataManager(string chartsFolder)
		{
			// The same folder goes to both folder arguments; a terrain tile written there supplies
			// the heights in the MEF test.
			DataManager dataManager = new DataManager(new TestHost(), new MessageLog(), TestData.ResourcesFolder, chartsFolder, chartsFolder);
			LoadInto(dataManager, CreateFiles());
			return dataManager;
		}

		[Fact]
		public void EachWaypointFileLoadsThroughTheLoaderItsNamePicks()
		{
			DataManager dataManager = CreateDataManager(Directory.CreateTempSubdirectory().FullName);

			List<Obstruction> obstructions = new List<Obstruction>(dataManager.ObstructionManager);
			Assert.Equal(new int[] { 1200, 900 }, obstructions.ConvertAll(o => o.Altitude).ToArray());
			Assert.Equal(ObstructionType.Antenna, obstructions[0].Type);
			Assert.Equal(ObstructionLit.Yes, obstructions[0].Lit);
			Assert.Equal(ObstructionType.Chimney, obstructions[1].Type);
			List<RadioAid> radioAids = new List<RadioAid>(dataManager.WaypointManager.RadioAidManager);
			Assert.Equal(Compton, radioAids[0].Position);
			Assert.Equal(114.35, radioAids[0].Frequency);
			MagneticDeclinationWarning warning;
			// The computed variation depends on the current date, so it is compared to one decimal
			// only.
			Assert.Equal(dataManager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)Compton.LatitudeInDegrees, (float)Compton.LongitudeInDegrees, 0, out warning), radioAids[0].MagneticVariation, 1);
			Assert.Equal(-1.5f, radioAids[1].MagneticVariation);
			Assert.Equal("VOR/DME", radioAids[1].FriendlyType);
			Assert.Equal(new string[] { "KENET", "ABBOT" }, new List<InstrumentReportingPoint>(dataManager.WaypointManager.InstrumentReportingPointManager).ConvertAll(p => p.Identifier).ToArray());
			List<VisualReportingPoint> vrps = new List<VisualReportingPoint>(dataManager.WaypointManager.VisualReportingPointManager);
			Assert.Equal(WaypointFlags.Mandatory, vrps[0].Flags);
			Assert.Equal("EGLL, Heathrow", vrps[0].AssociatedEntity);
			Assert.Equal(VisualReportingPointType.DisusedAirfield, vrps[1].Type);
			Assert.Equal("KGC", vrps[1].Identifier);
			Assert.Equal(new string[] { "Reading", "Hamlet" }, new List<Town>(dataManager.WaypointManager.TownManager).ConvertAll(t => t.Name).ToArray());
			Assert.Equal(700, Assert.Single(dataManager.SpotElevationManager).Elevation);
		}

		[Fact]
		public void TheWaypointManagerSearchesFindsResolvesAndReports()
		{
			WaypointManager waypoints = CreateDataManager(Directory.CreateTempSubdirectory().FullName).WaypointManager;

			// Identifier search ignores case. A plain name search leaves out towns unless its
			// second argument is true.
			Assert.Equal("CPT", Assert.Single(waypoints.SearchByIdentifier("cpt")).Identifier);
			Assert.Equal("Newbury Racecourse", Assert.Single(waypoints.Search("racecourse", false)).Name);
			Assert.Empty(waypoints.Search("Reading", false));
			Assert.Single(waypoints.Search("Reading", true));
			// FindNearest with a limit of 10 finds nothing near 5E. FindWithin 5 of the given
			// point lists Compton before Newbury Racecourse.
			Assert.Equal("CPT", waypoints.FindNearest(new EarthPosition(-1.2, 51.5)).Identifier);
			Assert.Null(waypoints.FindNearest(new EarthPosition(5, 51.5), 10));
			Assert.Equal(new string[] { "CPT", "Newbury Racecourse" }, Array.ConvertAll(waypoints.FindWithin(new EarthPosition(-1.25, 51.44), 5), w => w.Name == "Compton" ? "CPT" : w.Name));
			Assert.Equal("CPT", waypoints.ResolveWaypoint(Compton).Identifier);
			Assert.Equal("Compton", waypoints.GetPositionName(Compton));
			// AddHint makes GetPositionName return the given name for that position.
			waypoints.AddHint(new EarthPosition(0, 50), "Channel");
			Assert.Equal("Channel", waypoints.GetPositionName(new EarthPosition(0, 50)));

			Waypoint reference;
			double distance, bearing;
			// A point 4 east of Compton by great circle is reported from Compton at distance 4,
			// bearing 90. A point far from every waypoint gives false.
			EarthPosition report = GreatCircle.CalculatePosition(Compton, 90, 4);
			Assert.True(waypoints.PositionReport(report, false, false, out reference, out distance, out bearing));
			Assert.Equal("CPT", reference.Identifier);
			Assert.Equal(4, distance, 3);
			Assert.Equal(90, bearing, 1);
			Assert.False(waypoints.PositionReport(new EarthPosition(10, 40), false, false, out reference, out distance, out bearing));

			Assert.Equal("DET", Assert.Single(waypoints.RadioAidManager.Find("DET")).Identifier);
			Assert.Equal("KENET", waypoints.InstrumentReportingPointManager.Find(EarthPosition.Parse("N513000 W0010000")).Identifier);
			Assert.Equal("Reading", Assert.Single(waypoints.TownManager.GetTownsForVirtualRadar()).Name);
		}

		[Fact]
		public void HighestSpotElevationObstructionAndTheGridMef()
		{
			string charts = Directory.CreateTempSubdirectory().FullName;
			// Terrain of 200 m at 1.5W 51.75N and 100 m at 0.5E 51.75N, one sample in each tested
			// grid cell.
			TerrainTests.WriteTile(Path.Combine(charts, "W020N90.DEM"), 57600000,
				new long[] { TerrainTests.Srtm30Offset(-1.5, 51.75), TerrainTests.Srtm30Offset(0.5, 51.75) }, new short[] { 200, 100 });
			DataManager dataManager = CreateDataManager(charts);
			EarthClippingRegion cell = new EarthClippingRegion(-2, 52, -1, 51.5);

			Assert.Equal(700, dataManager.SpotElevationManager.GetHighestSpotElevation(cell).Elevation);
			Assert.Equal(1200, dataManager.ObstructionManager.GetHighestObstruction(cell).Altitude);
			Assert.Null(dataManager.ObstructionManager.GetHighestObstruction(new EarthClippingRegion(0, 52, 1, 51.5)));
			// For the cell at 2W 51.5N the service returns -1200, matching the 1200 obstruction.
			// The cell at 0E 51.5N has no obstruction, and its value is 100 m in feet plus 300,
			// 628.08.
			Assert.Equal(-1200, dataManager.MefService.GetMaximumObstruction(-2, 51.5f));
			Assert.Equal(100 * 3.28084 + 300, dataManager.MefService.GetMaximumObstruction(0, 51.5f), 2);
			((IDisposable)dataManager).Dispose();
		}

		[Fact]
		public void UserWaypointsGoToGpxAndXmlAndComeBack()
		{
			// Position, identifier, category and symbol survive a GPX export and import. Name,
			// position and symbol survive the XML element form.
			UserWaypoint waypoint = new UserWaypoint("Farm Strip", "FARM", new EarthPosition(-1.25, 51.125), "Strips", UserWaypointSymbol.Diamond);

			MemoryStream gpx = new MemoryStream();
			UserWaypointManager.ExportToGpx(new UserWaypoint[] { waypoint }, gpx, "tests");
			UserWaypoint imported = Assert.Single(UserWaypointManager.ImportFromGpx(new MemoryStream(gpx.ToArray())));
			Assert.Equal(waypoint.Position, imported.Position);
			Assert.Equal("FARM", imported.Identifier);
			Assert.Equal("Strips", imported.Category);
			Assert.Equal(UserWaypointSymbol.Diamond, imported.Symbol);

			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			UserWaypointManager.Export(waypoint, writer, "Waypoint");
			XmlDocument document = new XmlDocument();
			document.LoadXml(text.ToString());
			UserWaypoint element = UserWaypointManager.Import(document.DocumentElement);
			Assert.Equal("Farm Strip", element.Name);
			Assert.Equal(waypoint.Position, element.Position);
			Assert.Equal(UserWaypointSymbol.Diamond, element.Symbol);

			// A document whose root is not gpx imports as null.
			Assert.Null(UserWaypointManager.ImportFromGpx(new MemoryStream(Bytes("<kml><wpt lat=\"1\" lon=\"2\"/></kml>"))));
		}
	}
}
