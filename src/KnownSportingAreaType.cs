using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a known type of sporting area.
	/// </summary>
	public enum KnownSportingAreaType
	{
		/// <summary>
		/// No known type.
		/// </summary>
		None,

		/// <summary>
		/// Area with parachuters present within it.
		/// </summary>
		Parachuting,

		/// <summary>
		/// Area with glider launching within it.
		/// </summary>
		GliderLaunching,

		/// <summary>
		/// Area with hang gliders present within it.
		/// </summary>
		HangGliding,

		/// <summary>
		/// Area with paragliders present within it.
		/// </summary>
		Paragliding,
	}
}
