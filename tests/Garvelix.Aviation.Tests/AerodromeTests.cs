/*
 * Tests aerodromes through loading, conversion and lookup. A helper builds one fully populated
 * aerodrome. That aerodrome is written to XML and to a binary chart, read back and compared field
 * by field. Runway designators are turned into true alignments with a magnetic model, and a
 * manager is searched by ICAO code and by distance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class AerodromeTests
	{
		/// <summary>
		/// Builds an 800 grass runway 09/27 whose thresholds lie 0.005 degrees of longitude either
		/// side of the reference point, with a 0.02 by 0.01 degree perimeter rectangle around it.
		/// The clipping region is updated only after the perimeter has been added.
		/// </summary>
		internal static Aerodrome CreateAerodrome(string name, string icao, double longitude, double latitude)
		{
			Aerodrome aerodrome = new Aerodrome(name, new EarthPosition(longitude, latitude), IcaoEntity.GetIcaoEntity(icao), "T1");
			aerodrome.Elevation = 300;
			aerodrome.TrafficType = AirfieldPrimaryTrafficType.Airfield;
			aerodrome.Remarks = "PPR";
			Runway runway = new Runway(800, 25, RunwaySurfaceType.Grass);
			runway.Notes = "Soft when wet";
			runway.BaseEnd = new RunwayEnd(runway, "09");
			runway.FarEnd = new RunwayEnd(runway, "27");
			runway.BaseEnd.ThresholdPosition = new EarthPosition(longitude - 0.005, latitude);
			runway.FarEnd.ThresholdPosition = new EarthPosition(longitude + 0.005, latitude);
			runway.Airfield = aerodrome;
			aerodrome.Runways.Add(runway);
			aerodrome.Frequencies.Add(new RadioStation("TWR", name + " Tower", 118.5m, 10, "O/R"));
			aerodrome.Fuel.Add(new AirfieldFuel(FuelType.AvGas100LL, "H24"));
			aerodrome.MappedEntities.Add(AirfieldDetail2D.CreateMainPerimeter(new PolygonGeometry(new EarthPosition[] {
				new EarthPosition(longitude - 0.01, latitude - 0.005), new EarthPosition(longitude - 0.01, latitude + 0.005),
				new EarthPosition(longitude + 0.01, latitude + 0.005), new EarthPosition(longitude + 0.01, latitude - 0.005) }, GeometryLabelHint.None)));
			aerodrome.UpdateClippingRegion();
			return aerodrome;
		}

		/// <summary>
		/// Compares what the loaders are expected to keep. The far threshold must load as Unknown,
		/// which holds only because the round-trip test clears it before saving. The perimeter's
		/// third corner may move by under 0.001 in GreatCircle distance, allowing for rounding of
		/// stored coordinates.
		/// </summary>
		static void AssertSameAerodrome(Aerodrome expected, Aerodrome actual)
		{
			Assert.Equal(expected.Name, actual.Name);
			Assert.Equal(expected.IcaoEntity, actual.IcaoEntity);
			Assert.Equal(expected.Position, actual.Position);
			Assert.Equal(expected.Elevation, actual.Elevation);
			Assert.Equal(expected.Remarks, actual.Remarks);
			// The runway's identifier is expected to join the two end designators with a slash.
			Assert.Equal("09/27", Assert.Single(actual.Runways).Identifier);
			Assert.Equal(expected.Runways[0].BaseEnd.ThresholdPosition, actual.Runways[0].BaseEnd.ThresholdPosition);
			Assert.Equal(EarthPosition.Unknown, actual.Runways[0].FarEnd.ThresholdPosition);
			Assert.Equal(RunwaySurfaceType.Grass, actual.Runways[0].SurfaceType);
			RadioStation tower = Assert.Single(actual.Frequencies);
			Assert.Equal(118.5m, tower.Frequency);
			Assert.Equal("O/R", tower.Qualifier);
			Assert.Equal(FuelType.AvGas100LL, Assert.Single(actual.Fuel).Type);
			AirfieldDetail2D perimeter = (AirfieldDetail2D)Assert.Single(actual.MappedEntities);
			Assert.Equal(expected.MappedEntities[0].GetType(), perimeter.GetType());
			EarthPosition[] points = ((AirfieldDetail2D)expected.MappedEntities[0]).Geometry.GetPoints();
			Assert.Equal(points.Length, perimeter.Geometry.GetPoints().Length);
			Assert.True(GreatCircle.CalculateDistance(points[2], perimeter.Geometry.GetPoints()[2]) < 0.001);
		}

		[Fact]
		public void AerodromesSavedAsXmlAndBinaryLoadBackEqualWithTheirLayoutLoadedLazily()
		{
			Aerodrome aerodrome = CreateAerodrome("Testfield", "EGTT", -1.5, 51.5);
			// Clearing the far threshold lets AssertSameAerodrome expect Unknown for both the XML
			// and the binary form.
			aerodrome.Runways[0].FarEnd.ThresholdPosition = EarthPosition.Unknown;

			MemoryStream xml = new MemoryStream();
			AerodromeLoader.SaveAirfieldsToXml(xml, new Aerodrome[] { aerodrome });
			AssertSameAerodrome(aerodrome, Assert.Single(AerodromeLoader.LoadAirfieldsFromXml(new MemoryStream(xml.ToArray())).Entities));

			MemoryStream binary = new MemoryStream();
			AerodromeLoader.SaveAirfieldsToBinary(binary, new Aerodrome[] { aerodrome });
			// The binary airfields are packed into a temporary chart as the second entry, after a
			// dummy readme, so the read below takes index 1.
			string chart = Path.Combine(Directory.CreateTempSubdirectory().FullName, "test.skydata");
			TestData.WriteChart(chart, "Test", "GB", 1, DateTime.UtcNow, new List<KeyValuePair<string, byte[]>> {
				new KeyValuePair<string, byte[]>("readme.txt", new byte[] { 1, 2, 3 }),
				new KeyValuePair<string, byte[]>("test.airfields.bin", binary.ToArray()) });
			SkyDataHeaders headers = Assert.Single(SkyDataManager.GetLatestCharts(new string[] { chart }));
			Aerodrome loaded;
			using (Stream stream = File.OpenRead(chart))
			{
				// The stream is moved past the header, by the size GetLatestCharts reported,
				// before the packed entries are listed.
				stream.Seek(headers.HeaderSize, SeekOrigin.Begin);
				SkyDataPackedFile file = new List<SkyDataPackedFile>(SkyDataManager.ReadFilesFromStream(stream, chart))[1];
				loaded = Assert.Single(AerodromeLoader.LoadAirfieldsFromBinary(file, SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Disk)).Entities);
			}
			AssertSameAerodrome(aerodrome, loaded);
		}

		[Fact]
		public void ARunwayDesignatorGivesItsTrueAlignment()
		{
			MagneticDeclination declination;
			using (Stream stream = File.OpenRead(Path.Combine(TestData.ResourcesFolder, "WMM2015.COF")))
				declination = new MagneticDeclination(stream);
			// The calculator is set on the loader before any conversion, because the loader keeps
			// it statically and uses it for true alignments.
			AerodromeLoader.SetMagneticDeclinationCalculator(declination);
			MagneticDeclinationWarning warning;
			double variation = declination.CalculateDeclination(DateTime.UtcNow, 51.5f, -1.5f, 0, out warning);

			// For 27L at 51.5N 1.5W the expected alignment is 270 plus the model's variation
			// there, to 2 decimal places, so the side letter must not change it. With an unknown
			// position, 09 gives exactly 90, and a non-numeric designator gives NaN.
			Assert.Equal(270 + variation, AerodromeLoader.ConvertRunwayIdentifierToAlignment("27L", new EarthPosition(-1.5, 51.5)), 2);
			Assert.Equal(90, AerodromeLoader.ConvertRunwayIdentifierToAlignment("09", EarthPosition.Unknown));
			Assert.True(double.IsNaN(AerodromeLoader.ConvertRunwayIdentifierToAlignment("NE", EarthPosition.Unknown)));
		}

		[Fact]
		public void TheManagerFindsAerodromesByIcaoCodeAndNearness()
		{
			AerodromeManager manager = new AerodromeManager(new MapDataManager());
			Aerodrome near = CreateAerodrome("Near", "EGAA", -1.5, 51.5);
			Aerodrome far = CreateAerodrome("Far", "EGBB", 0.5, 52.5);
			manager.AddPackage(new EntityPackage<Aerodrome>(new Aerodrome[] { near, far }));

			Assert.Same(far, manager.FindByIcao(IcaoEntity.GetIcaoEntity("EGBB")));
			// The query point is 0.1 degrees of longitude from Near, about 3.7 nautical miles (0.1
			// × 60 × cos 51.5°). From -3 the nearest aerodrome is 1.5 degrees away, about 56
			// nautical miles, so the same limit of 10 finds nothing.
			Assert.Same(near, manager.FindNearest(new EarthPosition(-1.4, 51.5), 10));
			Assert.Null(manager.FindNearest(new EarthPosition(-3, 51.5), 10));
			// No elevation is set on this aerodrome, unlike CreateAerodrome's 300, so it must
			// report having none.
			Assert.False(new Aerodrome("Strip", new EarthPosition(-1, 51), null, "XS").HasElevation);
			IcaoEntity numbered = IcaoEntity.GetIcaoEntity("EG01");
			// A code containing digits must come back from ToBytes and FromBytes as the very
			// instance that GetIcaoEntity handed out.
			Assert.Same(numbered, IcaoEntity.FromBytes(numbered.ToBytes(), 0));
		}
	}
}
