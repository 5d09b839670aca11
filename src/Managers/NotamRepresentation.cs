/*
 * Defines what a NOTAM can be shown as. An abstract base holds the NOTAM, and a graphical subclass
 * adds an action that says what happens to the NOTAM's original drawing. The concrete forms are a
 * shared self instance, runway references, airspace references resolved later, known airspace
 * lists and substitute geometry. The reference forms carry a settable Resolved flag; the airspace
 * reference also has an Airspace array that is filled in after construction.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers {
	public abstract class NotamRepresentation {
		/// <summary>Create a new instance of the <see cref="NotamRepresentation"/> class.
		/// </summary>
		internal NotamRepresentation(Notam notam) {
			this.notam = notam;
		}

		private Notam notam;

		/// <summary>The underlying <see cref="Notam"/> that's being represented.
		/// </summary>
		public Notam Notam {
			get { return notam; }
		}
	}

	public abstract class NotamGraphicalRepresentation : NotamRepresentation  {
		protected NotamGraphicalRepresentation (Notam notam, GraphicalNotamOriginalAction originalAction) : base(notam) {
			this.originalAction = originalAction;
		}

		private GraphicalNotamOriginalAction originalAction;

		public GraphicalNotamOriginalAction OriginalAction {
			get { return originalAction; }
		}
	}

	public class NotamSelfRepresentation : NotamGraphicalRepresentation {
		/// <summary>
		/// Built with a null NOTAM and HideOriginal; Instance lets every caller share one object.
		/// </summary>
		public NotamSelfRepresentation() : base(null, GraphicalNotamOriginalAction.HideOriginal) {
		}
		public static readonly NotamSelfRepresentation Instance = new NotamSelfRepresentation();
	}

	public class NotamRunwayReferenceRepresentation : NotamRepresentation {

		string[] runwayIdentifiers;
		bool resolved;

		public NotamRunwayReferenceRepresentation(Notam notam, string[] runwayIdentifiers) : base(notam) {
			// A null or empty list throws an ArgumentException with no message, and the caller's
			// array is stored as is.
			if (runwayIdentifiers == null || runwayIdentifiers.Length < 1) {
				throw new ArgumentException();
			}
			this.runwayIdentifiers = runwayIdentifiers;
		}

		/// <summary>
		/// The match is exact, ordinal and case-insensitive: "09l" matches "09L", but "09" does
		/// not.
		/// </summary>
		public bool AppliesTo(string runwayDesignator) {
			foreach (string ident in RunwayIdentifiers) {
				if (StringComparer.OrdinalIgnoreCase.Compare(ident, runwayDesignator) == 0) {
					return true;
				}
			}
			return false;
		}

		public string[] RunwayIdentifiers {
			get { return runwayIdentifiers; }
		}

		public bool Resolved {
			get { return resolved; }
			set { resolved = value; }
		}
	}

	public class NotamAirspaceReferenceRepresentation : NotamGraphicalRepresentation {

		AirspaceEntity[] airspace;
		bool resolved;
		AirspaceType airspaceType;
		string airspaceSubtype;
		string[] airspaceIdentifiers;

		/// <summary>
		/// Identifiers stay null here, so ResolveAirspaceReference falls back to searching item E
		/// for a designator.
		/// </summary>
		public NotamAirspaceReferenceRepresentation(Notam notam) : base(notam, GraphicalNotamOriginalAction.HideOriginal) {
			airspaceType = GetAirspaceTypeFromNotam (notam, out airspaceSubtype);
		}
		public NotamAirspaceReferenceRepresentation(Notam notam, string[] airspaceIdentifiers) : base(notam, GraphicalNotamOriginalAction.HideOriginal) {
			// The same non-empty rule applies as for runway references; the type still comes from
			// Code1.
			if (airspaceIdentifiers == null || airspaceIdentifiers.Length < 1) {
				throw new ArgumentException();
			}
			airspaceType = GetAirspaceTypeFromNotam(notam, out airspaceSubtype);
			this.airspaceIdentifiers = airspaceIdentifiers;
		}

		/// <summary>
		/// Only RD, RP, RR and AC are mapped, and only AC sets a subtype ("CTR"). Any other code
		/// gives Unknown with a null subtype.
		/// </summary>
		public static AirspaceType GetAirspaceTypeFromNotam (Notam notam, out string subtype) {
			subtype = null;
			switch (notam.Code1) {
				case "RD": return AirspaceType.DangerArea;
				case "RP": return AirspaceType.ProhibitedArea;
				case "RR": return AirspaceType.RestrictedArea;
				case "AC":
					subtype = "CTR";
					return AirspaceType.CtrCta;
			}
			return AirspaceType.Unknown;
		}
			

		public AirspaceType AirspaceType {
			get {
				return airspaceType;
			}
		}

		public string AirspaceSubtype {
			get { return airspaceSubtype; }
		}

		public string[] AirspaceIdentifiers {
			get { return airspaceIdentifiers; }
		}

		/// <summary>
		/// Stays null until resolution matches every identifier; it then holds one entry per
		/// identifier, in the same order.
		/// </summary>
		public AirspaceEntity[] Airspace {
			get { return airspace; }
			set { airspace = value; }
		}

		public bool Resolved {
			get { return resolved; }
			set { resolved = value; }
		}
	}

	public class NotamAirspaceRepresentation : NotamGraphicalRepresentation {

		List<AirspaceEntity> airspace;

		/// <summary>Create a new instance of the <see cref="NotamAirspaceRepresentation"/> class.
		/// </summary>
		public NotamAirspaceRepresentation(Notam notam, List<AirspaceEntity> airspace) : base(notam, GraphicalNotamOriginalAction.HideOriginal) {
			// The list is kept by reference, so later changes by the caller show through Airspace.
			this.airspace = airspace;
		}

		public List<AirspaceEntity> Airspace {
			get { return airspace; }
		}
	}

	public class NotamAlternateGeometryRepresentation : NotamGraphicalRepresentation {

		/// <summary>
		/// Whether this geometry replaces the original or draws over its outline is decided by
		/// OriginalAction.
		/// </summary>
		TwoDimensionalGeometry alternateGeometry;

		public NotamAlternateGeometryRepresentation(Notam notam, TwoDimensionalGeometry alternateGeometry, GraphicalNotamOriginalAction originalAction) : base(notam, originalAction) {
			this.alternateGeometry = alternateGeometry;
		}

		public TwoDimensionalGeometry AlternateGeometry {
			get {
				return alternateGeometry;
			}
		}
	}
}
