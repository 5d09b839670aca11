using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A named point that pilots report over.
    /// </summary>
    public class ReportingPoint : Waypoint
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportingPoint"/> class.
        /// </summary>
        public ReportingPoint(string name, string identifier, EarthPosition position)
            : base(name, identifier, position)
        {
        }
    }
}
