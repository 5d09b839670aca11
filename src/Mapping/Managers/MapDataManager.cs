/*
 * Keeps the set of entities on the map under one lock and reports changes through Changed. While a
 * BeginChanges batch is open, adding and removing only mark the batch as changed. The event is
 * raised after the lock is released, and Entities returns a copy.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
	/// <summary>
	/// The entities on the map. Changes made between BeginChanges and EndChanges (which nest)
	/// raise Changed once, when the outermost EndChanges is reached.
	/// </summary>
	public class MapDataManager
	{
		private readonly object sync = new object();
		/// <summary>
		/// A set, so adding an entity twice keeps one copy, and removing one that is not there does
		/// nothing.
		/// </summary>
		private HashSet<Entity> entities;
		private int changeDepth;
		private bool changed;

		public event EventHandler Changed;

		public MapDataManager()
		{
			this.entities = new HashSet<Entity>();
		}

		/// <summary>
		/// A copy of the entities on the map.
		/// </summary>
		public Entity[] Entities
		{
			get
			{
				lock (this.sync)
				{
					Entity[] result = new Entity[this.entities.Count];
					this.entities.CopyTo(result);
					return result;
				}
			}
		}

		public void AddEntities(Entity[] entities)
		{
			lock (this.sync)
			{
				foreach (Entity entity in entities)
					this.entities.Add(entity);
			}
			this.NotifyChanged();
		}

		public void RemoveEntities(Entity[] entities)
		{
			lock (this.sync)
			{
				foreach (Entity entity in entities)
					this.entities.Remove(entity);
			}
			this.NotifyChanged();
		}

		public void BeginChanges()
		{
			lock (this.sync)
				this.changeDepth++;
		}

		public void EndChanges()
		{
			bool raise;
			lock (this.sync)
			{
				if (this.changeDepth == 0)
					throw new InvalidOperationException("EndChanges without BeginChanges.");
				this.changeDepth--;
				// Only the outermost EndChanges raises, and only if something changed; the flag is
				// cleared under the lock so each batch raises once. Example: Begin, Begin, Add,
				// End (depth 1, no event), End (depth 0, event).
				raise = this.changeDepth == 0 && this.changed;
				if (raise)
					this.changed = false;
			}
			if (raise)
				this.OnChanged(EventArgs.Empty);
		}

		private void NotifyChanged()
		{
			lock (this.sync)
			{
				if (this.changeDepth > 0)
				{
					this.changed = true;
					return;
				}
			}
			this.OnChanged(EventArgs.Empty);
		}

		protected virtual void OnChanged(EventArgs e)
		{
			EventHandler handler = this.Changed;
			if (handler != null)
				handler(this, e);
		}
	}
}
