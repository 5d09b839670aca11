namespace Garvelix.Aviation
{
	/// <summary>
	/// Represents a parameterless action.
	/// </summary>
	public delegate void PelroZoAction();
}
