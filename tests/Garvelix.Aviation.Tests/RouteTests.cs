/*
 * Exercises journeys built by CreateJourney over a TestDataSupply, which answers the flight model
 * with a constant wind, terrain at zero, the course type held in a field and declinations from the
 * World Magnetic Model coefficients in the resources folder. Each test builds a fresh Trip, adds
 * turningpoints, then reads legs, totals and the FlightModel. After the supply's fields change,
 * the tests call NotifyDataSupplyChanged or change the takeoff time before reading results again.
 * Other tests cover leg levels, reversing, splitting and joining journeys, XML serialization and a
 * leg's text description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	/// <summary>
	/// Plays the caller's data supply: a fixed wind, flat terrain at sea level, the declination of
	/// the World Magnetic Model.
	/// </summary>
	internal class TestDataSupply : IFlightModelDataSupply
	{
		/// <summary>
		/// Returned unchanged by GetWind for any time, position, altitude and leg; tests assign it
		/// directly to change the wind.
		/// </summary>
		public Velocity Wind = new Velocity(0, 0);
		/// <summary>
		/// Read through the CourseType property; after changing it the test calls
		/// Trip.NotifyDataSupplyChanged so the legs are measured again.
		/// </summary>
		public CourseType Course = CourseType.RhumbLine;
		MagneticDeclination declination;

		public TestDataSupply()
		{
			// Loads the coefficients once from the resources folder that TestData finds by walking
			// up from the build output; every declination call goes to this instance.
			using (Stream stream = File.OpenRead(Path.Combine(TestData.ResourcesFolder, "WMM2015.COF")))
				this.declination = new MagneticDeclination(stream);
		}

		public Velocity GetWind(DateTime time, EarthPosition position, double altitude, RhumbLineLeg leg)
		{
			return this.Wind;
		}

		public double GetAltitude(EarthPosition position)
		{
			// Terrain is zero everywhere, so the flight model's descent ends at an altitude of 0,
			// as the tests check at the finish.
			return 0;
		}

		public double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning)
		{
			return this.declination.CalculateDeclination(date, latitude, longitude, altitude, out warning);
		}

		public CourseType CourseType
		{
			get { return this.Course; }
		}

		/// <summary>
		/// No per-session state is kept, so BeginSession and EndSession do nothing.
		/// </summary>
		public void BeginSession()
		{
		}

		public void EndSession()
		{
		}
	}

	public class RouteTests
	{
		/// <summary>
		/// EarthPosition takes longitude first, then latitude.
		/// </summary>
		internal static readonly EarthPosition London = new EarthPosition(-0.1278, 51.5074);
		internal static readonly EarthPosition Paris = new EarthPosition(2.3522, 48.8566);

		/// <summary>
		/// A new Trip comes with one Journey. The first point given becomes its start and each
		/// later point adds a leg ending there, so a single point gives a journey with no legs. The
		/// takeoff time is fixed in UTC so time-dependent results such as declination stay the same
		/// between runs.
		/// </summary>
		internal static Journey CreateJourney(TestDataSupply supply, params EarthPosition[] points)
		{
			Trip trip = new Trip(supply);
			trip.Aircraft = new Aircraft("Simple Aircraft");
			Journey journey = trip.Journeys[0];
			journey.TakeoffTime = new DateTime(2026, 12, 20, 10, 0, 0, DateTimeKind.Utc);
			foreach (EarthPosition point in points)
				journey.AddTurningpoint(point);
			return journey;
		}

		[Fact]
		public void LegsMeasureByRhumbLineOrGreatCircleAndTellOfChanges()
		{
			TestDataSupply supply = new TestDataSupply();
			Journey journey = CreateJourney(supply, London);
			int changes = 0;
			// Counts RouteChanged events from here on; the journey was built before the handler
			// was attached.
			journey.RouteChanged += delegate { changes++; };

			journey.AddTurningpoint(Paris);
			journey.AddTurningpoint(new EarthPosition(2.3522, 50));
			journey.AddTurningpoint(London);
			// One event per added turningpoint.
			Assert.Equal(3, changes);
			Assert.Equal(185.5, journey.Legs[0].Distance, 1);
			Assert.Equal(149.1, journey.Legs[0].Track, 1);
			// The second leg runs from Paris to a point on the same longitude further north, so
			// its track is due north, 0.
			Assert.Equal(0, journey.Legs[1].Track, 6);
			Assert.Equal(journey.Legs[0].Distance + journey.Legs[1].Distance + journey.Legs[2].Distance, journey.TotalDistance, 9);

			// Switching to great circles moves the initial track from 149.1 to 148.1, while the
			// distance stays 185.5 to one decimal. The reversed journey checks that the distance
			// is the same in either direction.
			supply.Course = CourseType.GreatCircle;
			journey.Trip.NotifyDataSupplyChanged();
			Assert.Equal(185.5, journey.Legs[0].Distance, 1);
			Assert.Equal(148.1, journey.Legs[0].Track, 1);
			Journey back = CreateJourney(supply, Paris, London);
			Assert.Equal(185.5, back.Legs[0].Distance, 1);

			changes = 0;
			// Between BeginBulkChanges and EndBulkChanges, the level change and the added
			// turningpoint are reported as one RouteChanged event.
			journey.BeginBulkChanges();
			journey.Level = new VerticalPosition(VerticalPositionType.FlightLevel, 45);
			journey.AddTurningpoint(Paris);
			journey.EndBulkChanges();
			Assert.Equal(1, changes);
		}

		[Fact]
		public void TheFlightModelGivesTimeAndFuelLongerIntoAHeadwind()
		{
			TestDataSupply supply = new TestDataSupply();
			Journey journey = CreateJourney(supply, London, Paris);
			// A single leg from London to Paris at 5000, in calm air, long enough for climb,
			// cruise and descent.
			journey.Level = new VerticalPosition(5000);

			double distance = journey.TotalDistance;
			TimeSpan calm = journey.TotalTime;
			double fuel = journey.TotalFuel;
			FlightModel model = journey.Model;
			// The model's distance agrees with the journey's.
			Assert.Equal(distance, model.TotalDistance, 6);
			// Climb at the climb speed to 5000 ft, cruise at 108 kt indicated, descend at 95 kt.
			Assert.InRange(calm.TotalMinutes, 80, 105);
			// 40 an hour in the climb, 35 in the cruise and 20 in the descent.
			Assert.InRange(fuel, 20 * calm.TotalHours, 40 * calm.TotalHours);
			// With one leg, that leg's fuel burn is the whole journey's.
			Assert.Equal(fuel, model.RhumbLineVerticalNavigation[0].FuelBurn, 9);
			// Halfway the aircraft is at cruise level, and at the finish it is back on the flat
			// terrain at 0. Two units after takeoff it is still climbing.
			Assert.Equal(5000, model.GetAltitudeFromDistance(distance / 2), 6);
			Assert.Equal(0, model.GetAltitudeFromDistance(distance), 6);
			Assert.InRange(model.GetAltitudeFromDistance(2), 1, 4999);

			// Time from distance is zero at the start and the full total at the finish. Halfway it
			// falls between 40 and 60 per cent of the total.
			Assert.Equal(TimeSpan.Zero, journey.GetTimeFromDistance(0));
			Assert.Equal(calm.TotalMinutes, journey.GetTimeFromDistance(distance).TotalMinutes, 6);
			Assert.InRange(journey.GetTimeFromDistance(distance / 2).TotalMinutes, calm.TotalMinutes * 0.4, calm.TotalMinutes * 0.6);
			// GetPosition measures along the route, so halfway by distance lands within 0.01 of
			// the leg's midpoint. A distance past the finish gives EarthPosition.Unknown.
			Assert.True(GreatCircle.CalculateDistance(journey.Legs[0].GetPositionAtFraction(0.5), journey.GetPosition(distance / 2)) < 0.01);
			Assert.Equal(EarthPosition.Unknown, journey.GetPosition(distance + 1));

			// The test name calls this a headwind against the leg's track of about 149. The
			// takeoff time is moved before the totals are read again, and time is expected to grow
			// by over ten minutes, with more fuel.
			supply.Wind = new Velocity(150, 20);
			journey.TakeoffTime = journey.TakeoffTime.AddHours(1);
			Assert.True(journey.TotalTime > calm + TimeSpan.FromMinutes(10));
			Assert.True(journey.TotalFuel > fuel);
		}

		[Fact]
		public void AShortHopAndAShortLastLegDescendToTheFinishFromThePathWorkedOutBackwards()
		{
			// The hop ends 9 east of the start at 6500, too short to reach that level. The route
			// runs 20 east then 4.8 north at 4500, so its descent has to begin before the turn.
			EarthPosition start = new EarthPosition(-1, 51.5);
			EarthPosition turn = RhumbLine.CalculatePosition(start, 90, 20);
			Journey hop = CreateJourney(new TestDataSupply(), start, RhumbLine.CalculatePosition(start, 90, 9));
			hop.Level = new VerticalPosition(6500);
			Journey route = CreateJourney(new TestDataSupply(), start, turn, RhumbLine.CalculatePosition(turn, 0, 4.8));
			route.Level = new VerticalPosition(4500);

			FlightModel model = hop.Model;
			// Climbs at 40 an hour until the descent path is met, then descends at 20 an hour.
			Assert.Equal(0, model.GetAltitudeFromDistance(model.TotalDistance), 6);
			Assert.InRange(model.GetAltitudeFromDistance(5.5), 1500, 2500);
			// Fuel strictly between the descent and climb rates, with half a unit of margin on
			// each side, shows the hop both climbs and descends.
			Assert.InRange(model.TotalFuel, 20 * model.TotalTime.TotalHours + 0.5, 40 * model.TotalTime.TotalHours - 0.5);

			model = route.Model;
			// The descent begins on the first leg: the second is all descent.
			Assert.Equal(0, model.GetAltitudeFromDistance(model.TotalDistance), 6);
			// At 15 along the first leg the route is still level at 4500, but by the leg's end at
			// 20 it is between 2000 and 4000.
			Assert.Equal(4500, model.GetAltitudeFromDistance(15), 6);
			Assert.InRange(model.GetAltitudeFromDistance(route.Legs[0].Distance), 2000, 4000);
			RhumbLineLegFlightModel last = model.RhumbLineVerticalNavigation[1];
			// Fuel on the last leg equal to 20 an hour for its time shows it is flown wholly at
			// the descent rate. The two legs' times add up to the journey's.
			Assert.Equal(20 * last.Time.TotalHours, last.FuelBurn, 6);
			Assert.Equal(route.TotalTime, model.RhumbLineVerticalNavigation[0].Time + last.Time);
		}

		[Fact]
		public void LevelsOfLegsAndTheJourney()
		{
			Journey journey = CreateJourney(new TestDataSupply(), London, Paris, new EarthPosition(2.3522, 50), London);
			journey.Level = new VerticalPosition(3000);

			// Leg 1 gets its own level, FL55, while leg 0 keeps the journey's 3000. Legs 1 and 2
			// carry opposite AltitudeChangeDirection values.
			journey.Legs[1].SetNewLevel(new VerticalPosition(VerticalPositionType.FlightLevel, 55));
			Assert.Equal(new VerticalPosition(VerticalPositionType.FlightLevel, 55), journey.Legs[1].EffectiveLevel);
			Assert.Equal(AltitudeChangeDirection.Backward, journey.Legs[1].AltitudeChangeDirection);
			Assert.Equal(AltitudeChangeDirection.Forward, journey.Legs[2].AltitudeChangeDirection);
			Assert.Equal(new VerticalPosition(3000), journey.Legs[0].EffectiveLevel);

			// Setting a leg to the journey's own level drops the leg's level, which then reads as
			// SeaLevel, while its effective level stays 3000.
			journey.Legs[1].SetNewLevel(new VerticalPosition(3000));
			Assert.Equal(VerticalPosition.SeaLevel, journey.Legs[1].Level);
			Assert.Equal(new VerticalPosition(3000), journey.Legs[1].EffectiveLevel);

			Journey single = CreateJourney(new TestDataSupply(), London, Paris);
			// On a one-leg journey, a leg level becomes the journey level.
			single.Legs[0].SetNewLevel(new VerticalPosition(VerticalPositionType.FlightLevel, 65));
			Assert.Equal(new VerticalPosition(VerticalPositionType.FlightLevel, 65), single.Level);
			single.Level = new VerticalPosition(VerticalPositionType.FlightLevel, 40);
			// FL40 is 4000 ft, below the 4550 ft minimum. The level is raised to the flight level
			// that covers the minimum: 4550 / 100 = 45.5, rounded up to FL46.
			single.ApplyMinimumAltitude(4550);
			Assert.Equal(new VerticalPosition(VerticalPositionType.FlightLevel, 46), single.Level);
			// An invalid level is refused with ArgumentException.
			Assert.Throws<ArgumentException>(delegate { single.Level = VerticalPosition.Invalid; });
		}

		[Fact]
		public void DeletingReversingAlternatesAndSplittingAndJoining()
		{
			EarthPosition middle = new EarthPosition(2.3522, 50);
			Journey journey = CreateJourney(new TestDataSupply(), London, middle, Paris);
			// Rhumb-line distance is the same in both directions, so it serves as the expected
			// value after the journey is reversed.
			double direct = RhumbLine.CalculateDistance(London, Paris);

			// Reversal gives Paris, middle, London. Deleting the first leg's finish (middle)
			// leaves the single leg Paris to London.
			journey.Reverse();
			Assert.Equal(Paris, journey.Start.Position);
			Assert.Equal(London, journey.FinishPosition);
			journey.DeleteTurningpoint(journey.Legs[0].Finish, false);
			Assert.Single(journey.Legs);
			Assert.Equal(direct, journey.TotalDistance, 6);

			// The alternate leg runs from the finish, London, to middle, and its distance adds to
			// TotalDistanceWithAlternate.
			journey.Alternate = new RhumbLineLeg(new Turningpoint(middle));
			Assert.True(journey.HasAlternate);
			Assert.Equal(direct + RhumbLine.CalculateDistance(London, middle), journey.TotalDistanceWithAlternate, 6);

			// AddTurningpoint returns the new turningpoint. The route is now Paris, London, Paris,
			// middle, and the returned turningpoint ends leg 1.
			Turningpoint split = journey.AddTurningpoint(Paris);
			journey.AddTurningpoint(middle);
			Trip trip = journey.Trip;
			Assert.Equal(split, journey.Legs[1].Finish);
			// Splitting there keeps Paris, London, Paris in the first journey and starts a second
			// journey at Paris ending at middle; the split point appears in both.
			trip.SplitJourney(split);
			Assert.Equal(2, trip.Journeys.Count);
			Assert.Equal(Paris, trip.Journeys[1].Start.Position);
			Assert.Equal(middle, trip.Journeys[1].FinishPosition);
			Assert.Equal(2, journey.Legs.Count);

			// Joining at the second journey's start merges it back into the first journey object,
			// restoring three legs.
			Journey joined = trip.JoinJourneys(trip.Journeys[1].Start);
			Assert.Same(journey, joined);
			Assert.Single(trip.Journeys);
			Assert.Equal(3, joined.Legs.Count);
			Assert.Equal(middle, joined.FinishPosition);

			// Replacing a leg through the indexer raises one RouteChanged event, attaches the new
			// leg and detaches the old one. Leg 2 now starts from London, so its distance is
			// London to middle.
			RhumbLineLeg replaced = joined.Legs[1];
			int changes = 0;
			joined.RouteChanged += delegate { changes++; };
			joined.Legs[1] = new RhumbLineLeg(new Turningpoint(London));
			Assert.Equal(1, changes);
			Assert.Same(joined, joined.Legs[1].Journey);
			Assert.Null(replaced.Journey);
			Assert.Equal(RhumbLine.CalculateDistance(London, middle), joined.Legs[2].Distance, 6);
		}

		[Fact]
		public void AJourneyIsWrittenWithItsLevelsAirfieldsAndWeightAndBalance()
		{
			Journey journey = CreateJourney(new TestDataSupply(), London, Paris);
			// On this one-leg journey the leg level becomes the journey level, so it is written as
			// the root's Level attribute, FL45.
			journey.Legs[0].SetNewLevel(new VerticalPosition(VerticalPositionType.FlightLevel, 45));
			journey.ReferencedAirfields.AddAirfield(AerodromeTests.CreateAerodrome("Le Bourget", "LFPB", 2.44, 48.97));
			// Pilot and fuel loads are set through the aircraft's loading points, found by name.
			journey.WeightBalanceFuel.SetLoadingPointValue(journey.Trip.Aircraft.LoadingPoints.Find("Pilot"), 85);
			journey.WeightBalanceFuel.SetLoadingPointValue(journey.Trip.Aircraft.LoadingPoints.Find("Fuel"), 500);

			StringWriter text = new StringWriter();
			using (XmlWriter writer = XmlWriter.Create(text))
				Journey.Serialize(journey, writer, "Journey");
			XmlDocument document = new XmlDocument();
			document.LoadXml(text.ToString());
			XmlElement root = document.DocumentElement;

			Assert.Equal(London.ToPlainString(), root.GetAttribute("Start"));
			Assert.Equal("FL45", root.GetAttribute("Level"));
			XmlElement leg = (XmlElement)root.SelectSingleNode("RhumbLineRoute");
			Assert.Equal(Paris.ToPlainString(), leg.GetAttribute("To"));
			Assert.Equal("LFPB", ((XmlElement)root.SelectSingleNode("ReferencedAirfields/Airfield")).GetAttribute("ICAO"));
			Assert.Equal(85, double.Parse(((XmlElement)root.SelectSingleNode("WeightBalance/LoadingPoint[@Name='Pilot']")).GetAttribute("Weight"), System.Globalization.CultureInfo.InvariantCulture));
			// The fuel set as 500 is written as 182, and landing fuel is that figure less the
			// journey's fuel. Reset then puts the fuel load at 120.
			Assert.Equal(182, double.Parse(((XmlElement)root.SelectSingleNode("WeightBalance/LoadingPoint[@Name='Fuel']")).GetAttribute("Weight"), System.Globalization.CultureInfo.InvariantCulture));
			Assert.Equal(182 - journey.TotalFuel, journey.WeightBalanceFuel.FuelAtLanding, 6);
			journey.WeightBalanceFuel.Reset();
			Assert.Equal(120, journey.WeightBalanceFuel.GetLoadingPointValue(journey.Trip.Aircraft.LoadingPoints.Find("Fuel")));
		}

		[Fact]
		public void ALegDescribesItsTrueAndMagneticTrack()
		{
			// Built over the resources folder with empty strings for the other two folders; it
			// supplies the declination model and formatting for the description.
			DataManager dataManager = new DataManager(new TestHost(), new MessageLog(), TestData.ResourcesFolder, "", "");
			Journey journey = CreateJourney(new TestDataSupply(), London, Paris);
			journey.Level = new VerticalPosition(3000);
			RhumbLineLeg leg = journey.Legs[0];
			EarthPosition middle = leg.GetPositionAtFraction(0.5);
			MagneticDeclinationWarning warning;
			// Declination is taken at the leg's midpoint, at sea level and the current time. The
			// description should show the magnetic track as the true track less this value.
			float declination = dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)middle.LatitudeInDegrees, (float)middle.LongitudeInDegrees, 0, out warning);

			string description = leg.ToString(EntityInformationFormattingType.PlainText, dataManager);

			Assert.StartsWith("Route Leg from ", description);
			Assert.Contains("Track: " + FormattingOptions.Default.FormatAngle(leg.Track) + "T, " + FormattingOptions.Default.FormatAngle(leg.Track - declination) + "M", description);
			Assert.Contains("Planned Level: 3000 ft", description);
		}

		[Fact]
		public void AddingThePointTheJourneyEndsAtGivesNoLeg()
		{
			Journey journey = CreateJourney(new TestDataSupply(), London, Paris);

			// Adding the point the journey already finishes at adds no leg and returns null.
			Assert.Null(journey.AddTurningpoint(Paris));
			Assert.Single(journey.Legs);
		}
	}
}
