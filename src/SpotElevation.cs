using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A charted spot height: the elevation of the ground at a point, in feet.
    /// </summary>
    public class SpotElevation : Entity
    {
        private int elevation;

        public SpotElevation(EarthPosition position, int elevation)
            : base(new PositionGeometry(position))
        {
            this.elevation = elevation;
        }

        /// <summary>
        /// The elevation in feet above mean sea level.
        /// </summary>
        public int Elevation
        {
            get { return this.elevation; }
        }

        public override string Name
        {
            get { return FormattingOptions.Default.FormatVerticalDistance(this.elevation); }
        }

        public override int MapLayer
        {
            get { return 15; }
        }
    }
}
