/*
 * Describes one runway: its dimensions, surface, accuracy, active flag and up to two named ends,
 * with a back-link to its airfield that Aerodrome.RunwayEnds fills in when unset. The ends use
 * that link and each other to work out bearings.
 */
using System;

namespace Garvelix.Aviation
{
    public class Runway
    {
        private Aerodrome airfield;
        private RunwayEnd baseEnd;
        private RunwayEnd farEnd;
        private string notes;
        private float length;
        private float width;
        private RunwaySurfaceType surfaceType;
        private RunwayAccuracy accuracy;
        /// <summary>
        /// Runways start active.
        /// </summary>
        private bool active = true;

        public Runway (float length, float width, RunwaySurfaceType surfaceType)
        {
          	// A NaN length is rejected with an ArgumentException naming the parameter.
          	if (float.IsNaN(length))
        		throw new ArgumentException("length");
        		
            this.length = length;
            this.width = width;
            this.surfaceType = surfaceType;
        }

        public Aerodrome Airfield
        {
            get { return airfield; }
            set { airfield = value; }
        }

        public RunwayEnd BaseEnd
        {
            get { return baseEnd; }
            set { baseEnd = value; }
        }

        public RunwayEnd FarEnd
        {
            get { return farEnd; }
            set { farEnd = value; }
        }

        /// <summary>
        /// Ranks surfaces for ordering: concrete, asphalt and metal give 2, grass 1, anything else
        /// 0.
        /// </summary>
        public int SortOrder
        {
            get
            {
                switch (SurfaceType)
                {
                    case RunwaySurfaceType.Concrete:
                    case RunwaySurfaceType.Asphalt:
                    case RunwaySurfaceType.Metal:
                        return 2;

                    case RunwaySurfaceType.Grass:
                        return 1;

                    default:
                        return 0;
                }
            }
        }

        public RunwaySurfaceType SurfaceType
        {
            get { return surfaceType; }
            set { surfaceType = value; }
        }

        public RunwayAccuracy Accuracy
        {
            get { return accuracy; }
            set { accuracy = value; }
        }

        /// <summary>
        /// After the runway is on an Aerodrome, changing this needs UpdateRunwayStatistics for
        /// LongestRunway to see it.
        /// </summary>
        public float Length
        {
            get { return length; }
            set { length = value; }
        }

        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public string Identifier
        {
            get
            {
                // A missing far end or one with an empty identifier gives just the base
                // identifier, otherwise both joined by a slash, for example "09/27"; BaseEnd must
                // be set before this is read.
                if (FarEnd == null || FarEnd.Identifier.Length == 0)
                {
                    return BaseEnd.Identifier;
                }
                else
                {
                    return BaseEnd.Identifier + "/" + FarEnd.Identifier;
                }
            }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }
    }
}
