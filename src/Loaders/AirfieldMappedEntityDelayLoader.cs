/*
 * Holds a SkyDataPackedFile reference and an integer offset as plain get/set properties, with no
 * checks or behavior of their own.
 */
namespace Garvelix.Aviation.Loaders
{
    class AirfieldMappedEntityDelayLoader
    {
        private SkyDataPackedFile packedFile;
        private int fileOffset;

        public SkyDataPackedFile PackedFile
        {
            get { return packedFile; }
            set { packedFile = value; }
        }

        public int FileOffset
        {
            get { return fileOffset; }
            set { fileOffset = value; }
        }
    }
}
