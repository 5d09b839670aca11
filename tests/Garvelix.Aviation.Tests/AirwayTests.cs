/*
 * Covers airway loading and saving in the text format and in two binary formats, and what the
 * airway manager adds to airspace and the map. AirwayText holds two airways: L9, a class A airway
 * whose corridor becomes an airspace, and V1, a VFR route mapped as a segment group entity.
 * AssertSameAirways compares reloaded airways by identifier, segment count, first segment ceiling
 * and type, and last finish point. For class A airways only, it also compares every corridor
 * point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class AirwayTests
	{
		/// <summary>
		/// A bracketed header gives the identifier, with an optional note after the bar. Each
		/// position line starts a segment, and its fields carry the lower and upper levels, width,
		/// type and direction. The last point only closes the previous segment, so three points
		/// make two segments.
		/// </summary>
		internal const string AirwayText =
			"[L9|Test airway]\n" +
			"N513000 W0010000,FL50,FL195,10,A,U\n" +
			"N520000 E0000000,FL50,FL195,10,A,U\n" +
			"N523000 E0010000\n" +
			"[V1]\n" +
			"N510000 W0020000,SFC,2000,4/6,VFR,F\n" +
			"N511000 W0020000\n";

		static Airway[] Load(string text)
		{
			return new List<Airway>(AirwayLoader.LoadAirways(new MemoryStream(Encoding.UTF8.GetBytes(text))).Entities).ToArray();
		}

		static void AssertSameAirways(Airway[] expected, Airway[] actual)
		{
			Assert.Equal(Array.ConvertAll(expected, a => a.Identifier), Array.ConvertAll(actual, a => a.Identifier));
			for (int i = 0; i < expected.Length; i++)
			{
				AirwayRawSegment[] segments = new List<AirwayRawSegment>(expected[i].Segments).ToArray(), loaded = new List<AirwayRawSegment>(actual[i].Segments).ToArray();
				Assert.Equal(segments.Length, loaded.Length);
				Assert.Equal(segments[0].MaximumAltitude, loaded[0].MaximumAltitude);
				// Positions are compared within a distance of 0.01 rather than for equality.
				Assert.True(GreatCircle.CalculateDistance(segments[segments.Length - 1].FinishPosition, loaded[loaded.Length - 1].FinishPosition) < 0.01);
				Assert.Equal(segments[0].Type, loaded[0].Type);
				// Corridor points are compared only for class A airways.
				if (segments[0].Type != AirwayType.ClassA)
					continue;
				EarthPosition[] corridor = expected[i].SegmentGroups[0].GetAirspace().Geometry.GetPoints(), loadedCorridor = actual[i].SegmentGroups[0].GetAirspace().Geometry.GetPoints();
				Assert.Equal(corridor.Length, loadedCorridor.Length);
				for (int j = 0; j < corridor.Length; j++)
					Assert.True(GreatCircle.CalculateDistance(corridor[j], loadedCorridor[j]) < 0.01);
			}
		}

		[Fact]
		public void AirwayTextAndBothBinaryFilesLoadAndSaveBackEqual()
		{
			Airway[] airways = Load(AirwayText);
			Assert.Equal("Test airway", airways[0].CreatorNote);
			AirwayRawSegment[] segments = new List<AirwayRawSegment>(airways[0].Segments).ToArray();
			Assert.Equal(2, segments.Length);
			Assert.Equal(new VerticalPosition(VerticalPositionType.FlightLevel, 195), segments[0].MaximumAltitude);
			// V1 has two points and so one segment. Its width of 4/6 gives a right width of 6, and
			// F means forwards.
			AirwayRawSegment route = new List<AirwayRawSegment>(airways[1].Segments)[0];
			Assert.Equal(6, route.RightWidth);
			Assert.Equal(AirwayDirection.Forwards, route.Direction);

			MemoryStream text = new MemoryStream();
			AirwayLoader.SaveAirways(text, airways);
			AssertSameAirways(airways, Load(Encoding.UTF8.GetString(text.ToArray())));

			// SaveBinaryAirways is called twice with only the extension changed. Each file is read
			// back by a different loader: the old one for .binaryairways and the new one for
			// .binaryroutes.
			string folder = Directory.CreateTempSubdirectory().FullName;
			AirwayLoader.SaveBinaryAirways(Path.Combine(folder, "test.binaryairways"), new List<Airway>(airways));
			AirwayLoader.SaveBinaryAirways(Path.Combine(folder, "test.binaryroutes"), new List<Airway>(airways));
			using (Stream stream = File.OpenRead(Path.Combine(folder, "test.binaryairways")))
				AssertSameAirways(airways, new List<Airway>(AirwayLoader.LoadBinaryAirwaysOld(stream).Entities).ToArray());
			using (Stream stream = File.OpenRead(Path.Combine(folder, "test.binaryroutes")))
				AssertSameAirways(airways, new List<Airway>(AirwayLoader.LoadBinaryAirwaysNew(stream).Entities).ToArray());
		}

		[Fact]
		public void TheManagerMapsCorridorsAndRoutesAndTakesThemAwayAgain()
		{
			MapDataManager map = new MapDataManager();
			AirspaceManager airspace = new AirspaceManager(map);
			AirwayManager manager = new AirwayManager(map, airspace);
			ExtraDataPackage<Airway> package = AirwayLoader.LoadAirways(new MemoryStream(Encoding.UTF8.GetBytes(AirwayText)));

			// Adding the package registers L9's corridor with the airspace manager and the map. It
			// also puts V1 on the map as a segment group.
			manager.AddPackage(package);

			AirspaceEntity corridor = Assert.Single(airspace);
			Assert.Equal("L9", corridor.Identifier);
			Assert.Equal(AirspaceClassification.A, corridor.Classification);
			Assert.Contains(corridor, map.Entities);
			AirwaySegmentGroupEntity route = Assert.IsType<AirwaySegmentGroupEntity>(Assert.Single(map.Entities, e => e is AirwaySegmentGroupEntity));
			Assert.Equal("V1", route.SegmentGroup.Airway.Identifier);
			Assert.Equal("L9", Assert.Single(manager.FindAirways("L9")).Identifier);
			Assert.Single(manager.FindAirways("V1"));

			// Removing the same package must undo every registration: the airspace, the map
			// entities and the airway lookup.
			manager.RemovePackage(package);
			Assert.Empty(airspace);
			Assert.Empty(map.Entities);
			Assert.Empty(manager.FindAirways("L9"));
		}
	}
}
