/*
 * Reads instrument reporting points either from CSV text or from a packed binary form, and wraps
 * the resulting array in an entity package. The binary path checks a leading key, reads all
 * coordinates and identifier lengths in blocks, then slices one joined string to name the points
 * in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Provides methods for loading <see cref="InstrumentReportingPoint"/>s.
    /// </summary>
    /// <remarks>
    /// .irps.csv: one row a point: position (as EarthPosition.ToPlainString writes it),
    /// identifier. Rows with another number of fields are skipped.
    /// .irps.bin: int key, int count, count float pairs (longitude, latitude), count identifier
    /// length bytes, then the identifiers joined in one string.
    /// </remarks>
    public static class InstrumentReportingPointLoader
    {
        /// <summary>
        /// The binary stream must start with this value; any other first int means the stream is in
        /// another format.
        /// </summary>
        private const int BINARYKEY = -1093620563;

        public static EntityPackage<InstrumentReportingPoint> LoadInstrumentReportingPoints(Stream stream)
        {
            List<InstrumentReportingPoint> points = new List<InstrumentReportingPoint>();
            string csv;
            // The whole stream is read as UTF-8 text, and disposing the reader also closes the
            // stream.
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                csv = reader.ReadToEnd();
            }

            foreach (string[] fields in Csv.ParseCsv(csv))
            {
                if (fields.Length != 2)
                    continue;
                try
                {
                    points.Add(new InstrumentReportingPoint(fields[1], EarthPosition.Parse(fields[0])));
                }
                catch (Exception ex)
                {
                    // Any parse failure stops the load, giving the row's position text in the
                    // message and the original exception as inner.
                    throw new Exception("Error reading IRP \"" + fields[0] + "\": " + ex.Message, ex);
                }
            }
            return new EntityPackage<InstrumentReportingPoint>(points.ToArray());
        }

        public static EntityPackage<InstrumentReportingPoint> LoadIrpsFromBinary(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            if (reader.ReadInt32() != BINARYKEY)
            {
                throw new NotSupportedException();
            }

            int count = reader.ReadInt32();
            float[] positionData = new float[count * 2];
            // Reads all coordinates in one block and copies the raw bytes straight into the float
            // array, two floats a point.
            Buffer.BlockCopy(reader.ReadBytes(positionData.Length * 4), 0, positionData, 0, positionData.Length * 4);
            // One byte a length, so an identifier can be at most 255 characters long.
            byte[] identifierLengths = reader.ReadBytes(count);
            string identifiers = reader.ReadString();

            InstrumentReportingPoint[] points = new InstrumentReportingPoint[count];
            int identifierStart = 0;
            // Identifiers are cut from the joined string in order: lengths 3 and 5 give characters
            // 0 to 2 for the first point and 3 to 7 for the second.
            for (int i = 0; i < count; i++)
            {
                points[i] = new InstrumentReportingPoint(identifiers.Substring(identifierStart, identifierLengths[i]),
                    new EarthPosition(positionData[i * 2], positionData[(i * 2) + 1]));
                identifierStart += identifierLengths[i];
            }
            return new EntityPackage<InstrumentReportingPoint>(points);
        }
    }
}
