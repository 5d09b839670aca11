using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A reporting point for flights under visual rules. Its type and flags are stored together as
    /// Details: the type in the low byte, the flags in the next.
    /// </summary>
    public class VisualReportingPoint : ReportingPoint
    {
        private int details;
        private string associatedEntity;

        public VisualReportingPoint(string name, EarthPosition position, string identifier, VisualReportingPointType type)
            : this(position, name, identifier, type, WaypointFlags.None, null)
        {
        }

        public VisualReportingPoint(EarthPosition position, string name, string identifier, VisualReportingPointType type, WaypointFlags flags, string associatedEntity)
            : this(position, name, identifier, (int)type | ((int)flags << 8), associatedEntity)
        {
        }

        public VisualReportingPoint(EarthPosition position, string name, string identifier, int details, string associatedEntity)
            : base(name, identifier, position)
        {
            this.details = details;
            this.associatedEntity = associatedEntity;
        }

        public VisualReportingPointType Type
        {
            get { return (VisualReportingPointType)(this.details & 0xFF); }
        }

        public WaypointFlags Flags
        {
            get { return (WaypointFlags)((this.details >> 8) & 0xFF); }
        }

        /// <summary>
        /// The type and flags packed into one value, as the binary files store them.
        /// </summary>
        public int Details
        {
            get { return this.details; }
        }

        /// <summary>
        /// The name of what the point belongs to, such as an aerodrome, or null.
        /// </summary>
        public string AssociatedEntity
        {
            get { return this.associatedEntity; }
        }

        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            base.GetInformation(information, serviceProvider);
            information.Add(new KeyValuePair<string, string>("Type", Obstruction.GetFriendlyEnum(typeof(VisualReportingPointType), this.Type)));
            if (!string.IsNullOrEmpty(this.associatedEntity))
                information.Add(new KeyValuePair<string, string>("For", this.associatedEntity));
        }
    }
}
