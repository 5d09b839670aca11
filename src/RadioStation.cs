/*
 * Holds one radio service, fixed at construction through private setters, and formats it for
 * display as callsign, frequency and optional qualifier.
 */
namespace Garvelix.Aviation
{
    public class RadioStation
    {
        private string designation;
        private string callsign;
        private decimal frequency;
        private double radius;
        private string qualifier;

        public RadioStation (string designation, string callsign, decimal frequency, double radius, string qualifier)
        {
            Designation = designation;
            Callsign = callsign;
            Frequency = frequency;
            Radius = radius;
            Qualifier = qualifier;
        }

        public string Designation
        {
            get { return this.designation; }
            private set { this.designation = value; }
        }

        public string Callsign
        {
            get { return this.callsign; }
            private set { this.callsign = value; }
        }

        public decimal Frequency
        {
            get { return this.frequency; }
            private set { this.frequency = value; }
        }

        public double Radius
        {
            get { return this.radius; }
            private set { this.radius = value; }
        }

        public string Qualifier
        {
            get { return this.qualifier; }
            private set { this.qualifier = value; }
        }

        public string ToFriendlyString ()
        {
            // The format pads to three integer digits and three decimals, so 118.5 becomes
            // "118.500" and 5.2 becomes "005.200"; the decimal separator follows the current
            // culture.
            string text = Callsign + " on " + Frequency.ToString ("000.000");
            // The qualifier is added in brackets only when non-empty.
            if (Qualifier.Length > 0)
            {
                text += " (" + Qualifier + ")";
            }
            return text;
        }
    }
}
