/*
 * Exercises the aircraft model through its public members: the default profile and its
 * interpolated climb rate, a round trip through XML serialization, lookup in a set of aircraft,
 * flight plan equipment codes, change notification with bulk batching, and limits on settings.
 * Tests that need an aircraft build their own, so no state is shared between tests. The Load
 * helper is the only way back from serialized bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class AircraftTests
	{
		[Fact]
		public void TheDefaultProfileInterpolatesItsClimbUpToTheServiceCeiling()
		{
			Aircraft aircraft = new Aircraft("Simple");

			Assert.Equal(new VerticalPosition(3000), aircraft.DefaultLevel);
			Assert.Equal(6, aircraft.LoadingPoints.Count);
			Assert.IsType<FuelLoadingPoint>(aircraft.LoadingPoints.Find("fuel"));
			FlightPerformanceCruiseProfile cruise = aircraft.GetDefaultCruiseProfile();
			// The expected cruise speed is the base speed of 108 scaled by a power of an altitude
			// term, evaluated at 5000. The default cruise profile should therefore give a true
			// airspeed that changes with height. Nine decimal places allow for floating point
			// rounding.
			Assert.Equal(108 / Math.Pow(1 - 6.8755856e-6 * 5000, 2.12794), cruise.GetTrueAirspeed(5000), 9);
			// The climb rate falls linearly from 660 at sea level to 100 at 14300. At 5000 that is
			// 660 - 560 × 5000 / 14300 ≈ 464.2 fpm.
			Assert.Equal(660 + (100 - 660) * 5000 / 14300.0, aircraft.ClimbProfile.GetClimbFpm(5000), 9);
			// At 20000, past the end of the interpolation, the expected rate is held at 100 and
			// not extrapolated further down.
			Assert.Equal(100, aircraft.ClimbProfile.GetClimbFpm(20000));
			Assert.Equal(40, aircraft.ClimbProfile.GetClimbFuel(5000));
			// Descent rates are negative, here 1000 fpm down at the default level of 3000.
			Assert.Equal(-1000, aircraft.DescentProfile.GetDescentFpm(3000));
			// Default is expected to return the same shared instance on each read.
			Assert.Same(Aircraft.Default, Aircraft.Default);
		}

		/// <summary>
		/// MoveToContent puts the reader on the root element before deserialization starts. The
		/// aircraft is created first because DeserializeAircraft fills an existing instance.
		/// </summary>
		static Aircraft Load(byte[] data)
		{
			XmlReader reader = XmlReader.Create(new MemoryStream(data));
			reader.MoveToContent();
			Aircraft aircraft = new Aircraft("Loaded");
			AircraftSerializationServices.DeserializeAircraft(aircraft, reader);
			return aircraft;
		}

		[Fact]
		public void ASavedProfileLoadsBackEqualAndIsFoundInALibrary()
		{
			// Sets each kind of value the round trip must carry: text fields, a flight level
			// default, an extra cruise profile, an extra fuel point and a two-point weight and CoG
			// envelope.
			Aircraft aircraft = new Aircraft("Cessna 172");
			aircraft.Registration = "G-ABCD";
			aircraft.Type = "C172";
			aircraft.ServiceCeiling = 12000;
			aircraft.DefaultLevel = new VerticalPosition(VerticalPositionType.FlightLevel, 55);
			aircraft.AddPerformanceProfile(new FlightPerformanceCruiseProfile("2100 RPM", 95, AirspeedType.True, 28));
			aircraft.LoadingPoints.Add(new FuelLoadingPoint("Aux", 100, 0.5, 10, 50));
			aircraft.WeightCogEnvelope = new List<KeyValuePair<double, double>> { new KeyValuePair<double, double>(84, 600), new KeyValuePair<double, double>(92, 1000) };

			Aircraft loaded = Load(aircraft.Serialize());

			Assert.Equal("G-ABCD", loaded.Registration);
			Assert.Equal("C172", loaded.Type);
			Assert.Equal(aircraft.DefaultLevel, loaded.DefaultLevel);
			Assert.Equal(12000, loaded.ServiceCeiling);
			FlightPerformanceCruiseProfile cruise = loaded.FindCruiseProfile("2100 RPM");
			Assert.Equal(AirspeedType.True, cruise.AirspeedType);
			// A profile given in true airspeed returns the same 95 at any height, here 8000.
			Assert.Equal(95, cruise.GetTrueAirspeed(8000));
			// The climb profile was never set, so 660 shows that the default sea-level rate also
			// survives serialization.
			Assert.Equal(660, loaded.ClimbProfile.FpmSeaLevel);
			FuelLoadingPoint aux = (FuelLoadingPoint)loaded.LoadingPoints.Find("Aux");
			Assert.Equal(50, aux.Capacity);
			Assert.Equal(0.5, aux.LeverArmLat);
			Assert.Equal(aircraft.WeightCogEnvelope, loaded.WeightCogEnvelope);

			bool mismatch;
			// Find passes over the non-matching aircraft and returns the loaded one. Mismatch
			// stays false because every saved value matches.
			Assert.Same(loaded, Aircraft.Find(new Aircraft[] { new Aircraft("Piper"), loaded }, aircraft, out mismatch));
			Assert.False(mismatch);
			// Once HoldingMinutes differs between the two copies, Find is expected to report a
			// mismatch.
			loaded.HoldingMinutes = 30;
			Aircraft.Find(new Aircraft[] { loaded }, aircraft, out mismatch);
			Assert.True(mismatch);
			// An empty envelope must also load back as empty.
			aircraft.WeightCogEnvelope = new List<KeyValuePair<double, double>>();
			Assert.Empty(Load(aircraft.Serialize()).WeightCogEnvelope);
		}

		[Fact]
		public void EquipmentListsReadAndWriteTheFlightPlanCodes()
		{
			AircraftEquipmentList cna = new AircraftEquipmentList();
			// Parse reads letter codes against a given code table. The same table is needed to
			// look up a single item with FindEquipment.
			AircraftEquipmentList.Parse(cna, "SDFGY", AircraftEquipmentList.CommunicationNavigationApproach);
			Assert.True(cna.GetEquipment(AircraftEquipmentList.FindEquipment(AircraftEquipmentList.CommunicationNavigationApproach, "G")));
			Assert.False(cna.GetEquipment(AircraftEquipmentList.FindEquipment(AircraftEquipmentList.CommunicationNavigationApproach, "R")));

			Assert.Equal("SDFGY", SortedCodes(AircraftEquipmentList.GetCnaText(cna)));
			AircraftEquipmentList surveillance = new AircraftEquipmentList();
			// An empty surveillance list is written as N.
			Assert.Equal("N", AircraftEquipmentList.GetSurvText(surveillance));
			AircraftEquipmentList.Parse(surveillance, "S", AircraftEquipmentList.Surveillance);
			Assert.Equal("S", AircraftEquipmentList.GetSurvText(surveillance));
		}

		/// <summary>
		/// Keeps the first letter in place and sorts the rest, so "SGDFY" becomes "SDFGY". The
		/// comparison then does not depend on the order in which the equipment text is written.
		/// </summary>
		static string SortedCodes(string codes)
		{
			char[] letters = codes.Substring(1).ToCharArray();
			Array.Sort(letters);
			return codes.Substring(0, 1) + new string(letters);
		}

		[Fact]
		public void APropertyChangeIsToldOnceAndABulkChangeOnceAtTheEnd()
		{
			Aircraft aircraft = new Aircraft("Cessna 172");
			int changes = 0;
			aircraft.PropertiesChanged += delegate { changes++; };

			aircraft.Registration = "G-WXYZ";
			// Setting the same value again raises nothing, so the count stays at 1.
			aircraft.Registration = "G-WXYZ";
			Assert.Equal(1, changes);

			// Between BeginBulkChanges and EndBulkChanges, changes to the aircraft and to its
			// cruise profile are held back and raised once at the end.
			aircraft.BeginBulkChanges();
			aircraft.Type = "PA28";
			aircraft.ServiceCeiling = 11000;
			aircraft.GetDefaultCruiseProfile().FuelBurn = 30;
			Assert.Equal(1, changes);
			aircraft.EndBulkChanges();
			Assert.Equal(2, changes);

			// Replacing a loading point by index counts as one change. It detaches the old point
			// from the aircraft and attaches the new one.
			LoadingPointBase pilot = aircraft.LoadingPoints[0];
			WeightLoadingPoint instructor = new WeightLoadingPoint("Instructor", 80, 0, 0);
			aircraft.LoadingPoints[0] = instructor;
			Assert.Equal(3, changes);
			Assert.Null(pilot.Aircraft);
			Assert.Same(aircraft, instructor.Aircraft);
		}

		[Fact]
		public void OutOfRangeValuesAreClampedOrRefused()
		{
			Aircraft aircraft = new Aircraft("Cessna 172");

			// ServiceCeiling is capped at 60000, HoldingMinutes is raised to at least 10, and a
			// negative level becomes 0.
			aircraft.ServiceCeiling = 70000;
			Assert.Equal(60000, aircraft.ServiceCeiling);
			aircraft.HoldingMinutes = 5;
			Assert.Equal(10, aircraft.HoldingMinutes);
			aircraft.DefaultLevel = new VerticalPosition(-500);
			Assert.Equal(0, aircraft.DefaultLevel.Value);
			// An invalid level and removal of the default cruise profile throw exceptions instead
			// of being clamped.
			Assert.Throws<ArgumentException>(delegate { aircraft.DefaultLevel = VerticalPosition.Invalid; });
			Assert.Throws<InvalidOperationException>(delegate { aircraft.RemovePerformanceProfile(aircraft.GetDefaultCruiseProfile()); });
		}
	}
}
