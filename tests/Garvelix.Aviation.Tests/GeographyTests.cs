/*
 * Tests that geography survives the binary shapes and .skg formats, that the data manager loads
 * and unloads a chart's geography, and how each entity is layered and culled. Square and Line
 * build small fixed shapes whose points are compared after reading back. CreateSkg and
 * CreatePoints assemble .skg and .points.skg bytes by hand, and other test classes reuse them. The
 * chart test drives DataManager from start to end: it loads a chart, runs the host's pending
 * operations, adds world terrain, then unloads the chart and checks that only the chart's entities
 * leave the managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class GeographyTests
	{
		/// <summary>
		/// Gives the four corners of a 0.1-degree square, longitude first, walked from the
		/// south-west corner north, then east, then back south. The first point is not repeated, so
		/// Square(2, 50) gives (2,50), (2,50.1), (2.1,50.1), (2.1,50).
		/// </summary>
		static EarthPosition[] Square(double west, double south)
		{
			return new EarthPosition[] { new EarthPosition(west, south), new EarthPosition(west, south + 0.1), new EarthPosition(west + 0.1, south + 0.1), new EarthPosition(west + 0.1, south) };
		}

		/// <summary>
		/// Gives three points spanning 0.2 degrees of longitude, with the middle one 0.05 degrees
		/// further north, so every line has a bend rather than being a single segment.
		/// </summary>
		static EarthPosition[] Line(double west, double south)
		{
			return new EarthPosition[] { new EarthPosition(west, south), new EarthPosition(west + 0.1, south + 0.05), new EarthPosition(west + 0.2, south) };
		}

		[Fact]
		public void ShapesOfEveryKindReadBackWholeAndClipped()
		{
			// Holds one entity of each kind, each placed one degree further east along latitude
			// 50, so a clipping region over a range of longitudes selects a known subset.
			List<GeographyEntity> shapes = new List<GeographyEntity> {
				new NameLine(new PolylineGeometry(Line(1, 50)), SceneryLabelType.Country, "France"),
				new GroundCover(new PolygonGeometry(Square(2, 50), GeometryLabelHint.None), GroundCoverType.InlandWaterBody),
				new River(RiverType.Canal, new PolylineGeometry(Line(3, 50))),
				new Road(RoadType.Motorway, true, new PolylineGeometry(Line(4, 50))),
				new Railway(RailwayFlags.Double, new PolylineGeometry(Line(5, 50))),
				new BuiltUpGeography(new PolygonGeometry(Square(6, 50), GeometryLabelHint.None)),
				new Sand(new PolygonGeometry(Square(7, 50), GeometryLabelHint.None)),
				new TerrainGeography("Isle", "GB", new HolyPolygonGeometry(Square(8, 50), new EarthPosition(8, 50), new int[] { 0 })),
			};
			MemoryStream stream = new MemoryStream();
			ShapeGeographyLoader.WriteBinaryGeography(stream, shapes);

			// Writing leaves the stream at its end, so it must be rewound or the reader would find
			// no bytes.
			stream.Position = 0;
			// A null region reads every entity back. The comparison of types on the next line
			// depends on entities being read in the order they were written.
			GeographyEntity[] all = ShapeGeographyLoader.ReadBinaryGeography("test.shapes.skg", stream, null, float.NaN).Entities;
			Assert.Equal(shapes.ConvertAll(s => s.GetType()), Array.ConvertAll(all, s => s.GetType()));
			NameLine label = (NameLine)all[0];
			Assert.Equal("France", label.Name);
			Assert.Equal(SceneryLabelType.Country, label.Type);
			Assert.Equal(Line(1, 50), label.Geometry.GetPoints());
			Assert.Equal(RiverType.Canal, ((River)all[2]).Type);
			Assert.True(((Road)all[3]).Median);
			Assert.Equal(RailwayFlags.Double, ((Railway)all[4]).Flags);
			TerrainGeography land = (TerrainGeography)all[7];
			Assert.Equal("GB", land.CountryCode);
			// The terrain was built without a clipping setting, so LocalViewOnly here is set by
			// the reader.
			Assert.Equal(TerrainClipping.LocalViewOnly, land.Clipping);

			stream.Position = 0;
			// This region covers longitudes 2.9 to 4.5 and latitudes 49 to 51. Only the river (3
			// to 3.2) and the road (4 to 4.2) fall inside it: the ground cover ends at 2.1 and the
			// railway starts at 5.
			GeographyEntity[] clipped = ShapeGeographyLoader.ReadBinaryGeography("test.shapes.skg", stream, new EarthClippingRegion(2.9, 51, 4.5, 49), float.NaN).Entities;
			Assert.Equal(new Type[] { typeof(River), typeof(Road) }, Array.ConvertAll(clipped, s => s.GetType()));
		}
	
		/// <summary>
		/// An .skg file: the key, then sections of one type each, their bodies written by
		/// SkgLoader.WriteGeography.
		/// </summary>
		internal static byte[] CreateSkg(params GeographyEntity[] land)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			// The file starts with its key, which differs from the key that CreatePoints writes.
			writer.Write(0x534B4701);
			MemoryStream body = new MemoryStream();
			SkgLoader.WriteGeography(body, new List<GeographyEntity>(land));
			// Each section is its type, then the byte length of its body, then the body itself.
			// The body is therefore written to a separate stream first, so its length is known.
			writer.Write((int)SkgEntityType.Land);
			writer.Write((int)body.Length);
			writer.Write(body.ToArray());
			// A second section of scenery labels always follows the land section. Every file from
			// this helper therefore also carries this fixed label, which the loading test finds
			// after the land.
			body = new MemoryStream();
			SkgLoader.WriteGeography(body, new List<GeographyEntity> { new NameLine(new PolylineGeometry(Line(9, 48)), SceneryLabelType.Landscape1, "Black Forest") });
			writer.Write((int)SkgEntityType.SceneryLabel);
			writer.Write((int)body.Length);
			writer.Write(body.ToArray());
			return stream.ToArray();
		}

		/// <summary>
		/// A .points.skg file with a place label and a mountain pass.
		/// </summary>
		internal static byte[] CreatePoints()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write(0x534B4702);
			// Writes the record count, followed by two records that each begin with a kind byte.
			writer.Write(2);
			// Kind 2 reads back as a NamePoint: longitude and latitude as floats, a label type
			// byte and a length-prefixed UTF-8 name. The values 8.5 and 47.5 are exact in float,
			// so the position compares equal after reading.
			writer.Write((byte)2);
			writer.Write(8.5f);
			writer.Write(47.5f);
			writer.Write((byte)SceneryLabelType.Landscape2);
			writer.Write("Rhine Valley");
			// Kind 4 reads back as a MountainPass: a position, a name, two shorts and a byte. The
			// test below expects the first short to be read as the elevation in feet, and the byte
			// 90 to be read as an angle of 180 degrees.
			writer.Write((byte)4);
			writer.Write(8.0f);
			writer.Write(46.5f);
			writer.Write("Gotthard");
			writer.Write((short)6909);
			writer.Write((short)8500);
			writer.Write((byte)90);
			return stream.ToArray();
		}

		[Fact]
		public void SkgAndPointFilesLoadThroughProcessDataFile()
		{
			DataManager dataManager = new DataManager(new TestHost(), new MessageLog(), TestData.ResourcesFolder, "", "");

			// The two calls differ only in file name and content, and they return different
			// package types, as the casts show. The land comes first because CreateSkg writes the
			// land section before the label section.
			GeographyEntity[] skg = ((EntityPackage<GeographyEntity>)dataManager.ProcessDataFile(null, "alps.skg", new MemoryStream(CreateSkg(new TerrainGeography("Alps", "CH", new PolygonGeometry(Square(8, 46), GeometryLabelHint.None)))), false)).Entities;
			TerrainGeography land = Assert.IsType<TerrainGeography>(skg[0]);
			Assert.Equal("Alps", land.Name);
			Assert.Equal(Square(8, 46), land.Geometry.GetPoints());
			NameLine label = Assert.IsType<NameLine>(skg[1]);
			Assert.Equal(SceneryLabelType.Landscape1, label.Type);
			Assert.Equal("Black Forest", label.Name);

			PointGeography[] points = ((EntityPackage<PointGeography>)dataManager.ProcessDataFile(null, "alps.points.skg", new MemoryStream(CreatePoints()), false)).Entities;
			NamePoint valley = Assert.IsType<NamePoint>(points[0]);
			Assert.Equal("Rhine Valley", valley.Name);
			Assert.Equal(new EarthPosition(8.5, 47.5), valley.Position);
			MountainPass pass = Assert.IsType<MountainPass>(points[1]);
			Assert.Equal("Gotthard", pass.Name);
			Assert.Equal(6909, pass.ElevationFeet);
			Assert.Equal(180, pass.AngleInDegrees);
		}

		[Fact]
		public void TheManagersHoldWhatTheDataManagerGivesThemAndLetItGo()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			string chart = Path.Combine(folder, "alps.skydata");
			TestData.WriteChart(chart, "Alps", "CH", 1, DateTime.UtcNow, new List<KeyValuePair<string, byte[]>> {
				new KeyValuePair<string, byte[]>("alps.skg", CreateSkg(new TerrainGeography("Jura", "CH", new PolygonGeometry(Square(6, 47), GeometryLabelHint.None)))),
				new KeyValuePair<string, byte[]>("alps.land.skg", CreateSkg(new TerrainGeography("Lake", "CH", new PolygonGeometry(Square(7, 46), GeometryLabelHint.None)))),
				new KeyValuePair<string, byte[]>("alps.points.skg", CreatePoints()) });
			TestHost host = new TestHost();
			DataManager dataManager = new DataManager(host, new MessageLog(), TestData.ResourcesFolder, folder, "");
			// Counts what the geography manager holds before any chart is loaded; this is the
			// baseline for the check after unloading.
			int labels = new List<GeographyEntity>(dataManager.GeographyManager).Count;
			SkyDataHeaders headers = Assert.Single(SkyDataManager.GetLatestCharts(new string[] { chart }));

			using (Stream stream = File.OpenRead(chart))
			{
				// LoadChart is handed the stream placed past the header, whose size
				// GetLatestCharts read from the file.
				stream.Seek(headers.HeaderSize, SeekOrigin.Begin);
				Assert.True(dataManager.LoadChart(headers, stream, chart, false, true));
			}
			// The assertions below depend on the host's pending operations having run.
			host.RunOperations();
			// This world terrain comes from no chart, so it stays after unloading; it is the +1 in
			// the final count.
			dataManager.GeographyManager.AddWorldTerrain(new EntityPackage<GeographyEntity>(new GeographyEntity[] { new TerrainGeography("World", "", new PolygonGeometry(Square(0, 0), GeometryLabelHint.None)) }));

			Dictionary<string, TerrainGeography> terrain = new Dictionary<string, TerrainGeography>();
			foreach (GeographyEntity entity in dataManager.GeographyManager)
				if (entity is TerrainGeography)
					terrain[entity.Name] = (TerrainGeography)entity;
			// Terrain from the .land.skg entry is local-view only, and the added world terrain is
			// world-view only. The Jura, from the plain .skg entry, is also present.
			Assert.Equal(TerrainClipping.LocalViewOnly, terrain["Lake"].Clipping);
			Assert.True(terrain["World"].IsWorldView);
			Assert.Equal(TerrainClipping.WorldViewOnly, terrain["World"].Clipping);
			Assert.True(terrain.ContainsKey("Jura"));
			Assert.Equal(2, new List<PointGeography>(dataManager.PointGeographyManager).Count);
			Assert.Contains(terrain["Lake"], dataManager.MapData.Entities);

			// The chart is the only package. Unloading it removes both points and all of the
			// chart's terrain and labels, including the fixed label in each section, so what
			// remains is the baseline plus the world terrain.
			dataManager.UnloadChart(Assert.Single(dataManager.GetPackages()), false);
			Assert.Empty(dataManager.PointGeographyManager);
			Assert.Equal(labels + 1, new List<GeographyEntity>(dataManager.GeographyManager).Count);
			Assert.DoesNotContain(terrain["Lake"], dataManager.MapData.Entities);
		}

		[Fact]
		public void MapLayersAndCullingByScaleAndRegion()
		{
			// The view covers longitudes 0 to 2 and latitudes 50 to 52, which contains every shape
			// here (all near longitude 1, latitude 51). The other region is the same size, ten
			// degrees further east.
			EarthClippingRegion view = new EarthClippingRegion(0, 52, 2, 50);
			EarthClippingRegion elsewhere = new EarthClippingRegion(10, 52, 12, 50);
			NameLine country = new NameLine(new PolylineGeometry(Line(1, 51)), SceneryLabelType.Country, "France");
			Road motorway = new Road(RoadType.Motorway, false, new PolylineGeometry(Line(1, 51)));
			Road slipRoad = new Road(RoadType.SlipRoad, false, new PolylineGeometry(Line(1, 51)));
			TerrainGeography local = new TerrainGeography("Isle", "GB", new PolygonGeometry(Square(1, 51), GeometryLabelHint.None));
			// Before Clipping is set, the terrain is kept with a third argument of 5000000. After
			// it is set to LocalViewOnly, it is culled at that value but kept at 500000.
			Assert.False(local.ShouldCull(view, 10, 5000000, 1));
			local.Clipping = TerrainClipping.LocalViewOnly;

			// The country label and the motorway are on layer 6, the slip road on layer 5 and the
			// terrain on layer 1.
			Assert.Equal(new int[] { 6, 6, 5, 1 }, new int[] { country.MapLayer, motorway.MapLayer, slipRoad.MapLayer, local.MapLayer });
			// The country label is kept with a third argument of 5000000, culled at 1000000, and
			// culled in a region that does not contain it.
			Assert.False(country.ShouldCull(view, 1, 5000000, 1));
			Assert.True(country.ShouldCull(view, 1, 1000000, 1));
			Assert.True(country.ShouldCull(elsewhere, 1, 5000000, 1));
			// The motorway is kept at 500000 and culled at 2000000, while the slip road is culled
			// even at 500000. Lowering the second argument from 10 to 0.01 culls the motorway as
			// well.
			Assert.False(motorway.ShouldCull(view, 10, 500000, 1));
			Assert.True(motorway.ShouldCull(view, 10, 2000000, 1));
			Assert.True(slipRoad.ShouldCull(view, 10, 500000, 1));
			Assert.True(motorway.ShouldCull(view, 0.01, 500000, 1));
			Assert.False(local.ShouldCull(view, 10, 500000, 1));
			Assert.True(local.ShouldCull(view, 10, 5000000, 1));
			Assert.True(local.ShouldCull(elsewhere, 10, 500000, 1));
		}

		[Fact]
		public void APointOfInterestAndABusinessAreNamedAndDescribedAsEntities()
		{
			Entity castle = new PointOfInterest(new PositionGeometry(new EarthPosition(-0.6, 51.48)), PoiType.Castle, "Windsor");
			// The business text holds fields led by "n:" and "t:". The name comes from the "n:"
			// field, and the "t:" field appears under Telephone in the plain-text description.
			Entity club = new AirfieldBusiness(new EarthPosition(-0.6, 51.48), AirfieldBusinessType.FlyingClub, "n:Aero Club|t:01234 567890");

			Assert.Equal("Windsor", castle.Name);
			Assert.Equal("Aero Club", club.Name);
			Assert.Contains("Telephone", club.ToString(EntityInformationFormattingType.PlainText));
		}

		[Fact]
		public void AShapesFileWithAWrongKeyGivesNothing()
		{
			// These eight bytes do not begin with the shapes key, and the reader returns null
			// rather than throwing.
			MemoryStream stream = new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
			Assert.Null(ShapeGeographyLoader.ReadBinaryGeography("bad.shapes.skg", stream, null, float.NaN));
		}
	}
}
