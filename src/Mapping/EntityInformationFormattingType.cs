namespace Garvelix.Mapping
{
	/// <summary>
	/// How an entity's description is laid out.
	/// </summary>
	public enum EntityInformationFormattingType
	{
		/// <summary>
		/// The name on the first line, then one "Key: value" line for each piece of information.
		/// </summary>
		PlainText
	}
}
