namespace Garvelix.Aviation.Managers
{
    using System;

    using Garvelix.Mapping;

    /// <summary>
    /// Base class for digital elevation models
    /// </summary>
    public abstract class TerrainElevationDemBase : IDisposable
    {
        /// <summary>
        /// Written from Dispose and read through Disposed by tile lookups, so volatile makes a
        /// Dispose on one thread visible to readers on others without a lock.
        /// </summary>
        volatile bool disposed;

        /// <summary>
        /// Gets whether the object has been disposed
        /// </summary>
        protected bool Disposed
        {
            get
            {
                return this.disposed;
            }
        }

        /// <summary>
        /// Gets the elevation interpolated between the four nearest points
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public abstract double GetInterpolatedElevationMetres(EarthPosition position);

        /// <summary>
        /// Gets the interpolated elevation above MSL in Feet
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public double GetInterpolatedElevationFeet(EarthPosition position)
        {
            // NaN means no data and is passed through unchanged, unlike GetSimpleElevationFeet
            // which turns it into zero.
            double result = this.GetInterpolatedElevationMetres(position);
            if (!double.IsNaN(result))
                result *= 3.2808399;
            return result;
        }

        /// <summary>
        /// Gets the elevation of the nearest data point in metres, or double.NaN if no data exists at the specified position
        /// </summary>
        /// <param name="position">The position on the Earth's surface to query</param>
        /// <returns>The elevation in metres</returns>
        public abstract double GetElevationMetres(EarthPosition position);

        /// <summary>
        /// Gets the elevation of the nearest data point in feet, or zero if no data exists at the specified position
        /// </summary>
        /// <param name="position">The position on the Earth's surface to query</param>
        /// <returns>The elevation in feet</returns>
        public double GetSimpleElevationFeet(EarthPosition position)
        {
            // Callers of this variant get 0 feet for no data, so a missing tile reads as sea
            // level.
            double result = this.GetElevationMetres(position);
            if (double.IsNaN(result))
                return 0;
            // 3.2808399 feet per metre; for example 1000 m gives 3280.84 ft.
            return result * 3.2808399;
        }

        /// <summary>
        /// Gets the elevation of the nearest data point in feet, or double.NaN if no data exists at the specified position
        /// </summary>
        /// <param name="position">The position on the Earth's surface to query</param>
        /// <returns>The elevation in feet</returns>
        public double GetElevationFeet(EarthPosition position)
        {
            // Same conversion as GetSimpleElevationFeet, but NaN is kept so callers can tell no
            // data apart from sea level.
            double result = this.GetElevationMetres(position);
            if (!double.IsNaN(result))
                result *= 3.2808399;
            return result;
        }

        /// <summary>
        /// Marks the object as disposed
        /// </summary>
        public virtual void Dispose()
        {
            // Set object to disposed state
            this.disposed = true;
        }
    }
}
