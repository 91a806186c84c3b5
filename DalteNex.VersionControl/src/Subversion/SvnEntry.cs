using System;
using System.IO;
using System.Xml;
using DalteNex.Util;
using DalteNex.VersionControl;

namespace DalteNex.VersionControl.Subversion
{
	/// <summary>
	/// Encapsulates reading an individual entry within a .svn directory
	/// </summary>
	internal class SvnEntry
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SvnEntry"/> class.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public SvnEntry( XmlReader reader )
		{
			_data = StringHash.FromAttributes( reader );
			if ( Log.IsTracing )
				Log.Trace( "SvnEntry: " + _data.ToString( "=", "|" ) );
		}

		/// <summary>
		/// Used by ReadEntry for the line-based entries format, where the fields have already been
		/// collected into a hash rather than read from XML attributes.
		/// </summary>
		public SvnEntry( StringHash hash )
		{
			_data = hash;
			if ( Log.IsTracing )
				Log.Trace( "SvnEntry: " + _data.ToString( "=", "|", false ) );
		}

		public string Name
		{
			get
			{
				return _data[ "name" ];
			}
		}

		public SvnEntryKind Kind
		{
			get
			{
				if ( _data[ "kind" ] == "dir" )
					return SvnEntryKind.Directory;
				if ( _data[ "kind" ] == "file" )
					return SvnEntryKind.File;
				return SvnEntryKind.Unknown;
			}

		}

		public int LastCommittedRevision
		{
			get
			{
				// Throws if the committed-rev field is missing or not numeric, unlike
				// CurrentRevision which falls back to 0.
				return int.Parse( _data[ "committed-rev" ] );
			}
		}

		public int CurrentRevision
		{
			get
			{
				// A missing or unparsable revision field yields 0 instead of throwing.
				return Parse.ToInteger( _data[ "revision" ], 0 );
			}
			set
			{
				_data[ "revision" ] = value.ToString( );
			}
		}

		public string ServerUrl
		{
			get { return _data[ "url" ]; }
			set { _data[ "url" ] = value; }
		}

		public DateTime LastCommittedDate
		{
			get
			{
				return SvnProvider.ParseXmlDate( _data[ "committed-date" ] );
			}
		}

		/// <summary>
		/// Reads one entry from the line-based entries format, where each field sits on its own
		/// line in fixed order and a line starting with form feed ends the entry. Returns null if
		/// the reader runs out before that terminator, so a trailing unterminated entry is dropped.
		/// </summary>
		public static SvnEntry ReadEntry( TextReader reader )
		{
			StringHash attribs = new StringHash( );
			string line = null;
			int idx = 0;
			while ( ( line = reader.ReadLine( ) ) != null )
			{
				// if \x0c then finished this entry
				// Need to check this as a single character within a comparison - no string corresponds to this value,
				// normally \x0c is represented with \f
				// Since this is a character we need to check for this before trimming the string 
				if ( line.Length > 0 && line[ 0 ] == '\x0c' )
					return new SvnEntry( attribs );

				int matchIdx = 0, searchPos = 0;
				// Replace \x<xx> encoded hex values for invalid characters
				if ( idx < ordinalFieldNames.Length )
				{
					// Each \xHH escape (four characters) becomes a single character; for example
					// "a\x20b" becomes "a b". The search resumes one past the inserted character
					// so it is not rescanned.
					while ( 0 <= ( matchIdx = line.IndexOf( "\\x", searchPos ) ) )
					{
						// Throws if fewer than two hex digits follow the backslash-x or they are
						// not valid hex.
						char letter = ( char ) int.Parse( line.Substring( matchIdx + 2, 2 ), System.Globalization.NumberStyles.AllowHexSpecifier );
						line = line.Remove( matchIdx, 4 ).Insert( matchIdx, new string( letter, 1 ) );
						searchPos = matchIdx + 1;
					}

					// Fields are assigned by position, so a line beyond the known field names is
					// ignored rather than stored.
					attribs[ ordinalFieldNames[ idx ] ] = line.Trim( );
					idx++;
				}
			}
			return null;
		}

		private StringHash _data;
		/// <summary>
		/// Order matters: the nth line of an entry is stored under the nth name here, so inserting
		/// or reordering names shifts every later field.
		/// </summary>
		private static string[] ordinalFieldNames = new string[]
							{
								"name",
								"kind",
								"revision",
								"url",
								"repos",
								"schedule",
								"text-time",
								"checksum",
								"committed-date",
								"committed-rev",
								"last-author",
								"has-props",
								"has-prop-mods",
								"cachable-props",
								"present-props",
								"prop-reject-file", 
								// Stuff above this tends to be much more stable than stuff below
								"conflict-old",
								"conflict-new",
								"conflict-wrk",
								"copied",
								"copyfrom-url",
								"copyfrom-rev",
								"deleted",
								"absent",
								"incomplete",
								"uuid",
								"lock-token",
								"lock-owner",
								"lock-comment",
								"lock-creation-date",
							};
	}
}
