/*
 * Base for an airfield's two-dimensional ground shapes, each with a detail type and map layer
 * fixed at construction by its subclass. The static factories return the concrete perimeter and
 * signal-square types through this base type.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a two-dimensional ground shape related to an airfield
    /// </summary>
    public abstract class AirfieldDetail2D : GeometryEntity
    {
        private AirfieldDetail2DType type;
        private int mapLayer;

        protected AirfieldDetail2D (TwoDimensionalGeometry geometry, AirfieldDetail2DType type, int mapLayer)
            : base (geometry)
        {
            this.type = type;
            this.mapLayer = mapLayer;
        }

        public AirfieldDetail2DType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// The layer is whatever the subclass passed in, not derived from the type.
        /// </summary>
        public override int MapLayer
        {
            get { return this.mapLayer; }
        }

        public static AirfieldDetail2D CreateMainPerimeter (TwoDimensionalGeometry geometry)
        {
            return new AirfieldMainPerimeter (geometry);
        }

        public static AirfieldDetail2D CreateSignalSquare (TwoDimensionalGeometry geometry)
        {
            return new AirfieldSignalSquare (geometry);
        }
    }
}
