/*
 * Turns the text of a NOTAM into a map airspace entity, which is a circle around the Q-line
 * position with vertical limits from the flight levels or from items F and G. It also writes the
 * entity to and reads it from a binary stream, compares it, and formats it for display. Parse
 * works in a fixed order: it puts each section marker on its own line, builds the notam from the Q
 * line through FromQLine, then fills the A to E fields in place using GetNotamSection and a scan
 * of the E item. Serialize and Deserialize must keep the same field order. From version 2 on they
 * also carry an optional alternative representation. The manager field, when set, adds size
 * filtering to culling.
 */
using System;
using System.Diagnostics;
using System.Text;
using Garvelix.Mapping;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation
{
	#region Notam class

	/// <summary>
	/// An airspace entity of type Notam. Its lateral geometry is always a circle. The copy
	/// constructor can give it any other geometry, for parts of an embedded airspace
	/// representation.
	/// </summary>
	public class Notam : AirspaceEntity
	{
		/// <summary>
		/// The owning manager, assigned outside this class. When it is null, ShouldCull uses only
		/// the base culling.
		/// </summary>
		internal NotamManager manager;

		/// <summary>
		/// The FIR from the first Q-line field. BelongsToFir treats an identifier ending in XX
		/// specially.
		/// </summary>
		IcaoEntity fir = null;
		NotamTraffic2 traffic2;
		NotamScope2 scope2;
		NotamPurpose purpose;
		
		/// <summary>
		/// Stays Unknown when the Q line has no coordinates. In that case FromQLine also sets the
		/// radius to 999.
		/// </summary>
		EarthPosition position = EarthPosition.Unknown;
		double radius;

		int lowerFlightLevel;
		int upperFlightLevel;

		/// <summary>
		/// The affected locations from item A, in order. Equals compares them position by position,
		/// and Serialize writes them as one string of concatenated identifiers.
		/// </summary>
		List<IcaoEntity> itemA;
		DateTime effectiveDate;
		/// <summary>
		/// MinValue means no C item, which HasUntilDate reports as false. MaxValue means the C item
		/// was PERM.
		/// </summary>
		DateTime untilDate = DateTime.MinValue;
		/// <summary>
		/// Set when the C item ended in EST. In the binary form it is encoded as one extra
		/// millisecond on the until date.
		/// </summary>
		bool untilEstimated = false;
		string itemD = string.Empty;
		string itemE = string.Empty;
		string itemF = string.Empty;
		string itemG = string.Empty;

		/// <summary>
		/// The second and third letters of the five-letter Q-line code, for example "MR" from
		/// "QMRLC". They are exposed as Code1.
		/// </summary>
		string code23;
		/// <summary>
		/// The fourth and fifth letters of the Q-line code, for example "LC" from "QMRLC". They are
		/// exposed as Code2.
		/// </summary>
		string code45;

		/// <summary>
		/// When not null, this replaces the plain circle. Serialize writes it as an extension
		/// block, and it blocks CanBeDismissed.
		/// </summary>
		NotamRepresentation overrideRepresentation = null;

		/// <summary>
		/// The base geometry is computed from the arguments before the body runs. So items F and G,
		/// when not empty, already decide the vertical limits here.
		/// </summary>
		public Notam(
			IcaoEntity fir, 
			string code23, 
			string code45, 
			NotamTraffic2 traffic, 
			NotamPurpose purpose, 
			NotamScope2 scope,
			int lowerFlightLevel, 
			int upperFlightLevel, 
			EarthPosition position, 
			double radius, 
			List<IcaoEntity> itemA, 
			DateTime effectiveDate,
			DateTime untilDate,
			bool untilEstimated,
			string itemD,
			string itemE,
			string itemF,
			string itemG )
			:
				base(
					AirspaceType.Notam,
					AirspaceClassification.Unknown,
					AirspaceActive.Unknown,
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					CreateNotamLateralGeometry( position, radius ),
					CreateNotamVerticalGeometry( lowerFlightLevel, upperFlightLevel, itemF, itemG ) )
		{
			this.fir = fir;
			this.code23 = code23;
			this.code45 = code45;
			this.traffic2 = traffic;
			this.purpose = purpose;
			this.scope2 = scope;
			this.lowerFlightLevel = lowerFlightLevel;
			this.upperFlightLevel = upperFlightLevel;
			this.position = position;
			this.radius = radius;
			this.itemA = itemA;
			this.effectiveDate = effectiveDate;
			this.untilDate = untilDate;
			this.untilEstimated = untilEstimated;
			this.itemD = itemD;
			this.itemE = itemE;
			this.itemF = itemF;
			this.itemG = itemG;
		}

		/// <summary>
		/// Copies every NOTAM field of baseNotam but takes a different lateral and vertical
		/// geometry and notes. Deserialize uses it to turn Notam-type parts of an embedded airspace
		/// package into notams.
		/// </summary>
		internal Notam( Notam baseNotam, TwoDimensionalGeometry geometry, VerticalGeometry verticalGeometry, string notes )
			:
				base( AirspaceType.Notam, AirspaceClassification.Unknown, AirspaceActive.Unknown,
					string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, notes, geometry, verticalGeometry )
		{
			this.fir = baseNotam.fir;
			this.code23 = baseNotam.code23;
			this.code45 = baseNotam.code45;
			this.traffic2 = baseNotam.traffic2;
			this.purpose = baseNotam.purpose;
			this.scope2 = baseNotam.scope2;
			this.lowerFlightLevel = baseNotam.lowerFlightLevel;
			this.upperFlightLevel = baseNotam.upperFlightLevel;
			this.position = baseNotam.position;
			this.radius = baseNotam.radius;
			this.itemA = baseNotam.itemA;
			this.effectiveDate = baseNotam.effectiveDate;
			this.untilDate = baseNotam.untilDate;
			this.untilEstimated = baseNotam.untilEstimated;
			this.itemD = baseNotam.itemD;
			this.itemE = baseNotam.itemE;
			this.itemF = baseNotam.itemF;
			this.itemG = baseNotam.itemG;
		}

		/// <summary>
		/// Used by FromQLine. Items A to E are filled in afterwards by Parse, which writes the
		/// fields directly. The code has the form "QMRLC": Substring(1,2) gives "MR" and
		/// Substring(3,2) gives "LC". Any other length leaves both codes null.
		/// </summary>
		internal Notam( string code, EarthPosition center, double radius, int lowerFlightLevel, int upperFlightLevel, IcaoEntity fir, NotamTraffic2 traffic2, NotamScope2 scope2, NotamPurpose purpose )
			:
				base( AirspaceType.Notam, AirspaceClassification.Unknown, AirspaceActive.Unknown,
					code, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
					CreateNotamLateralGeometry( center, radius ), CreateNotamVerticalGeometry( lowerFlightLevel, upperFlightLevel, string.Empty, string.Empty ) )
		{
			this.fir = fir;
			this.traffic2 = traffic2;
			this.scope2 = scope2;
			this.purpose = purpose;
			this.position = center;
			this.radius = radius;
			this.lowerFlightLevel = lowerFlightLevel;
			this.upperFlightLevel = upperFlightLevel;

			if( code.Length == 5 )
			{
				code23 = code.Substring( 1, 2 );
				code45 = code.Substring( 3, 2 );
			}

			itemA = new List<IcaoEntity>();
		}

		/// <summary>
		/// Uses only the position, radius and effective date, which Equals also compares. Notams
		/// that are equal therefore get the same hash. The position is rounded to float first, as
		/// in Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return
				StoredPosition( position ).GetHashCode() ^
				radius.GetHashCode() ^
				effectiveDate.GetHashCode();
		}

		/// <summary>
		/// The position at the precision Serialize stores it with (floats), so that a saved notam
		/// equals the same notam issued again.
		/// </summary>
		static EarthPosition StoredPosition( EarthPosition position )
		{
			// Latitude and longitude are each narrowed to float, matching the ReadSingle and
			// Write(float) pair in Deserialize and Serialize.
			return new EarthPosition( (float)position.LongitudeInDegrees, (float)position.LatitudeInDegrees );
		}

		/// <summary>
		/// Compares all fields except the estimate flag, the manager and the override
		/// representation. Positions are compared at float precision.
		/// </summary>
		public override bool Equals( object obj )
		{
			Notam that = obj as Notam;

			if( that == null )
				return false;

			bool result =
				( itemE == that.itemE ) &&
				( itemD == that.itemD ) &&
				( itemF == that.itemF ) &&
				( itemG == that.itemG ) &&
				( lowerFlightLevel == that.lowerFlightLevel ) &&
				( upperFlightLevel == that.upperFlightLevel ) &&
				( fir == that.fir ) &&
				( traffic2 == that.traffic2 ) &&
				( scope2 == that.scope2 ) &&
				( purpose == that.purpose ) &&
				( StoredPosition( position ) == StoredPosition( that.position ) ) &&
				( radius == that.radius ) &&
				( effectiveDate == that.effectiveDate ) &&
				( untilDate == that.untilDate ) &&
				( code23 == that.code23 ) &&
				( code45== that.code45 ) &&
				 (itemA.Count == that.itemA.Count )
				;

			// Only runs once the counts are known to be equal, so indexing that.itemA cannot go
			// out of range.
			if( result )
			{
				for( int i = 0; i < itemA.Count; i++ )
				{
					if( itemA[ i ] != that.itemA[ i ] )
						result = false;
				}
			}

			return result;
		}

		public NotamRepresentation OverrideRepresentation
		{
			get { return overrideRepresentation; }
			set { overrideRepresentation = value; }
		}

		/// <summary>
		/// The manager's size filter is asked only when the base did not already cull.
		/// </summary>
		public override bool ShouldCull( EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize )
		{
			bool culled = base.ShouldCull( clippingRegion, pixelsPerMile, scale, smallestDetailSize );

			if( !culled && manager != null )
			{
				if( !manager.NotamPassesSizeMappingFilters( this ) )
					culled = true;
			}

			return culled;
		}

		/// <summary>
		/// True when the entity is among the item A entries. It is false for an empty list.
		/// </summary>
		public bool AppliesTo( IcaoEntity entity )
		{
			bool result = false;

			foreach( IcaoEntity indicator in ItemA )
			{
				if( entity == indicator )
				{
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Reads a fixed-position identifier such as "EGTT-A0012/07". The first four characters
		/// give the nof ("EGTT"), index 5 gives the series ("A"), 6 to 9 give the number (12) and
		/// 11 and 12 give the year (7). The string must be at least 13 characters, and int.Parse
		/// throws on non-digits.
		/// </summary>
		public static void ParseIdentifier( string identifier, out string nof, out string series, out int number, out int year )
		{
			nof = identifier.Substring( 0, 4 );
			series = identifier.Substring( 5, 1 );
			number = int.Parse( identifier.Substring( 6, 4 ), CultureInfo.InvariantCulture );
			year = int.Parse( identifier.Substring( 11, 2 ), CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// The inverse of ParseIdentifier. The number is padded to four digits and the year to two,
		/// so nof "EGTT", series "A", 12 and 7 give "EGTT-A0012/07". A nof that is not exactly four
		/// characters, or a series that is not exactly one, throws.
		/// </summary>
		public static string CreateIdentifier( string nof, string series, int number, int year )
		{
			if( nof == null || nof.Length != 4 || series == null || series.Length != 1 )
				throw new ArgumentException();

			return nof + "-" + series + number.ToString( "0000", CultureInfo.InvariantCulture ) + "/" + year.ToString( "00", CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Reads the fields in exactly the order Serialize writes them. The version must be the one
		/// the data was written with, because version 2 and later add an extension byte after item
		/// G.
		/// </summary>
		public static Notam Deserialize( BinaryReader reader, int version )
		{
			IcaoEntity fir = IcaoEntity.GetIcaoEntity( reader.ReadString() );
			string code23 = reader.ReadString();
			string code45 = reader.ReadString();
			NotamTraffic2 traffic2 = (NotamTraffic2)reader.ReadByte();
			NotamPurpose purpose = (NotamPurpose)reader.ReadByte();
			NotamScope2 scope2 = (NotamScope2)reader.ReadByte();
			int lowerFlightLevel = reader.ReadInt32();
			int upperFlightLevel = reader.ReadInt32();
			// Latitude comes before longitude in the stream, but EarthPosition takes longitude
			// first.
			float latitude = reader.ReadSingle();
			float longitude = reader.ReadSingle();
			EarthPosition position = new EarthPosition( longitude, latitude );
			double radius = reader.ReadDouble();
			List<IcaoEntity> itemA = new List<IcaoEntity>();
			string itemAString = reader.ReadString();
			// Item A is stored as four-character identifiers joined without a separator.
			// "EGLLEGKK" gives two entries.
			for( int i = 0; i < itemAString.Length; i += 4 )
				itemA.Add( IcaoEntity.GetIcaoEntity( itemAString.Substring( i, 4 ) ) );
			DateTime effectiveDate = DateTime.SpecifyKind( DateTime.FromFileTimeUtc( reader.ReadInt64() ), DateTimeKind.Utc );
			long untilFileTime = reader.ReadInt64();
			// A stored 0 stands for no until date and is mapped back to MinValue.
			DateTime untilDate = untilFileTime == 0 ? DateTime.MinValue : DateTime.SpecifyKind( DateTime.FromFileTimeUtc( untilFileTime ), DateTimeKind.Utc );
			bool untilEstimated = false;
			// A millisecond of 1 is the flag that Serialize adds for an estimated end. It is
			// removed again so the date matches the parsed value.
			if( untilDate.Millisecond == 1 )
			{
				untilEstimated = true;
				untilDate = untilDate.AddMilliseconds( -1 );
			}
			string itemD = reader.ReadString();
			string itemE = reader.ReadString();
			string itemF = reader.ReadString();
			string itemG = reader.ReadString();

			Notam notam =
				new Notam(
					fir,
					code23,
					code45,
					traffic2,
					purpose,
					scope2,
					lowerFlightLevel,
					upperFlightLevel,
					position,
					radius,
					itemA,
					effectiveDate,
					untilDate,
					untilEstimated,
					itemD,
					itemE,
					itemF,
					itemG );

			// The extension byte selects the representation: 0 none, 1 embedded airspace package,
			// 2 airspace identifiers, 3 runway identifiers. A length prefix follows the byte.
			if( version >= 2 )
			{
				byte extensionByte = reader.ReadByte();

				if( extensionByte != 0 )
				{
					int length = reader.ReadInt32();

					// The airspace package is read straight from the base stream by the loader,
					// not by using the length.
					if( extensionByte == 1 )
					{
						EntityPackage<AirspaceEntity> package = Garvelix.Aviation.Loaders.AirspaceLoader.LoadBinaryData( reader.BaseStream );
						List<AirspaceEntity> airspaces = new List<AirspaceEntity>( package.Entities );

						for (int i = 0; i < airspaces.Count; i++) 
						{
							if (airspaces[i].Type == AirspaceType.Notam)
							{
								// Each Notam-type part gets this notam's fields with its own
								// geometry, and draws itself through the self representation.
								airspaces[i] = new Notam( notam, airspaces[i].Geometry, airspaces[i].VerticalGeometry, airspaces[i].Notes )
								{ OverrideRepresentation = NotamSelfRepresentation.Instance };
							}
						}

						notam.OverrideRepresentation = new NotamAirspaceRepresentation( notam, airspaces );
					}
					else if( extensionByte == 2 )
					{
						// The count is a single byte, so at most 255 identifiers fit. A count of 0
						// leaves no override.
						int identifierCount = reader.ReadByte();
						string[] identifiers = new string[ identifierCount ];
						for( int i = 0; i < identifierCount; i++ )
							identifiers[ i ] = reader.ReadString();
						if( identifierCount >= 1 )
							notam.OverrideRepresentation = new NotamAirspaceReferenceRepresentation( notam, identifiers );
					}
					else if( extensionByte == 3 )
					{
						int identifierCount = reader.ReadByte();
						string[] identifiers = new string[ identifierCount ];
						for( int i = 0; i < identifierCount; i++ )
							identifiers[ i ] = reader.ReadString();
						if( identifierCount >= 1 )
							notam.OverrideRepresentation = new NotamRunwayReferenceRepresentation( notam, identifiers );
					}
					else
					{
						// An unknown extension byte skips its payload by its length, so readers
						// with fewer kinds can still read newer data.
						reader.BaseStream.Seek( length, SeekOrigin.Current );
					}
				}
			}

			return notam;
		}

		/// <summary>
		/// The field order here is the binary format read by Deserialize. Changing one side without
		/// the other breaks every stored notam after the changed field.
		/// </summary>
		public void Serialize( BinaryWriter writer, int version )
		{
			writer.Write( Fir.Identifier );
			writer.Write( Code1 );
			writer.Write( Code2 );
			writer.Write( (byte)Traffic2 );
			writer.Write( (byte)Purpose );
			writer.Write( (byte)Scope2);
			writer.Write( LowerFlightLevel );
			writer.Write( UpperFlightLevel );
			writer.Write( (float)Position.LatitudeInDegrees );
			writer.Write( (float)Position.LongitudeInDegrees );
			writer.Write( Radius );
			// Builds the concatenated four-character form that Deserialize splits again every four
			// characters.
			string itemA = ItemA[ 0 ].Identifier;
			for( int i = 1; i < ItemA.Count; i++ )
				itemA = itemA + ItemA[ i ].Identifier;
			writer.Write( itemA );
			writer.Write( EffectiveDate.ToFileTimeUtc() );
			DateTime untilDate = UntilDate;
			// An estimated end is marked by adding one millisecond. Deserialize recognises it by
			// Millisecond == 1 and removes it.
			if( UntilEstimated )
				untilDate = untilDate.AddMilliseconds( 1 );
			// No until date (DateTime.MinValue) has no file time and is written as 0.
			writer.Write( untilDate == DateTime.MinValue ? 0L : untilDate.ToFileTimeUtc() );
			writer.Write( ItemD );
			writer.Write( ItemE );
			writer.Write( ItemF );
			writer.Write( ItemG );

			if( version >= 2 )
			{
				if( OverrideRepresentation != null )
				{
					NotamAirspaceRepresentation representation = OverrideRepresentation as NotamAirspaceRepresentation;
					NotamAirspaceReferenceRepresentation referenceRepresentation = OverrideRepresentation as NotamAirspaceReferenceRepresentation;
					NotamRunwayReferenceRepresentation runwayReferenceRepresentation = OverrideRepresentation as NotamRunwayReferenceRepresentation;

					if( representation != null )
					{
						writer.Write( (byte)1 );
						// The airspace package is first written to memory so its byte length can
						// precede it, as the length-prefixed extension format needs.
						using( MemoryStream stream = new MemoryStream() )
						{
							Garvelix.Aviation.Loaders.AirspaceLoader.WriteBinaryAirspace( representation.Airspace, stream );
							writer.Write( (int)stream.Length );
							writer.Write( stream.ToArray() );
						}
					}
					else if( referenceRepresentation != null )
					{
						writer.Write( (byte)2 );
						using( MemoryStream stream = new MemoryStream() )
						using( BinaryWriter temp = new BinaryWriter( stream, Encoding.UTF8 ) )
						{
							// The count is cast to a byte, matching the single byte Deserialize
							// reads for it.
							temp.Write( (byte)referenceRepresentation.AirspaceIdentifiers.Length );
							foreach( string identifier in referenceRepresentation.AirspaceIdentifiers )
								temp.Write( identifier );
							temp.Flush();

							writer.Write( (int)stream.Length );
							writer.Write( stream.ToArray() );
						}
					}		
					else if( runwayReferenceRepresentation != null )
					{
						writer.Write( (byte)3 );
						using( MemoryStream stream = new MemoryStream() )
						using( BinaryWriter temp = new BinaryWriter( stream, Encoding.UTF8 ) )
						{
							temp.Write( (byte)runwayReferenceRepresentation.RunwayIdentifiers.Length );
							foreach( string identifier in runwayReferenceRepresentation.RunwayIdentifiers )
								temp.Write( identifier );
							temp.Flush();
				
							writer.Write( (int)stream.Length );
							writer.Write( stream.ToArray() );
						}
					}		
					else
						writer.Write( (byte)0 );
				}
				else
					writer.Write( (byte)0 );
			}
		}

		private static TwoDimensionalGeometry CreateNotamLateralGeometry( EarthPosition center, double radius )
		{
			return new CircleGeometry( center, radius );
		}

		/// <summary>
		/// Starts from the Q-line flight levels and lets items F and G replace each side when they
		/// are not empty. If the VerticalGeometry constructor throws for the resulting pair, the
		/// geometry falls back to the plain flight levels.
		/// </summary>
		private static VerticalGeometry CreateNotamVerticalGeometry( int lowerLevel, int upperLevel, string itemF, string itemG )
		{
			VerticalPosition lower = new VerticalPosition( VerticalPositionType.FlightLevel, lowerLevel );
			if( itemF.Length != 0 )
				lower = ParseNotamUpperLowerLimit( lower, itemF );
			VerticalPosition upper = new VerticalPosition( VerticalPositionType.FlightLevel, upperLevel );
			if( itemG.Length != 0 )
				upper = ParseNotamUpperLowerLimit( upper, itemG );

			try { return new VerticalGeometry( lower, upper ); }
			catch { return new VerticalGeometry( new VerticalPosition( VerticalPositionType.FlightLevel, lowerLevel ), new VerticalPosition( VerticalPositionType.FlightLevel, upperLevel ) ); }
		}

		static VerticalPosition ParseNotamUpperLowerLimit( VerticalPosition @default, string limit )
		{
			if( StringComparer.InvariantCultureIgnoreCase.Compare( limit, "SFC" ) == 0 || StringComparer.InvariantCultureIgnoreCase.Compare( limit, "GND" ) == 0 )
				return VerticalPosition.Surface;
			if( StringComparer.InvariantCultureIgnoreCase.Compare( limit, "UNL" ) == 0 )
				return VerticalPosition.Unlimited;

			int result;

			if( limit.StartsWith( "FL", StringComparison.InvariantCultureIgnoreCase ) && TryParseInt( limit.Substring( 2 ).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result ) )
				return new VerticalPosition( VerticalPositionType.FlightLevel, result );

			// The foot suffixes are tested before the metre suffixes. The lengths 7, 6, 6 and 5
			// are the lengths of each suffix being cut off.
			if( limit.EndsWith( "FT AMSL", StringComparison.InvariantCultureIgnoreCase ) && TryParseInt( limit.Substring( 0, limit.Length - 7 ).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result ) )
				return new VerticalPosition( VerticalPositionType.MeanSeaLevel, result );
			if( limit.EndsWith( "FT AGL", StringComparison.InvariantCultureIgnoreCase ) && TryParseInt( limit.Substring( 0, limit.Length - 6 ).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result ) )
				return new VerticalPosition( VerticalPositionType.AboveGroundLevel, result );

			if( limit.EndsWith( "M AMSL", StringComparison.InvariantCultureIgnoreCase ) && TryParseInt( limit.Substring( 0, limit.Length - 6 ).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result ) )
				return new VerticalPosition( VerticalPositionType.MeanSeaLevel, (int)Math.Round( result * 3.2808399 ) );
			if( limit.EndsWith( "M AGL", StringComparison.InvariantCultureIgnoreCase ) && TryParseInt( limit.Substring( 0, limit.Length - 5 ).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result ) )
				return new VerticalPosition( VerticalPositionType.AboveGroundLevel, (int)Math.Round( result * 3.2808399 ) );

			return @default;
		}

		/// <summary>
		/// A Parse wrapped in a catch. Any exception gives false with a result of 0.
		/// </summary>
		static bool TryParseInt( string text, NumberStyles numberStyles, IFormatProvider cultureinfo, out int result )
		{
			try
			{
				result = Int32.Parse( text, numberStyles, cultureinfo );
				return true;
			}
			catch
			{
				result = 0;
				return false;
			}
		}

		protected override string GetNameForDisplay()
		{
			return NotamInterpretation.GetNotamDescription( this );
		}

		protected override void GetInformation( List<KeyValuePair<string,string>> information, object serviceProvider )
		{
			base.GetInformation( information, serviceProvider );

			// When the base list starts with the vertical limits, the radius is appended to that
			// entry under "Limits". Otherwise the radius gets its own entry.
			if( information[0].Key == "Vertical" )
				information[ 0 ] = new KeyValuePair<string,string>( "Limits", information[ 0 ].Value + ", " + FormattingOptions.Default.FormatDistance( Radius ) );
			else
				information.Add( new KeyValuePair<string, string>( "Radius", FormattingOptions.Default.FormatDistance( Radius ) ) );

			// When the notam starts and ends on the same calendar day, only the time of the end is
			// shown after the start date and time.
			if( EffectiveDate.Date == UntilDate.Date )
			{
				string effective = FormattingOptions.Default.FormatDateTime( EffectiveDate ) + " - " + FormattingOptions.Default.FormatTime( UntilDate );
				if( UntilEstimated )
					effective += " (EST)";
				information.Add( new KeyValuePair<string, string>( "Effective", effective ) );

			}
			else
			{
				information.Add( new KeyValuePair<string, string>( "Effective", FormattingOptions.Default.FormatDateTime( EffectiveDate ) ) );

				// MaxValue, from a PERM C item, is shown as "Permanent".
				string until = UntilDate == DateTime.MaxValue ? "Permanent" : FormattingOptions.Default.FormatDateTime( UntilDate );
				if( UntilEstimated )
					until += " (EST)";
				information.Add( new KeyValuePair<string, string>( "Until", until ) );
			
			}
			if( ItemD.Length != 0 )
				information.Add( new KeyValuePair<string, string>( "Times", ItemD ) );

			// The E text is added under an empty key as the last entry.
			information.Add( new KeyValuePair<string, string>( string.Empty, ItemE ) );
		}

		/// <summary>
		/// Spells out DLY (daily) and the days MON to SUN of item D in words and leaves the rest
		/// (the times) as it is: "DLY MON-FRI 0800-1600" reads "Daily Monday-Friday 0800-1600".
		/// </summary>
		public static string DecodeItemD( string itemD )
		{
			// The two arrays are paired by index. The \b word boundaries keep an abbreviation
			// inside a longer word from being replaced.
			string[] abbreviations = { "DLY", "MON", "TUE", "WED", "THU", "FRI", "SAT", "SUN" };
			string[] words = { "Daily", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
			for( int i = 0; i < abbreviations.Length; i++ )
				itemD = Regex.Replace( itemD, @"\b" + abbreviations[ i ] + @"\b", words[ i ] );
			return itemD;
		}

		public string GetFriendlyEffective()
		{
			return GetFriendlyEffective( " " );
		}

		/// <summary>
		/// Gives the start, " - ", and the end or "Permanent" with an optional "(EST)". Item D is
		/// decoded into words and added in parentheses after the delimiter.
		/// </summary>
		public string GetFriendlyEffective( string delimiter )
		{
			string effective = FormattingOptions.Default.FormatDateTime( EffectiveDate );

			string until;
			if( UntilDate == DateTime.MaxValue )
				until = "Permanent";
			else
				until = FormattingOptions.Default.FormatDateTime( UntilDate );
			if (UntilEstimated)
				until += " (EST)";

			effective += " - " + until;

			if( ItemD.Length != 0 )
			{
				effective += delimiter + "(" + Notam.DecodeItemD( ItemD ) + ")";
			}

			return effective;
		}

		public string Code1
		{
			get { return code23; }
		}

		public string Code2
		{
			get { return code45; }
		}

		public int LowerFlightLevel
		{
			get { return lowerFlightLevel; }
		}

		public int UpperFlightLevel
		{
			get { return upperFlightLevel; }
		}

		public DateTime EffectiveDate
		{
			get { return effectiveDate; }
		}

		public DateTime UntilDate
		{
			get { return untilDate; }
		}

		public bool HasUntilDate
		{
			get { return UntilDate != DateTime.MinValue; }
		}

		public bool UntilEstimated
		{
			get { return untilEstimated; }
		}

		public bool HasExpired
		{
			get
			{
				// Never expires when there is no until date, when it is permanent, or when the end
				// is only an estimate. Otherwise it expires 20 minutes after UntilDate in UTC.
				if (HasUntilDate && UntilDate != DateTime.MaxValue && !UntilEstimated)
				{
					if (UntilDate.AddMinutes(20) < DateTime.UtcNow)
						return true;
				}

				return false;
			}
		}

		[Obsolete( "Use the ItemE property instead." )]
		public string Description
		{
			get { return itemE; }
		}

		public List<IcaoEntity> ItemA
		{
			get { return itemA; }
		}

		public string ItemD
		{
			get { return itemD; }
		}

		public string ItemE
		{
			get { return itemE; }
			set { itemE = value; }
		}

		public string ItemF
		{
			get { return itemF; }
		}

		public string ItemG
		{
			get { return itemG; }
		}

		[Obsolete( "Use the ItemD property instead.", true )]
		public string DLine
		{
			get { return itemD; }
		}

		public bool IsAerodrome
		{
			// True for any scope that includes the aerodrome, whether alone or combined with
			// en-route or warning.
			get { return Scope2 == NotamScope2.Aerodrome || Scope2 == NotamScope2.AerodromeEnroute || Scope2 == NotamScope2.AerodromeWarning; }
		}

		public EarthPosition Position
		{
			get { return position; }
		}

		public double Radius
		{
			get { return radius; }
		}

		public IcaoEntity Fir
		{
			get { return fir; }
		}

		public NotamTraffic2 Traffic2
		{
			get { return traffic2; }
		}

		public NotamScope2 Scope2
		{
			get { return scope2; }
		}

		public NotamPurpose Purpose
		{
			get { return purpose; }
		}

		#region Parsing Support

		/// <summary>
		/// Returns the trimmed text after "X)" for the given letter, or null when the marker is not
		/// found. The marker is matched at the start of the data, after a newline, or after a
		/// space. IndexOf(...) + 3 equals 2 only when IndexOf returned -1. The section ends at the
		/// first newline, or one character before the next ')', which drops the next section's
		/// letter. For " 0701010000\nC) ..." this gives "0701010000".
		/// </summary>
		static string GetNotamSection( string notamData, char letter )
		{
			int letterIndex;

			if( notamData.StartsWith( letter + ")", StringComparison.InvariantCultureIgnoreCase ) )
				letterIndex = 2;
			else
			{
				letterIndex = notamData.IndexOf( "\n" + letter + ")" ) + 3;

				if( letterIndex == 2 )
				{
					letterIndex = notamData.IndexOf( " " + letter + ")" ) + 3;

					if( letterIndex == 2 )
					{
						if( notamData.StartsWith( letter + ") " ) )
							letterIndex = 3;
						else
							return null;
					}
				}
			}

			string section = notamData.Substring( letterIndex );

			int length = section.Length;
			int nextSectionIndex = section.IndexOf( ')' );
			
			if( nextSectionIndex != -1 )
				length = nextSectionIndex - 1;

			// Search for an end of line. If it comes before the next section, then we
			// will assume the section finishes at end of line. Else, this is a 'C' line which
			// picked up an 'F' or 'G' line. On the other hand, we currently have some 'A' lines
			// with  "\r\n" formats, so find a "\r\n" and get it
			int newLineIndex = section.IndexOf( '\n' );
			if( newLineIndex != -1 )
			{
				if( ( newLineIndex < nextSectionIndex ) || ( nextSectionIndex == -1 ) )					
					length = newLineIndex;
			}

			section = section.Substring( 0, length );

			return section.Trim();
		}

		/// <summary>
		/// The format is chosen by length because TryParseDateTime rejects a length mismatch first.
		/// Fourteen characters try "yy/MM/dd HH:mm", twelve try "yyyyMMddHHmm" and ten try
		/// "yyMMddHHmm". A trailing "UTC" is removed first. Text that fits none of them throws
		/// ArgumentException.
		/// </summary>
		static DateTime ParseDateTime( string s )
		{
			if( s.EndsWith( "UTC" ) )
				s = s.Substring( 0, s.Length - 3 ).Trim();

			DateTime date;

			if( TryParseDateTime( s, "yy/MM/dd HH:mm", out date ) )
				return date;
			if( TryParseDateTime( s, "yyyyMMddHHmm", out date ) )
				return date;
			if( TryParseDateTime( s, "yyMMddHHmm", out date ) )
				return date;

			throw new ArgumentException( "s" );
		}

		// parse a date/time using exact format, returning false instead of
		// throwing an error when the data doesn't match the format
		static bool TryParseDateTime( string data, string format, out DateTime date )
		{
			date = DateTime.MinValue;

			if( data.Length != format.Length )
				return false;

			try
			{
				date = DateTime.ParseExact( data, format, CultureInfo.InvariantCulture, DateTimeStyles.None );
				// The NOTAM times are UTC. Marking the kind keeps ToFileTimeUtc in Serialize from
				// shifting them.
				date = DateTime.SpecifyKind( date, DateTimeKind.Utc );
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts either an A line that is a valid identifier as a whole, or one whose first
		/// space-separated word is. Otherwise it returns null.
		/// </summary>
		static IcaoEntity GetIcaoEntityFromALine( string aLine )
		{
			if( IcaoEntity.IsValidIdentifier( aLine ) )
				return IcaoEntity.GetIcaoEntity( aLine );

			int spaceIndex = aLine.IndexOf( ' ' );
			if( spaceIndex != -1 )
			{
				string airspaceCode = aLine.Substring( 0, spaceIndex );
				if( IcaoEntity.IsValidIdentifier( airspaceCode ) )
					return IcaoEntity.GetIcaoEntity( airspaceCode );
			}

			return null;
		}

		#endregion

		#region Parser

		/// <summary>
		/// Parses a NOTAM message, returning useable NotamData
		/// </summary>
		/// <param name="unformattedData">unformatted NOTAM data</param>
		/// <returns>useable NOTAM data</returns>
		public static Notam Parse( string unformattedData )
		{
			if( unformattedData == null )
				throw new ArgumentNullException( "unformattedData" );

			// Where a section marker for A to E is not after a newline but is after a space, that
			// space becomes a newline. This lets the later "\nX)" searches find it. Only the first
			// such space per letter is changed.
			foreach( char section in new char[] {'A', 'B', 'C', 'D', 'E' } )
			{
				int index = unformattedData.IndexOf( "\n" + section + ")" );

				// Handle normal section formatting
				if( index == -1 )
				{
					// Handle misformatted sections
					index = unformattedData.IndexOf( " " + section + ")" );

					if( index != -1 )
					{
						string fixedUnformattedData = unformattedData.Substring( 0, index ) + "\n";
						string rest = unformattedData.Substring( index + 1 );

						fixedUnformattedData = fixedUnformattedData + rest;
						unformattedData = fixedUnformattedData;
					}
				}
			}

			int qLineIndex = unformattedData.IndexOf( "Q)" );

			if( qLineIndex == -1 )
				throw new ArgumentException( "No Q) line found in the supplied data." );

			// The Q line runs from just after "Q)" to the next newline. The remaining text, which
			// is where A to E are searched, begins after that newline.
			string remains = unformattedData.Substring( qLineIndex + 2 );

			int firstNewline = remains.IndexOf( '\n' );
			string qLine;
			if( firstNewline == -1 )
			{
				qLine = remains.Trim();
				remains = string.Empty;
			}
			else
			{
				qLine = remains.Substring( 0, firstNewline ).Trim();
				remains = remains.Substring( firstNewline + 1 );
			}

			// FromQLine needs the five-letter Q-code as its second field, or Code1 and Code2 stay
			// null. BelongsToFir and CanBeDismissed read those codes.
			Notam notamData = FromQLine( qLine );

			// Parse A) line:
			// A) Affected FIR or Airspace(s)
			string itemA = GetNotamSection( remains, 'A' );
			
			if( itemA != null )
			{
				//Add the FIR as an A ref if it isn't already
				if( itemA == notamData.fir.Identifier )
					notamData.itemA.Add( notamData.fir );
				else
				{
					foreach( string affectedAirspace in itemA.Split( ' ' ) )
					{
						if( IcaoEntity.IsValidIdentifier( affectedAirspace ) )
						{
							notamData.itemA.Add( IcaoEntity.GetIcaoEntity( affectedAirspace ) );
						}
						else if( Debugger.IsAttached )
						{
							throw new Exception();
						}
					}
				}
			}
			else
			{
				if( Debugger.IsAttached )
				{
					throw new Exception();
				}
			}

			//Parse B) line:
			//B) Current from
			DateTime itemB = DateTime.MinValue;
			// With no B item, the effective date stays MinValue. A B item that fits no known
			// format throws from ParseDateTime.
			string bLine = GetNotamSection( remains, 'B' );
			if( bLine != null )
				itemB = ParseDateTime( bLine );
			notamData.effectiveDate = itemB;

			// Parse C) line:
			// C) Until, during day - open indefinitely if not present
			DateTime itemC = DateTime.MinValue;
			string cLine = GetNotamSection( remains, 'C' );

			if( cLine != null )
			{
				// A double space ends the date. Anything after it is dropped before the EST and
				// PERM checks.
				int additionalDataIndex = cLine.IndexOf( "  " );
				if( additionalDataIndex != -1 )
					cLine = cLine.Substring( 0, additionalDataIndex );

				// An end time marked EST is an estimate; the marker is cut off and recorded.
				if( cLine.EndsWith( "EST" ) )
				{
					cLine = cLine.Substring( 0, cLine.Length - 3 ).Trim();
					notamData.untilEstimated = true;
				}

				if( cLine == "PERM" )
					itemC = DateTime.MaxValue;
				else
					itemC = ParseDateTime( cLine );
			}

			notamData.untilDate = itemC;

			// Parse D) line: (optional)
			//D) Times when not due to NOTAM information
			//"DLY" will be followed by a coma separated list ref's to different days
			//Mo - Tu (Monday -Tuesday): DLY MON-TUE
			//Mo, We, Fr (Monday, Wednesday, Friday): DLY MON, WED, FRI
			//We - Fr (Wednesday to Friday): DLY WED-FRI
			string itemD = GetNotamSection( remains, 'D' );
			if( itemD != null )
				notamData.itemD = itemD;

			// Parse E) line:
			// E) Information about the notam (optional)

			int eLineIndex = remains.IndexOf( "\nE)" );
			if( eLineIndex != -1 )
			{
				string itemE = remains.Substring( eLineIndex + 3 );

				int terminatorIndex = -1;
				while( true )
				{
					// Looks for the first ')' that has F or G right before it and whitespace
					// before that, which marks where item F or G begins. A ')' inside the E text,
					// as in "(SEE AIP)", does not stop the scan.
					terminatorIndex = itemE.IndexOf( ')', terminatorIndex + 1 );
					if( terminatorIndex == -1 )
						break;
					if( terminatorIndex > 1 && ( itemE[ terminatorIndex - 1 ] == 'F' || itemE[ terminatorIndex - 1 ] == 'G' ) && Char.IsWhiteSpace( itemE[ terminatorIndex - 2 ] ) )
						break;
				}

				if( terminatorIndex != -1 )
					itemE = itemE.Substring( 0, terminatorIndex - 2 );
				notamData.itemE = EnsureLineBreaks( itemE.Trim() );
			}
			else
			{
				// Without an "\nE)" marker, all the text after the Q line becomes item E,
				// untrimmed and without added line breaks.
				notamData.itemE = remains;
			}

			return notamData;
		}

		/// <summary>
		/// Text that already has a newline is returned unchanged. Otherwise, once about 80
		/// characters have been counted since the last break, the last space seen becomes "\r\n"
		/// and the count starts again. A run of 80 or more characters with no space is not broken.
		/// </summary>
		static string EnsureLineBreaks( string src )
		{
			if( src.IndexOf( "\n" ) != -1 )
				return src;

			StringBuilder result = new StringBuilder( src );
			int lastSpace = -1;
			int count = 0;

			for( int i = 0; i < result.Length; i++ )
			{
				if( result[ i ] == ' ' )
					lastSpace = i;
				count++;

				if( count >= 80 && lastSpace != -1 )
				{
					result[ lastSpace ] = '\r';
					result.Insert( lastSpace + 1, "\n" );
					i = lastSpace + 2;
					lastSpace = -1;
					count = 0;
				}
			}

			return result.ToString();
		}

		#endregion

		#region Tag decoding

		/// <summary>
		/// Maps the Q-line traffic field. Unrecognised text gives Unknown, but throws
		/// NotSupportedException while a debugger is attached.
		/// </summary>
		public static NotamTraffic2 ParseTraffic( string traffic )
		{
			switch( traffic )
			{
				case "I":
					return NotamTraffic2.Ifr;
				case "V":
					return NotamTraffic2.Vfr;
				case "IV":
					return NotamTraffic2.IfrVfr;
				case "K":
					return NotamTraffic2.Checklist;
				default:
					if (Debugger.IsAttached)
						throw new NotSupportedException();
					return NotamTraffic2.Unknown;
			}
		}

		/// <summary>
		/// The inverse of ParseTraffic. Unknown has no text and throws.
		/// </summary>
		public static string FormatTraffic( NotamTraffic2 traffic )
		{
			switch( traffic )
			{
				case NotamTraffic2.Ifr:
					return "I";
				case NotamTraffic2.Vfr:
					return "V";
				case NotamTraffic2.IfrVfr:
					return "IV";
				case NotamTraffic2.Checklist:
					return "K";
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Maps the Q-line purpose field. Unrecognised text gives Unknown, or throws while a
		/// debugger is attached.
		/// </summary>
		public static NotamPurpose ParsePurpose( string purpose )
		{
			switch( purpose )
			{
				case "N":
					return NotamPurpose.N;
				case "B":
					return NotamPurpose.B;
				case "O":
					return NotamPurpose.O;
				case "M":
					return NotamPurpose.M;
				case "K":
					return NotamPurpose.Checklist;
				case "BO":
					return NotamPurpose.BO;
				case "NB":
					return NotamPurpose.NB;
				case "NBO":
					return NotamPurpose.NBO;
				default:
					if (Debugger.IsAttached)
						throw new NotSupportedException();
					break;
			}
			return NotamPurpose.Unknown;
		}

		/// <summary>
		/// The inverse of ParsePurpose. Unknown throws NotSupportedException.
		/// </summary>
		public static string FormatPurpose( NotamPurpose purpose )
		{
			switch( purpose )
			{
				case NotamPurpose.N:
					return "N";
				case NotamPurpose.B:
					return "B";
				case NotamPurpose.O:
					return "O";
				case NotamPurpose.M:
					return "M";
				case NotamPurpose.Checklist:
					return "K";
				case NotamPurpose.BO:
					return "BO";
				case NotamPurpose.NB:
					return "NB";
				case NotamPurpose.NBO:
					return "NBO";
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Maps the Q-line scope field, which FromQLine trims first. Unrecognised text gives
		/// Unknown, or throws while a debugger is attached.
		/// </summary>
		public static NotamScope2 ParseScope( string scope )
		{
			switch( scope )
			{
				case "A":
					return NotamScope2.Aerodrome;
				case "E":
					return NotamScope2.Enroute;
				case "W":
					return NotamScope2.Warning;
				case "AE":
					return NotamScope2.AerodromeEnroute;
				case "AW":
					return NotamScope2.AerodromeWarning;
				case "K":
					return NotamScope2.Checklist;
				default:
					if (Debugger.IsAttached)
						throw new NotSupportedException();
					break;
			}
			return NotamScope2.Unknown;
		}

		/// <summary>
		/// The inverse of ParseScope. Unknown throws NotSupportedException.
		/// </summary>
		public static string FormatScope( NotamScope2 scope )
		{
			switch( scope )
			{
				case NotamScope2.Aerodrome:
					return "A";
				case NotamScope2.Enroute:
					return "E";
				case NotamScope2.Warning:
					return "W";
				case NotamScope2.AerodromeEnroute:
					return "AE";
				case NotamScope2.AerodromeWarning:
					return "AW";
				case NotamScope2.Checklist:
					return "K";
				default:
					throw new NotSupportedException();
			}
		}

		#endregion

		#region Parsing

		/// <summary>
		/// Splits a Q line such as "EGTT/QMRLC/IV/NBO/A/000/999/5129N00028W005" field by field on
		/// '/'. The fields are FIR, code, traffic, purpose, scope, lower level and upper level,
		/// followed by the coordinates and radius. A missing '/' makes IndexOf return -1, and the
		/// Substring call then throws.
		/// </summary>
		private static Notam FromQLine( string qLine )
		{
			string firIdentifier = qLine.Substring( 0, qLine.IndexOf( '/' ) );
			IcaoEntity fir = IcaoEntity.GetIcaoEntity( firIdentifier );
			qLine = qLine.Substring( qLine.IndexOf( '/' ) + 1 );

			string code1And2 = qLine.Substring( 0, qLine.IndexOf( '/' ) );
			qLine = qLine.Substring( qLine.IndexOf( '/' ) + 1 );

			string trafficText = qLine.Substring( 0, qLine.IndexOf( '/' ) );
			NotamTraffic2 traffic = ParseTraffic( trafficText );
			qLine = qLine.Substring( qLine.IndexOf( '/' ) + 1 );

			string purposeText = qLine.Substring( 0, qLine.IndexOf( '/' ) );
			NotamPurpose purpose = ParsePurpose( purposeText );
			qLine = qLine.Substring( qLine.IndexOf( '/' ) + 1 );

			string scopeText = qLine.Substring( 0, qLine.IndexOf( '/' ) ).Trim();
			NotamScope2 scope = ParseScope( scopeText );
			qLine = qLine.Substring( qLine.IndexOf( '/' ) + 1 );

			string lowerLimit = qLine.Substring( 0, qLine.IndexOf( '/' ) );
			qLine = qLine.Substring( qLine.IndexOf( '/' ) + 1 );

			string upperLimit = qLine.Substring( 0, qLine.IndexOf( '/' ) );
			qLine = qLine.Substring( qLine.IndexOf( '/' ) + 1 );

			EarthPosition geometryPoint;
			int radius;

			if( qLine.Length != 0 )
			{
				// Rebuilds the compact coordinates into the text EarthPosition.Parse reads, with
				// the hemisphere letter first and zero seconds added. "5129N00028W005" becomes
				// "N512900 W0002800". The last three digits, "005", give a radius of 5.
				string geometry =
					qLine[ 4 ] + qLine.Substring( 0, 4 ) + "00 " +
					qLine[ 10 ] + qLine.Substring( 5, 5 ) + "00";
				geometryPoint = EarthPosition.Parse( geometry );
				radius = Int32.Parse( qLine.Substring( 11, 3 ) );
			}
			else
			{
				geometryPoint = EarthPosition.Unknown;
				// With no coordinates, the radius is set to 999, a value CanBeDismissed checks
				// for.
				radius = 999;
			}

			return new Notam( code1And2, geometryPoint, radius, Int32.Parse( lowerLimit ), Int32.Parse( upperLimit ), fir, traffic, scope, purpose );
		}

		#endregion

		/// <summary>
		/// Decides by the code letters after Q. Any notam with an override representation cannot be
		/// dismissed. Codes starting with R can be dismissed only for RO with XX and radius 999.
		/// Codes starting with W cannot be dismissed. Codes starting with A can be dismissed only
		/// for AF, AU and AR. Every other code can be dismissed.
		/// </summary>
		public static bool CanBeDismissed( Notam notam )
		{
			if( notam.OverrideRepresentation != null )
				return false;

			if( notam.Code1.StartsWith( "R" ) )
			{
				if( notam.Code1 == "RO" && notam.Code2 == "XX" && notam.Radius == 999 )
					return true; // ref. Q1867/07 and Q1870/07
			
				return false;
			}
			if( notam.Code1.StartsWith( "W" ) )
				return false;
			if( notam.Code1.StartsWith( "A" ) )
			{
				switch( notam.Code1 )
				{
					case "AF":
					case "AU":
					case "AR":
						return true;
					default:
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// When the FIR identifier from the third character on is "XX", membership is decided by
		/// the item A entries. Otherwise only the FIR itself is compared.
		/// </summary>
		public bool BelongsToFir( IcaoEntity fir )
		{
			if( Fir.Identifier.Substring( 2 ) == "XX" )
			{
				foreach( IcaoEntity entity in ItemA )
				{
					if( entity == fir )
						return true;
				}
				
				return false;
			}
			else
			{			
				return Fir == fir;
			}
		}


		/// <summary>
		/// Turns a newline into a space when the line before it is at least 60 characters long,
		/// joining wrapped lines back together. Shorter lines keep their breaks. Distances are
		/// measured in the original text, so a newline already replaced still counts as a line
		/// start. For example, a newline at index 70 after one at index 5 is 65 characters on, so
		/// it becomes a space.
		/// </summary>
		public static string FixNewlines( string itemE )
		{
			StringBuilder sb = new StringBuilder( itemE );

			// Replace all new lines after 60 characters with a space.

			for( int i = 0; i < sb.Length; i++ )
			{
				if( sb[ i ] == '\n' && i > 0 )
				{
					int lastNewLine = itemE.LastIndexOf( '\n', i - 1 );
					if( lastNewLine == -1 )
						lastNewLine = 0;
					
					int numberOfCharactersFromLastNewLine = i - lastNewLine;
					
					if( numberOfCharactersFromLastNewLine >= 60 )
						sb[ i ] = ' ';
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Scans backwards from start and returns the index of the last c at or before start, or -1
		/// when there is none.
		/// </summary>
		private static int LastIndexOf( StringBuilder s, char c, int start )
		{
			for( int i = start; i >= 0; i-- )
			{
				if( s[ i ] == c )
					return i;
			}

			return -1;
		}
	}
	#endregion
}
