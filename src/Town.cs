using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A town or city, with the importance that sets the scales it is shown at.
    /// </summary>
    public class Town : Waypoint
    {
        private TownImportance importance;

        public Town(string name, EarthPosition position, TownImportance importance)
            : base(name, string.Empty, position)
        {
            this.importance = importance;
        }

        public TownImportance Importance
        {
            get { return this.importance; }
        }

        public override int MapLayer
        {
            get { return 20; }
        }
    }
}
