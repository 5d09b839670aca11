using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	/// <summary>
	/// What a journey loads at each loading point of the trip's aircraft (the default value until
	/// one is set), and the fuel left on landing.
	/// </summary>
	public class WeightBalanceFuel
	{
		private Journey journey;
		private Dictionary<LoadingPointBase, double> values;
		private double fuelAtLanding = double.NaN;

		public WeightBalanceFuel(Journey journey)
		{
			this.journey = journey;
			this.values = new Dictionary<LoadingPointBase, double>();
		}

		public double GetLoadingPointValue(LoadingPointBase loadingPoint)
		{
			double value;
			if (this.values.TryGetValue(loadingPoint, out value))
				return value;
			return loadingPoint.DefaultValue;
		}

		/// <summary>
		/// Sets what is loaded at a loading point of the trip's aircraft; a fuel tank takes no more
		/// than its capacity and nothing takes less than zero.
		/// </summary>
		public void SetLoadingPointValue(LoadingPointBase loadingPoint, double value)
		{
			if (!this.journey.Trip.Aircraft.LoadingPoints.Contains(loadingPoint))
				throw new ArgumentOutOfRangeException("loadingPoint");
			FuelLoadingPoint tank = loadingPoint as FuelLoadingPoint;
			if (tank != null)
				value = Math.Min(value, tank.Capacity);
			this.values[loadingPoint] = Math.Max(value, 0);
			this.journey.OnConditionsChanged();
		}

		/// <summary>
		/// The fuel in the tanks less the journey's fuel burn.
		/// </summary>
		public double FuelAtLanding
		{
			get
			{
				if (double.IsNaN(this.fuelAtLanding))
				{
					double fuel = 0;
					foreach (LoadingPointBase loadingPoint in this.journey.Trip.Aircraft.LoadingPoints)
						if (loadingPoint is FuelLoadingPoint)
							fuel += this.GetLoadingPointValue(loadingPoint);
					this.fuelAtLanding = fuel - this.journey.TotalFuel;
				}
				return this.fuelAtLanding;
			}
		}

		/// <summary>
		/// Goes back to the default value at every loading point.
		/// </summary>
		public void Reset()
		{
			this.values.Clear();
			this.InvalidateFuel();
		}

		/// <summary>
		/// Forgets the fuel at landing, after the route or the load changed.
		/// </summary>
		public void InvalidateFuel()
		{
			this.fuelAtLanding = double.NaN;
		}

		/// <summary>
		/// Keeps only the values of loading points that the trip's aircraft still has; a different
		/// aircraft (not only changed properties) starts from its defaults.
		/// </summary>
		public void NotifyTripAircraftChanged(bool properties)
		{
			if (!properties)
			{
				this.values.Clear();
			}
			else
			{
				foreach (LoadingPointBase loadingPoint in new List<LoadingPointBase>(this.values.Keys))
					if (!this.journey.Trip.Aircraft.LoadingPoints.Contains(loadingPoint))
						this.values.Remove(loadingPoint);
			}
			this.InvalidateFuel();
		}
	}
}
