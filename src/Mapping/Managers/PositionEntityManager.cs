namespace Garvelix.Mapping.Managers
{
	/// <summary>
	/// An entity manager that finds its entities by position.
	/// </summary>
	public class PositionEntityManager<T> : EntityManager<T> where T : Entity
	{
		public PositionEntityManager(MapDataManager mapDataManager)
			: base(mapDataManager)
		{
		}

		/// <summary>
		/// The entity nearest the position within the distance in nautical miles, or null.
		/// </summary>
		public T FindNearest(EarthPosition position, double maximumDistance)
		{
			T nearest = null;
			double nearestDistance = maximumDistance;
			foreach (T entity in this)
			{
				double distance = GreatCircle.CalculateDistance(position, entity.Position);
				if (distance <= nearestDistance)
				{
					nearest = entity;
					nearestDistance = distance;
				}
			}
			return nearest;
		}
	}
}
