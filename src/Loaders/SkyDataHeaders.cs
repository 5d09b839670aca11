using System;
using System.IO;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// The headers of a chart file (.skydata): what the chart covers (country and part), when it
    /// was produced and is valid, and where its table of packed files starts (HeaderSize). The
    /// layout is given at the top of <see cref="SkyDataManager"/>.
    /// </summary>
    public class SkyDataHeaders
    {
        private string name;
        private string country;
        private int part;
        private DateTime produced;
        private DateTime validFrom;
        private DateTime validTo;
        private string filename;
        private long headerSize;

        private SkyDataHeaders()
        {
        }

        public string Name
        {
            get { return this.name; }
        }

        public string Country
        {
            get { return this.country; }
        }

        public int Part
        {
            get { return this.part; }
        }

        public DateTime Produced
        {
            get { return this.produced; }
        }

        public DateTime ValidFrom
        {
            get { return this.validFrom; }
        }

        public DateTime ValidTo
        {
            get { return this.validTo; }
        }

        /// <summary>
        /// The chart file the headers were read from.
        /// </summary>
        public string Filename
        {
            get { return this.filename; }
        }

        public long HeaderSize
        {
            get { return this.headerSize; }
        }

        /// <summary>
        /// Reads the headers at the start of a chart stream, leaving the stream at the table of
        /// packed files.
        /// </summary>
        internal static SkyDataHeaders Read(Stream stream, string filename)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            if (reader.ReadInt32() != SkyDataManager.BINARYKEY)
            {
                throw new InvalidDataException("\"" + filename + "\" is not a chart file.");
            }

            SkyDataHeaders headers = new SkyDataHeaders();
            headers.name = reader.ReadString();
            headers.country = reader.ReadString();
            headers.part = reader.ReadInt32();
            headers.produced = DateTime.FromBinary(reader.ReadInt64());
            headers.validFrom = DateTime.FromBinary(reader.ReadInt64());
            headers.validTo = DateTime.FromBinary(reader.ReadInt64());
            headers.filename = filename;
            headers.headerSize = stream.Position;
            return headers;
        }
    }
}
