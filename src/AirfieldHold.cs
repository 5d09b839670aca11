/*
 * Hold line on the airfield map carrying a hold type, a label-flip flag and label text. The type
 * and flag can travel packed in one byte, where the top bit, 128, is the flip flag and the lower
 * seven bits hold the type. FormatTypeFlip and ParseTypeFlip convert between the packed and
 * unpacked forms, and the byte constructor unpacks directly into the fields.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldHold : AirfieldDetail2D, IAirfieldDetailText
    {
        private string text;
        private AirfieldHoldType holdType;
        private bool flipLabel;

        public AirfieldHold(PolylineGeometry geometry, AirfieldHoldType holdType, bool flipLabel, string text)
            : base(geometry, AirfieldDetail2DType.Hold, 36)
        {
            this.holdType = holdType;
            this.flipLabel = flipLabel;
            this.text = text;
        }

        public AirfieldHold(PolylineGeometry geometry, byte typeFlip, string text)
            : base(geometry, AirfieldDetail2DType.Hold, 36)
        {
            ParseTypeFlip(typeFlip, out this.holdType, out this.flipLabel);
            this.text = text;
        }

        /// <summary>
        /// Hold type values must stay below 128 to leave the flag bit free; type 3 with flip set
        /// gives 131.
        /// </summary>
        public static byte FormatTypeFlip(AirfieldHoldType holdType, bool flipLabel)
        {
            byte typeFlip = (byte)holdType;
            if (flipLabel)
            {
                typeFlip += 128;
            }

            return typeFlip;
        }

        /// <summary>
        /// Reverses FormatTypeFlip: 131 gives flip true and type 3, while 3 gives flip false and
        /// type 3.
        /// </summary>
        public static void ParseTypeFlip(byte typeFlip, out AirfieldHoldType holdType, out bool flipLabel)
        {
            flipLabel = false;
            if (typeFlip >= 128)
            {
                flipLabel = true;
                typeFlip -= 128;
            }

            holdType = (AirfieldHoldType)typeFlip;
        }

        public AirfieldHoldType HoldType
        {
            get { return this.holdType; }
        }

        public bool FlipLabel
        {
            get { return this.flipLabel; }
        }

        public string Text
        {
            get { return this.text; }
        }

        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            if (scale > 25000)
            {
                return true;
            }

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, smallestDetailSize);
        }
    }
}
