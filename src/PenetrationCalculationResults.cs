/*
 * Holds the output of a penetration calculation, together with the parameters that produced it.
 * The results are the passed airspace geometry entities, the passed positioned entities, an Msa
 * array and a jagged array of en-route elevation entries. Every property is a plain settable slot
 * with no validation, and each is null until assigned.
 */
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	public class PenetrationCalculationResults
	{
		private PenetrationCalculationParameters parameters;
		private IList<PassedGeometryEntity<AirspaceEntity>> geometryEntityResults;
		private IList<PassedPositionedEntity> spotEntityResults;
		private float[] msa;
		private EnrouteElevationEntry[][] enrouteElevations;

		public PenetrationCalculationResults()
		{
		}

		public PenetrationCalculationParameters Parameters
		{
			get { return this.parameters; }
			set { this.parameters = value; }
		}

		public IList<PassedGeometryEntity<AirspaceEntity>> GeometryEntityResults
		{
			get { return this.geometryEntityResults; }
			set { this.geometryEntityResults = value; }
		}

		public IList<PassedPositionedEntity> SpotEntityResults
		{
			get { return this.spotEntityResults; }
			set { this.spotEntityResults = value; }
		}

		public float[] Msa
		{
			get { return this.msa; }
			set { this.msa = value; }
		}

		public EnrouteElevationEntry[][] EnrouteElevations
		{
			get { return this.enrouteElevations; }
			set { this.enrouteElevations = value; }
		}
	}
}
