namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines the type of an airspace.
	/// </summary>
	public enum AirspaceType
	{
		/// <summary>
		/// Reserved for undefined airspace.
		/// </summary>
		Unknown = 0,
		
		/// <summary>
		/// A danger area is an airspace of defined dimensions within which activities dangerous to the flight of aircraft may exist at specified times.
		/// </summary>
		DangerArea = 1,
		
		/// <summary>
		/// A prohibited area is an airspace of defined dimensions above the land areas or territorial waters of a State within which flight of aircraft is prohibited.
		/// </summary>
		ProhibitedArea = 2,
		
		/// <summary>
		/// <para>A restricted area is an airspace of defined dimensions above the surface of land or waters within which flight of aircraft is restricted in accordance with certain specified conditions.</para>
		/// </summary>
		RestrictedArea = 3,
		
		/// <summary>
		/// A sporting area.
		/// </summary>
		Sporting = 4,
		
		/// <summary>
		/// A parachuting area.
		/// </summary>
		Parachuting = 5,
		
		/// <summary>
		/// An airway.
		/// </summary>
		Airway = 6,
		
		/// <summary>
		/// <para>A Control Zone is a controlled airspace extending upwards from the surface of the Earth to a specified upper limit.</para>
		/// <para>A Control Area is a controlled airspace extending upwards from a specified limit above the surface of the Earth to a specified upper limit.</para>
		/// </summary>
		CtrCta = 7,
		
		/// <summary>
		/// <para>A Military Airport Traffic Zone is of defined dimensions around a military airport surrounding the airspace of an ATZ.</para>
		/// </summary>
		Matz = 8,
		
		/// <summary>
		/// <para>An Aerodrome Traffic Zone is an airspace of defined dimensions around an aerodrome from the ground up to a specified altitude.</para>
		/// </summary>
		Atz = 9,
		
		/// <summary>
		/// An area defined by a NOTAM.
		/// </summary>
		Notam = 10,
		
		/// <summary>
		/// <para>Other types. Should only be used when none of the other alternatives fit.</para>
		/// </summary>
		Other = 11,
		
		/// <summary>
		/// A Flight Information Region.
		/// </summary>
		Fir = 12,
		
		/// <summary>
		/// A radio area.
		/// </summary>
		Radio = 13,
		
		/// <summary>
		/// Airspace with mandatory use of a transponder.
		/// </summary>
		TransponderMandatoryZone = 14,
		
		/// <summary>
		/// Airspace with mandatory use of radio.
		/// </summary>
		RadioMandatoryZone = 15,
		
		/// <summary>
		/// A nature reserve.
		/// </summary>
		NatureZone = 16
	}
}
