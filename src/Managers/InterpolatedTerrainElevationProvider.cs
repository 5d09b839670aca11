using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// This class provides a way to interpolate terrain elevations
    /// in a mixed SRTM3/SRTM30 environment, i.e. where SRTM3 tiles
    /// are available for a part of the dataset only.
    /// The class examines whether SRTM3 tiles are available for the
    /// retangle in question (given by tile centre and grid width), and sets
    /// the detail level to 2 or 3 accordingly.
    /// For detail level 2 or 3, SRTM30 or SRTM3 interpolation,
    /// respectively, is used to obtain terrain elevations.
    /// </summary>
    public class InterpolatedTerrainElevationProvider
    {
        private TerrainElevationProvider provider;
        private int detailLevel;

        internal InterpolatedTerrainElevationProvider(
            TerrainElevationProvider provider,
            EarthPosition tileCentre,
            double arcSpacingMinutes)
        {
            this.provider = provider;
            // Level 3 needs both a spacing finer than 0.25 arc minutes and an installed SRTM3 tile
            // at the centre; a 0.2 minute spacing without that tile falls through to level 2.
            if (arcSpacingMinutes < 0.25 &&
                provider.Srtm3.IsTileInstalled(tileCentre))
            {
                detailLevel = 3;
            }
            else if (arcSpacingMinutes < 0.5)
            {
                detailLevel = 2;
            }
            else
            {
                // At 0.5 arc minutes or coarser, elevations are read from SRTM30 without
                // interpolation.
                detailLevel = 1;
            }
        }

        /// <summary>
        /// Detail level as an int, where 3 means SRTM3 and 2 means SRTM30.
        /// </summary>
        public int DetailLevel
        {
            get { return detailLevel; }
        }

        /// <summary>
        /// Optimizes the provider by preloading data, based on the assumption
        /// that the provider will get used to interpolated data along the gives
        /// latitude between given longitudes.
        /// Assumes that the detail level is 2 (SRTM30) or 3 (SRTM3).
        /// </summary>
        /// <param name="latitudeDegrees"></param>
        /// <param name="startLonDegrees"></param>
        /// <param name="finishLonDegrees"></param>
        public void OptimizeForInterpolationAlongLatitude(
            float latitudeDegrees,
            float startLonDegrees,
            float finishLonDegrees)
        {
            // At detail level 1 nothing is preloaded.
            if (detailLevel == 3)
            {
                provider.Srtm3.OptimizeForInterpolationAlongLatitude(
                    latitudeDegrees,
                    startLonDegrees,
                    finishLonDegrees);
            }
            else if (detailLevel == 2)
            {
                provider.Srtm30.OptimizeForInterpolationAlongLatitude(
                    latitudeDegrees,
                    startLonDegrees,
                    finishLonDegrees);
            }
        }

        /// <summary>
        /// Gets an (interpolated) elevation for the given position.
        /// This method is optimized for accessing the stored data in row-major
        /// order, so for best performance, the application should visit
        /// the area in row-major order, or a part thereof.
        /// It is acceptable for the application to reverse
        /// this order for a portion of the total visiting operation,
        /// i.e. the order can be reversed as many times as desired,
        /// though not faster than at the same pace as visiting in correct
        /// row-major order.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public float GetTerrainElevation(EarthPosition position)
        {
            // NaN from SRTM3 is returned as is when the tile is installed, so an installed tile
            // with a missing value is not filled from SRTM30; only a missing tile falls back.
            if (detailLevel >= 3)
            {
                float result = (float)provider.Srtm3.GetInterpolatedElevationFeet(position);
                if (!float.IsNaN(result))
                {
                    return result;
                }
                else if (provider.Srtm3.IsTileInstalled(position))
                {
                    return result;
                }
            }
            // Level 3 also reaches this line when the SRTM3 tile at this position is not
            // installed, since the level was chosen from the tile centre only.
            if (detailLevel >= 2)
            {
                return (float)provider.Srtm30.GetInterpolatedElevationFeet(position);
            }
            // Level 1 reads SRTM30 values without interpolation.
            return (float)provider.Srtm30.GetElevationFeet(position);
        }
    }
}
