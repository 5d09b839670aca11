/*
 * Keeps airfield references that name an aerodrome by ICAO entity or by position, and resolves
 * them lazily against one AerodromeManager. Initialize binds the manager and subscribes to its
 * EntitiesChanged. Each such change marks the cache dirty, and the next GetResolvedAirfields
 * enumeration re-resolves every reference before yielding the ones that matched. Adding or
 * removing treats a shared ICAO entity or a position within DISTANCETOLERANCE as the same
 * airfield.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	public class WeakAirfieldCollection
	{
		private List<WeakAirfieldReference> airfields;
		private AerodromeManager airfieldManager;
		/// <summary>
		/// True when ResolvedAirfield values may be stale: after binding, after a manager change
		/// and after a serialized add.
		/// </summary>
		private bool cacheDirty;

		public WeakAirfieldCollection()
		{
			this.airfields = new List<WeakAirfieldReference>();
		}

		public IEnumerable<WeakAirfieldReference> AirfieldReferences
		{
			get { return this.airfields; }
		}

		public void Initialize(AerodromeManager airfieldManager)
		{
			if (airfieldManager == null)
				throw new ArgumentNullException();

			// Passing a different manager throws. Passing the same one again does nothing, which
			// lets GetResolvedAirfields call this on every use.
			if (this.airfieldManager != null && this.airfieldManager != airfieldManager)
				throw new InvalidOperationException();

			if (this.airfieldManager == null)
			{
				this.airfieldManager = airfieldManager;
                airfieldManager.EntitiesChanged += OnAirfieldsChanged;
				this.cacheDirty = true;
			}
		}

		/// <summary>
		/// Because this is an iterator, Initialize and resolution run only when enumeration starts,
		/// so argument errors surface then, not at the call.
		/// </summary>
		public IEnumerable<Aerodrome> GetResolvedAirfields(AerodromeManager airfieldManager)
		{
			this.Initialize(airfieldManager);

			if (this.cacheDirty)
			{
				this.ResolveAirfields();
				this.cacheDirty = false;
			}

			foreach (WeakAirfieldReference ar in this.airfields)
			{
				if (ar.ResolvedAirfield != null)
					yield return ar.ResolvedAirfield;
			}
		}

        private void OnAirfieldsChanged(Object sender, EventArgs e)
		{
			this.cacheDirty = true;
			OnResolvedAirfieldsChanged(e);
		}

		private void ResolveAirfields()
		{
			foreach (WeakAirfieldReference ar in this.airfields)
			{
				Aerodrome airfield = null;
				// A non-null ICAO entity takes precedence over position. A lookup that returns
				// null leaves the reference unresolved, and it is skipped when yielding.
				if (ar.Icao != null)
				{
					airfield = this.airfieldManager.FindByIcao(ar.Icao);
				}
				else
				{
					airfield = this.airfieldManager.FindNearest(ar.Position, DISTANCETOLERANCE);
				}
				ar.ResolvedAirfield = airfield;
			}
		}

		private const Double DISTANCETOLERANCE = 0.2;

        public event EventHandler ResolvedAirfieldsChanged;

        protected virtual void OnResolvedAirfieldsChanged(EventArgs e)
        {
            if (ResolvedAirfieldsChanged != null)
                ResolvedAirfieldsChanged(this, e);
        }

		public void AddAirfield(Aerodrome airfield)
		{
			// Test for duplicates
			foreach (WeakAirfieldReference ar in this.airfields)
			{
				if (ar.Icao != null && ar.Icao == airfield.IcaoEntity)
					return;

				// A cheap box test comes first: points more than 0.1 degrees apart in latitude or
				// longitude skip the great-circle distance entirely.
				if (Math.Abs(airfield.Position.LatitudeInDegrees - ar.Position.LatitudeInDegrees) < 0.1
					&& Math.Abs(airfield.Position.LongitudeInDegrees - ar.Position.LongitudeInDegrees) < 0.1
					&& GreatCircle.CalculateDistance(airfield.Position, ar.Position) <= DISTANCETOLERANCE)
				{
					return;
				}
			}

			// The aerodrome is stored as already resolved, so it is yielded without a lookup until
			// the next re-resolve.
			this.airfields.Add(new WeakAirfieldReference(airfield.Position, airfield.IcaoEntity, airfield));
			OnResolvedAirfieldsChanged(EventArgs.Empty);
		}

        public void AddAirfieldFromSerialization(EarthPosition position, IcaoEntity icao)
		{
            // No event is raised here. Marking the cache dirty makes the next enumeration look
            // this reference up.
            this.airfields.Add(new WeakAirfieldReference(position, icao));
            this.cacheDirty = true;
		}



		public void RemoveAirfield(Aerodrome airfield)
		{
			Boolean removed = false;
			// Walking backwards keeps RemoveAt from shifting unvisited entries, and every matching
			// reference is removed, not just the first.
			for (Int32 arIndex = this.airfields.Count - 1; arIndex >= 0; arIndex--)
			{
				WeakAirfieldReference ar = this.airfields[arIndex];
				// Requiring a non-null ICAO stops an airfield without one from matching every
				// position-only reference.
				if (airfield.IcaoEntity != null && ar.Icao == airfield.IcaoEntity)
				{
					this.airfields.RemoveAt(arIndex);
					removed = true;
					continue;
				}

				if (Math.Abs(airfield.Position.LatitudeInDegrees - ar.Position.LatitudeInDegrees) < 0.1
					&& Math.Abs(airfield.Position.LongitudeInDegrees - ar.Position.LongitudeInDegrees) < 0.1
					&& GreatCircle.CalculateDistance(airfield.Position, ar.Position) <= DISTANCETOLERANCE)
				{
					this.airfields.RemoveAt(arIndex);
					removed = true;
					continue;
				}
			}

			if (removed)
				OnResolvedAirfieldsChanged(EventArgs.Empty);
		}



		
	}
}
