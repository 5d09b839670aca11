using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A point of a plate page (as fractions of its width and height) and the position on the
    /// earth that it shows.
    /// </summary>
    public class GeoReferencePoint
    {
        private float plateX;
        private float plateY;
        private EarthPosition position;

        public GeoReferencePoint(float plateX, float plateY, EarthPosition position)
        {
            this.plateX = plateX;
            this.plateY = plateY;
            this.position = position;
        }

        public float PlateX
        {
            get { return this.plateX; }
        }

        public float PlateY
        {
            get { return this.plateY; }
        }

        public EarthPosition Position
        {
            get { return this.position; }
        }
    }
}
