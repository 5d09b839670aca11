/*
 * Turns a NOTAM's code pair and item E text into an optional map representation.
 * CreateImplicitGraphicalRepresentation dispatches on Code1, and for some codes on Code2. It pulls
 * coordinates from the text through GetCoordinatesFromNotam and wraps them as polyline, point,
 * polygon or holed-polygon geometry, or as an airspace reference for danger, prohibited and
 * restricted areas. ResolveAirspaceReference later links such a reference to airspaces of an
 * AirspaceManager: it matches an identifier, supplied or found in the text, against airspaces
 * lying near the NOTAM's own geometry.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Garvelix.Mapping;
using Garvelix.Aviation.Data.Scraping;

namespace Garvelix.Aviation.Managers {
	public static class NotamExtensions {
		internal static NotamRepresentation CreateImplicitGraphicalRepresentation (Notam notam) {
			// A Radius of 999 yields no representation, whatever the codes are.
			if (notam.Radius == 999) {
				return null;
			}
			switch (notam.Code1) {
				case "WV":
				case "WT":
					// The NoArcs variant returns an empty array when the text mentions arcs or
					// state borders, so this length check rejects both too few points and
					// arc-bounded shapes.
					EarthPosition[] vt_positions = GetCoordinatesFromNotamNoArcs(notam);
					if (vt_positions.Length < 2) {
						return null;
					}

					return new NotamAlternateGeometryRepresentation (notam, new DirectionalPolylineGeometry (vt_positions, 0.5f), GraphicalNotamOriginalAction.HideOriginal);
				case "WC":
				case "WG":
					EarthPosition[] cg_positions = GetCoordinatesFromNotamNoArcs(notam);
					if (cg_positions.Length < 2) {
						return null;
					}

					// Points are drawn while the original stays visible as an outline.
					return new NotamAlternateGeometryRepresentation (notam, new MultiPointGeometry (cg_positions, 1.0), GraphicalNotamOriginalAction.ShowOutlineOnly);

				case "RT":
					EarthPosition[] rt_positions = GetCoordinatesFromNotamNoArcs(notam);
					// A polygon needs at least three points.
					if (rt_positions.Length < 3) {
						return null;
					}

					return new NotamAlternateGeometryRepresentation(notam, CreatePolygonOrMultipolygon(rt_positions), GraphicalNotamOriginalAction.ShowOutlineOnly);

				case "OL":
					if (notam.Code2 == "AS") { 
						EarthPosition[] ol_positions = GetCoordinatesFromNotamNoArcs(notam);
						// If no coordinate is found, the code falls back to a single point at the
						// NOTAM's own Position and keeps the original outline.
						if (ol_positions.Length >= 1) {
							return new NotamAlternateGeometryRepresentation(notam, new MultiPointGeometry(ol_positions, 0.5), GraphicalNotamOriginalAction.HideOriginal);
						}

						return new NotamAlternateGeometryRepresentation(notam, new MultiPointGeometry(new EarthPosition[] { notam.Position }, 0.5), GraphicalNotamOriginalAction.ShowOutlineOnly);
					}
					// Other Code2 values reach the final return null.
					break;

				case "OB":
					if (notam.Code2 == "CE") {
						EarthPosition[] ob_positions = GetCoordinatesFromNotamNoArcs(notam);
						if (ob_positions.Length >= 1) {
							return new NotamAlternateGeometryRepresentation(notam, new MultiPointGeometry(ob_positions, 0.5), GraphicalNotamOriginalAction.HideOriginal);
						}

						return new NotamAlternateGeometryRepresentation(notam, new MultiPointGeometry(new EarthPosition[] { notam.Position }, 0.5), GraphicalNotamOriginalAction.ShowOutlineOnly);
					}
					break;

				case "RA":
					EarthPosition[] ra_positions = GetCoordinatesFromNotamNoArcs(notam);
					if (ra_positions.Length < 3) {
						return null;
					}
					return new NotamAlternateGeometryRepresentation(notam, CreatePolygonOrMultipolygon(ra_positions), GraphicalNotamOriginalAction.ShowOutlineOnly);

				case "RO":
					EarthPosition[] ro_positions = GetCoordinatesFromNotamNoArcs(notam);
					if (ro_positions.Length < 3) {
						return null;
					}
					return new NotamAlternateGeometryRepresentation(notam, CreatePolygonOrMultipolygon(ro_positions), GraphicalNotamOriginalAction.ShowOutlineOnly);

                case "WE":
					EarthPosition[] we_positions = GetCoordinatesFromNotamNoArcs(notam);
					if (we_positions.Length < 3) {
						return null;
					}
                    // A text saying ROUTING turns the points into a directional line that replaces
                    // the original; otherwise they are treated as an area.
                    if (IsLikelyRoute(we_positions, notam.ItemE)) {
						return new NotamAlternateGeometryRepresentation(notam, new DirectionalPolylineGeometry(we_positions, 0.5f),
							GraphicalNotamOriginalAction.HideOriginal);
					}

					return new NotamAlternateGeometryRepresentation (notam, CreatePolygonOrMultipolygon(we_positions), GraphicalNotamOriginalAction.ShowOutlineOnly);
				
				case "WW":
					EarthPosition[] ww_positions = GetCoordinatesFromNotamNoArcs(notam);
					if (ww_positions.Length < 3) {
						return null;
					}
					
					return new NotamAlternateGeometryRepresentation (notam, CreatePolygonOrMultipolygon(ww_positions), GraphicalNotamOriginalAction.ShowOutlineOnly);

				case "RD":
					// Only these Code2 values give an airspace reference, which stays unresolved
					// until ResolveAirspaceReference runs.
					if (notam.Code2 == "CA" || notam.Code2 == "CD" || notam.Code2 == "CH") {
						return new NotamAirspaceReferenceRepresentation(notam);
					}
					break;

				case "RP":
					if (notam.Code2 == "CA" || notam.Code2 == "CD" || notam.Code2 == "CH") {
						return new NotamAirspaceReferenceRepresentation(notam);
					}
					break;

				case "RR":
					if (notam.Code2 == "CA" || notam.Code2 == "CD" || notam.Code2 == "CH") {
						return new NotamAirspaceReferenceRepresentation(notam);
					}
					break;

				case "AR":
					// Only the CA subcode with at least two points gives a plain polyline;
					// anything else returns null.
					if (notam.Code2 == "CA") {
						EarthPosition[] ar_positions = GetCoordinatesFromNotamNoArcs(notam);
						if (ar_positions.Length >= 2) {
							return new NotamAlternateGeometryRepresentation(notam, new PolylineGeometry(ar_positions), GraphicalNotamOriginalAction.HideOriginal);
						}
					}

					break;
			}
			return null;
		}

		/// <summary>
		/// The first loop only compares each inner point with positions[0], because last is never
		/// updated there. For A,B,C,A,D,E,F,D, the first point recurs at index 3, so the
		/// multipolygon path runs. The second loop opens a ring at a point and closes it when that
		/// point appears again; the next point then opens a new ring. That gives ring starts [0,4].
		/// Without an inner repeat of the first point, the whole array is one polygon.
		/// </summary>
		static TwoDimensionalGeometry CreatePolygonOrMultipolygon(EarthPosition[] positions) {
			EarthPosition last = positions[0];
			bool encountered_repeated_point = false;
			for (int i = 1; i < positions.Length - 1; ++i) {
				if (positions[i] == last) {
					encountered_repeated_point = true;
					break;
				}
			}

			if (!encountered_repeated_point) {
				return new PolygonGeometry(positions, GeometryLabelHint.None);
			} else {
				// Start of multipolygon detection
				List<EarthPosition> ep_list = new List<EarthPosition>();
				List<int> holy_polygon_start_indices = new List<int>();
				// The list of indices where the holy polygons start
				last = EarthPosition.Unknown;

				// The polygon where the starting and ending points are the same, is a holy polygon.
				for (int i = 0; i < positions.Length; ++i) {
					ep_list.Add(positions[i]);
					if (last == EarthPosition.Unknown) {
						last = positions[i];
						holy_polygon_start_indices.Add(ep_list.Count - 1);
					} else if (positions[i] == last) {
						last = EarthPosition.Unknown;
					}
				}
				// End of multipolygon detection
				return new HolyPolygonGeometry(ep_list.ToArray(), ep_list[0], holy_polygon_start_indices.ToArray());
			}
		}

		/// <summary>
		/// The result is true when item E contains "ROUTING" in any letter case, e.g. "...ROUTING
		/// VIA..." returns true.
		/// </summary>
		static bool IsLikelyRoute(EarthPosition[] positions, string itemE) {
			if (itemE.IndexOf("ROUTING", StringComparison.OrdinalIgnoreCase) != -1) {
				return true;
			}

			return false;
		}


		/// <summary>
		/// Arc and state-border text collapses to an empty array, so callers' minimum-length checks
		/// reject it.
		/// </summary>
		static EarthPosition[] GetCoordinatesFromNotamNoArcs (Notam notam) {
			bool contains_arcs;
			EarthPosition[] positions = GetCoordinatesFromNotam (notam, out contains_arcs);

			if (contains_arcs) {
				return new EarthPosition[0];
			}
			return positions;
		}

		public static EarthPosition[] GetCoordinatesFromNotam (Notam notam, out bool containsArcsOrStateBoundaries) {
			// Line breaks become spaces, and the loop repeats until no double space is left, e.g.
			// four spaces become two, then one.
			string text = notam.ItemE.Replace("\r\n", " ").Replace("\n", " ");
			while (text.IndexOf("  ") != -1) text = text.Replace("  ", " ");
			try {
				containsArcsOrStateBoundaries = false;
				// This word-bounded match is case-sensitive, unlike the checks below, so "arc" or
				// "ARCS" do not set the flag.
				if (Regex.Matches (text, @"\b(ARC)\b").Count != 0) {
					containsArcsOrStateBoundaries = true;
				}
				// This is a substring match, so COUNTERCLOCKWISE and ANTICLOCKWISE also set the
				// flag.
				if ((text.IndexOf ("CLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1)) {
					containsArcsOrStateBoundaries = true;
				}
				if ((text.IndexOf ("STATE BOUNDARY", StringComparison.InvariantCultureIgnoreCase) != -1)) {
					containsArcsOrStateBoundaries = true;
				}
				if ((text.IndexOf ("STATE BORDER", StringComparison.InvariantCultureIgnoreCase) != -1)) {
					containsArcsOrStateBoundaries = true;
				}

				// Coordinates are returned even when the flag is set; callers decide whether to
				// discard them.
				return ScrapingUtilities.FindCleanCoordinateMatches(text);

			} catch (NullReferenceException) {
				// Some notams out there cannot be parsed
				containsArcsOrStateBoundaries = true;
				// A NullReferenceException raised inside the try sets the flag and yields no
				// coordinates.
				return new EarthPosition[0];
			}
		}

		public static void ResolveAirspaceReference (AirspaceManager airspaceManager, NotamAirspaceReferenceRepresentation reference) {
			// The reference is marked resolved before any lookup, so a failed attempt still counts
			// as resolved; only Airspace shows success.
			reference.Resolved = true;
			List<string> identifiers;
			if (reference.AirspaceIdentifiers != null) {
				identifiers = new List<string>(reference.AirspaceIdentifiers);
			} else {
				// The prefix is the first two characters of the FIR identifier, which must
				// therefore be at least two long.
				string identifier = reference.Notam.Fir.Identifier.Substring (0, 2);
				
				string airspace_type;
				string airspace_type_spelled_out;
				switch (reference.AirspaceType) {
					case AirspaceType.DangerArea:
						airspace_type = "D";
						airspace_type_spelled_out = "DANGER AREA";
						break;
					case AirspaceType.RestrictedArea:
						airspace_type = "R";
						airspace_type_spelled_out = "RESTRICTED AREA";
						break;
					case AirspaceType.ProhibitedArea:
						airspace_type = "P";
						airspace_type_spelled_out = "PROHIBITED AREA";
						break;
					default:
						// Other types, such as the CTR type from code AC, cannot be resolved by
						// text search and leave Airspace unset.
						return;

				}

				// Examples: EPD229, EPD 229, EPD-229
				string danger_area_regex = @"\b" + identifier + @"( |-)?" + airspace_type + @"( |-)?([0-9]{1,4})([A-Z]{1})?\b";

				// The pattern is case-sensitive and allows 1 to 4 digits plus one optional letter,
				// e.g. "EP R-12A".
				MatchCollection danger_area_references = Regex.Matches (reference.Notam.ItemE, danger_area_regex);
				if (danger_area_references.Count == 0) {
					return;
				}

				// Several matches are accepted only when item E begins with the spelled-out type
				// and the first match starts one character after it. For example, "RESTRICTED AREA
				// EPR12 ..." matches at index 16, which is 15+1. Only that first match is used.
				if (danger_area_references.Count > 1) {
					// If we find multiple references, this notam could relate to multiple airspaces. However
					// sometimes notams use references in the header with the same identifier (such as restricted areas being deactivated)
					if (!reference.Notam.ItemE.StartsWith(airspace_type_spelled_out, StringComparison.InvariantCultureIgnoreCase) ||
						danger_area_references[0].Index != airspace_type_spelled_out.Length + 1) {
						return;
					} 
				}

				// Spaces and hyphens are stripped, so "EP R-12A" becomes "EPR12A", comparable with
				// airspace identifiers whose spaces are removed.
				string danger_area = danger_area_references[0].Value.Replace(" ", string.Empty).Replace("-", string.Empty);

				identifiers = new List<string>(new string[] { danger_area });
			}
			if (identifiers.Count < 1) {
				return;
			}

			// relate to an airspace of the correct type
			EarthClippingRegion cr = reference.Notam.Geometry.ClippingRegion;
			// Inflate acts on a new region built from the same four edges, leaving the geometry's
			// own region as it was.
			cr = new EarthClippingRegion(cr.FurthestWest, cr.FurthestNorth, cr.FurthestEast, cr.FurthestSouth);
			cr.Inflate(10);
			AirspaceEntity[] airspaces = new AirspaceEntity[identifiers.Count];
			for (int i = 0; i < identifiers.Count; ++i) {
				// The scan is linear over every airspace for each identifier. The first entry wins
				// that has the same type, the same subtype when one is required, a region fully
				// inside the inflated box, and the same identifier ignoring spaces and case.
				foreach (AirspaceEntity ent in airspaceManager) {
					if (ent.Type == reference.AirspaceType) {
						if (reference.AirspaceSubtype == null || ent.SubType == reference.AirspaceSubtype) {
							if (cr.Contains(ent.Geometry.ClippingRegion)) {
								if (StringComparer.InvariantCultureIgnoreCase.Compare(ent.Identifier.Replace(" ", string.Empty), identifiers[i]) == 0) {
									airspaces[i] = ent;
									break;
								}
							}
						}
					}
				}
				// Resolution is all-or-nothing: one unmatched identifier leaves Airspace
				// untouched.
				if (airspaces[i] == null) {
					return; // We were unable to resolve something
				}
			}

			// Entries line up with the identifiers by index.
			reference.Airspace = airspaces;
		}
	}
}
