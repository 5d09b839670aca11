using System;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Tells of a plate that a newer plate of the same publisher and file replaces.
    /// </summary>
    public class AirfieldPlateReplacementEventArgs : EventArgs
    {
        private AirfieldPlate replacedPlate;
        private AirfieldPlate newPlate;

        public AirfieldPlateReplacementEventArgs(AirfieldPlate replacedPlate, AirfieldPlate newPlate)
        {
            this.replacedPlate = replacedPlate;
            this.newPlate = newPlate;
        }

        public AirfieldPlate ReplacedPlate
        {
            get { return this.replacedPlate; }
        }

        public AirfieldPlate NewPlate
        {
            get { return this.newPlate; }
        }
    }
}
