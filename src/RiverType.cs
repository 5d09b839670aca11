namespace Garvelix.Aviation
{
    /// <summary>
    /// Defines the type of the stream in an AirfieldDetailRiverStream object.
    /// </summary>
    public enum RiverType : byte
    {
        /// <summary>
        /// The value 4, TinyLE350K, comes after Canal, so numeric order is not size order.
        /// </summary>
        SmallLE500K = 0,
        MediumLE750K = 1,
        LargeLE1M = 2,
        Canal = 3,
        TinyLE350K = 4,
    }
}
