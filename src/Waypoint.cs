using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    ///   A named geographical position.
    /// </summary>
    public class Waypoint : Entity
    {
        private string name;
        private string identifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="Waypoint"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="position">The position.</param>
        public Waypoint (string name, string identifier, EarthPosition position)
            : base (new PositionGeometry (position))
        {
            if (name == null)
            {
                throw new ArgumentNullException ("name");
            }

            if (identifier == null)
            {
                throw new ArgumentNullException ("identifier");
            }

            this.name = name;
            // Stored upper-cased, so lookups and comparisons against Identifier see one case
            // whatever the caller passed.
            this.identifier = identifier.ToUpper ();
        }

        /// <summary>
        /// The name of the entity.
        /// </summary>
        /// <seealso cref="Entity.Name"/>
        public override string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Changes the name.
        /// </summary>
        public void SetName (string name)
        {
            // Unlike the constructor, this does not reject null; a null name here reaches Name and
            // anything that concatenates or measures it.
            this.name = name;
        }

        /// <summary>
        /// Fetches information about this entity (for the interactivity UI).
        /// </summary>
        protected override void GetInformation (List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            base.GetInformation (information, serviceProvider);

            // The ident row is skipped when empty or when it would only repeat the name already
            // shown.
            if (Identifier.Length > 0 && Identifier != Name)
            {
                information.Add (new KeyValuePair<string, string> ("Ident", Identifier));
            }
        }

        /// <summary>
        /// The layer index to render this entity on.
        /// </summary>
        /// <seealso cref="Entity.MapLayer"/>
        public override int MapLayer
        {
            // Plain waypoints draw on layer 35; Aerodrome overrides this and falls back to it only
            // for traffic types it does not list.
            get { return 35; }
        }

        /// <summary>
        /// The (possibly short) identifier effectively uniquely addressing this waypoint.
        /// </summary>
        public string Identifier
        {
            get { return identifier; }
        }
    }
}
