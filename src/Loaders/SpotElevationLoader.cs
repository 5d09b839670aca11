using System;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Provides methods for loading <see cref="SpotElevation"/>s.
    /// </summary>
    /// <remarks>
    /// .spotelevations: int key, int count, count float pairs (latitude, longitude, as
    /// SkgLoader.ReadFloatPoints reads them), then count int16 elevations in feet.
    /// </remarks>
    public static class SpotElevationLoader
    {
        private const int BINARYKEY = 1350530837;

        public static EntityPackage<SpotElevation> LoadSpotElevations(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            if (reader.ReadInt32() != BINARYKEY)
            {
                throw new NotSupportedException();
            }

            int count = reader.ReadInt32();
            EarthPosition[] points = SkgLoader.ReadFloatPoints(stream, count);
            SpotElevation[] spotElevations = new SpotElevation[count];
            for (int i = 0; i < count; i++)
            {
                spotElevations[i] = new SpotElevation(points[i], reader.ReadInt16());
            }
            return new EntityPackage<SpotElevation>(spotElevations);
        }
    }
}
