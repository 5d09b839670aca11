namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a mass type.
	/// </summary>
	public enum MassType
	{
		/// <summary>
		/// Kilograms.
		/// </summary>
		Kilograms = 0,
		
		/// <summary>
		/// Pounds.
		/// </summary>
		Pounds = 1
	}
}
