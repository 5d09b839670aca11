namespace Garvelix.Mapping
{
	/// <summary>
	/// The entities loaded from one file.
	/// </summary>
	public class EntityPackage<T> : EntityPackageBase where T : Entity
	{
		private T[] entities;

		public EntityPackage(T[] entities)
		{
			this.entities = entities;
		}

		public T[] Entities
		{
			get { return this.entities; }
		}
	}
}
