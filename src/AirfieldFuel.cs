/*
 * Pairs a fuel type with free-text comments for one fuel offered at an airfield, as collected in
 * Aerodrome.Fuel; both values can be changed after construction.
 */
using System;

namespace Garvelix.Aviation
{
    public class AirfieldFuel
    {
        private FuelType type;
        private string comments;

        /// <summary>
        /// Initializes a new instance of the <see cref="AirfieldFuel"/> class.
        /// </summary>
        public AirfieldFuel (FuelType type, string comments)
        {
            this.type = type;
            this.comments = comments;
        }

        public FuelType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public string Comments
        {
            get { return this.comments; }
            set { this.comments = value; }
        }
    }
}
