namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides access to a detail entity with a text string.
	/// </summary>
	public interface IAirfieldDetailText
	{
		/// <summary>
		/// Gets the text of this detail.
		/// </summary>
		/// <value>The text.</value>
		string Text { get; }
	}
}
