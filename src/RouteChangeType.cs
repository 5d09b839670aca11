namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies route change type.
	/// </summary>
	public enum RouteChangeType
	{
		/// <summary>
		/// Indicates a change in geography.
		/// </summary>
		Geography,
		
		/// <summary>
		/// Indicates a change in conditions.
		/// </summary>
		Conditions
	}
}
