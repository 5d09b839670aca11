/*
 * Holds the ordered legs of one journey and keeps them wired to it. Inserting or replacing a leg
 * attaches it to the journey. Removing or clearing detaches legs. Every change then has the
 * journey re-chain its legs and raise its geography change.
 */
using System.Collections.ObjectModel;

using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class LegCollection : Collection<RhumbLineLeg>
	{
		Journey journey;

		internal LegCollection(Journey journey)
		{
			this.journey = journey;
		}

		public RhumbLineLeg FindLegFromFinishTurningpoint(Turningpoint turningpoint)
		{
			foreach (RhumbLineLeg l in this)
			{
				// Uses the first leg in list order whose Finish matches; null if none does.
				if (l.Finish == turningpoint)
					return l;
			}
			return null;
		}

		private void OnCollectionChanged()
		{
			// Legs are re-chained before the geography change is announced, so anything reacting
			// to the notification sees the updated links.
			this.journey.ChainLegsTogether();
			this.journey.OnGeographyChanged();
		}
		
		protected override void InsertItem(int index, RhumbLineLeg item)
		{
			base.InsertItem(index, item);
			item.SetJourney(this.journey);
			this.OnCollectionChanged();
		}

		protected override void RemoveItem(int index)
		{
			// The leg is read before the base removal, because afterwards the index points at a
			// different item or is out of range.
			RhumbLineLeg item = this.Items[index];
			base.RemoveItem(index);
			item.SetJourney(null);
			// The removed leg has its start and finish cleared, so it keeps no links to
			// turningpoints of the journey.
			item.SetStart(null);
			item.Finish = null;
			this.OnCollectionChanged();
		}

		protected override void SetItem(int index, RhumbLineLeg item)
		{
			RhumbLineLeg old = this.Items[index];
			base.SetItem(index, item);
			old.SetJourney(null);
			old.SetStart(null);
			old.Finish = null;
			item.SetJourney(this.journey);
			this.OnCollectionChanged();
		}

		protected override void ClearItems()
		{
			foreach(RhumbLineLeg leg in this)
			{
				leg.SetJourney(null);
			}
			base.ClearItems();
			this.OnCollectionChanged();
		}
	}
}
