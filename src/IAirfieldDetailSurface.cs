namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides access to a detail entity with a geographic area.
	/// </summary>
	public interface IAirfieldDetailSurface
	{
		/// <summary>
		/// Gets the type of the surface of this detail.
		/// </summary>
		/// <value>The type of a surface.</value>
		AirfieldSurfaceType Surface { get; }
	}
}
