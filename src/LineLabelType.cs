namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of a <see cref="AirfieldDetailLineLabel"/>.
	/// </summary>
	public enum LineLabelType : byte
	{
		/// <summary>
		/// Flow.
		/// </summary>
		Flow = 0,
		
		/// <summary>
		/// Text left.
		/// </summary>
		TextLeft = 1,
		
		/// <summary>
		/// Text right.
		/// </summary>
		TextRight = 2,
		
		/// <summary>
		/// Text behind.
		/// </summary>
		TextBehind = 3
	}
}
