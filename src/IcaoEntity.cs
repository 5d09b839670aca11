using System;
using System.Collections.Generic;
using System.Globalization;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a unique, shared ICAO location identifier.
    /// </summary>
    public class IcaoEntity
    {
        /// <summary>
        /// Always upper case and four characters long, since the constructor rejects any other
        /// length and upper-cases what it keeps.
        /// </summary>
        private string       identifier;
        /// <summary>
        /// One shared instance per identifier; all reads and writes go through a lock on this
        /// dictionary.
        /// </summary>
        private static Dictionary<string,IcaoEntity> icaoEntities;

        static IcaoEntity()
        { 
            icaoEntities = new Dictionary<string, IcaoEntity>();
        }

        private IcaoEntity(string identifier)
        {
            if (identifier == null) 
            { 
                throw new ArgumentNullException("identifier"); 
            }

            if (!IsValidIdentifier(identifier))
            {
                throw new ArgumentException("Invalid identifier specified: " 
                    + identifier, "identifier"); 
            } 
            
            this.identifier = identifier.ToUpper();
        }

        public static IcaoEntity FromBytes(byte[] bytes, int offset)
        {
            // Three little-endian bytes hold 24 bits, six bits per character, first character in
            // the lowest bits.
            uint i = (uint)(bytes[offset + 0] | bytes[offset + 1] << 8 | bytes[offset + 2] << 16);

            uint b0 = (i & 0x00003F) >>  0;
            uint b1 = (i & 0x000FC0) >>  6;
            uint b2 = (i & 0x03F000) >> 12;
            uint b3 = (i & 0xFC0000) >> 18;

            // Each six-bit value is an offset from 'A', so 0 gives "A" and 25 gives "Z"; 26 to 35
            // give the digits "0" to "9", and values above 35 give characters past 'Z'.
            string c0 = new string(new char[] { GetIdentifierCharacter(b0) });
            string c1 = new string(new char[] { GetIdentifierCharacter(b1) });
            string c2 = new string(new char[] { GetIdentifierCharacter(b2) });
            string c3 = new string(new char[] { GetIdentifierCharacter(b3) });
            
            // The decoded string still goes through validation in the constructor, so a non-letter
            // result can throw ArgumentException.
            string s =  c0 + c1 + c2 + c3;
            return IcaoEntity.GetIcaoEntity(s);

        }

        /// <summary>
        /// Writes exactly three bytes at offset; the caller must supply room for offset + 2.
        /// </summary>
        public void ToBytes(byte[] bytes, int offset)
        {
            byte b0;
            byte b1;
            byte b2;
            byte b3;

            b0 = GetCharacter(this.identifier[0]);
            b1 = GetCharacter(this.identifier[1]);
            b2 = GetCharacter(this.identifier[2]);
            b3 = GetCharacter(this.identifier[3]);

            uint s = 0;

            // Example: "EDDF" gives 4, 3, 3, 5, packed as 4 | 3<<6 | 3<<12 | 5<<18.
            s |= b0;
            s |= (uint)b1 << 6;
            s |= (uint)b2 << 12;
            s |= (uint)b3 << 18;
            
            bytes[offset + 0] = (byte)s;
            bytes[offset + 1] = (byte)(s >> 8);
            bytes[offset + 2] = (byte)(s >> 16);
        }

        public byte[] ToBytes()
        {
            byte[] bytes = new byte[3];
            ToBytes(bytes, 0);
            return bytes;
        }
        
        private static byte GetCharacter(char c)
        {
            // 'A' to 'Z' map into 0..25 and '0' to '9' into 26..35; any other letter keeps only
            // its low six bits, so it cannot spill into the next character.
            if (c >= '0' && c <= '9')
                return (byte)(c - '0' + 26);
            c -= 'A';
            return (byte)(c & 0x3F);
        }

        private static char GetIdentifierCharacter(uint b)
        {
            if (b >= 26 && b <= 35)
                return (char)(b - 26 + '0');
            return (char)(b + 'A');
        }

        /// <summary>
        /// Tests whether the identifier is a proper icao identifier. 
        /// </summary>
        /// <param name="identifier">identifier to test</param>
        /// <returns>Whether or not the identifier is a valid icao identifier</returns>
        public static bool IsValidIdentifier(string identifier)
        {
            if (identifier == null) 
            { 
                throw new ArgumentNullException("identifier"); 
            }

            if (identifier.Length != 4)
            {
                return false;
            }

            for (int i = 0; i < identifier.Length; i++)
            {
                // Letters and digits are both accepted, including non-ASCII letters that
                // Char.IsLetter allows.
                if (!Char.IsLetter(identifier, i) && 
                             !Char.IsNumber(identifier, i))
                {
                    return false;
                }
            }
            return true;
        }

        public static IcaoEntity GetIcaoEntity(string identifier)
        {
            // Upper-casing before lookup makes "eddf" and "EDDF" return the same instance; a null
            // identifier throws here, not in the constructor.
            identifier = identifier.ToUpper(CultureInfo.InvariantCulture);

            
            IcaoEntity sc;
            // Lookup and insert happen under one lock so two threads never create separate
            // instances for one identifier.
            lock (icaoEntities)
            {
                if (icaoEntities.TryGetValue(identifier, out sc))
                {
                    return sc;
                }
                else
                {
                    sc = new IcaoEntity(identifier);
                    icaoEntities[sc.Identifier] = sc;
                }
            }
            return sc;
        }

        public override string ToString()
        {
            return this.Identifier;
        }
        /// <summary>
        /// Gets the icao identifier associated with this icao organization.
        /// </summary>
        public string Identifier
        {
            get { return this.identifier; }
        }

        /// <summary>
        /// Gets the date of the next AIRAC cycle (Aeronautical Information Regulation and Control)
        /// </summary>
        public static DateTime GetNextAiracDate()
        {
            // AIRAC cycles repeat every 28 days from a known reference date.
            DateTime date = DateTime.SpecifyKind(new DateTime(2011, 3, 10), DateTimeKind.Utc);
            // Steps forward in 28-day cycles until the date is not before now; a date exactly
            // equal to now is returned as is.
            while(date < DateTime.UtcNow)
            {
                date = date.AddDays(28);
            }
            return date;
        }        
    }

}
