namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Represents SkyGraph entity types.
	/// </summary>
	enum SkgEntityType
	{
		/// <summary>
		/// The values come from member order; Railway2, Road2 and River2 sit between the others, so
		/// appending keeps the existing values.
		/// </summary>
		Land,
		Lake,
		BuiltUp,
		Railway,
		Railway2,
		Road,
		River,
		Trees,
		Road2,
		River2,
		Sand,
		SceneryLabel,
		GroundCover
	}
}
