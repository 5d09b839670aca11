/*
 * Records which runway end of an aerodrome an approach uses. CircuitApproach adds the circuit
 * direction, the circuit's two-dimensional detail and how the circuit is joined.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class RunwayApproach
	{
		private Aerodrome airfield;
		private RunwayEnd runway;

		public RunwayApproach(Aerodrome airfield, RunwayEnd runway)
		{
			this.airfield = airfield;
			this.runway = runway;
		}

		public Aerodrome Airfield
		{
			get { return airfield; }
		}

		public RunwayEnd Runway
		{
			get { return runway; }
		}
	}

	/// <summary>
	/// Every field is set once in the constructor and exposed read-only.
	/// </summary>
	public class CircuitApproach : RunwayApproach
	{
		private CircuitDirection direction;
		private AirfieldDetail2D circuit;
		private CircuitJoinType joinType;

		public CircuitApproach(Aerodrome airfield, RunwayEnd runway, CircuitDirection direction, AirfieldDetail2D circuit, CircuitJoinType joinType)
			: base(airfield, runway)
		{
			this.direction = direction;
			this.circuit = circuit;
			this.joinType = joinType;
		}

		public CircuitDirection Direction
		{
			get { return direction; }
		}

		public AirfieldDetail2D Circuit
		{
			get { return circuit; }
		}

		public CircuitJoinType JoinType
		{
			get { return joinType; }
		}
	}
}
