namespace Garvelix.Aviation.Managers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security;

    using Garvelix.Mapping;

    /// <summary>
    /// Represents a 40x50 degree piece of SRTM30 data
    /// SRTM30 (GTOPO30) data is stored in .DEM files, each of which contains a 40x50
    /// degree globe section.  Each file contains 6000x4800 short values (16 bit signed) in row-major order. 
    /// The byte and word ordering of .DEM files is MSB first (Motorola/Sun/Mac/RISC etc.) order.
    /// The integer values represent metres above mean sea level.
    /// Voids in the original GTOPO30 data are flagged with -32768 which is the minimum integer value of 16 bit signed integers.
    /// All other values are non-negative and range from 0 to 8752.
    /// </summary>
    class Srtm30Tile : IDisposable
    {
        /// <summary>
        /// A file is 6000 rows by 4800 columns of 2-byte values, so 6000 * 4800 * 2 = 57,600,000
        /// bytes, the size Srtm30Dem requires before opening one.
        /// </summary>
        const int ROWS = 6000;
        const int COLS = 4800;

        /// <summary>
        /// Since populating the cache is an expensive operation, we want to minimise the number of times we need to
        /// reset it.  ArcGIS, when reporting the elevation at an airport samples it using a grid of sample points,
        /// so this allows grids of roughly 70x70.
        /// SRTM15 has a cache size of 20000 which works for both ArcGIS and IGO.
        /// </summary>
        const int CACHESIZE = 5000;

        // A single cache of elevation stream data to improve performance of interpolated elevation
        Stream stream;
        /// <summary>
        /// tileX is the west edge and tileY the north edge of the tile in whole degrees, as the row
        /// arithmetic counts down from tileY.
        /// </summary>
        int tileX;
        int tileY;
        /// <summary>
        /// cache1 holds row yPos and cache2 row yPos + 1, so an interpolation along one latitude is
        /// answered from memory without seeking.
        /// </summary>
        SrtmDemCache cache1;
        SrtmDemCache cache2;
        /// <summary>
        /// Keyed by byte offset into the file; cleared completely once it passes CACHESIZE entries
        /// rather than evicting single entries.
        /// </summary>
        Dictionary<int, short> elevationCache;
        bool disposed;
        /// <summary>
        /// The stream, both row caches and the dictionary share one file position and state, so
        /// every read and cache change happens under this lock.
        /// </summary>
        object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the Srtm30Tile class
        /// </summary>
        /// <param name="path">Path to the .DEM file</param>
        /// <param name="tileX">The longitude of the bottom-left corner of the tile in degrees</param>
        /// <param name="tileY">The latitude of the bottom-left corner of the tile in degrees</param>
        /// <exception cref="SecurityException">Thrown when the user does not have required permissions for file oprtaion</exception>
        /// <exception cref="FileNotFoundException">Thrown if file is not found</exception>
        public Srtm30Tile(string path, int tileX, int tileY)
        {
            this.tileX = tileX;
            this.tileY = tileY;

            this.stream = FileSystem.OpenReadStream(path);

            this.elevationCache = new Dictionary<int, short>();
        }

        /// <summary>
        /// Gets and interpolated elevation of terrain at the specified position
        /// </summary>
        /// <param name="position">The location to query</param>
        /// <returns>The elevation in metres</returns>
        public double GetInterpolatedElevationMetres(EarthPosition position)
        {
            // 40 degrees map onto 4800 columns, i.e. 120 samples per degree; 10.5 degrees east of
            // tileX gives column 1260.
            double xPos = (position.LongitudeInDegrees - this.tileX) / 40 * COLS;
            // Rows count southward from tileY: 50 degrees onto 6000 rows, so 1 degree south of the
            // top edge is row 120.
            double yPos = (this.tileY - position.LatitudeInDegrees) / 50 * ROWS;

            // the base value at the cell corners that forms the lower end of the interpolation
            int xCell = (int)xPos;
            int yCell = (int)yPos;
            // the position below the base point that represents the point of interpolation. i.e. the value at 44.5
            // in interpolating between 44 and 45, is based on the 44 point.

            // the square of data we interpolate between
            int yCell1 = yCell + 1;

            // the fractional part of the interpolation
            double xInterp = xPos - xCell;
            double yInterp = yPos - yCell;

            short elev1, elev2;
            this.GetDoubleElevationMetresCore(this.stream, xCell, yCell, out elev1, out elev2);
            short elev3, elev4;
            // On the last row there is no row below, so the same pair is reused and the vertical
            // blend weight has no effect.
            if (yCell1 == ROWS)
            {
                elev4 = elev1;
                elev3 = elev2;
            }
            else
            {
                this.GetDoubleElevationMetresCore(this.stream, xCell, yCell1, out elev4, out elev3);
            }

            // Any void corner makes the whole result NaN; unlike the SRTM3 tile, no partial blend
            // is made from the corners that have data.
            if (elev1 == short.MinValue || elev2 == short.MinValue || elev3 == short.MinValue || elev4 == short.MinValue)
                return double.NaN;

            // use bilinear interpolation
            double height1 = elev1 + xInterp * (elev2 - elev1);
            double height2 = elev4 + xInterp * (elev3 - elev4);
            return height1 + yInterp * (height2 - height1);
        }

        /// <summary>
        /// Gets the maximum elevation of the data arleady in cache as metres.
        /// </summary>
        /// <returns>The maximum elevation in metres</returns>
        internal short GetMaximumElevationMetresFromCache()
        {
            // short.MinValue as the start value matches the void flag, so a row of only voids
            // reports it and the caller skips it.
            short result = short.MinValue;
            if (null != this.cache1)
            {
                // Only cache1 is scanned, which is the row set by the last
                // OptimizeForInterpolationAlongLatitude on this tile.
                foreach (short elevationMetres in this.cache1.Data)
                {
                    result = Math.Max(result, elevationMetres);
                }
            }

            return result;
        }

        void GetDoubleElevationMetresCore(Stream stream, int x, int y, out short elev1, out short elev2)
        {
            lock (this.syncRoot)
            {
                if (this.disposed)
                {
                    elev1 = elev2 = 0;
                    return;
                }

                if (null != this.cache1)
                {
                    // The "- 1" keeps x + 1 inside Data, because a hit returns two neighbouring
                    // samples.
                    if (this.cache1.YPos == y && x >= this.cache1.StartXPos && x < this.cache1.StartXPos + this.cache1.XLength - 1)
                    {
                        elev1 = this.cache1.Data[x - this.cache1.StartXPos];
                        elev2 = this.cache1.Data[x - this.cache1.StartXPos + 1];
                        return;
                    }
                }

                if (null != this.cache2)
                {
                    if (this.cache2.YPos == y && x >= this.cache2.StartXPos && x < this.cache2.StartXPos + this.cache2.XLength - 1)
                    {
                        elev1 = this.cache2.Data[x - this.cache2.StartXPos];
                        elev2 = this.cache2.Data[x - this.cache2.StartXPos + 1];
                        return;
                    }
                }

                // is stored with the *top* at the *bottom*
                int position = (y * COLS * 2) + (x * 2);

                // Four bytes are read so one seek fetches both x and x + 1.
                byte[] data = new byte[4];
                stream.Seek(position, SeekOrigin.Begin);
                stream.Read(data, 0, data.Length);

                elev1 = SwapByteOrder(BitConverter.ToInt16(data, 0));

                // At the east edge the next value would be the start of the next row, so the edge
                // sample is repeated instead.
                if (x == COLS - 1)
                {
                    elev2 = elev1;
                }
                else
                {
                    elev2 = SwapByteOrder(BitConverter.ToInt16(data, 2));
                }

                // -9999 is also treated as void, mapped to short.MinValue so the callers' single
                // void test covers both flags.
                if (elev1 == -9999)
                    elev1 = short.MinValue;
                if (elev2 == -9999)
                    elev2 = short.MinValue;
            }
        }

        /// <summary>
        /// Limits the coverage the interpolation cache to optimize the maximum elevation.
        /// </summary>
        /// <param name="latitudeDegrees">Latitude of the cros-section in degrees</param>
        /// <param name="startLonDegrees">Start longitude of the cros-section in degrees</param>
        /// <param name="finishLonDegrees">Finish longitude of the cros-section in degrees</param>
        public void OptimizeForInterpolationAlongLatitude(float latitudeDegrees, float startLonDegrees, float finishLonDegrees)
        {
            // The requested span is clamped to this tile's 40 degrees so a span crossing several
            // tiles only loads this tile's part.
            startLonDegrees = Math.Max(startLonDegrees, this.tileX);
            finishLonDegrees = Math.Min(finishLonDegrees, this.tileX + 40);

            double lonXPos = (startLonDegrees - this.tileX) / 40 * COLS;
            double latYPos = (this.tileY - latitudeDegrees) / 50 * ROWS;

            int xPos = (int)lonXPos;
            int yPos = (int)latYPos;

            double lonXPos2 = (finishLonDegrees - this.tileX) / 40 * COLS;
            // Rounded up so the last needed column is included; for example 479.2 becomes 480.
            int xPos2 = (int)Math.Ceiling(lonXPos2);

            int yPos2 = yPos + 1;

            // check for wraparound at far right
            if (xPos2 == COLS)
                xPos2--;
            // On the last row there is no row below, so the second cache reuses the same row.
            if (yPos == ROWS - 1)
                yPos2 = yPos;
            // caching
            lock (this.syncRoot)
            {
                // cache1 is kept only if it already covers row yPos and the whole range xPos to
                // xPos2; otherwise it is taken from cache2 or reloaded.
                if (this.cache1 == null || this.cache1.YPos != yPos || this.cache1.StartXPos > xPos || this.cache1.StartXPos + this.cache1.Data.Length < xPos2)
                {
                    if (this.cache2 != null && this.cache2.YPos == yPos && this.cache2.StartXPos <= xPos && this.cache2.StartXPos + this.cache2.Data.Length >= xPos2)
                    {
                        // swap 1 for 2
                        this.cache1 = this.cache2;
                    }
                    else
                    {
                        // reset cache, load data
                        this.cache2 = this.cache1;
                        // The old cache1 moves to cache2 before reloading, so the next check may
                        // still reuse it for the row below.
                        this.cache1 = LoadCache(this.stream, yPos, xPos, xPos2);
                    }
                }

                // Second pass makes sure row yPos2 is cached, loading it only if neither cache
                // already holds it.
                if (this.cache2 == null || this.cache2.YPos != yPos2 || this.cache2.StartXPos > xPos || this.cache2.StartXPos + this.cache2.Data.Length < xPos2)
                {
                    if (this.cache1 != null && this.cache1.YPos == yPos2 && this.cache1.StartXPos <= xPos && this.cache1.StartXPos + this.cache1.Data.Length >= xPos2)
                    {
                        // cache1 already covers yPos2 here (the last row), so a second copy is not
                        // kept.
                        this.cache2 = null;
                    }
                    else
                    {
                        this.cache2 = LoadCache(this.stream, yPos2, xPos, xPos2);
                    }
                }
            }
        }

        static SrtmDemCache LoadCache(Stream stream, int y, int x1, int x2)
        {
            // Two bytes per sample, rows of 4800 samples; row 2, column 10 starts at byte 2*9600 +
            // 20 = 19220.
            int position = (y * COLS * 2) + (x1 * 2);
            stream.Seek(position, SeekOrigin.Begin);
            // Inclusive range: x1 to x2 is x2 - x1 + 1 samples, hence the extra 2 bytes.
            byte[] data = new byte[(x2 - x1) * 2 + 2];
            stream.Read(data, 0, data.Length);

            SrtmDemCache cache = new SrtmDemCache();
            cache.YPos = y;
            cache.StartXPos = x1;
            cache.Data = new short[data.Length / 2];
            // Buffer.BlockCopy skips the BitConverter step
            Buffer.BlockCopy(data, 0, cache.Data, 0, data.Length);
            for (int index = 0; index < cache.Data.Length; ++index)
            {
                cache.Data[index] = SwapByteOrder(cache.Data[index]);
                // -9999 (ocean) is void, as in the direct reads.
                if (cache.Data[index] == -9999)
                    cache.Data[index] = short.MinValue;
            }

            cache.XLength = cache.Data.Length;
            return cache;
        }

        /// <summary>
        /// Gets the elevation of the nearest data point in metres, or double.NaN if no data exists at the specified position
        /// </summary>
        /// <param name="position">The position on the Earth's surface to query</param>
        /// <returns>The elevation in metres</returns>
        public double GetElevationMetres(EarthPosition position)
        {
            double xPos = (position.LongitudeInDegrees - this.tileX) / 40 * COLS;
            double yPos = (this.tileY - position.LatitudeInDegrees) / 50 * ROWS;

            // Nearest sample: rounding, not truncation, picks the closest grid point.
            int x = (int)Math.Round(xPos);
            int y = (int)Math.Round(yPos);

            short elev = this.GetElevationMetresCore(this.stream, x, y);
            if (elev != short.MinValue)
                return elev;

            return double.NaN;
        }

        short GetElevationMetresCore(Stream stream, int x, int y)
        {
            lock (this.syncRoot)
            {
                // Returns 0 after disposal, which callers see as sea level, not as NaN.
                if (this.disposed)
                    return 0;

                // is stored with the *top* at the *bottom*
                int position = (y * COLS * 2) + (x * 2);

                // Check if the elevation has already been cached
                short result;
                if (this.elevationCache.TryGetValue(position, out result))
                    return result;

                // if not, ask file
                try
                {
                    stream.Seek(position, SeekOrigin.Begin);
                }
                catch (Exception ex)
                {
                    // The tile corner and cell are put in the message so a bad position can be
                    // traced to its file and cell.
                    throw new Exception(this.tileX + ", " + this.tileY + ", " + x + ", " + y, ex);
                }

                byte[] data = new byte[2];
                stream.Read(data, 0, data.Length);
                result = SwapByteOrder(BitConverter.ToInt16(data, 0));
                if (result == -9999)
                    result = short.MinValue;

                // cache result
                this.elevationCache[position] = result;

                // cache size check
                if (this.elevationCache.Count > CACHESIZE)
                {
                    // The whole dictionary is dropped at once, which keeps memory bounded at the
                    // cost of reloading every entry.
                    this.elevationCache.Clear();
                }

                return result;
            }
        }

        static short SwapByteOrder(short i)
        {
            // Swaps the two bytes of a 16-bit value to turn the file's big-endian order into the
            // machine's order; 0x1234 becomes 0x3412.
            return (short)(((i & 0xFF) << 8) | ((i >> 8) & 0xFF));
        }

        public void Dispose()
        {
            lock (this.syncRoot)
            {
                // Done under the lock so no read can be mid-seek while the stream closes; later
                // reads see disposed and return zeros.
                this.stream.Dispose();
                this.elevationCache.Clear();

                this.disposed = true;
            }
        }
    }    
}
