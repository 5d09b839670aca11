/*
 * Holds equipment options for dinghies, life jackets, survival kit and emergency radios. Each is a
 * plain mutable object. Their constructors are internal, so only code in the same assembly can
 * create them. Dinghies is the only class that checks its input: its numeric setters clamp
 * out-of-range values, and Colour rejects bad strings and stores an upper-cased copy.
 */
using System;

namespace Garvelix.Aviation
{
	public class Dinghies
	{
		/// <summary>
		/// Kept within 0..99 by the Number setter, and starts at 0.
		/// </summary>
		private int number;
		private int capacity;
		private bool cover = false;
		private string colour = String.Empty;

		internal Dinghies ()
		{
		}

		public int Number
		{
			get { return number; }
			set
			{
				// Out-of-range values are clamped rather than rejected: -5 is stored as 0 and 150
				// is stored as 99.
				value = Math.Max (value, 0);
				value = Math.Min (value, 99);
				number = value;
			}
		}

		public int Capacity
		{
			get { return capacity; }
			set
			{
				// Clamps the same way to 0..999, so 1200 is stored as 999.
				value = Math.Max (value, 0);
				value = Math.Min (value, 999);
				capacity = value;
			}
		}

		public bool Cover
		{
			get { return cover; }
			set { cover = value; }
		}

		public string Colour
		{
			get { return colour; }
			set
			{
				// All three checks run before the assignment, so a rejected value leaves the
				// previous colour in place.
				if (value == null)
					throw new ArgumentNullException ("value");
				if (value.Length > 20)
					throw new ArgumentException ("Colour of dinghies must be twenty characters or fewer.");
				if (value.IndexOfAny (new char[] { '\r', '\n' }) != -1)
					throw new ArgumentException ("Colour of dinghies cannot contain newlines.");
				// Uses the invariant culture so the stored text does not depend on the machine's
				// locale, e.g. "red" is stored as "RED".
				colour = value.ToUpper (System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}

	public class LifeJackets
	{
		private bool general = false;
		private bool light = false;
		private bool fluorescent = false;
		private bool uhf = false;
		private bool vhf = false;

		internal LifeJackets ()
		{
		}

		/// <summary>
		/// True when at least one kind is set. If all five flags are false, no life jackets were
		/// specified.
		/// </summary>
		public bool AreSpecified ()
		{
			return General || Light || Fluorescent || Uhf || Vhf;
		}

		public bool General
		{
			get { return general; }
			set { general = value; }
		}

		public bool Light
		{
			get { return light; }
			set { light = value; }
		}

		public bool Fluorescent
		{
			get { return fluorescent; }
			set { fluorescent = value; }
		}

		public bool Uhf
		{
			get { return uhf; }
			set { uhf = value; }
		}

		public bool Vhf
		{
			get { return vhf; }
			set { vhf = value; }
		}
	}

	public class SurvivalEquipment
	{
		private bool polar = false;
		private bool desert = false;
		private bool maritime = false;
		private bool jungle = false;

		internal SurvivalEquipment ()
		{
		}

		public bool Polar
		{
			get { return polar; }
			set { polar = value; }
		}

		public bool Desert
		{
			get { return desert; }
			set { desert = value; }
		}

		public bool Maritime
		{
			get { return maritime; }
			set { maritime = value; }
		}

		public bool Jungle
		{
			get { return jungle; }
			set { jungle = value; }
		}
	}

	public class EmergencyRadio
	{
		private bool uhf = false;
		private bool vhf = false;
		private bool elba = false;

		internal EmergencyRadio ()
		{
		}

		public bool Uhf
		{
			get { return uhf; }
			set { uhf = value; }
		}

		public bool Vhf
		{
			get { return vhf; }
			set { vhf = value; }
		}

		public bool Elba
		{
			get { return elba; }
			set { elba = value; }
		}
	}
}
