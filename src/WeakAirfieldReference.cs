/*
 * Identifies an aerodrome by a fixed position and optional ICAO entity. It caches the aerodrome
 * these last resolved to, and only code in the same assembly can change that cache.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class WeakAirfieldReference
	{
		EarthPosition position;
		IcaoEntity icao;

		Aerodrome resolvedAirfield;
		
		public WeakAirfieldReference(EarthPosition position, IcaoEntity icao)
		{
			this.position = position;
			this.icao = icao;
		}

		public WeakAirfieldReference(EarthPosition position, IcaoEntity icao, Aerodrome resolvedAirfield)
			: this(position, icao)
		{
			this.resolvedAirfield = resolvedAirfield;
		}

		public EarthPosition Position
		{
			get { return this.position; }
		}

		public IcaoEntity Icao
		{
			get { return this.icao; }
		}

		internal Aerodrome ResolvedAirfield
		{
			get { return this.resolvedAirfield; }
			set { this.resolvedAirfield = value; }
		}
	}
}
