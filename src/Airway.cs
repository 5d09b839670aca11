/*
 * Builds an airway from an ordered list of raw segments. Each segment's finish is joined to the
 * next segment's start, the last entry is dropped, and runs of consecutive segments with matching
 * properties become segment groups. The first segment's airway type picks the grouping rule: track
 * and levels for ATS routes, or levels, widths and type for the others. The constructor links each
 * group back to its airway, and Segments walks all groups in order to give the segments as one
 * sequence again.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class Airway
    {
        public const int LABELTHRESHOLD = 1000000;

        /// <summary>
        /// Setting Airway on every group here is what lets a group reach its airway, for example
        /// for the identifier shown on the map; a group handed to two airways points at the last
        /// one built.
        /// </summary>
        internal Airway(
            string identifier,
            string creatorNote,
            AirwaySegmentGroup[] segmentGroups)
        {
            this.identifier = identifier;
            this.creatorNote = creatorNote;
            this.segmentGroups = segmentGroups;
            
            foreach (AirwaySegmentGroup segmentGroup in segmentGroups)
            {
                segmentGroup.Airway = this;
            }
        }
        
        public IEnumerable<AirwayRawSegment> Segments
        {
            get
            {
                foreach( AirwaySegmentGroup segmentGroup in segmentGroups )
                {
                    foreach( AirwayRawSegment segment in segmentGroup.Segments )
                    {
                        yield return segment;
                    }
                }
            }
        }

        /// <summary>
        /// Needs at least two raw entries, because the final entry only supplies the finish of the
        /// one before it and is then removed: points P0..P3 in four entries become three segments
        /// P0-P1, P1-P2 and P2-P3. With one entry the list ends empty and reading segments[0]
        /// throws; with none, RemoveAt(-1) throws. Types not in either list throw
        /// NotSupportedException.
        /// </summary>
        public static Airway FromRawSegments(string identifier, string creatorNote, List<AirwayRawSegment> segments)
        {
            // Join each segment's finish to the start of the next one
            for (int i = 0; i < segments.Count - 1; ++i)
            {
                segments[i].FinishPosition = segments[i + 1].StartPosition;
            }
            segments.RemoveAt(segments.Count - 1);

            switch (segments[0].Type)
            {
                case AirwayType.ClassA:
                case AirwayType.ClassB:
                case AirwayType.ClassC:
                case AirwayType.ClassD:
                case AirwayType.ClassE:
                case AirwayType.HeliRoute:
                case AirwayType.VfrRoute:
                case AirwayType.MilitaryRoute:
                case AirwayType.GaforRoute:
                case AirwayType.ClassETmz:
                    return FromRawSegmentsDivided(identifier, creatorNote, segments);
                case AirwayType.AtsRoute:
                    return FromRawSegmentsAtsRoute(identifier, creatorNote, segments);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// NaN on either side counts as different, so the first segment always opens a new group,
        /// since the starting heading is NaN.
        /// </summary>
        private static bool AreTracksDifferent(double track1, double track2)
        {
            if (double.IsNaN(track1) || double.IsNaN(track2))
            {
                return true;
            }

            // The difference is taken round the circle, so 359.8 and 0.1 are 0.3 apart.
            double difference = Math.Abs(track1 - track2) % 360;
            return Math.Min(difference, 360 - difference) >= 0.5d; // 0.5 degrees tolerance
        }

        /// <summary>
        /// Starts a new group whenever direction, either altitude limit or track changes. The track
        /// is compared with the first track of the current group, not with the previous segment, so
        /// drift adds up: tracks 90.0, 90.3 and 91.0 give one group for the first two and a new one
        /// at 91.0. The final group is added after the loop.
        /// </summary>
        public static Airway FromRawSegmentsAtsRoute(string identifier, string creatorNote, List<AirwayRawSegment> segments)
        {
            List<AirwaySegmentGroup> newSegmentGroups = new List<AirwaySegmentGroup>();

            double headingCheck = double.NaN;
            VerticalPosition minimumVertical = VerticalPosition.Invalid;
            VerticalPosition maximumVertical = VerticalPosition.Invalid;
            AirwayDirection direction = AirwayDirection.Unidirectional;
            List<AirwayRawSegment> thisSegmentGroup = new List<AirwayRawSegment>();

            for (int s = 0; s < segments.Count; s++)
            {
                double heading = GreatCircle.CalculateHeading(segments[s].StartPosition, segments[s].FinishPosition);

                // 0.5 degrees tolerance
                if (AreTracksDifferent(heading, headingCheck) ||
                    (segments[s].MinimumAltitude != minimumVertical) ||
                    (segments[s].MaximumAltitude != maximumVertical) ||
                    (segments[s].Direction != direction))
                {
                    if (thisSegmentGroup.Count != 0)
                    {
                        newSegmentGroups.Add(new AirwaySegmentGroup(thisSegmentGroup.ToArray()));
                        thisSegmentGroup.Clear();
                    }

                    headingCheck = heading;
                    minimumVertical = segments[s].MinimumAltitude;
                    maximumVertical = segments[s].MaximumAltitude;
                    direction = segments[s].Direction;
                }

                thisSegmentGroup.Add(segments[s]);
            }

            newSegmentGroups.Add(new AirwaySegmentGroup(thisSegmentGroup.ToArray()));

            return new Airway(identifier, creatorNote, newSegmentGroups.ToArray());
        }

        /// <summary>
        /// Controlled classes first get junction points from AirwayUtilities, and null is returned
        /// if that fails; the other route types skip this step. Grouping then breaks on any change
        /// in altitude limits, widths, type or direction. The NaN starting widths compare unequal
        /// to any width, so the first segment always opens the first group.
        /// </summary>
        public static Airway FromRawSegmentsDivided(string identifier, string creatorNote, List<AirwayRawSegment> segments)
        {
            switch( segments[0].Type )
            {
                case AirwayType.ClassA:
                case AirwayType.ClassB:
                case AirwayType.ClassC:
                case AirwayType.ClassD:
                case AirwayType.ClassE:
                case AirwayType.ClassETmz:
                    if (!AirwayUtilities.CalculateSegmentJunctionPoints(segments)) return null;
                    break;
            }

            List<AirwaySegmentGroup> newSegmentGroups = new List<AirwaySegmentGroup>();

            VerticalPosition minimumVertical = VerticalPosition.Invalid;
            VerticalPosition maximumVertical = VerticalPosition.Invalid;
            double leftWidth = double.NaN;
            double rightWidth = double.NaN;
            AirwayType type = AirwayType.Unknown;
            AirwayDirection direction = AirwayDirection.Unidirectional;
            List<AirwayRawSegment> temporarySegmentGroup = new List<AirwayRawSegment>();

            for (int s = 0; s < segments.Count; s++)
            {
                if ((segments[s].MinimumAltitude != minimumVertical) ||
                    (segments[s].MaximumAltitude != maximumVertical) ||
                    (segments[s].LeftWidth != leftWidth) ||
                    (segments[s].RightWidth != rightWidth) ||
                    (segments[s].Type != type) ||
                    (segments[s].Direction != direction))
                {
                    if (temporarySegmentGroup.Count != 0)
                    {
                        newSegmentGroups.Add(new AirwaySegmentGroup(
                            temporarySegmentGroup.ToArray()));
                        temporarySegmentGroup.Clear();
                    }

                    minimumVertical = segments[s].MinimumAltitude;
                    maximumVertical = segments[s].MaximumAltitude;
                    leftWidth = segments[s].LeftWidth;
                    rightWidth = segments[s].RightWidth;
                    type = segments[s].Type;
                    direction = segments[s].Direction;
                }

                temporarySegmentGroup.Add(segments[s]);
            }

            newSegmentGroups.Add(new AirwaySegmentGroup(
                temporarySegmentGroup.ToArray()));

            return new Airway(identifier, creatorNote, newSegmentGroups.ToArray());
        }

        public string Identifier
        {
            get { return identifier; }
        }
        private string identifier;

        public string CreatorNote
        {
            get { return creatorNote; }
        }
        private string creatorNote;

        public AirwaySegmentGroup[] SegmentGroups
        {
            get { return segmentGroups; }
        }
        private AirwaySegmentGroup[] segmentGroups;

        public override string ToString()
        {
            return Identifier;
        }
    }
}
