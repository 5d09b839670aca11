namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Part of one row of an SRTM tile, read ahead for interpolation along a latitude: the row
	/// (YPos), the first column (StartXPos), the number of samples (XLength) and the samples in
	/// metres.
	/// </summary>
	public class SrtmDemCache
	{
		public int YPos;
		public int StartXPos;
		public int XLength;
		public short[] Data;
	}
}
