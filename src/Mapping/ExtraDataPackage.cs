using System.Collections.Generic;

namespace Garvelix.Mapping
{
	/// <summary>
	/// Data loaded from one file that is not itself drawn on the map, such as airways.
	/// </summary>
	public class ExtraDataPackage<T> : EntityPackageBase
	{
		private T[] entities;

		public ExtraDataPackage(IEnumerable<T> data)
		{
			this.entities = new List<T>(data).ToArray();
		}

		public IEnumerable<T> Entities
		{
			get { return this.entities; }
		}
	}
}
