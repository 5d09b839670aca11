namespace Garvelix.Aviation.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    using Garvelix.Mapping;

    /// <summary>
    /// Digital elevation model backed by SRTM30 tiles
    /// </summary>
    public class Srtm30Dem : TerrainElevationDemBase
    {
        /// <summary>
        /// Folder holding the .DEM files; names come from GetTileName.
        /// </summary>
        string dataPath;
        /// <summary>
        /// Nine 40-degree columns times four 50-degree rows make up the 36 slots, indexed by column
        /// * 4 + row.
        /// </summary>
        Srtm30Tile[] tiles;
        /// <summary>
        /// Remembers tiles found missing or of the wrong size, so the disk is not checked again
        /// until NotifyTerrainDataAvailabilityChanged.
        /// </summary>
        bool[] absentTiles;
        object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the Srtm30Dem class
        /// </summary>
        /// <param name="dataPath">Path to the .DEM files</param>
        public Srtm30Dem(string dataPath)
        {
            this.dataPath = dataPath;
            this.tiles = new Srtm30Tile[4 * 9];
            this.absentTiles = new bool[4 * 9];
        }

        /// <summary>
        /// Gets the set of SRTM30 tiles that exist and are needed for the specified geometry
        /// </summary>
        /// <param name="geometryEntities">The geometry entities to compute needed digital elevation model tiles</param>
        /// <returns>A list of tile names</returns>
        public static IEnumerable<string> GetTiles(IEnumerable<GeographyEntity> geometryEntities)
        {
            List<string> tiles = new List<string>();

            // Regions with too small an area are skipped without adding any tile.
            foreach (GeometryEntity ge in geometryEntities)
            {
                // test for outer border
                EarthPosition[] outerBorder = ge.Geometry.GetPoints();
                if (null == outerBorder)
                    continue;

                double area = GeometryUtilities.AreaOfPolygon(outerBorder);

                // Steps of half a degree are far finer than the 40 by 50 degree tiles, so every
                // tile a region touches is reached.
                if (area > 0.02)
                {
                    // Obtain (possibly covering) clipping region for object
                    EarthClippingRegion region = ge.Geometry.ClippingRegion;

                    // Walk over clipping region
                    for (double x = region.FurthestWest; x <= region.FurthestEast; x += 0.5)
                    {
                        for (double y = region.FurthestNorth; y >= region.FurthestSouth; y -= 0.5)
                        {
                            // round to nearest 40 degree tile, then convert back so we have an integer
                            int tileX = (int)((x + 180) / 40) * 40 - 180;

                            // round to nearest 50 degree tile, then convert back so we have an integer
                            int tileY = 90 - (((int)((90 - y) / 50)) * 50);

                            // don't include tiles south of 60S
                            if (tileY <= -60)
                                continue;

                            // create the tile name
                            string tile = Srtm30Dem.GetTileName(tileX, tileY);

                            // add to list
                            if (!tiles.Contains(tile))
                                tiles.Add(tile);
                        }
                    }
                }
            }

            // Names have no extension; GetTile appends ".DEM" when it opens a file.
            return tiles;
        }

        /// <summary>
        /// Notifies the object of a change in availability of Dem files on the disk.  This allows
        /// caching of tile validity, which reduces CPU and disk load and improves performance.
        /// </summary>
        public void NotifyTerrainDataAvailabilityChanged()
        {
            // dispose of all tiles
            this.DisposeTiles();

            // reset tracking dictionaries
            for (int i = 0; i < this.absentTiles.Length; ++i)
            {
                // Clearing the flags makes the next query check the disk again for every tile.
                this.absentTiles[i] = false;
            }

            // Forces release of the closed tiles' streams and caches right away rather than
            // waiting for a collection.
            GC.Collect();
        }

        #region GetElevation

        /// <summary>
        /// Gets the maximum terrain elevation in feet above mean sea level in the specified region, or float.NaN if no data exists there.
        /// </summary>
        /// <param name="region">The geographic region to search within</param>
        /// <returns>The maximum elevation in feet above MSL, or float.NaN if no data exists in the region.</returns>
        public float GetMaximumElevation(EarthClippingRegion region)
        {
            // pre-optimize by rounding extents to nearest cell boundary
            float startLatDegrees = (float)Math.Round(region.FurthestNorth * 120d) / 120f;
            float finishLatDegrees = (float)Math.Round(region.FurthestSouth * 120d) / 120f;
            float startLonDegrees = (float)Math.Round(region.FurthestWest * 120d) / 120f;
            float finishLonDegrees = (float)Math.Round(region.FurthestEast * 120d) / 120f;

            // now scan the region finding the maximum elevation
            // since we don't optimize interpolated queries all the time, we don't create a cache to optimize between them, so
            // we will have to make our own caching structure for faster access
            // for each latitude row, cache all data for that area
            float maximumElevationMetres = float.NaN;

            // Steps one row (1/120 degree) south each time; NaN rows are left out, so an all-void
            // region returns NaN.
            for (float latPosition = startLatDegrees; latPosition >= finishLatDegrees; latPosition -= 0.008333334f)
            {
                float rowElevationMetres = this.GetMaximumElevationAlongLatitude(latPosition, startLonDegrees, finishLonDegrees);
                if (!float.IsNaN(rowElevationMetres))
                {
                    // The first value that has data replaces NaN; after that the larger one is
                    // kept.
                    maximumElevationMetres = float.IsNaN(maximumElevationMetres) ? rowElevationMetres : Math.Max(maximumElevationMetres, rowElevationMetres);
                }
            }

            return maximumElevationMetres;
        }

        float GetMaximumElevationAlongLatitude(float latitudeDegrees, float startLonDegrees, float finishLonDegrees)
        {
            float result = float.NaN;

            // start with tile selection all at once
            int tileY = 90 - (((int)((90 - latitudeDegrees) / 50)) * 50);

            // round to nearest 40 degree tile, then convert back so we have an integer
            int tileX1 = (int)((startLonDegrees + 180) / 40) * 40 - 180;
            //  round to nearest 40 degree tile, then convert back so we have an integer
            int tileX2 = (int)((finishLonDegrees + 180) / 40) * 40 - 180;

            // check for wraparound
            if (tileX2 == 180)
                tileX2 = 140;

            // for each tile,
            for (int tileX = tileX1; tileX <= tileX2; tileX++)
            {
                // Tile index: each 40-degree column holds 4 rows; tileX 20, tileY 40 gives 5 * 4 +
                // 1 = 21.
                int i = (tileX + 180) / 40 * 4 + (90 - tileY) / 50;

                Srtm30Tile elevationPage = this.GetTile(tileX, tileY, i);
                if (null != elevationPage)
                {
                    // create index of data we will need for this row

                    // limit to start and finish longitude
                    elevationPage.OptimizeForInterpolationAlongLatitude(latitudeDegrees, startLonDegrees, finishLonDegrees);

                    // Reads only the row just loaded by OptimizeForInterpolationAlongLatitude, so
                    // the call above must come first.
                    short maximumElevationMetres = elevationPage.GetMaximumElevationMetresFromCache();
                    if (maximumElevationMetres != short.MinValue)
                    {
                        // The result is in feet, even though the names and the method above say
                        // metres.
                        float maximumElevationFeet = maximumElevationMetres * 3.28084f;
                        result = float.IsNaN(result) ? maximumElevationFeet : Math.Max(result, maximumElevationFeet);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Caches elevation along a specified latitude in all tiles for the specified X range
        /// </summary>
        /// <param name="latitudeDegrees">The latitude in degrees</param>
        /// <param name="startLonDegrees">The west border to cache</param>
        /// <param name="finishLonDegrees">The east border to cache</param>
        public void OptimizeForInterpolationAlongLatitude(float latitudeDegrees, float startLonDegrees, float finishLonDegrees)
        {
            // start with tile selection all at once
            int tileY = 90 - (((int)((90 - latitudeDegrees) / 50)) * 50);

            // round to nearest 40 degree tile, then convert back so we have an integer
            int tileX1 = (int)((startLonDegrees + 180) / 40) * 40 - 180;
            //  round to nearest 40 degree tile, then convert back so we have an integer
            int tileX2 = (int)((finishLonDegrees + 180) / 40) * 40 - 180;

            // check for wraparound
            if (tileX2 == 180)
                tileX2 = 140;

            // for each tile,
            for (int tileX = tileX1; tileX <= tileX2; tileX++)
            {
                int i = (tileX + 180) / 40 * 4 + (90 - tileY) / 50;

                Srtm30Tile elevationPage = this.GetTile(tileX, tileY, i);
                if (null != elevationPage)
                {
                    // create index of data we will need for this row

                    // limit to start and finish longitude
                    elevationPage.OptimizeForInterpolationAlongLatitude(latitudeDegrees, startLonDegrees, finishLonDegrees);
                }
            }
        }

        /// <summary>
        /// Gets the interpolated elevation in metres above MSL at the specified location
        /// </summary>
        /// <param name="position">The location on the Earth's surface to query</param>
        /// <returns>The elevation in metres, or double.NaN if the location is out of range</returns>
        public override double GetInterpolatedElevationMetres(EarthPosition position)
        {
            // Longitude is checked in radians here, but in degrees in GetElevationMetres; both
            // allow -180 and reject 180.
            if (this.Disposed || position.LongitudeInRadians >= Math.PI || position.LongitudeInRadians < -Math.PI)
                return double.NaN;

            int tileX = (int)((position.LongitudeInDegrees + 180) / 40f) * 40 - 180;
            int tileY = 90 - (((int)((90 - position.LatitudeInDegrees) / 50f)) * 50);

            // check for wraparound
            if (tileX == 180)
                tileX = 140;

            // don't include tiles south of 60S, so clear those
            if (tileY <= -60)
                return double.NaN;

            int tileAddress = (tileX + 180) / 40 * 4 + (90 - tileY) / 50;

            Srtm30Tile tile = this.GetTile(tileX, tileY, tileAddress);
            if (null == tile)
                return double.NaN;
            try
            {
                return tile.GetInterpolatedElevationMetres(position);
            }
            catch (Exception ex)
            {
                // The position is added to the message, and the original exception is kept as the
                // inner exception.
                throw new InvalidOperationException("Failed to get the interpolated terrain elevation at " + position.ToPlainString(), ex);
            }
        }

        /// <summary>
        /// Gets the elevation in metres above MSL at the specified location
        /// </summary>
        /// <param name="position">The location on the Earth's surface to query</param>
        /// <returns>The elevation in metres, or double.NaN if the location is out of range</returns>
        public override double GetElevationMetres(EarthPosition position)
        {
            if (this.Disposed || position.LongitudeInDegrees >= 180 || position.LongitudeInDegrees < -180)
                return double.NaN;

            int tileX = (int)((position.LongitudeInDegrees + 180) / 40f) * 40 - 180;
            int tileY = 90 - (((int)((90 - position.LatitudeInDegrees) / 50f)) * 50);

            // check for wraparound
            if (tileX == 180)
                tileX = 140;

            // don't include tiles south of 60S, so clear those
            if (tileY <= -60)
                return double.NaN;

            int tileAddress = (tileX + 180) / 40 * 4 + (90 - tileY) / 50;

            Srtm30Tile tile = this.GetTile(tileX, tileY, tileAddress);
            if (null == tile)
                return double.NaN;
            return tile.GetElevationMetres(position);
        }

        #endregion

        #region tile management

        /// <summary>
        /// Gets the tile name for the specified X and Y lat/lon values
        /// </summary>
        /// <param name="tileX"></param>
        /// <param name="tileY"></param>
        /// <returns></returns>
        static string GetTileName(int tileX, int tileY)
        {
            // Examples: (-20, 40) gives "W020N40" and (140, -10) gives "E140S10".
            return
                (tileX < 0 ? "W" : "E") + Math.Abs(tileX).ToString("000", CultureInfo.CurrentCulture) +
                (tileY < 0 ? "S" : "N") + Math.Abs(tileY).ToString("00", CultureInfo.CurrentCulture);
        }


        /// <summary>
        /// Gets the tile at the specified address, opening it if it exists on disk and is not open yet
        /// </summary>
        /// <param name="tileX"></param>
        /// <param name="tileY"></param>
        /// <param name="tileAddress"></param>
        /// <returns></returns>
        Srtm30Tile GetTile(int tileX, int tileY, int tileAddress)
        {
            // see if we have an address for this tile
            if (tileAddress < 0 || tileAddress >= this.tiles.Length)
            {
                // Addresses outside the 36 slots, such as a latitude north of 90, return null, so
                // callers report NaN.
                return null;
            }

            // we don't need caching tile paths, since the add/get performance adds up to about the same as the path operations
            // itself. also, we download tiles while running and don't want to have to update the cached list.
            lock (this.syncRoot)
            {
                Srtm30Tile result = this.tiles[tileAddress];
                if (null != result)
                {
                    return result;
                }
                else if (this.absentTiles[tileAddress])
                {
                    return null;
                }
                else
                {
                    string tileName = Srtm30Dem.GetTileName(tileX, tileY);
                    string path = Path.Combine(this.dataPath, tileName + ".DEM");

                    // immediately check to see if the tile exists.
                    if (!FileSystem.FileExists(path) || FileSystem.GetFileSize(path) != 57600000)
                    {
                        this.absentTiles[tileAddress] = true;
                        return null;
                    }

                    try
                    {
                        // create the tile
                        result = new Srtm30Tile(path, tileX, tileY);
                        this.tiles[tileAddress] = result;
                        return result;
                    }
                    catch (IOException)
                    {
                        // Open failures are not marked absent, so the open is tried again on the
                        // next query.
                        return null;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        return null;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Disposes the object immediately. This may or may not reduce memory consumption depending on the garbage collector implementation.
        /// </summary>
        public override void Dispose()
        {
            // base.Dispose sets Disposed first, so queries stop returning data before the tiles
            // are closed.
            if (!this.Disposed)
            {
                base.Dispose();
                this.DisposeTiles();
            }
        }

        /// <summary>
        /// Disposes of all SRTM tiles
        /// </summary>
        void DisposeTiles()
        {
            lock (this.syncRoot)
            {
                for (int i = 0; i < this.tiles.Length; ++i)
                {
                    if (null != this.tiles[i])
                    {
                        this.tiles[i].Dispose();
                        this.tiles[i] = null;
                    }
                }
            }
        }
    }
}
