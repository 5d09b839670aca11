namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the severity of a message.
	/// </summary>
	public enum MessageSeverity
	{
		/// <summary>
		/// Information severity messages.
		/// </summary>
		Information = 0,

		/// <summary>
		/// Normal severity messages.
		/// </summary>
		Normal = 1,

		/// <summary>
		/// Severe severity messages.
		/// </summary>
		Severe = 2
	}
}
