using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Provides methods for loading <see cref="VisualReportingPoint"/>s.
    /// </summary>
    public static class VisualReportingPointLoader
    {
        /// <summary>
        /// Written first by SaveVrpsToBinary and checked first by LoadVrpsFromBinary to reject
        /// other formats.
        /// </summary>
        private const int BINARYKEY = -221027457;

        /// <summary>
        /// Saves visual reporting points
        /// </summary>
        /// <param name="stream">The stream to save reporting points to</param>
        /// <param name="reportingPoints">The reporting points to save</param>
        public static void SaveReportingPointsToCsv(Stream stream, IEnumerable<VisualReportingPoint> reportingPoints)
        {
            List<string[]> output = new List<string[]>();

            foreach (VisualReportingPoint reportingPoint in reportingPoints)
            {
                // Column order is position, name, identifier, type, flags, associated entity;
                // LoadReportingPointsFromCsv reads the six-field form in the same order.
                output.Add(new string[] {reportingPoint.Position.ToPlainString(), reportingPoint.Name,
                    reportingPoint.Identifier, ((int)reportingPoint.Type).ToString(CultureInfo.InvariantCulture),
                    ((int)reportingPoint.Flags).ToString(CultureInfo.InvariantCulture),
                    reportingPoint.AssociatedEntity});
            }

            string csv = Csv.CreateCsv(output);   // Create the CSV

            // Save output
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
            {
                writer.Write(csv);
            }
        }

        /// <summary>
        /// Loads reporting point data from the given stream.
        /// </summary>
        /// <param name="stream">The stream to read data from</param>
        /// <returns>The loaded reporting point package</returns>
        public static EntityPackage<VisualReportingPoint> LoadReportingPointsFromCsv(Stream stream)
        {
            List<VisualReportingPoint> reportingPoints = new List<VisualReportingPoint>();
            string csv;

            // Read all text from the given file
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                csv = reader.ReadToEnd();
            }

            // Parse the CSV data into fields
            IEnumerable<string[]> parsedFields = Csv.ParseCsv(csv);

            foreach (string[] fields in parsedFields)
            {
                try
                {
                    // Rows with four fields use the letter-coded type handled by ParseVrpType;
                    // rows with any count other than four or six are skipped silently.
                    if (fields.Length == 4)
                    {
                        string position = fields[0];
                        string name = fields[1];
                        string identifier = fields[2];
                        VisualReportingPointType type = ParseVrpType(fields[3]);
                        // In this row form, the first field is passed where the name goes and the
                        // second is parsed as the position.
                        reportingPoints.Add(new VisualReportingPoint(position, EarthPosition.Parse(name), identifier, type));
                    }
                    else if (fields.Length == 6)
                    {
                        EarthPosition position = EarthPosition.Parse(fields[0]);
                        string name = fields[1];
                        string identifier = fields[2];
                        VisualReportingPointType type = (VisualReportingPointType)int.Parse(fields[3], CultureInfo.InvariantCulture);
                        WaypointFlags flags = (WaypointFlags)int.Parse(fields[4], CultureInfo.InvariantCulture);
                        string associatedEntity = fields[5];
                        reportingPoints.Add(new VisualReportingPoint(position, name, identifier, type, flags, associatedEntity));
                    }
                }
                catch (Exception ex)
                {
                    // The first field is quoted in the message so the failing row can be found;
                    // the original exception is kept as the inner exception.
                    throw new Exception("Error reading VRP \"" + fields[0] + "\": " + ex.Message, ex);
                }
            }

            // Return the loaded points
            return new EntityPackage<VisualReportingPoint>(reportingPoints.ToArray());
        }

        /// <summary>
        /// Parses the reporting point type from a string representation of it.
        /// </summary>
        /// <param name="type">The string representation of the VRP type.</param>
        private static VisualReportingPointType ParseVrpType(string type)
        {
            switch (type)
            {
                case "DA": return VisualReportingPointType.DisusedAirfield;
                case "S": return VisualReportingPointType.VisualReportingPoint;
                case "M": return VisualReportingPointType.Mandatory;
            }

            // Any code other than DA, S or M makes the whole row fail, which the CSV loader wraps
            // and rethrows.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Loads VRPs from a binary format
        /// </summary>
        /// <param name="stream">The stream to read data from</param>
        public static EntityPackage<VisualReportingPoint> LoadVrpsFromBinary(Stream stream)
        {
            // The reader is not disposed, so the stream stays open for the caller.
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            // Check the binary key
            if (reader.ReadInt32() != BINARYKEY)
            {
                throw new NotSupportedException();
            }

            // Load the version and count
            int version = 1;
            int pointCount = reader.ReadInt32();

            // A count of zero followed by more data marks the versioned layout. Here the real
            // count comes before the version, unlike the town format.
            if (pointCount == 0 && stream.Position < stream.Length)
            {
                pointCount = reader.ReadInt32();
                version = reader.ReadInt32();
            }

            // Version 1 and version 2 data are decoded below; any other version returns an array
            // of nulls of length pointCount.
            VisualReportingPoint[] points = new VisualReportingPoint[pointCount];

            if (version == 1)
            {
                // Read the position data
                double[] positionData = new double[pointCount * 2];
                int[] typeValues = new int[pointCount];
                // Each point holds two doubles of 8 bytes each, stored as longitude then latitude
                // as written by SaveVrpsToBinary.
                byte[] bytes = reader.ReadBytes(positionData.Length * 8);

                Buffer.BlockCopy(bytes, 0, positionData, 0, bytes.Length);

                // Read the flags and VRP type values
                bytes = reader.ReadBytes(typeValues.Length * 4);
                // This block holds the values SaveVrpsToBinary writes as flags (0 or 2); it is
                // used as the type only for files that end after the first string block.
                Buffer.BlockCopy(bytes, 0, typeValues, 0, bytes.Length);

                // Read names and associated entities
                string[] names = new string[pointCount];
                string[] associatedEntities = new string[pointCount];

                for (int i = 0; i < pointCount; i++)
                {
                    names[i] = reader.ReadString();
                    associatedEntities[i] = reader.ReadString();
                }

                // Check if there's still more data left in the file
                bool isNewFormat = (stream.Position < stream.Length);

                // Files ending after the first name/entity block are the older layout; anything
                // further is the details block followed by a second name/identifier list.
                if (isNewFormat)
                {
                    int[] detailsValues = new int[pointCount];
                    string[] identifiers = new string[pointCount];

                    bytes = reader.ReadBytes(detailsValues.Length * 4);
                    Buffer.BlockCopy(bytes, 0, detailsValues, 0, bytes.Length);

                    for (int i = 0; i < pointCount; i++)
                    {
                        // The second name list replaces the one read above, and the identifiers
                        // come from this block.
                        names[i] = reader.ReadString();
                        identifiers[i] = reader.ReadString();
                    }

                    for (int i = 0; i < pointCount; i++)
                    {
                        points[i] = new VisualReportingPoint(
                            new EarthPosition(positionData[(i * 2)], positionData[(i * 2) + 1]), names[i], identifiers[i],
                           detailsValues[i], associatedEntities[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < pointCount; i++)
                    {
                        // In the older layout, the associated entity string is passed in the
                        // identifier position.
                        points[i] = new VisualReportingPoint(names[i],
                            new EarthPosition(positionData[(i * 2)], positionData[(i * 2) + 1]), associatedEntities[i],
                            (VisualReportingPointType)typeValues[i]);
                    }
                }
            }
            else if (version == 2)
            {
                // This more compact format stores the coordinates as floats instead of doubles

                // Read the position data (as floats this time)
                float[] positionData = new float[pointCount * 2];
                // Version 2 stores two 4-byte floats per point.
                byte[] rawData = reader.ReadBytes(positionData.Length * 4);

                Buffer.BlockCopy(rawData, 0, positionData, 0, rawData.Length);

                // Read the details values
                int[] detailsValues = new int[pointCount];

                rawData = reader.ReadBytes(detailsValues.Length * 4);
                Buffer.BlockCopy(rawData, 0, detailsValues, 0, rawData.Length);

                // Read the lengths of the names and identifiers and associated entities
                byte[] stringLengths = reader.ReadBytes(pointCount * 3);
                // Each point has three length bytes (name, identifier, associated entity) that
                // index into one concatenated string.
                string stringData = reader.ReadString();
                int stringLocation = 0;

                // Load the points
                for (int i = 0; i < pointCount; i++)
                {
                    // Each substring advances the shared cursor; lengths 4, 2 and 0 consume 6
                    // characters and leave the entity empty.
                    string name = stringData.Substring(stringLocation, stringLengths[i * 3]);
                    stringLocation += stringLengths[i * 3];
                    string identifier = stringData.Substring(stringLocation, stringLengths[(i * 3) + 1]);
                    stringLocation += stringLengths[(i * 3) + 1];
                    string associatedEntity = stringData.Substring(stringLocation, stringLengths[(i * 3) + 2]);
                    stringLocation += stringLengths[(i * 3) + 2];

                    points[i] = new VisualReportingPoint(new EarthPosition(positionData[(i * 2)], positionData[(i * 2) + 1]),
                       name, identifier, detailsValues[i], associatedEntity);
                }
            }

            // Return the loaded points
            return new EntityPackage<VisualReportingPoint>(points);
        }

        /// <summary>
        /// Saves points to a binary format.
        /// </summary>
        public static void SaveVrpsNewFormat(BinaryWriter writer, IEnumerable<VisualReportingPoint> waypoints)
        {
            // The sequence is enumerated once here and again below, so it must yield the same
            // points in the same order both times.
            int count = SerializationUtilities.GetEnumCount<VisualReportingPoint>(waypoints);

            // Save the positions
            float[] positionData = new float[count * 2];
            int[] flagsAndTypes = new int[count];

            // Build the string data buffer
            byte[] stringLengths = new byte[count * 3];
            StringBuilder dataBuilder = new StringBuilder();

            int index = 0;

            // Save positions and names
            foreach (VisualReportingPoint waypoint in waypoints)
            {
                // Longitude is stored first, matching the loader, which passes element 0 first to
                // EarthPosition.
                positionData[index * 2] = (float)waypoint.Position.LongitudeInDegrees;
                positionData[(index * 2) + 1] = (float)waypoint.Position.LatitudeInDegrees;

                // Save details
                flagsAndTypes[index] = waypoint.Details;

                // Lengths are stored in one byte, so anything over 255 characters is rejected
                // rather than truncated.
                if (waypoint.Name.Length > 255)
                {
                    throw new NotSupportedException();
                }

                stringLengths[(index * 3)] = (byte)waypoint.Name.Length;
                dataBuilder.Append(waypoint.Name);

                if (waypoint.Identifier.Length > 255)
                {
                    throw new NotSupportedException();
                }

                stringLengths[(index * 3) + 1] = (byte)waypoint.Identifier.Length;
                dataBuilder.Append(waypoint.Identifier);

                if (waypoint.AssociatedEntity != null && waypoint.AssociatedEntity.Length > 255)
                {
                    throw new NotSupportedException();
                }

                // A null associated entity is written with length zero and reads back as an empty
                // string.
                stringLengths[(index * 3) + 2] = waypoint.AssociatedEntity != null ? (byte)waypoint.AssociatedEntity.Length : (byte)0;
                dataBuilder.Append(waypoint.AssociatedEntity != null ? waypoint.AssociatedEntity : String.Empty);

                index++;
            }

            // Copy position data to bytes array
            byte[] bytes = new byte[positionData.Length * 4];
            Buffer.BlockCopy(positionData, 0, bytes, 0, bytes.Length);

            writer.Write(bytes);

            // Copy flags and VRP types (actually, details) to bytes array
            bytes = new byte[flagsAndTypes.Length * 4];
            Buffer.BlockCopy(flagsAndTypes, 0, bytes, 0, bytes.Length);

            // Save the data
            writer.Write(bytes);
            writer.Write(stringLengths);
            // Nothing here writes BINARYKEY, a count or a version; the caller must write any
            // header that LoadVrpsFromBinary expects before calling this.
            writer.Write(dataBuilder.ToString());
        }

        /// <summary>
        /// Saves points to a binary format.
        /// </summary>
        public static void SaveVrpsToBinary(Stream stream, IEnumerable<VisualReportingPoint> reportingPoints)
        {
            // The writer is neither flushed nor disposed here.
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

            // Save the binary key to ensure the format is being read correctly
            writer.Write(BINARYKEY);

            int count = SerializationUtilities.GetEnumCount<VisualReportingPoint>(reportingPoints);

            // Write the counts
            writer.Write(count);

            double[] positionData = new double[count * 2];

            int[] identifiersAndFlags = new int[count];
            int[] typeValues = new int[count];

            int index = 0;

            // Save positions
            foreach (VisualReportingPoint reportingPoint in reportingPoints)
            {
                positionData[index * 2] = reportingPoint.Position.LongitudeInDegrees;
                positionData[(index * 2) + 1] = reportingPoint.Position.LatitudeInDegrees;

                identifiersAndFlags[index] = 0;

                // Only the Mandatory flag is kept, and it is written as the value 2.
                if ((reportingPoint.Flags & WaypointFlags.Mandatory) == WaypointFlags.Mandatory)
                {
                    identifiersAndFlags[index] = 2;
                }

                typeValues[index] = reportingPoint.Details;
                index++;
            }

            byte[] bytes = new byte[positionData.Length * 8];
            Buffer.BlockCopy(positionData, 0, bytes, 0, bytes.Length);

            writer.Write(bytes);

            bytes = new byte[identifiersAndFlags.Length * 4];
            Buffer.BlockCopy(identifiersAndFlags, 0, bytes, 0, bytes.Length);

            writer.Write(bytes);

            // Save names and associated entities
            foreach (VisualReportingPoint reportingPoint in reportingPoints)
            {
                // Writes the first name/entity block; a null entity becomes an empty string so the
                // loader always finds a string.
                writer.Write(reportingPoint.Name);
                writer.Write(reportingPoint.AssociatedEntity ?? String.Empty);
            }

            // Copy type values to bytes array
            bytes = new byte[typeValues.Length * 4];
            Buffer.BlockCopy(typeValues, 0, bytes, 0, bytes.Length);

            writer.Write(bytes);

            // Save names and identifiers
            foreach (VisualReportingPoint reportingPoint in reportingPoints)
            {
                // This trailing block is why the loader treats remaining data as the newer layout
                // and replaces the earlier names with these.
                writer.Write(reportingPoint.Name);
                writer.Write(reportingPoint.Identifier);
            }
        }
    }
}
