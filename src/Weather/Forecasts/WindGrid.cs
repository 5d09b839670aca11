/*
 * Stores a grid of wind velocities and converts it to and from a flat byte array, in which every
 * direction value comes first and every speed value follows. Each short holds tenths of the value,
 * and short.MinValue marks a missing point. The grid can be cut down to a rectangular region by
 * copying whole rows. A wind at any position is found by blending four neighbouring points: two
 * east-west blends, then one north-south blend. GetLayerDetails maps the supported vertical levels
 * to a type letter and a value string.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather.Forecasts
{
    /// <summary>
    /// Contains a database of wind information
    /// </summary>
    public class WindGrid
    {
        /// <summary>
        /// Holds the origin, point counts and increments that every index calculation in this class
        /// relies on.
        /// </summary>
        private LatLonGridModel gridModel;
        /// <summary>
        /// One entry per grid point, stored row by row with longitude varying fastest; its length
        /// must equal LongitudePointCount times LatitudePointCount.
        /// </summary>
        private Velocity[] velocities;

        /// <summary>
        /// Sets up only the grid model and leaves velocities null, so the caller must assign the
        /// array before the grid is used, as CreateSubGrid does.
        /// </summary>
        private WindGrid(double firstPointLongitude, double firstPointLatitude, int longitudePointCount, int latitudePointCount, double longitudeIncrement, double latitudeIncrement)
        {
            this.gridModel = new LatLonGridModel(firstPointLongitude, firstPointLatitude, longitudePointCount, latitudePointCount, longitudeIncrement, latitudeIncrement);           
        }

        /// <summary>
        /// Creates a new WindGrid
        /// </summary>
        public WindGrid(double firstPointLongitude, double firstPointLatitude, int longitudePointCount, int latitudePointCount, double longitudeIncrement, double latitudeIncrement, byte[] data)
            : this(firstPointLongitude, firstPointLatitude, longitudePointCount, latitudePointCount, longitudeIncrement, latitudeIncrement)
        {
            // The expected point count comes from the grid dimensions rather than from
            // data.Length, so the byte array has to match them.
            int numDataPoints = longitudePointCount * latitudePointCount;

            short[] directionArray = new short[numDataPoints];
            short[] speedArray = new short[numDataPoints];

            // The first half of the bytes is copied as raw shorts in machine byte order into the
            // directions, and the second half into the speeds. For a 2x3 grid, data holds 24 bytes
            // and the speeds start at byte 12.
            Buffer.BlockCopy(data, 0, directionArray, 0, data.Length / 2);
            Buffer.BlockCopy(data, data.Length / 2, speedArray, 0, data.Length / 2);

            this.velocities = new Velocity[numDataPoints];

            for (int i = 0; i < numDataPoints; i++)
            {
                // A missing value in either half makes the whole point invalid, because a
                // direction without a speed cannot be used, and the reverse is also true.
                if (directionArray[i] == short.MinValue || speedArray[i] == short.MinValue)
                {
                    this.velocities[i] = Velocity.Invalid;
                }
                else
                {
                    // The stored values are tenths, so a direction of 2705 and a speed of 153
                    // become 270.5 and 15.3.
                    this.velocities[i] = new Velocity(directionArray[i] / 10.0, speedArray[i] / 10.0);
                }
            }
        }

        /// <summary>
        /// Returns a sub-grid that fits the specified geo-spatial region
        /// </summary>
        /// <param name="region">The region to create the sub-grid from</param>
        /// <returns>A new WindGrid containing the sub-grid</returns>
        public WindGrid CreateSubGrid(EarthClippingRegion region)
        {
            // Point counts take the intervals, truncated, plus the first point, so edges on grid
            // points are kept. For example, west 10 to east 20.7 with a 0.5 increment gives
            // (int)21.4 + 1 = 22 points.
            int newLongPointCount = (int)((region.FurthestEast - region.FurthestWest) / this.gridModel.LongitudeIncrement) + 1;
            int newLatPointCount = (int)((region.FurthestNorth - region.FurthestSouth) / this.gridModel.LatitudeIncrement) + 1;

            WindGrid subGrid = new WindGrid(region.FurthestWest, region.FurthestSouth, newLongPointCount, newLatPointCount, this.gridModel.LongitudeIncrement, this.gridModel.LatitudeIncrement);
            // The private constructor does not allocate velocities, so the array is created here
            // with the size of the sub-grid.
            subGrid.velocities = new Velocity[newLongPointCount * newLatPointCount];

            // The column and row of the region's south-west corner in the source grid are
            // truncated, so a corner that falls between grid points uses the point to its west or
            // south.
            int firstSubGridPoint = (int)((region.FurthestWest - this.gridModel.FirstPointLongitude) / this.gridModel.LongitudeIncrement);
            int firstSubGridPointSouth = (int)((region.FurthestSouth - this.gridModel.FirstPointLatitude) / this.gridModel.LatitudeIncrement);
            
            // This is the row-major index of that corner. For example, with 100 source columns,
            // row 2 and column 3 give an offset of 203.
            int offset = (firstSubGridPointSouth * this.gridModel.LongitudePointCount) + firstSubGridPoint;

            int newGridOffset = 0;
            for (int i = 0; i < newLatPointCount; i++)
            {
                // Copy row
                Array.Copy(this.velocities, offset, subGrid.velocities, newGridOffset, newLongPointCount);
                // Stepping by the source row width moves to the same column one row further north,
                // while the target index steps by the narrower sub-grid width.
                offset += this.gridModel.LongitudePointCount;
                newGridOffset += newLongPointCount;
            }

            return subGrid;
        }

        /// <summary>
        /// Converts the grid to a byte array for storage
        /// </summary>
        /// <returns>The array</returns>
        public byte[] Serialize()
        {
            short[] directionArray = new short[this.velocities.Length];
            short[] speedArray = new short[this.velocities.Length];

            for (int i = 0; i < velocities.Length; i++)
            {
                // Invalid points are written back as the same short.MinValue marker that the
                // constructor reads, so a round trip keeps them missing.
                if (this.velocities[i] == Velocity.Invalid)
                {
                    directionArray[i] = short.MinValue;
                    speedArray[i] = short.MinValue;
                }
                else
                {
                    // Convert.ToInt16 rounds to the nearest tenth and throws OverflowException for
                    // values beyond the short range, such as a speed above 3276.7.
                    directionArray[i] = Convert.ToInt16(this.velocities[i].Direction * 10);
                    speedArray[i] = Convert.ToInt16(this.velocities[i].Speed * 10);
                }
            }

            int currDataPoints = this.gridModel.LongitudePointCount * this.gridModel.LatitudePointCount;
            // Each point needs two shorts of two bytes each, so 6 points take 24 bytes. The speeds
            // are then written from the middle of the array, matching the layout the constructor
            // expects.
            byte[] data = new byte[currDataPoints * 2 * 2];

            Buffer.BlockCopy(directionArray, 0, data, 0, currDataPoints * 2);
            Buffer.BlockCopy(speedArray, 0, data, data.Length / 2, currDataPoints * 2);

            return data;
        }

        /// <summary>
        /// Interpolates the winds of two grid points based on the percentage passed
        /// </summary>
        /// <param name="wind1">wind 1</param>
        /// <param name="wind2">wind 2</param>
        /// <param name="percentage">the percentage as a number between 0 and 1</param>
        /// <returns>the interpolated wind</returns>
        public static Velocity InterpolateWinds(Velocity wind1, Velocity wind2, double percentage)
        {
            // If only one wind is valid, it is used for both ends, so the result equals that wind
            // at any percentage. Only two invalid winds give an invalid result.
            if (wind1 == Velocity.Invalid && wind2 == Velocity.Invalid)
            {
                return Velocity.Invalid;
            }
            else if (wind1 == Velocity.Invalid)
            {
                wind1 = wind2;
            }
            else if (wind2 == Velocity.Invalid)
            {
                wind2 = wind1;
            }

            // The direction is blended by adding the difference from BearingUtilities, scaled by
            // percentage, to wind1's direction. This method does not wrap the sum into a bearing
            // range.
            double dirDifference = BearingUtilities.GetDifference(wind1.Direction, wind2.Direction);

            double resultDirection = wind1.Direction + dirDifference * percentage;
            // The speed blend is linear. For example, speeds of 10 and 20 at a percentage of 0.25
            // give 10 + 10 * 0.25 = 12.5.
            double resultSpeed = wind1.Speed + (wind2.Speed - wind1.Speed) * percentage;

            return new Velocity(resultDirection, resultSpeed);
        }

        /// <summary>
        /// Returns the wind at a specific geo-spatial position
        /// </summary>
        /// <param name="position"></param>
        /// <returns>The wind</returns>
        public Velocity GetWind(EarthPosition position)
        {
            int index, nextDirectionIndex;
            double eastPercentage, northPercentage;

            bool gridPointsIdentified =
                this.gridModel.GetInterpolationGridIndices(
                    position.LongitudeInDegrees,
                    position.LatitudeInDegrees,                    
                    out index,
                    out nextDirectionIndex,
                    out eastPercentage,
                    out northPercentage);

            // Positions for which the grid model finds no surrounding points return Invalid
            // without reading the array.
            if (!gridPointsIdentified)
            {
                return Velocity.Invalid;
            }

            Velocity currentPointDirection = this.velocities[index];
            Velocity nextPointDirection;

            // The eastern neighbour is the next array entry, so at the very last entry the point
            // is paired with itself instead of reading past the end.
            if (index < velocities.Length - 1)
            {
                nextPointDirection = velocities[index + 1];
            }
            else
            {
                nextPointDirection = currentPointDirection;
            }

            Velocity eastInterpolatedWinds = InterpolateWinds(currentPointDirection, nextPointDirection, eastPercentage);

            Velocity currentPointDirection2 = velocities[nextDirectionIndex];
            Velocity nextPointDirection2;

            if (nextDirectionIndex < velocities.Length - 1)
            {
                nextPointDirection2 = velocities[nextDirectionIndex + 1];
            }
            else
            {
                nextPointDirection2 = currentPointDirection2;
            }

            // The second row is blended with the same east fraction as the first, so both results
            // lie at the same longitude before they are blended with each other.
            Velocity northInterpolatedWinds = InterpolateWinds(currentPointDirection2, nextPointDirection2, eastPercentage);

            // The last blend runs from the first row's result to the second row's result by
            // northPercentage. If either row is invalid, InterpolateWinds falls back to the other
            // row.
            return InterpolateWinds(eastInterpolatedWinds, northInterpolatedWinds, northPercentage);
        }

        /// <summary>
        /// Returns the layer details given a vertical position
        /// </summary>
        /// <param name="level">The level to get the layer details for</param>
        /// <param name="layerType">The layer type</param>
        /// <param name="layerValue">The layer's numeric value</param>
        public static void GetLayerDetails(VerticalPosition level, out string layerType, out string layerValue)
        {
            // Only seven AltitudeInHundredsOfFeet values and eight FlightLevel values are mapped.
            // The value string is the number's own digits, so 1000 becomes "1000".
            if (level.Type == VerticalPositionType.AltitudeInHundredsOfFeet)
            {
                layerType = "A";
                switch (level.Value)
                {
                    case 1000:
                        layerValue = "1000";
                        break;
                    case 2000:
                        layerValue = "2000";
                        break;
                    case 3000:
                        layerValue = "3000";
                        break;
                    case 6000:
                        layerValue = "6000";
                        break;
                    case 9000:
                        layerValue = "9000";
                        break;
                    case 12000:
                        layerValue = "12000";
                        break;
                    case 15000:
                        layerValue = "15000";
                        break;
                    default:
                        // Any other altitude value throws instead of producing a layer code.
                        throw new NotSupportedException();
                }
            }
            else if (level.Type == VerticalPositionType.FlightLevel)
            {
                layerType = "F";
                switch (level.Value)
                {
                    case 100:
                        layerValue = "100";
                        break;
                    case 120:
                        layerValue = "120";
                        break;
                    case 140:
                        layerValue = "140";
                        break;
                    case 160:
                        layerValue = "160";
                        break;
                    case 180:
                        layerValue = "180";
                        break;
                    case 200:
                        layerValue = "200";
                        break;
                    case 220:
                        layerValue = "220";
                        break;
                    case 240:
                        layerValue = "240";
                        break;
                    default:
                        // Any other flight level throws instead of producing a layer code.
                        throw new NotSupportedException();
                }
            }
            else
            {
                // Vertical position types other than the two handled above are rejected with an
                // exception.
                throw new NotSupportedException();
            }
        }
    }
}
