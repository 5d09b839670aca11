using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather.Forecasts
{
    /// <summary>
    /// <para>A contiguous grid of points, arranged by latitude and longitude.</para>
    /// </summary>
    class LatLonGridModel
    {
        /// <param name="firstPointLongitude">Longitude of the center of the first
        /// grid point.</param>
        /// <param name="firstPointLatitude">Latitude of the center of the first
        /// grid point.</param>
        /// <param name="longitudePointCount">Number of grid points going down the
        /// longitude axis.  This count includes the first and last points.</param>
        /// <param name="latitudePointCount">Number of grid  points going down the
        /// latitude axis.  This count includes the first and last points.</param>
        /// <param name="longitudeIncrement">The amount you have to add to each longitude
        /// value to get the next longitude value.</param>
        /// <param name="latitudeIncrement">The amount you have to add to each latitude
        /// value to get the next latitude value.</param>
        public LatLonGridModel(double firstPointLongitude, double firstPointLatitude,
            int longitudePointCount, int latitudePointCount,
            double longitudeIncrement, double latitudeIncrement)
        {
            this.firstPointLongitude = firstPointLongitude;
            this.firstPointLatitude = firstPointLatitude;
            this.longitudePointCount = longitudePointCount;
            this.latitudePointCount = latitudePointCount;
            this.longitudeIncrement = longitudeIncrement;
            this.latitudeIncrement = latitudeIncrement;

            // The last point is derived rather than stored. Example: first -180, 360 points and an
            // increment of 1 give 179.
            this.lastPointLongitude = firstPointLongitude + (longitudePointCount - 1) * longitudeIncrement;
            this.lastPointLatitude = firstPointLatitude + (latitudePointCount - 1) * latitudeIncrement;
        }

        private double firstPointLongitude;
        private double firstPointLatitude;
        private int longitudePointCount;
        private int latitudePointCount;
        private double longitudeIncrement;
        private double latitudeIncrement;

        private double lastPointLongitude;
        private double lastPointLatitude;

        /// <summary>
        /// Longitude of the center of the first grid point.
        /// </summary>
        public double FirstPointLongitude
        {
            get { return this.firstPointLongitude; }
        }

        /// <summary>
        /// Latitude of the center of the first grid point.
        /// </summary>
        public double FirstPointLatitude
        {
            get { return this.firstPointLatitude; }
        }

        /// <summary>
        /// Number of grid points going down the longitude axis.  This count includes
        /// the first and last points.
        /// </summary>
        public int LongitudePointCount
        {
            get { return this.longitudePointCount; }
        }

        /// <summary>
        /// Number of grid  points going down the latitude axis.  This count includes
        /// the first and last points.
        /// </summary>
        public int LatitudePointCount
        {
            get { return this.latitudePointCount; }
        }

        /// <summary>
        /// The amount you have to add to each longitude value to get the next
        /// longitude value.
        /// </summary>
        public double LongitudeIncrement
        {
            get { return this.longitudeIncrement; }
        }

        /// <summary>
        /// The amount you have to add to each latitude value to get the next
        /// latitude value.
        /// </summary>
        public double LatitudeIncrement
        {
            get { return this.latitudeIncrement; }
        }

        /// <summary>
        /// Returns the grid inidices to interpolate between for an arbitrary point.
        /// </summary>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <param name="bottomLeftIndex"></param>
        /// <param name="topLeftIndex"></param>
        /// <param name="percentageLeftRight"></param>
        /// <param name="percentageBottomTop"></param>
        /// <returns>true if the interpolation indices are valid, false if
        /// the point lies outside the grid.</returns>
        public bool GetInterpolationGridIndices(double longitude, double latitude,
            out int bottomLeftIndex, out int topLeftIndex,
            out double percentageLeftRight, out double percentageBottomTop)
        {
            // round off to six decimal places
            latitude = Math.Round(latitude, 6);
            // Rounding keeps a value that falls a hair below a grid line, through floating-point
            // error, from flooring into the previous cell.
            longitude = Math.Round(longitude, 6);

            // When false is returned, the indices stay int.MinValue. The percentages may already
            // hold computed values, because they are set before the range checks.
            bottomLeftIndex = int.MinValue;
            topLeftIndex = int.MinValue;
            percentageLeftRight = double.NaN;
            percentageBottomTop = double.NaN;

            // calculate longitude elements
            double leftLongitude = Math.Floor((longitude + 180d) / this.longitudeIncrement) * this.longitudeIncrement - 180d;
            double rightLongitude = leftLongitude + this.longitudeIncrement;
            // Cells are snapped to multiples of the increment counted from -180, not from the
            // first point, so the grid is assumed to align with that origin. Example: longitude
            // 12.3 with increment 0.5 gives left 12.0, right 12.5 and 0.6.
            percentageLeftRight = (longitude - leftLongitude) / (rightLongitude - leftLongitude);

            if (leftLongitude < this.firstPointLongitude)
            {
                return false;
            }

            // A left column up to and including the last point is accepted.
            if (leftLongitude >= this.lastPointLongitude + this.longitudeIncrement)
            {
                return false;
            }

            // At or past the last column there is no eastern neighbour. A weight of 0 puts the
            // whole value on the left column.
            if (longitude >= this.lastPointLongitude)
            {
                rightLongitude = this.lastPointLongitude;
                percentageLeftRight = 0d;
            }

            // calculate latitude elements
            double bottomLatitude = Math.Floor((latitude + 90d) / this.latitudeIncrement) * this.latitudeIncrement - 90d;
            double topLatitude = bottomLatitude + this.latitudeIncrement;
            // The latitude snaps to multiples of the increment counted from -90, in the same way
            // as longitude.
            percentageBottomTop = (latitude - bottomLatitude) / (topLatitude - bottomLatitude);

            if (bottomLatitude < this.firstPointLatitude)
            {
                return false;
            }

            if (bottomLatitude >= this.lastPointLatitude + this.latitudeIncrement)
            {
                return false;
            }

            // The top is clamped to the last row so that topLeftIndex stays inside the grid. A
            // weight of 0 puts the whole value on the bottom row.
            if (latitude >= this.lastPointLatitude)
            {
                topLatitude = this.lastPointLatitude;
                percentageBottomTop = 0d;
            }

            // Right-hand neighbours are the next index in the same row, following the row-major
            // layout of GetGridIndex.
            bottomLeftIndex = this.GetGridIndex(leftLongitude, bottomLatitude);
            topLeftIndex = this.GetGridIndex(leftLongitude, topLatitude);

            return true;
        }

        /// <summary>
        /// Returns the grid index of a point on the grid blanket.
        /// </summary>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <returns>the grid index, or int.MinValue if the point lies outside the grid.</returns>
        public int GetGridIndex(double longitude, double latitude)
        {
            // The bounds reach one increment past the last point, inclusive, so the cell just
            // beyond the last point still gets an index.
            if (longitude < this.firstPointLongitude || longitude > this.lastPointLongitude + this.longitudeIncrement
                || latitude < this.firstPointLatitude || latitude > this.lastPointLatitude + this.latitudeIncrement)
            {
                return int.MinValue;
            }

            // shift them into the 0..MAX range
            longitude -= this.firstPointLongitude;
            latitude -= this.firstPointLatitude;

            // The shifted values are non-negative here, so truncating to int matches flooring.
            int gridUpLongitude = (int)(longitude / this.longitudeIncrement);
            int gridUpLatitude = (int)(latitude / this.latitudeIncrement);

            // The layout is row-major by latitude. Example: 360 points per row, row 2, column 5
            // gives index 725.
            return gridUpLatitude * this.longitudePointCount + gridUpLongitude;
        }
    }
}
