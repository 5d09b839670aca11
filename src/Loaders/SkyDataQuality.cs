using Garvelix.Mapping;
using Garvelix.Aviation.Loaders;


namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Specifies the data quality of an SkyData package.
	/// </summary>
	public enum SkyDataQuality : byte
	{
		/// <summary>
		/// The data package is valid.
		/// </summary>
		Valid = 0x00,

		/// <summary>
		/// The data package is under development.
		/// </summary>
		UnderDevelopment = 0x01
	}
}
