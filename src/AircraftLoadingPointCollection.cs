/*
 * Keeps the loading points of one Aircraft in a list. Every insert or replacement points the
 * item's Aircraft at the owner, and every removal or clear sets it to null. Each change then tells
 * the owner that weight and balance changed.
 */
using System;
using System.Collections.ObjectModel;

namespace Garvelix.Aviation
{
	public class AircraftLoadingPointCollection : Collection<LoadingPointBase>
	{
		Aircraft owner;

		internal AircraftLoadingPointCollection(Aircraft owner)
		{
			this.owner = owner;
		}

		#region Accessors
		public LoadingPointBase Find(string name)
		{
			foreach (LoadingPointBase item in this)
			{
				// Names match case-insensitively using the invariant culture. The first match in
				// list order wins, and no match returns null.
				if (StringComparer.InvariantCultureIgnoreCase.Compare(name, item.Name) == 0) return item;
			}
			return null;
		}
		#endregion

		#region Private methods
		void OnCollectionChanged()
		{
			owner.NotifyWeightBalanceChanged();
		}
		#endregion

		#region Overrides of Collection
		protected override void ClearItems()
		{
			foreach (LoadingPointBase item in this) item.Aircraft = null;
			base.ClearItems();
			this.OnCollectionChanged();
		}
		protected override void InsertItem(int index, LoadingPointBase item)
		{
			base.InsertItem(index, item);
			item.Aircraft = this.owner;
			this.OnCollectionChanged();
		}
		protected override void RemoveItem(int index)
		{
			LoadingPointBase point = this[index];
			base.RemoveItem(index);
			point.Aircraft = null;
			this.OnCollectionChanged();
		}
		protected override void SetItem(int index, LoadingPointBase item)
		{
			LoadingPointBase point = this[index];
			base.SetItem(index, item);
			point.Aircraft = null;
			item.Aircraft = this.owner;
			this.OnCollectionChanged();
		}
		#endregion
	}
}
