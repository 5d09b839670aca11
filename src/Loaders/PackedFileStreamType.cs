using System;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Specifies the stream type of a <see cref="SkyDataPackedFile"/>.
	/// </summary>
	public enum PackedFileStreamType
	{
		/// <summary>
		/// Memory stream.
		/// </summary>
		Memory = 0,

		/// <summary>
		/// Disk stream.
		/// </summary>
		Disk = 1
	}
}
