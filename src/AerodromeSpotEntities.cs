/*
 * Defines point features placed on an airfield map: a base spot type that fixes a feature kind and
 * reports map layer 40, plus subclasses for businesses, named spots and windsocks. A business is
 * built from one packed text string that ParseText splits into a name and contact fields, and its
 * Text property packs those fields back in the same form. A windsock takes its display name from
 * whatever wind a caller last stored on it, so that property must be set before the name shows
 * anything.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;
using Garvelix.Aviation.Weather;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Base for point features; the kind passed in stays fixed for the object's life, since there
    /// is no setter.
    /// </summary>
    public class AirfieldSpotEntity : SpotEntity
    {
        private AirfieldSpotEntityType type;

        public AirfieldSpotEntity(EarthPosition position, AirfieldSpotEntityType type)
            : base(position)
        {
            this.type = type;
        }

        public AirfieldSpotEntityType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Every spot entity reports layer 40 unless a subclass overrides this property again.
        /// </summary>
        public override int MapLayer
        {
            get { return 40; }
        }
    }

    public class AirfieldBusiness : AirfieldSpotEntity, IAirfieldDetailText
    {
        private AirfieldBusinessType type;
        private string name;
        /// <summary>
        /// Contact fields start empty rather than null, so GetInformation can test Length without a
        /// null check; name has no default and stays null when the text has no n key.
        /// </summary>
        private string website = string.Empty;
        private string email = string.Empty;
        private string telephone = string.Empty;

        public AirfieldBusiness(EarthPosition position, AirfieldBusinessType type, string text)
            : base(position, AirfieldSpotEntityType.Business)
        {
            this.type = type;
            // ParseText runs after the business type is stored and fills the name and contact
            // fields from the packed text.
            ParseText(text);
        }

        public override bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
        {
            // Businesses are culled at any scale above 10000, a tighter limit than the base check,
            // which only runs at or below it.
            if (scale > 10000)
            {
                return true;
            }

            return base.ShouldCull(clippingRegion, pixelsPerMile, scale, smallestDetailSize);
        }

        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            // Base entries come first; the contact fields follow in website, email, telephone
            // order.
            base.GetInformation(information, serviceProvider);

            // A field that never appeared in the text stays empty and is left out.
            if (this.Website.Length != 0)
            {
                information.Add(new KeyValuePair<string, string>("Website", this.Website));
            }

            if (this.Email.Length != 0)
            {
                information.Add(new KeyValuePair<string, string>("Email", this.Email));
            }

            if (this.Telephone.Length != 0)
            {
                information.Add(new KeyValuePair<string, string>("Telephone", this.Telephone));
            }
        }

        protected override string GetNameForDisplay()
        {
            return this.Name;
        }

        public override string Name
        {
            get { return this.name; }
        }

        public AirfieldBusinessType BusinessType
        {
            get { return this.type; }
        }

        public string Website
        {
            get { return this.website; }
        }

        public string Telephone
        {
            get { return this.telephone; }
        }

        public string Email
        {
            get { return this.email; }
        }

        /// <summary>
        /// Splits on '|' and then each part at its first ':', so a value may itself hold colons:
        /// 'w:a:b' sets website to 'a:b'. Parts without a colon and unknown keys are ignored, and a
        /// repeated key overwrites the earlier one. Example: 'n:Aero Club|t:123' sets name and
        /// telephone and leaves website and email empty.
        /// </summary>
        private void ParseText(string text)
        {
            foreach (string setting in text.Split('|'))
            {
                int delimiter = setting.IndexOf(':');
                if (delimiter != -1)
                {
                    string key = setting.Substring(0, delimiter);
                    string value = setting.Substring(delimiter + 1);
                    switch (key)
                    {
                        case "n":
                            this.name = value;
                            break;
                        case "w":
                            this.website = value;
                            break;
                        case "t":
                            this.telephone = value;
                            break;
                        case "e":
                            this.email = value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Always writes all four keys in n, w, t, e order, even for empty values, so ParseText can
        /// read the result back; a null argument leaves nothing after its key and reads back as an
        /// empty string, not null.
        /// </summary>
        public static string CreateText(string name, string website, string telephone, string email)
        {
            string[] settings = new string[] { "n:" + name, "w:" + website, "t:" + telephone, "e:" + email };
            return string.Join("|", settings);
        }

        /// <summary>
        /// Rebuilt from the current fields on each read rather than stored.
        /// </summary>
        public string Text
        {
            get { return CreateText(this.name, this.website, this.telephone, this.email); }
        }
    }

    /// <summary>
    /// Spot entity holding a kind and a free text label; the text is kept as given and not parsed.
    /// </summary>
    public class AirfieldNamedSpotEntity : AirfieldSpotEntity, IAirfieldDetailText
    {
        private string text;

        public AirfieldNamedSpotEntity(EarthPosition position, AirfieldSpotEntityType type, string text)
            : base(position, type)
        {
            this.text = text;
        }

        public string Text
        {
            get { return this.text; }
        }

        /// <summary>
        /// Factory that fixes the kind to helicopter landing area.
        /// </summary>
        public static AirfieldNamedSpotEntity CreateHelicopterLandingArea(EarthPosition position, string text)
        {
            return new AirfieldNamedSpotEntity(position, AirfieldSpotEntityType.HelicopterLandingArea, text);
        }
    }

    public class AirfieldWindsock : AirfieldSpotEntity
    {
        /// <summary>
        /// Set from outside through LastDisplayedWind; null until then.
        /// </summary>
        private WindInformation lastDisplayedWind;

        public AirfieldWindsock(EarthPosition position)
            : base(position, AirfieldSpotEntityType.Windsock)
        {
        }

        /// <summary>
        /// Returns an empty name until a wind has been stored, then that wind's text.
        /// </summary>
        protected override string GetNameForDisplay()
        {
            if (this.lastDisplayedWind == null)
            {
                return string.Empty;
            }

            return this.lastDisplayedWind.ToString(true);
        }

        public WindInformation LastDisplayedWind
        {
            get { return this.lastDisplayedWind; }
            set { this.lastDisplayedWind = value; }
        }
    }
}
