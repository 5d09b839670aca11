/*
 * Holds a waypoint of the user's own, which adds a free-text category and a map symbol to the
 * name, identifier and position that Waypoint keeps. Both are set once in the constructor and only
 * read afterwards, and the information rows extend the base rows with the category.
 */
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A waypoint of the user's own, with a category to group it by and a map symbol.
    /// </summary>
    public class UserWaypoint : Waypoint
    {
        private string category;
        private UserWaypointSymbol symbol;

        public UserWaypoint(string name, string identifier, EarthPosition position, string category, UserWaypointSymbol symbol)
            : base(name, identifier, position)
        {
            this.category = category;
            this.symbol = symbol;
        }

        public string Category
        {
            get { return this.category; }
        }

        public UserWaypointSymbol Symbol
        {
            get { return this.symbol; }
        }

        /// <summary>
        /// The base rows come first. A null or empty category adds no row, so a waypoint without a
        /// category shows only the base information, and the symbol never appears here.
        /// </summary>
        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            base.GetInformation(information, serviceProvider);
            if (!string.IsNullOrEmpty(this.category))
                information.Add(new KeyValuePair<string, string>("Category", this.category));
        }
    }
}
