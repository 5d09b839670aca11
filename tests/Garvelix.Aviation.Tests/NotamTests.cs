/*
 * Tests parsing NOTAMs from Q-line text, the NotamManager's filtering, mapping, hiding and saving,
 * and the conversion of coordinates in item E into shapes or airspace references. The builder
 * methods give B) and C) as hour offsets from one shared Now, so which NOTAMs are in force stays
 * the same whenever the tests run. RunwayClosed and Exercise are internal so other test classes
 * can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class NotamTests
	{
		/// <summary>
		/// Captured once, so every Time string and every date assertion uses the same instant.
		/// </summary>
		static readonly DateTime Now = DateTime.UtcNow;

		/// <summary>
		/// Formats a time in the yyMMddHHmm form of items B and C. This has minute resolution, so
		/// parsed dates are compared through the same format.
		/// </summary>
		static string Time(double hours)
		{
			return Now.AddHours(hours).ToString("yyMMddHHmm", CultureInfo.InvariantCulture);
		}

		internal static Notam RunwayClosed()
		{
			// The Q line gives the FIR, code QMRLC, traffic IV, purpose NBO, scope A, levels 000
			// to 999 and a 5 NM circle. C) ends 5 hours after Now and is marked EST, so the end is
			// estimated.
			return Notam.Parse("Q) EGTT/QMRLC/IV/NBO/A/000/999/5128N00028W005\nA) EGLL B) " + Time(-1) + " C) " + Time(5) + " EST\nE) RWY 09L/27R CLSD");
		}

		internal static Notam Exercise()
		{
			// A permanent exercise with four coordinates after WI AREA, and F) and G) items after
			// item E.
			return Notam.Parse("Q) EGTT/QWELW/V/BO/W/000/050/5130N00100W010\nA) EGTT B) " + Time(-2) + " C) PERM\n" +
				"E) MIL EXERCISE WI AREA 5130N 00110W - 5140N 00100W - 5130N 00050W - 5120N 00100W\nF) SFC G) 5000FT AMSL");
		}

		static Notam Routing()
		{
			// Three coordinates with no WI AREA, which the representation test expects to become a
			// directional line.
			return Notam.Parse("Q) EGTT/QWELW/V/BO/W/000/050/5130N00100W010\nA) EGTT B) " + Time(-2) + " C) " + Time(3) + "\n" +
				"E) FORMATION ROUTING 5130N 00110W - 5140N 00100W - 5150N 00050W");
		}

		static Notam DangerArea()
		{
			// Names a danger area by its identifier and gives no coordinates in item E.
			return Notam.Parse("Q) EGTT/QRDCA/IV/BO/W/000/050/5130N00130W003\nA) EGTT B) " + Time(-2) + " C) " + Time(3) + "\nE) DANGER AREA EGD001 ACTIVE");
		}

		static Notam InstrumentOnly()
		{
			return Notam.Parse("Q) EGTT/QNVAS/I/BO/E/000/999/5128N00028W025\nA) EGTT B) " + Time(-2) + " C) " + Time(3) + "\nE) LON VOR U/S");
		}

		[Fact]
		public void ParsesANotamAndDescribesItInPlainWords()
		{
			Notam notam = RunwayClosed();

			Assert.Equal("EGTT", notam.Fir.Identifier);
			Assert.Equal("MR", notam.Code1);
			Assert.Equal("LC", notam.Code2);
			Assert.Equal(NotamTraffic2.IfrVfr, notam.Traffic2);
			Assert.Equal(NotamPurpose.NBO, notam.Purpose);
			Assert.Equal(NotamScope2.Aerodrome, notam.Scope2);
			Assert.Equal(0, notam.LowerFlightLevel);
			Assert.Equal(999, notam.UpperFlightLevel);
			Assert.Equal(new EarthPosition(-28 / 60.0, 51 + 28 / 60.0), notam.Position);
			Assert.Equal(5, notam.Radius);
			Assert.Equal("EGLL", Assert.Single(notam.ItemA).Identifier);
			Assert.Equal(Time(-1), notam.EffectiveDate.ToString("yyMMddHHmm", CultureInfo.InvariantCulture));
			Assert.Equal(Time(5), notam.UntilDate.ToString("yyMMddHHmm", CultureInfo.InvariantCulture));
			Assert.True(notam.UntilEstimated);
			Assert.Equal("RWY 09L/27R CLSD", notam.ItemE);
			Assert.Equal(5, Assert.IsType<CircleGeometry>(notam.Geometry).Radius);
			Assert.Equal("Runway closed", notam.ToString());
			Assert.Equal("Runway", NotamInterpretation.GetNotamSubject(notam));
			// The number is padded to four digits, and the year follows a slash.
			Assert.Equal("EGTT-A0123/26", Notam.CreateIdentifier("EGTT", "A", 123, 26));

			Notam exercise = Exercise();
			Assert.Equal(DateTime.MaxValue, exercise.UntilDate);
			Assert.False(exercise.UntilEstimated);
			// The top comes from the Q line's upper level 050, as FL50.
			Assert.Equal(new VerticalPosition(VerticalPositionType.FlightLevel, 50), exercise.VerticalGeometry.Top);
			// Item E stops before F), which is kept apart from it.
			Assert.DoesNotContain("F)", exercise.ItemE);
			Assert.EndsWith("(Daily Monday-Friday 0800-1600)", Notam.Parse("Q) EGTT/QWELW/V/BO/W/000/050/5130N00100W010\nA) EGTT B) " + Time(-2) + " C) PERM\n" +
				"D) DLY MON-FRI 0800-1600\nE) MIL EXERCISE").GetFriendlyEffective());
			// The Q line has no position and there is no C) item, yet parsing succeeds. The
			// unrecognised second code XX appears as it stands after "Exercises".
			Assert.Equal("Exercises XX", NotamInterpretation.GetNotamDescription(Notam.Parse("Q) EGTT/QWEXX/V/BO/W/000/050/\nA) EGTT B) " + Time(0))));
		}

		[Fact]
		public void TheManagerFiltersMapsAndHidesNotams()
		{
			MapDataManager map = new MapDataManager();
			NotamManager manager = new NotamManager(map);
			Notam runway = RunwayClosed(), exercise = Exercise(), ifr = InstrumentOnly();
			runway.OverrideRepresentation = new NotamRunwayReferenceRepresentation(runway, new string[] { "09L", "27R" });
			FirBriefing briefing = new FirBriefing(IcaoEntity.GetIcaoEntity("EGTT"), Now.AddHours(-1));
			briefing.Notams.AddRange(new Notam[] { runway, ifr });

			manager.Add(briefing);
			// The instrument-only NOTAM is filtered out. The runway closure passes the filter but
			// is not mapped, since its representation refers to runways.
			Assert.Equal(new Notam[] { runway }, manager.FilteredNotams.ToArray());
			Assert.Empty(manager.MappedEntities);

			FirBriefing newer = new FirBriefing(IcaoEntity.GetIcaoEntity("EGTT"), Now);
			newer.Notams.AddRange(new Notam[] { runway, ifr, exercise });
			// A later briefing for the same FIR replaces the earlier one, and adding the older
			// briefing again does not bring it back.
			manager.Add(newer);
			manager.Add(briefing);
			Assert.Same(newer, Assert.Single(manager.GetPackages()));
			Assert.Equal(3, manager.GetTotalNotamCount());
			Assert.Equal(2, manager.FilteredNotams.Count);
			// Of the two filtered NOTAMs, only the exercise is mapped, and it also reaches the map
			// data manager's entities.
			Assert.Same(exercise, Assert.Single(manager.MappedEntities));
			Assert.Contains(exercise, map.Entities);

			manager.MappingOptions.Ifr = true;
			Assert.Equal(3, manager.FilteredNotams.Count);
			// Later on, the instrument NOTAM has ended; the runway closure's end is only estimated.
			manager.MappingOptions.SetSpecificDates(Now.AddHours(10), Now.AddHours(12), true);
			Assert.DoesNotContain(ifr, manager.FilteredNotams);
			// The two that remain are the permanent exercise and the runway closure.
			Assert.Equal(2, manager.FilteredNotams.Count);

			// Restores the default dates before hiding, so the exercise is back in the filtered
			// set and mapped.
			manager.MappingOptions.SetUnspecifiedPlanningDates();
			manager.HideNotam(exercise);
			Assert.True(manager.IsNotamHidden(exercise));
			Assert.Empty(manager.MappedEntities);
			manager.UnhideNotam(exercise);
			Assert.Single(manager.MappedEntities);

			Assert.Same(runway, Assert.Single(manager.GetFilteredAirfieldNotams(IcaoEntity.GetIcaoEntity("EGLL"))));
			// Runway lookups match the designators given to the runway representation, 09L and
			// 27R, so 09R finds nothing.
			Assert.Same(runway, Assert.Single(manager.GetFilteredRunwayNotams(IcaoEntity.GetIcaoEntity("EGLL"), "27R")));
			Assert.Empty(manager.GetFilteredRunwayNotams(IcaoEntity.GetIcaoEntity("EGLL"), "09R"));
		}

		[Fact]
		public void TheManagersStateAndASingleNotamSaveAndLoadBack()
		{
			NotamManager manager = new NotamManager(new MapDataManager());
			Notam exercise = Exercise();
			FirBriefing briefing = new FirBriefing(IcaoEntity.GetIcaoEntity("EGTT"), Now);
			briefing.Notams.AddRange(new Notam[] { RunwayClosed(), exercise });
			manager.Add(briefing);
			// The runway closure's position, 5128N 00028W, is not exact in the floats it is saved as.
			manager.HideNotam(briefing.Notams[0]);

			MemoryStream stream = new MemoryStream();
			manager.Serialize(stream, NotamManager.CURRENTVERSION);
			stream.Position = 0;
			NotamManager loaded = new NotamManager(new MapDataManager());
			// Both calls are needed: Deserialize reads the saved state, and LoadSerializedState
			// applies it to the new manager.
			loaded.LoadSerializedState(loaded.Deserialize(stream, new MessageLog(), Now.AddDays(-1)));

			FirBriefing loadedBriefing = Assert.Single(loaded.GetPackages());
			Assert.Equal(new string[] { "RWY 09L/27R CLSD", exercise.ItemE }, loadedBriefing.Notams.ConvertAll(n => n.ItemE).ToArray());
			Assert.True(loaded.IsNotamHidden(loadedBriefing.Notams[0]));
			Assert.False(loaded.IsNotamHidden(loadedBriefing.Notams[1]));
			FirBriefing fresh = new FirBriefing(IcaoEntity.GetIcaoEntity("EGTT"), Now.AddHours(1));
			fresh.Notams.AddRange(new Notam[] { RunwayClosed(), Exercise() });
			loaded.Add(fresh);
			// The fresh runway closure is a separate object parsed again from the same text, yet
			// it is reported hidden, so the hidden state does not depend on object identity.
			Assert.True(loaded.IsNotamHidden(fresh.Notams[0]));

			MemoryStream single = new MemoryStream();
			exercise.Serialize(new BinaryWriter(single, Encoding.UTF8), NotamManager.CURRENTVERSION);
			single.Position = 0;
			Notam read = Notam.Deserialize(new BinaryReader(single, Encoding.UTF8), NotamManager.CURRENTVERSION);
			Assert.Equal(exercise.ItemE, read.ItemE);
			Assert.Equal("WE", read.Code1);
			Assert.Equal(exercise.EffectiveDate, read.EffectiveDate);
			// The position is not saved exactly, so only nearness is checked.
			Assert.True(GreatCircle.CalculateDistance(exercise.Position, read.Position) < 0.01);
			Assert.Equal(exercise.VerticalGeometry.Top, read.VerticalGeometry.Top);
			single = new MemoryStream();
			// A NOTAM with no C) item still has no end date after a save and load.
			Notam.Parse("Q) EGTT/QWEXX/V/BO/W/000/050/5130N00100W010\nA) EGTT B) " + Time(0)).Serialize(new BinaryWriter(single, Encoding.UTF8), NotamManager.CURRENTVERSION);
			single.Position = 0;
			Assert.False(Notam.Deserialize(new BinaryReader(single, Encoding.UTF8), NotamManager.CURRENTVERSION).HasUntilDate);
		}

		[Fact]
		public void CoordinatesInTheTextBecomeShapesOrAReferenceToADangerArea()
		{
			NotamManager manager = new NotamManager(new MapDataManager());

			// Four coordinates after WI AREA become a polygon of four points, and three in a
			// routing become a directional polyline of three points.
			NotamAlternateGeometryRepresentation area = Assert.IsType<NotamAlternateGeometryRepresentation>(manager.GetOrCreateRepresentation(Exercise()));
			Assert.Equal(4, Assert.IsType<PolygonGeometry>(area.AlternateGeometry).Points.Length);
			NotamAlternateGeometryRepresentation route = Assert.IsType<NotamAlternateGeometryRepresentation>(manager.GetOrCreateRepresentation(Routing()));
			Assert.Equal(3, Assert.IsType<DirectionalPolylineGeometry>(route.AlternateGeometry).Points.Length);

			AirspaceManager airspace = new AirspaceManager(new MapDataManager());
			airspace.AddPackage(new EntityPackage<AirspaceEntity>(AirspaceLoader(AirspaceTests.AirspaceText)));
			// With no coordinates in the text, the identifier EGD001 becomes an airspace
			// reference, which ResolveAirspaceReference then looks up in the airspace manager.
			NotamAirspaceReferenceRepresentation reference = Assert.IsType<NotamAirspaceReferenceRepresentation>(manager.GetOrCreateRepresentation(DangerArea()));
			NotamExtensions.ResolveAirspaceReference(airspace, reference);
			Assert.True(reference.Resolved);
			Assert.Equal("EGD001", Assert.Single(reference.Airspace).Identifier);
		}

		static AirspaceEntity[] AirspaceLoader(string text)
		{
			// The namespace is written out in full because this method's name hides the loader
			// class.
			return Garvelix.Aviation.Loaders.AirspaceLoader.LoadData(new MemoryStream(Encoding.UTF8.GetBytes(text))).Entities;
		}

		[Fact]
		public void TextThatIsNotANotamGivesNone()
		{
			// A METAR is not NOTAM text, so parsing throws.
			Assert.Throws<ArgumentException>(delegate { Notam.Parse("METAR EGLL 100920Z 24015KT 9999 FEW030 12/08 Q1012"); });
		}
	}
}
