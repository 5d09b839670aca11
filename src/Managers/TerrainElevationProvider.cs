namespace Garvelix.Aviation.Managers
{
	using System;

	using Garvelix.Mapping;

	/// <summary>
	/// The terrain elevation of the terrain folder: SRTM30 tiles (.DEM) for the world and, where
	/// installed, SRTM3 tiles (.hgt) for detail. Tiles found missing are not looked for again until
	/// the program tells of new tiles with NotifyTerrainDataAvailabilityChanged.
	/// </summary>
	public class TerrainElevationProvider : IDisposable
	{
		MessageLog messageLog;
		Srtm30Dem srtm30;
		Srtm3Dem srtm3;

		public event EventHandler TerrainDataAvailabilityChanged;

		public TerrainElevationProvider(MessageLog messageLog, string dataPath)
		{
			this.messageLog = messageLog;
			this.srtm30 = new Srtm30Dem(dataPath);
			this.srtm3 = new Srtm3Dem(dataPath);
		}

		public Srtm30Dem Srtm30
		{
			get { return this.srtm30; }
		}

		public Srtm3Dem Srtm3
		{
			get { return this.srtm3; }
		}

		/// <summary>
		/// The elevation in feet from an SRTM3 tile where one covers the position, else from
		/// SRTM30; NaN where neither has data.
		/// </summary>
		public double GetPreciseElevationFeet(EarthPosition position)
		{
			if (this.srtm3.IsTileInstalled(position))
			{
				double result = this.srtm3.GetInterpolatedElevationFeet(position);
				if (!double.IsNaN(result))
					return result;
			}
			return this.srtm30.GetInterpolatedElevationFeet(position);
		}

		/// <summary>
		/// Rounds an elevation to the nearest 10 feet, as charts give it; NaN stays NaN.
		/// </summary>
		public static double SimplifyElevation(double elevationFeet)
		{
			return Math.Round(elevationFeet / 10.0) * 10.0;
		}

		/// <summary>
		/// A provider for reading many elevations around a tile centre, at the detail that the
		/// spacing of the readings (in arc minutes) calls for.
		/// </summary>
		public InterpolatedTerrainElevationProvider CreateInterpolatedProvider(EarthPosition tileCentre, double arcSpacingMinutes)
		{
			return new InterpolatedTerrainElevationProvider(this, tileCentre, arcSpacingMinutes);
		}

		/// <summary>
		/// Tells that tiles were added to or removed from the terrain folder (after a download,
		/// say): both models look at the folder again and TerrainDataAvailabilityChanged is raised.
		/// </summary>
		public void NotifyTerrainDataAvailabilityChanged()
		{
			this.srtm30.NotifyTerrainDataAvailabilityChanged();
			this.srtm3.NotifyTerrainDataAvailabilityChanged();
			if (this.messageLog != null)
				this.messageLog.ShowMessage(new Message("Terrain data changed", MessageSeverity.Information));
			EventHandler handler = this.TerrainDataAvailabilityChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			this.srtm30.Dispose();
			this.srtm3.Dispose();
		}
	}
}
