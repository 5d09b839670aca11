using Garvelix.Aviation.Weather;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Defines the action to take on the original NOTAM when a graphical update notice is received.
	/// </summary>
	public enum GraphicalNotamOriginalAction
	{
		/// <summary>
		/// The original NOTAM should be hidden.
		/// </summary>
		HideOriginal = 0,
		
		/// <summary>
		/// The original NOTAM should be shown.
		/// </summary>
		ShowOriginal = 1,

		/// <summary>
		/// The original NOTAM should be shown in outline only.
		/// </summary>
		ShowOutlineOnly = 2
	}
}
