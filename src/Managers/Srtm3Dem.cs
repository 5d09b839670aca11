namespace Garvelix.Aviation.Managers
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;

	using Garvelix.Mapping;

	/// <summary>
	/// Digital elevation model backed by SRTM3 tiles: one-degree .hgt files of 1201 by 1201
	/// samples, named by their south-west corner (N37W122.hgt).
	/// </summary>
	public class Srtm3Dem : TerrainElevationDemBase
	{
		/// <summary>
		/// The size of a whole tile file in bytes; a file of another size is not installed.
		/// </summary>
		const long TileFileSize = 1201 * 1201 * 2;

		string dataPath;
		Dictionary<int, Srtm3Tile> tiles;
		HashSet<int> absentTiles;
		object syncRoot = new object();

		public Srtm3Dem(string dataPath)
		{
			this.dataPath = dataPath;
			this.tiles = new Dictionary<int, Srtm3Tile>();
			this.absentTiles = new HashSet<int>();
		}

		/// <summary>
		/// The name of the tile whose south-west corner is at the given whole degrees.
		/// </summary>
		public static string GetTileName(int tileX, int tileY)
		{
			return (tileY < 0 ? "S" : "N") + Math.Abs(tileY).ToString("00", CultureInfo.InvariantCulture) +
				(tileX < 0 ? "W" : "E") + Math.Abs(tileX).ToString("000", CultureInfo.InvariantCulture) + ".hgt";
		}

		/// <summary>
		/// Whether a whole tile that covers the position is on disk.
		/// </summary>
		public bool IsTileInstalled(EarthPosition position)
		{
			return this.GetTile(position) != null;
		}

		public override double GetElevationMetres(EarthPosition position)
		{
			Srtm3Tile tile = this.GetTile(position);
			return tile == null ? double.NaN : tile.GetElevationMetres(position);
		}

		public override double GetInterpolatedElevationMetres(EarthPosition position)
		{
			Srtm3Tile tile = this.GetTile(position);
			return tile == null ? double.NaN : tile.GetInterpolatedElevationMetres(position);
		}

		/// <summary>
		/// Caches elevation along a latitude in every tile between the two longitudes.
		/// </summary>
		public void OptimizeForInterpolationAlongLatitude(float latitudeDegrees, float startLonDegrees, float finishLonDegrees)
		{
			for (int tileX = (int)Math.Floor(startLonDegrees); tileX <= (int)Math.Floor(finishLonDegrees); tileX++)
			{
				Srtm3Tile tile = this.GetTile(new EarthPosition(tileX + 0.5, latitudeDegrees));
				if (tile != null)
					tile.OptimizeForInterpolationAlongLatitude(latitudeDegrees, startLonDegrees, finishLonDegrees);
			}
		}

		/// <summary>
		/// Forgets which tiles were found and missing, so the disk is checked again.
		/// </summary>
		public void NotifyTerrainDataAvailabilityChanged()
		{
			lock (this.syncRoot)
			{
				this.DisposeTiles();
				this.absentTiles.Clear();
			}
		}

		Srtm3Tile GetTile(EarthPosition position)
		{
			if (this.Disposed || !EarthPosition.IsValid(position))
				return null;
			int tileX = (int)Math.Floor(position.LongitudeInDegrees);
			int tileY = (int)Math.Floor(position.LatitudeInDegrees);
			int address = (tileY + 90) * 360 + (tileX + 180);
			lock (this.syncRoot)
			{
				Srtm3Tile tile;
				if (this.tiles.TryGetValue(address, out tile))
					return tile;
				if (this.absentTiles.Contains(address))
					return null;
				string path = Path.Combine(this.dataPath, GetTileName(tileX, tileY));
				if (!FileSystem.FileExists(path) || FileSystem.GetFileSize(path) != TileFileSize)
				{
					this.absentTiles.Add(address);
					return null;
				}
				try
				{
					tile = new Srtm3Tile(path, tileX, tileY);
				}
				catch (IOException)
				{
					return null;
				}
				catch (UnauthorizedAccessException)
				{
					return null;
				}
				this.tiles[address] = tile;
				return tile;
			}
		}

		void DisposeTiles()
		{
			foreach (Srtm3Tile tile in this.tiles.Values)
				tile.Dispose();
			this.tiles.Clear();
		}

		public override void Dispose()
		{
			if (!this.Disposed)
			{
				base.Dispose();
				lock (this.syncRoot)
					this.DisposeTiles();
			}
		}
	}
}
