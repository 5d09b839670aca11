/*
 * Checks the airspace text format, its binary form, and the airspace manager built on the loaded
 * entities. AirspaceText holds three airspaces with different geometry: a polygon FIR, a circular
 * danger area, and a control zone whose outline includes a clockwise arc. Load parses the text
 * from an in-memory UTF-8 stream. AssertSameAirspace compares a reload with the original field by
 * field, checking geometry by type, first point and position.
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
	public class AirspaceTests
	{
		/// <summary>
		/// Each TYPE line applies to the TITLE blocks after it. A TITLE starts a new airspace, and
		/// the following POINT, CIRCLE or arc lines give its outline. The constant is internal, so
		/// it is visible across the test assembly.
		/// </summary>
		internal const string AirspaceText =
			"TYPE=FIR\n" +
			"TITLE=London FIR\nREF=EGTT\nBASE=SFC\nTOPS=FL245\n" +
			"POINT=N500000 W0060000\nPOINT=N560000 W0060000\nPOINT=N560000 E0020000\nPOINT=N500000 E0020000\n" +
			"TYPE=DANGER\nACTIVE=WEEKDAY\n" +
			"TITLE=Test Range\nREF=EGD001\nBASE=SFC\nTOPS=5000\nRADIO=EGTT INFO\n" +
			"CIRCLE RADIUS=3 CENTRE=N513000 W0013000\n" +
			"TYPE=CTR\nCLASS=G\nACTIVE=EVERYDAY\n" +
			"TITLE=Test CTR\nBASE=SFC\nTOPS=2500\nRADIO=EGAA APP\n" +
			"POINT=N520000 W0010000\nCLOCKWISE RADIUS=5 CENTRE=N520000 W0005000 TO=N520000 W0004000\nPOINT=N515000 W0004000\n";

		/// <summary>
		/// The loader reads from a stream, so the text is wrapped as UTF-8 bytes.
		/// </summary>
		static AirspaceEntity[] Load(string text)
		{
			return AirspaceLoader.LoadData(new MemoryStream(Encoding.UTF8.GetBytes(text))).Entities;
		}

		static void AssertSameAirspace(AirspaceEntity[] expected, AirspaceEntity[] actual)
		{
			Assert.Equal(expected.Length, actual.Length);
			for (int i = 0; i < expected.Length; i++)
			{
				Assert.Equal(expected[i].Name, actual[i].Name);
				Assert.Equal(expected[i].Identifier, actual[i].Identifier);
				Assert.Equal(expected[i].Type, actual[i].Type);
				Assert.Equal(expected[i].Classification, actual[i].Classification);
				Assert.Equal(expected[i].Active, actual[i].Active);
				Assert.Equal(expected[i].VerticalGeometry.Bottom, actual[i].VerticalGeometry.Bottom);
				Assert.Equal(expected[i].VerticalGeometry.Top, actual[i].VerticalGeometry.Top);
				Assert.Equal(expected[i].Geometry.GetType(), actual[i].Geometry.GetType());
				// The binary form splits edges longer than 25 miles, so only the first point is compared.
				Assert.True(GreatCircle.CalculateDistance(expected[i].Geometry.GetPoints()[0], actual[i].Geometry.GetPoints()[0]) < 0.01);
				// The reload's position only has to lie within the original's clipping region, not
				// match it exactly.
				Assert.True(expected[i].Geometry.ClippingRegion.Contains(actual[i].Geometry.GetPosition()));
			}
		}

		[Fact]
		public void AirspaceTextAndBinaryFilesLoadAndSaveBackEqual()
		{
			AirspaceEntity[] airspaces = Load(AirspaceText);

			// The CTR has no REF line, so its identifier loads as an empty string.
			Assert.Equal(new string[] { "EGTT", "EGD001", "" }, Array.ConvertAll(airspaces, a => a.Identifier));
			// TOPS=FL245 becomes a flight level position of 245.
			Assert.Equal(new VerticalPosition(VerticalPositionType.FlightLevel, 245), airspaces[0].VerticalGeometry.Top);
			CircleGeometry circle = Assert.IsType<CircleGeometry>(airspaces[1].Geometry);
			Assert.Equal(3, circle.Radius);
			Assert.Equal(AirspaceActive.WeekDay, airspaces[1].Active);
			ComplexGeometry outline = Assert.IsType<ComplexGeometry>(airspaces[2].Geometry);
			// Step 0 is the first POINT, so the CLOCKWISE line becomes step 1.
			ComplexGeometryArcStep arc = Assert.IsType<ComplexGeometryArcStep>(outline.Steps[1]);
			Assert.True(arc.Clockwise);
			Assert.Equal(AirspaceClassification.G, airspaces[2].Classification);
			string unknownSection = "TYPE=BALLOON\n" +
				"TITLE=One\nBASE=SFC\nTOPS=2000\nPOINT=N510000 W0010000\nPOINT=N511000 W0010000\nPOINT=N511000 W0005000\n" +
				"TITLE=Two\nBASE=SFC\nTOPS=2000\nPOINT=N520000 W0010000\nPOINT=N521000 W0010000\nPOINT=N521000 W0005000\n";
			// A section of unknown TYPE is skipped together with both of its airspaces, which
			// leaves the count at 3 instead of 5.
			Assert.Equal(3, Load(AirspaceText + unknownSection).Length);

			MemoryStream text = new MemoryStream();
			AirspaceLoader.SaveAirspace(text, airspaces);
			AssertSameAirspace(airspaces, Load(Encoding.UTF8.GetString(text.ToArray())));

			MemoryStream binary = new MemoryStream();
			AirspaceLoader.WriteBinaryAirspace(airspaces, binary);
			// The stream is rewound after writing because the binary loader reads from the current
			// position.
			binary.Position = 0;
			AssertSameAirspace(airspaces, AirspaceLoader.LoadBinaryData(binary).Entities);
		}

		[Fact]
		public void TheManagerFindsAirspaceFirsAndRadioServices()
		{
			AirspaceManager manager = new AirspaceManager(new MapDataManager());
			// The aerodrome manager below holds one aerodrome at EGAA with an APP frequency, which
			// the CTR's RADIO=EGAA APP line can be matched against.
			manager.AddPackage(new EntityPackage<AirspaceEntity>(Load(AirspaceText)));
			AerodromeManager aerodromes = new AerodromeManager(new MapDataManager());
			aerodromes.AddPackage(new EntityPackage<Aerodrome>(new Aerodrome[] { AerodromeTests.CreateAerodrome("Alpha", "EGAA", -1, 52) }));
			aerodromes.FindByIcao(IcaoEntity.GetIcaoEntity("EGAA")).Frequencies.Add(new RadioStation("APP", "Alpha Approach", 120.1m, 20, null));

			Assert.Equal("Test Range", Assert.Single(manager.FindAirspace("EGD001")).Name);
			// (-1, 52) lies inside the FIR polygon, which spans 50 to 56 north and 6 west to 2
			// east. (10, 52) lies east of it.
			Assert.Equal(IcaoEntity.GetIcaoEntity("EGTT"), manager.GetFirFromPoint(new EarthPosition(-1, 52)));
			Assert.Null(manager.GetFirFromPoint(new EarthPosition(10, 52)));
			// The CTR's radio line resolves to 120.1. The danger area's RADIO=EGTT INFO names no
			// aerodrome held by the manager, so it produces the single warning.
			List<string> warnings = new List<string>(manager.PopulateRadioServices(aerodromes, true));
			// Enumeration follows file order, so index 2 is the CTR.
			AirspaceEntity ctr = new List<AirspaceEntity>(manager)[2];
			Assert.Equal(120.1m, Assert.Single(ctr.RadioStations).Frequency);
			Assert.Contains("airfield EGTT not found", Assert.Single(warnings));
		}

		[Fact]
		public void AnUnknownKeyIsRefused()
		{
			// HEIGHT is not a recognised key, so loading throws.
			Assert.ThrowsAny<Exception>(delegate { Load("TYPE=FIR\nTITLE=Nowhere\nHEIGHT=5000\n"); });
		}
	}
}
