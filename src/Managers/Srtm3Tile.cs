namespace Garvelix.Aviation.Managers
{
    using System;
    using System.IO;
    using System.Security;

    using Garvelix.Mapping;

    /// <summary>
    /// Represents a 1x1 degree piece of SRTM3 data
    /// SRTM3 data is stored in .HGT files, each of which contains a 1x1
    /// degree globe section.  Each file contains 1201x1201 16-bit signed words in row-major order. 
    /// The byte and word ordering of .HGT files is high byte first (Motorola order), 
    /// and vertical sample order is from north to south (so the first value in the file 
    /// is the elevation at the northwest corner of the tile). All elevations are in
    /// meters, referenced to EGM-96 Mean Sea Level.
    /// The file naming convention is based on the latitude and longitude of the lower left (southwest) corner
    /// of the tile. For example, the file "N37W122.hgt" contains data for a 1 degree 
    /// tile whose southwest corner is at 37 degrees north latitude, 
    /// 122 degrees west longitude. There are no embedded reference system 
    /// headers or map projection definitions, however, HGT files contain no 
    /// "missing" data regions as there are for SRTM-1 and SRTM-3. SRTM world data covers the area from latitudes 56 
    /// South to 60 North, taking land only, as per .map format requirements.
    /// </summary>
    public class Srtm3Tile : IDisposable
    {
        /// <summary>
        /// 1201 samples per side: 1200 intervals per degree plus a shared edge row and column.
        /// </summary>
        const int ROWS = 1201;
        const int COLS = 1201;

        // A single cache of elevation stream data to improve performance of interpolated elevation
        Stream stream;
        int tileX;
        int tileY;
        SrtmDemCache cache1;
        SrtmDemCache cache2;
        bool disposed;
        /// <summary>
        /// One file position and two row caches are shared, so reads and cache changes go through
        /// this lock.
        /// </summary>
        object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the Srtm3Tile class
        /// </summary>
        /// <param name="path">Path to the .DEM file</param>
        /// <param name="tileX">The longitude of the bottom-left corner of the tile in degrees</param>
        /// <param name="tileY">The latitude of the bottom-left corner of the tile in degrees</param>
        /// <exception cref="SecurityException">Thrown when the user does not have required permissions for file oprtaion</exception>
        /// <exception cref="FileNotFoundException">Thrown if file is not found</exception>
        public Srtm3Tile(string path, int tileX, int tileY)
        {
            this.tileX = tileX;
            this.tileY = tileY;

            this.stream = FileSystem.OpenReadStream(path);
        }

        /// <summary>
        /// Gets and interpolated elevation of terrain at the specified position
        /// </summary>
        /// <param name="position">The location to query</param>
        /// <returns>The elevation in metres</returns>
        public double GetInterpolatedElevationMetres(EarthPosition position)
        {
            // 1200 samples per degree measured from the south-west corner; 0.5 degrees east gives
            // column 600.
            double xPos = (position.LongitudeInDegrees - this.tileX) * 1200f;
            // Rows here count northward from tileY, the reverse of the file order; the offset
            // arithmetic flips them.
            double yPos = (position.LatitudeInDegrees - this.tileY) * 1200f;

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
            if (yCell1 == ROWS)
            {
                elev4 = elev1;
                elev3 = elev2;
            }
            else
            {
                this.GetDoubleElevationMetresCore(this.stream, xCell, yCell1, out elev4, out elev3);
            }

            double height1;
            // A void on one side is replaced by the other side's value; only two voids make the
            // edge NaN.
            if (elev1 == short.MinValue && elev2 == short.MinValue)
            {
                height1 = double.NaN;
            }
            else if (elev1 == short.MinValue)
            {
                height1 = elev2;
            }
            else if (elev2 == short.MinValue)
            {
                height1 = elev1;
            }
            else
            {
                height1 = elev1 + xInterp * (elev2 - elev1);
            }

            double height2;
            if (elev3 == short.MinValue && elev4 == short.MinValue)
            {
                height2 = double.NaN;
            }
            else if (elev3 == short.MinValue)
            {
                height2 = elev4;
            }
            else if (elev4 == short.MinValue)
            {
                height2 = elev3;
            }
            else
            {
                height2 = elev4 + xInterp * (elev3 - elev4);
            }

            double result;
            // The same rule again: one missing edge gives the other edge's value, so NaN comes
            // only when all four corners are void.
            if (double.IsNaN(height1) && double.IsNaN(height2))
            {
                result = double.NaN;
            }
            else if (double.IsNaN(height1))
            {
                result = height2;
            }
            else if (double.IsNaN(height2))
            {
                result = height1;
            }
            else
            {
                result = height1 + yInterp * (height2 - height1);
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
                int position = ((ROWS - 1 - y) * COLS * 2) + (x * 2);

                byte[] data = new byte[4];
                stream.Seek(position, SeekOrigin.Begin);
                stream.Read(data, 0, data.Length);

                elev1 = SwapByteOrder(BitConverter.ToInt16(data, 0));

                if (x == COLS - 1)
                {
                    elev2 = elev1;
                }
                else
                {
                    elev2 = SwapByteOrder(BitConverter.ToInt16(data, 2));
                }

                // In this read path -9999 becomes 0 (sea level), unlike the nearest-point read,
                // which reports it as void.
                if (elev1 == -9999)
                    elev1 = 0;
                if (elev2 == -9999)
                    elev2 = 0;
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
            startLonDegrees = Math.Max(startLonDegrees, this.tileX);
            finishLonDegrees = Math.Min(finishLonDegrees, this.tileX + 1);

            double lonXPos = (startLonDegrees - this.tileX) * 1200f;
            double latYPos = (latitudeDegrees - this.tileY) * 1200f;

            int xPos = (int)lonXPos;
            int yPos = (int)latYPos;

            double lonXPos2 = (finishLonDegrees - this.tileX) * 1200f;
            int xPos2 = (int)Math.Ceiling(lonXPos2);

            int yPos2 = yPos + 1;

            // check for wraparound
            if (yPos == ROWS - 1)
                yPos2 = yPos;
            // caching
            lock (this.syncRoot)
            {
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
                        this.cache1 = LoadCache(this.stream, yPos, xPos, xPos2);
                    }
                }

                if (this.cache2 == null || this.cache2.YPos != yPos2 || this.cache2.StartXPos > xPos || this.cache2.StartXPos + this.cache2.Data.Length < xPos2)
                {
                    if (this.cache1 != null && this.cache1.YPos == yPos2 && this.cache1.StartXPos <= xPos && this.cache1.StartXPos + this.cache1.Data.Length >= xPos2)
                    {
                        this.cache2 = null;
                    }
                    else
                    {
                        this.cache2 = LoadCache(this.stream, yPos2, xPos, xPos2);
                    }
                }
            }
        }

        /// <summary>Loads a row (1201 data points) as 16-bit short integers.</summary>
        /// <param name="row">The row.</param>
        /// <returns>A numerical value for each data point in the row.</returns>
        public Int16[] LoadRow(int row)
        {
            // The row argument counts from the north like the file, so it is flipped to the
            // south-based row LoadCache expects; columns 0 to 1200 give all 1201 samples.
            // The shared stream is read under the same lock as the elevation queries.
            lock (this.syncRoot)
            {
                var tile = LoadCache(stream, ROWS - 1 - row, 0, COLS - 1);
                return tile.Data;
            }
        }

        static SrtmDemCache LoadCache(Stream stream, int y, int x1, int x2)
        {
            // Same flip as the point read: cache row y is file row 1200 - y, 2402 bytes per row.
            int position = ((ROWS - 1 - y) * COLS * 2) + (x1 * 2);
            stream.Seek(position, SeekOrigin.Begin);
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
                // -9999 becomes 0, as in the interpolated file read.
                if (cache.Data[index] == -9999)
                    cache.Data[index] = 0;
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
            double xPos = (position.LongitudeInDegrees - this.tileX) * 1200f;
            double yPos = (position.LatitudeInDegrees - this.tileY) * 1200f;

            // Convert.ToInt32 rounds halves to even, so 600.5 becomes 600 and 601.5 becomes 602.
            int x = Convert.ToInt32(xPos);
            int y = Convert.ToInt32(yPos);

            short elev = this.GetElevationMetresCore(this.stream, x, y);
            if (elev != short.MinValue)
                return elev;

            return double.NaN;
        }

        short GetElevationMetresCore(Stream stream, int x, int y)
        {
            lock (this.syncRoot)
            {
                if (this.disposed)
                    return 0;

                // is stored with the *top* at the *bottom*
                int position = ((ROWS - 1 - y) * COLS * 2) + (x * 2);

                // ask file
                stream.Seek(position, SeekOrigin.Begin);
                byte[] data = new byte[2];
                stream.Read(data, 0, data.Length);
                short result = SwapByteOrder(BitConverter.ToInt16(data, 0));
                // -9999 is reported as void here, and GetElevationMetres then returns NaN.
                if (result == -9999)
                    result = short.MinValue;
                return result;
            }
        }

        static short SwapByteOrder(short i)
        {
            return (short)(((i & 0xFF) << 8) | ((i >> 8) & 0xFF));
        }

        /// <summary>Closes the tile.</summary>
        public void Dispose()
        {
            lock (this.syncRoot)
            {
                // Done under the lock so no read is mid-seek; later reads see disposed and return
                // zeros.
                this.stream.Dispose();
                this.disposed = true;
            }
        }
    }
}
