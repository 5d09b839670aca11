using System;
using System.Collections;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Provides methods for loading <see cref="Town"/>s
    /// </summary>
    public static class TownLoader
    {
        /// <summary>
        /// Writes an efficient binary format containing towns
        /// </summary>
        /// <param name="stream">The stream to save towns to</param>
        /// <param name="towns">The towns to save</param>
        public static void WriteTowns2(Stream stream, System.Collections.Generic.IList<Town> towns)
        {
            // The writer is disposed on exit, which also closes the underlying stream.
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                // Format identifier (from older formats)
                writer.Write(0);

                // Format version
                writer.Write(2);

                // Town count
                writer.Write(towns.Count);

                // Data on names is saved in a weird way, to compress the names as efficiently as is practical
                // All town names are joined together (with no delimiter, as the name lengths are saved seperately)
                // This allows the names to be compressed as one string which is more efficient than storing them seperately
                // After all towns are written, one entry is written per town, which is the length of that town's name
                StringBuilder builder = new StringBuilder();

                // Names are joined with no delimiter, so the per-town length bytes written below
                // are the only way to split them again on load.
                for (int i = 0; i < towns.Count; i++)
                {
                    builder.Append(towns[i].Name);
                }

                // Save joined name string
                writer.Write(builder.ToString());

                // Save lengths and importance for each town
                for (int i = 0; i < towns.Count; i++)
                {
                    // The length is cast to a byte, so the format holds names of at most 255
                    // characters; a longer name silently wraps and shifts every following name on
                    // load.
                    writer.Write((byte)towns[i].Name.Length);
                    writer.Write((byte)towns[i].Importance);
                }

                // Save positions of all towns
                for (int i = 0; i < towns.Count; i++)
                {
                    // Positions are narrowed to float, latitude first, which LoadTowns2 reads back
                    // through SkgLoader.ReadFloatPoints.
                    writer.Write((float)towns[i].Position.LatitudeInDegrees);
                    writer.Write((float)towns[i].Position.LongitudeInDegrees);
                }
            }
        }

        /// <summary>
        /// Expects the joined name string, then count pairs of (name length, importance) bytes,
        /// then count float positions, in the order WriteTowns2 writes them.
        /// </summary>
        private static EntityPackage<Town> LoadTowns2(BinaryReader reader, int count)
        {
            // Create the array of towns
            Town[] towns = new Town[count];

            // Find all town names
            string townNames = reader.ReadString();

            // Find the lengths of the names and the town importances
            byte[] nameLengthsAndImportances = reader.ReadBytes(count * 2);

            // Find the position of the towns
            EarthPosition[] points = SkgLoader.ReadFloatPoints(reader.BaseStream, count);

            // Create the towns
            int nameStartIndex = 0;

            for (int i = 0; i < count; i++)
            {
                // Even bytes hold name lengths and odd bytes hold importances; for town 3, the
                // length is byte 6 and the importance is byte 7.
                towns[i] = new Town(townNames.Substring(nameStartIndex, nameLengthsAndImportances[(i * 2)]),
                    points[i], (TownImportance)nameLengthsAndImportances[(i * 2) + 1]);

                // Each name starts where the previous one ended; lengths 5, 3 and 7 give start
                // indexes 0, 5 and 8.
                nameStartIndex += nameLengthsAndImportances[(i * 2)];
            }

            // Return the town package
            return new EntityPackage<Town>(towns);
        }

        /// <summary>
        /// Loads town data from the given stream.
        /// </summary>
        /// <param name="stream">The stream to read the data from.</param>
        public static EntityPackage<Town> LoadTowns(Stream stream)
        {
            // The reader is not disposed, so the caller keeps ownership of the stream.
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            // The first integer is the town count, in regions format it is also a version identifier, if so
            // the real town count follows
            int townCount = reader.ReadInt32();
            int version = 1;

            // A leading zero means either an empty version 1 file or the header of version 2,
            // which WriteTowns2 marks by writing 0. Only when more data follows are the version
            // and the real count read.
            if (townCount == 0 && stream.Position < stream.Length)
            {
                version = reader.ReadInt32();
                townCount = reader.ReadInt32();
            }

            if (townCount == 0)
            {
                // An empty file and an empty versioned file both yield an empty package rather
                // than an error.
                return new EntityPackage<Town>(new Town[0]);
            }

            switch (version)
            {
                case 1: return LoadTowns1(reader, townCount);
                case 2: return LoadTowns2(reader, townCount);
                // Unknown versions load as an empty package instead of throwing.
                default: return new EntityPackage<Town>(new Town[0]);
            }
        }

        /// <summary>
        /// Version 1 layout: count length-prefixed names, then count 32-bit importances, then
        /// positions read by SkgLoader.ReadPoints.
        /// </summary>
        private static EntityPackage<Town> LoadTowns1(BinaryReader reader, int townCount)
        {
            // First, read the town names
            string[] townNames = new string[townCount];

            for (int i = 0; i < townCount; i++)
            {
                townNames[i] = reader.ReadString();
            }

            // Then read the town importance values
            byte[] importanceBytes = reader.ReadBytes(townCount * 4);
            int[] importances = new int[townCount];

            // Copies raw bytes into ints in machine byte order; if the stream ends early, the
            // remaining importances stay zero.
            Buffer.BlockCopy(importanceBytes, 0, importances, 0, importanceBytes.Length);

            // And the town positions
            EarthPosition[] positions = SkgLoader.ReadPoints(reader.BaseStream, townCount);

            // Load the towns
            Town[] towns = new Town[townCount];

            for (int i = 0; i < townCount; i++)
            {
                // Only the low byte of each stored importance is kept.
                towns[i] = new Town(townNames[i], positions[i], (TownImportance)((byte)importances[i]));
            }

            // Return the towns
            return new EntityPackage<Town>(towns);
        }
    }
}
