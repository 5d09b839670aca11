using System;
using System.Collections;
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
	/// <summary>
	/// Holds the packages of one kind of entity and puts their entities on the map. Enumerating
	/// the manager gives every entity of every package.
	/// </summary>
	public class EntityManager<T> : IEnumerable<T> where T : Entity
	{
		/// <summary>
		/// Taken while the packages change; callers may take it to enumerate without a change
		/// coming between.
		/// </summary>
		public readonly object sync = new object();

		private MapDataManager mapDataManager;
		private List<EntityPackage<T>> packages;

		public event EventHandler EntitiesChanged;

		public EntityManager(MapDataManager mapDataManager)
		{
			this.mapDataManager = mapDataManager;
			this.packages = new List<EntityPackage<T>>();
		}

		public MapDataManager MapDataManager
		{
			get { return this.mapDataManager; }
		}

		public void AddPackage(EntityPackage<T> package)
		{
			lock (this.sync)
			{
				this.packages.Add(package);
				this.EntitiesAdded(package.Entities);
			}
			this.MapEntities(package.Entities);
			this.OnEntitiesChanged(EventArgs.Empty);
		}

		public void RemovePackage(EntityPackage<T> package)
		{
			lock (this.sync)
			{
				if (!this.packages.Remove(package))
					return;
				this.EntitiesRemoved(package.Entities);
			}
			this.UnmapEntities(package.Entities);
			this.OnEntitiesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Called, under the lock, when a package's entities join the manager; derived managers
		/// index them here.
		/// </summary>
		protected virtual void EntitiesAdded(T[] entities)
		{
		}

		/// <summary>
		/// Called, under the lock, when a package's entities leave the manager.
		/// </summary>
		protected virtual void EntitiesRemoved(T[] entities)
		{
		}

		/// <summary>
		/// Puts entities on the map.
		/// </summary>
		protected virtual void MapEntities(T[] entities)
		{
			if (this.mapDataManager != null)
				this.mapDataManager.AddEntities(entities);
		}

		/// <summary>
		/// Takes entities off the map.
		/// </summary>
		protected virtual void UnmapEntities(T[] entities)
		{
			if (this.mapDataManager != null)
				this.mapDataManager.RemoveEntities(entities);
		}

		protected virtual void OnEntitiesChanged(EventArgs e)
		{
			EventHandler handler = this.EntitiesChanged;
			if (handler != null)
				handler(this, e);
		}

		public IEnumerator<T> GetEnumerator()
		{
			EntityPackage<T>[] current;
			lock (this.sync)
				current = this.packages.ToArray();
			foreach (EntityPackage<T> package in current)
				foreach (T entity in package.Entities)
					yield return entity;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
