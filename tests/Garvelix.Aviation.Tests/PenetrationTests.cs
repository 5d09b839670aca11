/*
 * Runs PenetrationCalculation on a short eastbound journey and checks the airspace crossings,
 * obstruction passings, terrain profile and MSA it reports. The test class serves as its own
 * IPenetrationDataSupply: Invoke runs callbacks at once, and SignalCalculationComplete stores the
 * results that the assertions read. Create must run before Run, because it builds the data manager
 * whose terrain elevation this supply hands out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class PenetrationTests : IPenetrationDataSupply
	{
		DataManager dataManager;
		PenetrationCalculationResults results;
		WarningThresholdOptions thresholdOptions = new WarningThresholdOptions();
		/// <summary>
		/// A circle of radius 3 round 51.5N 1W, from the surface to 1500, which the default journey
		/// crosses at its midpoint.
		/// </summary>
		AirspaceEntity dangerArea = new AirspaceEntity(AirspaceType.DangerArea, AirspaceClassification.Unknown, AirspaceActive.EveryDay,
			"Range", "EGD099", string.Empty, string.Empty, string.Empty, string.Empty,
			new CircleGeometry(new EarthPosition(-1, 51.5), 3), new VerticalGeometry(VerticalPosition.Surface, new VerticalPosition(1500)));

		public TerrainElevationProvider TerrainElevation
		{
			get { return this.dataManager.TerrainElevation; }
		}

		public WarningThresholdOptions ThresholdOptions
		{
			get { return this.thresholdOptions; }
		}

		/// <summary>
		/// Runs the action at once on the calling thread.
		/// </summary>
		public void Invoke(PelroZoAction method)
		{
			method();
		}

		public void SignalCalculationComplete(PenetrationCalculationResults results)
		{
			// A cancelled run never calls this; the last test checks that by clearing the field
			// first.
			this.results = results;
		}

		/// <summary>
		/// A journey due east along 51.5N from 1.5W (to 0.5W) at the given altitude, past a danger
		/// area centred on 1W (or the airspace given) and an obstruction just north of the track at
		/// 0.8W, over terrain of 300 m at 1W.
		/// </summary>
		PenetrationCalculation Create(int altitude, bool cancel, double finishLongitude = -0.5, AirspaceEntity airspace = null)
		{
			string charts = Directory.CreateTempSubdirectory().FullName;
			// Writes a single elevation of 300 at the cell for 1W, 51.5N, which lies under the
			// middle of the default route.
			TerrainTests.WriteTile(Path.Combine(charts, "W020N90.DEM"), 57600000, new long[] { TerrainTests.Srtm30Offset(-1, 51.5) }, new short[] { 300 });
			this.dataManager = new DataManager(new TestHost(), new MessageLog(), TestData.ResourcesFolder, charts, "");
			// A 1200 ft antenna placed 0.01 degrees of latitude north of the track.
			this.dataManager.ObstructionManager.AddPackage(new EntityPackage<Obstruction>(new Obstruction[] { new Obstruction(new EarthPosition(-0.8, 51.51), 1200, ObstructionType.Antenna, ObstructionLit.Yes) }));
			Journey journey = RouteTests.CreateJourney(new TestDataSupply(), new EarthPosition(-1.5, 51.5), new EarthPosition(finishLongitude, 51.5));
			journey.Level = new VerticalPosition(altitude);
			PlannedRouteParameters parameters = new PlannedRouteParameters(journey, new AirspaceEntity[] { airspace ?? this.dangerArea }, this.dataManager);
			parameters.CancellationToken = new PenetrationCalculationCancellationToken();
			// The token is set before Run is called.
			parameters.CancellationToken.Cancelled = cancel;
			return new PenetrationCalculation(parameters, this);
		}

		[Fact]
		public void ARouteThroughADangerAreaBelowItsTopPenetratesItAndPassesAnObstruction()
		{
			this.Create(1000, false).Run();

			PassedGeometryEntity<AirspaceEntity> crossing = Assert.Single(this.results.GeometryEntityResults);
			Assert.Same(this.dangerArea, crossing.Airspace);
			// The track runs from 1.5W to 0.5W and the area is centred on 1W, so the centre is at
			// half the total distance, and the radius of 3 puts entry and exit 3 on either side of
			// it.
			double centre = this.results.Parameters.TotalDistance / 2;
			Assert.Equal(centre - 3, crossing.BeginsDistance, 0);
			Assert.Equal(centre + 3, crossing.EndsDistance, 0);
			Assert.False(crossing.EndsAfterRouteFinishes);
			PassedEntityPenetration penetration = Assert.Single(crossing.Penetrations);
			Assert.Equal(crossing.BeginsDistance, penetration.EnteredDistance);
			Assert.Equal(crossing.EndsDistance, penetration.ExitedDistance);
			Assert.Equal(1500, penetration.PenetrationPointUpperAltitude);

			PassedPositionedEntity obstruction = Assert.Single(this.results.SpotEntityResults);
			// Flying east, a point north of the track is on the left. 0.01 degrees of latitude is
			// about 0.6 NM, which lies inside 0.5 to 1. The antenna is a danger because at 1200 ft
			// it stands above the 1000 ft level.
			Assert.Equal(PassingSide.Left, obstruction.PassingSide);
			Assert.InRange(obstruction.DistanceFromTrack, 0.5, 1);
			Assert.True(obstruction.Danger);

			EnrouteElevationEntry[] profile = this.results.EnrouteElevations[1];
			// The middle entry holds the 300 m cell converted to feet: 300 × 3.2808399 ≈ 984.
			Assert.Equal(300 * 3.2808399, profile[profile.Length / 2].MaximumElevation, 0);
			Assert.Equal(0, profile[0].MaximumElevation);
			Assert.Equal(2000, this.results.Msa[1]);
		}

		[Fact]
		public void AZoneRoundTheDestinationIsPenetratedOnTheDescentToTheEndOfTheRoute()
		{
			// 7.5 miles, whose lengths summed come out a rounding unit beyond the flight model's.
			AirspaceEntity zone = new AirspaceEntity(AirspaceType.Atz, AirspaceClassification.G, AirspaceActive.EveryDay,
				"Zone", "ATZ", string.Empty, string.Empty, string.Empty, string.Empty,
				new CircleGeometry(new EarthPosition(-1.3, 51.5), 2), new VerticalGeometry(VerticalPosition.Surface, new VerticalPosition(1500)));
			this.Create(4000, false, -1.3, zone).Run();

			PassedGeometryEntity<AirspaceEntity> crossing = Assert.Single(this.results.GeometryEntityResults);
			// The route ends at the zone's centre, so it is still inside the zone when the route
			// finishes, and the exit is reported at the total distance.
			Assert.True(crossing.EndsAfterRouteFinishes);
			PassedEntityPenetration penetration = Assert.Single(crossing.Penetrations);
			Assert.Equal(this.results.Parameters.TotalDistance, penetration.ExitedDistance, 6);
			// With no route, a position along it is Unknown.
			Assert.Equal(EarthPosition.Unknown, new PenetrationCalculationParameters(null, new AirspaceEntity[] { zone }, null, null).GetPosition(1));
		}

		[Fact]
		public void ARouteAboveTheAreaPassesItWithoutPenetratingAndACancelledOneReportsNothing()
		{
			this.Create(4000, false).Run();

			PassedGeometryEntity<AirspaceEntity> crossing = Assert.Single(this.results.GeometryEntityResults);
			// At 4000 ft, above the area's 1500 top, the area is reported as passed but not
			// penetrated, and the 1200 ft obstruction is not a danger.
			Assert.False(crossing.Penetrated);
			Assert.False(Assert.Single(this.results.SpotEntityResults).Danger);

			// Cleared so that results left over from the first run cannot satisfy the null check.
			this.results = null;
			this.Create(1000, true).Run();
			Assert.Null(this.results);
		}
	}
}
