namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines whether an obstruction is lit. 
	/// </summary>
	public enum ObstructionLit : byte
	{
		/// <summary>
		/// The obstruction is not lit.
		/// </summary>
		No = 0,

		/// <summary>
		/// The obstruction is lit.
		/// </summary>
		Yes = 1,

		/// <summary>
		/// The lighting isn't known.
		/// </summary>
		Unknown = 2
	}
}
