using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Provides methods for loading <see cref="Obstruction"/>s.
    /// </summary>
    /// <remarks>
    /// .obstructions.csv: one row an obstruction: position (as EarthPosition.ToPlainString writes
    /// it), altitude of the top in feet above mean sea level, ObstructionType as a number,
    /// ObstructionLit as a number. Rows with another number of fields are skipped.
    /// .binaryobstructions: int key, int count, then count float pairs (longitude, latitude),
    /// count int altitudes, count type bytes and count lit bytes.
    /// </remarks>
    public static class ObstructionLoader
    {
        private const int BINARYKEY = 1187351317;

        public static EntityPackage<Obstruction> LoadObstructions(Stream stream)
        {
            List<Obstruction> obstructions = new List<Obstruction>();
            string csv;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                csv = reader.ReadToEnd();
            }

            foreach (string[] fields in Csv.ParseCsv(csv))
            {
                if (fields.Length != 4)
                    continue;
                try
                {
                    obstructions.Add(new Obstruction(EarthPosition.Parse(fields[0]),
                        int.Parse(fields[1], CultureInfo.InvariantCulture),
                        (ObstructionType)byte.Parse(fields[2], CultureInfo.InvariantCulture),
                        (ObstructionLit)byte.Parse(fields[3], CultureInfo.InvariantCulture)));
                }
                catch (Exception ex)
                {
                    throw new Exception("Error reading obstruction \"" + fields[0] + "\": " + ex.Message, ex);
                }
            }
            return new EntityPackage<Obstruction>(obstructions.ToArray());
        }

        public static EntityPackage<Obstruction> LoadBinaryObstructions(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            if (reader.ReadInt32() != BINARYKEY)
            {
                throw new NotSupportedException();
            }

            int count = reader.ReadInt32();
            float[] positionData = new float[count * 2];
            Buffer.BlockCopy(reader.ReadBytes(positionData.Length * 4), 0, positionData, 0, positionData.Length * 4);
            int[] altitudes = new int[count];
            Buffer.BlockCopy(reader.ReadBytes(count * 4), 0, altitudes, 0, count * 4);
            byte[] types = reader.ReadBytes(count);
            byte[] lit = reader.ReadBytes(count);

            Obstruction[] obstructions = new Obstruction[count];
            for (int i = 0; i < count; i++)
            {
                obstructions[i] = new Obstruction(new EarthPosition(positionData[i * 2], positionData[(i * 2) + 1]),
                    altitudes[i], (ObstructionType)types[i], (ObstructionLit)lit[i]);
            }
            return new EntityPackage<Obstruction>(obstructions);
        }
    }
}
