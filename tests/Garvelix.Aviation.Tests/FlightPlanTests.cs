/*
 * Checks flight plan formatting and parsing in the ATS message text form, the short messages
 * derived from a filed plan, and serialization. CreatePlan fills in every field, including the
 * supplementary items. Each test starts from the same plan and changes only what it checks.
 */
using System;
using Garvelix.Aviation;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class FlightPlanTests
	{
		private static FlightPlan CreatePlan()
		{
			FlightPlan plan = new FlightPlan();
			plan.AircraftIdentification = "GABCD";
			plan.FlightRules = FlightRules.Vfr;
			plan.FlightType = FlightType.General;
			plan.AircraftType = "C172";
			plan.WakeTurbulenceCategory = WakeTurbulenceCategory.Light;
			plan.Equipment1 = "SDFGY";
			plan.Equipment2 = "S";
			plan.DepartureAerodromeIdentifier = "EGCC";
			plan.DepartureTime = new DateTime(2026, 12, 20, 12, 0, 0, DateTimeKind.Utc);
			// Knots and altitude are written as a letter and a zero-padded value: 100 knots as
			// N0100 and level 20 as A020.
			plan.CruisingSpeedType = CruisingSpeedType.Knots;
			plan.CruisingSpeedValue = 100;
			plan.CruisingLevelType = CruisingLevelType.Altitude;
			plan.CruisingLevelValue = 20;
			plan.Route = "DCT WAL DCT";
			plan.DestinationAerodromeIdentifier = "EGJJ";
			plan.EstimatedEnrouteTime = TimeSpan.FromMinutes(90);
			plan.AlternateAerodrome1Identifier = "EGHH";
			plan.Other = "DEP/ROLAT";
			plan.Endurance = TimeSpan.FromHours(4);
			plan.PersonsOnBoard = 2;
			plan.EmergencyRadio.Vhf = true;
			plan.LifeJackets.General = true;
			plan.LifeJackets.Light = true;
			plan.Dinghies.Number = 2;
			plan.Dinghies.Capacity = 12;
			plan.Dinghies.Colour = "orange";
			plan.AircraftColourAndMarkings = "WHITE";
			plan.PilotInCommand = "SMITH";
			return plan;
		}

		[Fact]
		public void WritesFplMessageWithAndWithoutSupplementaryItems()
		{
			FlightPlan plan = CreatePlan();

			// Without an argument only the core items are written. The date of flight is added to
			// item 18 as DOF in two-digit year, month and day.
			Assert.Equal("(FPL-GABCD-VG\r\n-C172/L-SDFGY/S\r\n-EGCC1200\r\n-N0100A020 DCT WAL DCT\r\n-EGJJ0130 EGHH\r\n-DEP/ROLAT DOF/261220)", plan.ToString());
			// ToString(true) appends the supplementary line: endurance as hours and minutes,
			// persons on board, radio, life jackets, dinghies with count, capacity and upper-cased
			// colour, then markings and pilot.
			Assert.EndsWith("DOF/261220\r\n-E/0400 P/2 R/V J/L D/02 012 ORANGE A/WHITE C/SMITH)", plan.ToString(true));
			// A Mach speed is written as M and three digits, so 82 becomes M082.
			plan.CruisingSpeedType = CruisingSpeedType.Mach;
			plan.CruisingSpeedValue = 82;
			Assert.Contains("\r\n-M082A020 DCT", plan.ToString());
		}

		[Fact]
		public void BreaksLinesLongerThanSixtyNineCharactersAndStillParsesBack()
		{
			FlightPlan plan = CreatePlan();
			// This route pushes item 15 past 69 characters, which forces a line break.
			plan.Route = "DCT WAL DCT MCT DCT DTY DCT BPK DCT SAM DCT GWC DCT LAM DCT BIG DCT OCK DCT";

			string text = plan.ToString(true);

			// Every line must be non-empty and at most 69 characters long.
			Assert.All(text.Split("\r\n"), delegate(string line) { Assert.InRange(line.Length, 1, 69); });
			// The first line reaches 66 characters at LAM, and adding " DCT" would make it 70. The
			// break therefore falls at that space, and the next line has no leading dash.
			Assert.Contains("-N0100A020 DCT WAL DCT MCT DCT DTY DCT BPK DCT SAM DCT GWC DCT LAM\r\nDCT BIG DCT OCK DCT\r\n", text);
			// Parsing keeps the break as a newline inside the route, so it is replaced by a space
			// before comparing.
			Assert.Equal(plan.Route, FlightPlan.Parse(text).Route.Replace("\n", " "));
		}

		[Fact]
		public void WritesSplDlaCnlAndArrMessages()
		{
			FlightPlan plan = CreatePlan();

			// SPL keeps identification, departure, destination, item 18 and the supplementary
			// items, and leaves out type, equipment and route.
			Assert.Equal("(SPL-GABCD-EGCC1200\r\n-EGJJ0130 EGHH\r\n-DEP/ROLAT DOF/261220\r\n-E/0400 P/2 R/V J/L D/02 012 ORANGE A/WHITE C/SMITH)", plan.ToSplString());
			// Delay, cancel and arrival messages put a time after one aerodrome and end with the
			// date of flight. Delay uses the new time and cancel the planned one, after departure;
			// arrival uses the arrival time, after the destination.
			Assert.Equal("(DLA-GABCD-EGCC1330-EGJJ-DOF/261220)", plan.CreateDelayMessage(new DateTime(2026, 12, 20, 13, 30, 0, DateTimeKind.Utc)));
			Assert.Equal("(CNL-GABCD-EGCC1200-EGJJ-DOF/261220)", plan.CreateCancelMessage());
			Assert.Equal("(ARR-GABCD-EGCC-EGJJ1335-DOF/261220)", plan.CreateArrivalMessage(new DateTime(2026, 12, 20, 13, 35, 0, DateTimeKind.Utc)));
			// A delay time on a later date than the plan's is refused.
			Assert.Throws<ArgumentException>(delegate { plan.CreateDelayMessage(new DateTime(2026, 12, 21, 9, 0, 0, DateTimeKind.Utc)); });
		}

		[Fact]
		public void ParsesFplTextAndItem18Sections()
		{
			string item18;
			// The out parameter returns item 18 as written. GetItem18Section returns the text
			// after a keyword and slash up to the next section, or null when the keyword is
			// absent.
			FlightPlan plan = FlightPlan.Parse("(FPL-GABCD-VG\r\n-C172/L-SDFGY/S\r\n-EGCC1200\r\n-N0100A020 DCT WAL DCT\r\n-EGJJ0130 EGHH\r\n-DOF/091229 DEP/ROLAT)", out item18);

			Assert.Equal("GABCD", plan.AircraftIdentification);
			Assert.Equal("EGCC", plan.DepartureAerodromeIdentifier);
			Assert.Equal(CruisingLevelType.Altitude, plan.CruisingLevelType);
			Assert.Equal(20, plan.CruisingLevelValue);
			Assert.Equal("DCT WAL DCT", plan.Route);
			Assert.Equal("EGJJ", plan.DestinationAerodromeIdentifier);
			Assert.Equal(TimeSpan.FromMinutes(90), plan.EstimatedEnrouteTime);
			Assert.Equal("DOF/091229 DEP/ROLAT", item18);
			Assert.Equal("091229", FlightPlan.GetItem18Section(item18, "DOF"));
			Assert.Equal("ROLAT", FlightPlan.GetItem18Section(item18, "DEP"));
			Assert.Null(FlightPlan.GetItem18Section(item18, "RMK"));
			// A message that is not an FPL parses to null.
			Assert.Null(FlightPlan.Parse("(CNL-GABCD-EGCC1200-EGJJ)"));
			// M078F350 gives a flight level cruise of 350.
			plan = FlightPlan.Parse("(FPL-GABCD-IS\r\n-B738/M-SDFGY/S\r\n-EGCC1200\r\n-M078F350 DCT WAL DCT\r\n-EGJJ0130\r\n-0)", out item18);
			Assert.Equal(CruisingLevelType.FlightLevel, plan.CruisingLevelType);
			Assert.Equal(350, plan.CruisingLevelValue);
		}

		[Fact]
		public void SerializeAndDeserializeKeepEveryField()
		{
			FlightPlan plan = CreatePlan();

			// The round trip must reproduce the full text, including the supplementary items, and
			// the colour comes back upper-cased.
			FlightPlan loaded = FlightPlan.Deserialize(plan.Serialize());

			Assert.Equal(plan.ToString(true), loaded.ToString(true));
			Assert.Equal(plan.DepartureTime, loaded.DepartureTime);
			Assert.Equal(plan.Endurance, loaded.Endurance);
			Assert.True(loaded.Dinghies.Cover == plan.Dinghies.Cover && loaded.Dinghies.Colour == "ORANGE");
			Assert.True(loaded.LifeJackets.Light && loaded.EmergencyRadio.Vhf && !loaded.EmergencyRadio.Uhf);
			// An empty plan also round trips, giving an empty identification and a zero enroute
			// time.
			FlightPlan draft = FlightPlan.Deserialize(new FlightPlan().Serialize());
			Assert.Equal(string.Empty, draft.AircraftIdentification);
			Assert.Equal(TimeSpan.Zero, draft.EstimatedEnrouteTime);
		}

		[Fact]
		public void RefusesAnIdentificationWithPunctuation()
		{
			FlightPlan plan = CreatePlan();

			// A refused identification leaves the previous value in place.
			Assert.Throws<ArgumentException>(delegate { plan.AircraftIdentification = "G-ABCD"; });
			Assert.Equal("GABCD", plan.AircraftIdentification);
			// A plan missing its required fields formats as a fixed placeholder text.
			Assert.Equal("Invalid Flightplan", new FlightPlan().ToString());
		}
	}
}
