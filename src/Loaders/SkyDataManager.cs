using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Reads chart files (.skydata).
    /// </summary>
    /// <remarks>
    /// Layout (BinaryWriter encoding, little-endian): int key 0x534B5944; string name; string
    /// country; int part; long produced, long valid from and long valid to (DateTime.ToBinary).
    /// That is the header; the table of packed files follows: int count, then for each file a
    /// string name, a long offset from the start of the chart and a long length. The files' bytes
    /// come after the table.
    /// </remarks>
    public static class SkyDataManager
    {
        internal const int BINARYKEY = 0x534B5944;

        /// <summary>
        /// The headers of the newest chart for each country and part among the files; files that
        /// are not charts are passed over.
        /// </summary>
        public static IEnumerable<SkyDataHeaders> GetLatestCharts(IEnumerable<string> filenames)
        {
            Dictionary<string, SkyDataHeaders> latest = new Dictionary<string, SkyDataHeaders>();
            foreach (string filename in filenames)
            {
                SkyDataHeaders headers;
                try
                {
                    using (Stream stream = FileSystem.OpenReadStream(filename))
                    {
                        headers = SkyDataHeaders.Read(stream, filename);
                    }
                }
                catch (Exception)
                {
                    continue;
                }

                string key = headers.Country + "/" + headers.Part;
                SkyDataHeaders other;
                if (!latest.TryGetValue(key, out other) || other.Produced < headers.Produced)
                {
                    latest[key] = headers;
                }
            }
            return latest.Values;
        }

        /// <summary>
        /// Reads the table of packed files, from the stream's position (the header size).
        /// </summary>
        public static IEnumerable<SkyDataPackedFile> ReadFilesFromStream(Stream stream, object parent)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            int count = reader.ReadInt32();
            List<SkyDataPackedFile> files = new List<SkyDataPackedFile>(count);
            for (int i = 0; i < count; i++)
            {
                string filename = reader.ReadString();
                long offset = reader.ReadInt64();
                files.Add(new SkyDataPackedFile(filename, offset, reader.ReadInt64(), parent));
            }
            return files;
        }

        /// <summary>
        /// One packed file as a stream of its own that starts at 0: in memory, or for Disk in a
        /// temporary file that is deleted when the stream is closed.
        /// </summary>
        public static Stream ReadFileFromStream(Stream stream, SkyDataPackedFile file, PackedFileStreamType streamType)
        {
            Stream result = streamType == PackedFileStreamType.Disk
                ? new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose)
                : (Stream)new MemoryStream();
            stream.Seek(file.Offset, SeekOrigin.Begin);
            byte[] buffer = new byte[81920];
            long remaining = file.Length;
            while (remaining > 0)
            {
                int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
                if (read == 0)
                {
                    throw new EndOfStreamException("The chart ends inside \"" + file.Filename + "\".");
                }
                result.Write(buffer, 0, read);
                remaining -= read;
            }
            result.Seek(0, SeekOrigin.Begin);
            return result;
        }
    }
}
