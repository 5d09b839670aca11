using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Delegates a method which returns the altitude at a given position.
	/// </summary>
	public delegate float GetAltitudeDelegate(PenetrationCalculationParameters parameters, EarthPosition position, double distance);

	/// <summary>
	/// Works out what a route passes: walking each route of the parameters in steps, with the
	/// altitude the parameters give, it finds the airspace it crosses and where it is inside its
	/// vertical limits, the positioned entities it passes and on which side, and the terrain below
	/// with each route's minimum safe altitude. Run it off the UI thread; the results reach the
	/// data supply's SignalCalculationComplete through its Invoke, unless the calculation is
	/// cancelled first.
	/// </summary>
	public class PenetrationCalculation
	{
		/// <summary>
		/// The length of a step along the route in nautical miles.
		/// </summary>
		public const double StepDistance = 0.1;

		/// <summary>
		/// How far from the track, in nautical miles, a positioned entity is still passed.
		/// </summary>
		public const double PassingDistance = 10;

		PenetrationCalculationParameters parameters;
		IPenetrationDataSupply dataSupply;

		public PenetrationCalculation(PenetrationCalculationParameters parameters, IPenetrationDataSupply dataSupply)
		{
			this.parameters = parameters;
			this.dataSupply = dataSupply;
		}

		/// <summary>
		/// An airspace being crossed, with the stretch inside its vertical limits that is open.
		/// </summary>
		class Crossing
		{
			public PassedGeometryEntity<AirspaceEntity> Passed;
			public List<PassedEntityPenetration> Penetrations = new List<PassedEntityPenetration>();
			public PassedEntityPenetration Open;
		}

		/// <summary>
		/// The point of the route nearest to a positioned entity so far.
		/// </summary>
		class Approach
		{
			public double Distance = double.MaxValue;
			public double DistanceAlongRoute;
			public double Track;
			public double Altitude;
			public EarthPosition Point;
		}

		bool Cancelled
		{
			get { return this.parameters.CancellationToken != null && this.parameters.CancellationToken.Cancelled; }
		}

		public void Run()
		{
			CourseBase[] routes = this.parameters.Routes;
			List<AirspaceEntity> airspace = new List<AirspaceEntity>(this.parameters.Airspace ?? new AirspaceEntity[0]);
			List<Entity> entities = new List<Entity>(this.parameters.PositionedEntities ?? new Entity[0]);
			Crossing[] crossings = new Crossing[airspace.Count];
			Approach[] approaches = new Approach[entities.Count];
			for (int i = 0; i < approaches.Length; i++)
				approaches[i] = new Approach();
			List<PassedGeometryEntity<AirspaceEntity>> passed = new List<PassedGeometryEntity<AirspaceEntity>>();
			EnrouteElevationEntry[][] elevations = new EnrouteElevationEntry[routes.Length][];
			float[] msa = new float[routes.Length];

			// The route lengths summed can put the end of a planned route's flight model (the
			// destination) a rounding unit beyond the model's own length: its altitude is asked for
			// just within it.
			PlannedRouteParameters planned = this.parameters as PlannedRouteParameters;
			double modelEnd = planned != null && planned.VerticalNavigation != null ? planned.StartBufferDistance + planned.VerticalNavigation.TotalDistance : double.NaN;
			double routeStart = 0;
			for (int routeIndex = 0; routeIndex < routes.Length; routeIndex++)
			{
				CourseBase route = routes[routeIndex];
				int steps = Math.Max(1, (int)Math.Ceiling(route.Distance / StepDistance));
				List<EnrouteElevationEntry> profile = new List<EnrouteElevationEntry>(steps + 1);
				float highest = float.NaN;
				for (int step = 0; step <= steps; step++)
				{
					if (this.Cancelled)
						return;
					double along = route.Distance * step / steps;
					double distance = routeStart + along;
					EarthPosition position = route.GetPositionAtFraction((double)step / steps);
					double track = GreatCircle.CalculateHeading(position, route.GetPositionAtFraction(Math.Min(1.0, (double)(step + 1) / steps)));
					if (step == steps)
						track = GreatCircle.CalculateHeading(route.GetPositionAtFraction((double)(step - 1) / steps), position);
					double altitudeDistance = Math.Abs(distance - modelEnd) < 1e-6 ? modelEnd - 1e-6 : distance;
					double altitude = this.parameters.GetAltitude != null ? this.parameters.GetAltitude(this.parameters, position, altitudeDistance) : 0;
					float ground = this.GetGroundElevation(position);
					if (!float.IsNaN(ground))
						highest = float.IsNaN(highest) ? ground : Math.Max(highest, ground);
					EnrouteElevationEntry entry = new EnrouteElevationEntry();
					entry.RouteIndex = routeIndex;
					entry.Distance = (float)distance;
					entry.MaximumElevation = ground;
					profile.Add(entry);

					for (int i = 0; i < airspace.Count; i++)
						crossings[i] = this.UpdateCrossing(crossings[i], airspace[i], position, distance, altitude, float.IsNaN(ground) ? 0 : ground, passed);
					for (int i = 0; i < entities.Count; i++)
					{
						double fromTrack = GreatCircle.CalculateDistance(position, entities[i].Position);
						if (fromTrack < approaches[i].Distance)
						{
							approaches[i].Distance = fromTrack;
							approaches[i].DistanceAlongRoute = distance;
							approaches[i].Track = track;
							approaches[i].Altitude = altitude;
							approaches[i].Point = position;
						}
					}
				}
				elevations[routeIndex] = profile.ToArray();
				// The minimum safe altitude clears the highest terrain by 1000 ft, rounded up to
				// the next 100 ft.
				msa[routeIndex] = float.IsNaN(highest) ? float.NaN : (float)(Math.Ceiling((highest + 1000) / 100.0) * 100);
				routeStart += route.Distance;
			}

			// Airspace still crossed at the end of the route ends after it.
			for (int i = 0; i < crossings.Length; i++)
			{
				if (crossings[i] != null)
				{
					this.CloseCrossing(crossings[i], routeStart, passed);
					crossings[i].Passed.EndsAfterRouteFinishes = true;
				}
			}

			PenetrationCalculationResults results = new PenetrationCalculationResults();
			results.Parameters = this.parameters;
			results.GeometryEntityResults = passed;
			results.SpotEntityResults = this.GetPassedEntities(entities, approaches);
			results.Msa = msa;
			results.EnrouteElevations = elevations;
			this.dataSupply.Invoke(delegate { this.dataSupply.SignalCalculationComplete(results); });
		}

		float GetGroundElevation(EarthPosition position)
		{
			TerrainElevationProvider terrain = this.dataSupply.TerrainElevation;
			return terrain == null ? float.NaN : (float)terrain.GetPreciseElevationFeet(position);
		}

		static bool IsInside(AirspaceEntity airspace, EarthPosition position)
		{
			if (!airspace.Geometry.ClippingRegion.Contains(position))
				return false;
			CircleGeometry circle = airspace.Geometry as CircleGeometry;
			if (circle != null)
				return GreatCircle.CalculateDistance(circle.Centre, position) <= circle.Radius;
			if (airspace.Geometry is PolylineGeometry)
				return false;
			EarthPosition[] outline = airspace.Geometry.GetPoints();
			return outline != null && GeometryUtilities.PointInPolygon(outline, position);
		}

		/// <summary>
		/// Follows one airspace at one step: where the route enters and leaves it, and within it
		/// where the altitude is inside its vertical limits.
		/// </summary>
		Crossing UpdateCrossing(Crossing crossing, AirspaceEntity airspace, EarthPosition position, double distance, double altitude, float ground, List<PassedGeometryEntity<AirspaceEntity>> passed)
		{
			if (!IsInside(airspace, position))
			{
				if (crossing != null)
					this.CloseCrossing(crossing, distance, passed);
				return null;
			}
			if (crossing == null)
			{
				crossing = new Crossing();
				crossing.Passed = new PassedGeometryEntity<AirspaceEntity>(airspace, distance);
			}
			VerticalGeometry limits = airspace.VerticalGeometry;
			double bottom = limits != null ? limits.Bottom.GetAltitude(ground) : double.MinValue;
			double top = limits != null ? limits.Top.GetAltitude(ground) : double.MaxValue;
			bool within = altitude >= bottom && altitude <= top;
			if (within && crossing.Open == null)
			{
				crossing.Open = new PassedEntityPenetration(distance, bottom, top);
				crossing.Penetrations.Add(crossing.Open);
			}
			else if (!within && crossing.Open != null)
			{
				crossing.Open.Finish(distance);
				crossing.Open = null;
			}
			return crossing;
		}

		void CloseCrossing(Crossing crossing, double distance, List<PassedGeometryEntity<AirspaceEntity>> passed)
		{
			if (crossing.Open != null)
				crossing.Open.Finish(distance);
			crossing.Passed.EndsDistance = distance;
			crossing.Passed.Penetrations = crossing.Penetrations.ToArray();
			passed.Add(crossing.Passed);
		}

		/// <summary>
		/// The entities whose nearest point of the route is within the passing distance, in
		/// order along the route; an obstruction whose top reaches the aircraft's altitude there
		/// is a danger.
		/// </summary>
		List<PassedPositionedEntity> GetPassedEntities(List<Entity> entities, Approach[] approaches)
		{
			List<PassedPositionedEntity> result = new List<PassedPositionedEntity>();
			for (int i = 0; i < entities.Count; i++)
			{
				Approach approach = approaches[i];
				if (approach.Distance > PassingDistance)
					continue;
				double turn = BearingUtilities.GetDifference(approach.Track, GreatCircle.CalculateHeading(approach.Point, entities[i].Position));
				Obstruction obstruction = entities[i] as Obstruction;
				bool danger = obstruction != null && obstruction.Altitude >= approach.Altitude;
				result.Add(new PassedPositionedEntity(entities[i], approach.DistanceAlongRoute, approach.Distance,
					turn < 0 ? PassingSide.Left : PassingSide.Right, approach.Point, danger));
			}
			result.Sort(delegate(PassedPositionedEntity a, PassedPositionedEntity b) { return a.DistanceAlongRoute.CompareTo(b.DistanceAlongRoute); });
			return result;
		}
	}
}
