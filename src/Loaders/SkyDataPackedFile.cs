namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// One file packed in a chart: its name, where its bytes start in the chart (Offset) and how
    /// many there are, and the chart it came from (Parent: the chart's path when it was read from
    /// disk).
    /// </summary>
    public class SkyDataPackedFile
    {
        private string filename;
        private long offset;
        private long length;
        private object parent;

        public SkyDataPackedFile(string filename, long offset, long length, object parent)
        {
            this.filename = filename;
            this.offset = offset;
            this.length = length;
            this.parent = parent;
        }

        public string Filename
        {
            get { return this.filename; }
        }

        public long Offset
        {
            get { return this.offset; }
        }

        public long Length
        {
            get { return this.length; }
        }

        public object Parent
        {
            get { return this.parent; }
        }
    }
}
