/*
 * Parses a CVS Entries file into a list of Entry values, one for each line that matches a known
 * layout, and skips every other line. The constructor tries the patterns in a fixed order, because
 * a looser pattern would also match lines meant for a stricter one. Each match sets the entry's
 * state (deleting, adding or normal), its revision, flags, sticky tag and a date. The date is read
 * from the line when it holds a timestamp. Otherwise it comes from the working file's last write
 * time or a fixed offset from now. Callers read the results through the indexer or FindByFileName.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using DalteNex.Util;
using DalteNex.VersionControl;

namespace DalteNex.VersionControl.Cvs
{
	/// <summary>
	/// Encapsulates a version of the Names file in the CVS directory
	/// </summary>
	internal class CvsEntries : System.Collections.CollectionBase
	{
		/// <summary>
		/// Each entry is parsed into the struct with the various pieces of information that the
		/// entry contains.
		/// </summary>
		internal struct Entry
		{
			public string	FileName;		// name of file as found in server
			public CvsRevision	Revision;

			// Flags
			public string	Flags;
			public string	Tag;				// sticky tag information
			public DateTime	Date;

			// Local instance information
			public ProviderFileState State;

			public override string ToString( )
			{
				return string.Format( "filename={0};revision={1};flags={2};date={3};state={4};tag={5}", FileName, Revision, Flags, Date, State, Tag );
			}
			/// <summary>
			/// An entry counts as valid only when it has flags and a non-empty file name, so the
			/// default value from a failed lookup is never valid.
			/// </summary>
			public bool IsValid												{ get { return ( ( Flags != null ) && ( FileName != null ) && FileName.Length > 0 ); } }
		}

		public CvsEntries( string path )
		{
			// One struct is reused for every line; adding it to the list boxes a copy, so later
			// lines do not change entries already stored.
			Entry entry = new Entry( );

			foreach ( string line in Streams.ReadFileAsLines( path ) )
			{
				Log.Write( LogLevel.Audit, "CVS/Entries: {0}", line );
				// Order matters: merge lines with a date go before merge lines without one, and
				// "dummy timestamp from new-entry" goes before plain "dummy timestamp", since the
				// looser pattern of each pair would also match the stricter one's lines.
				if ( revisionDeleteRegex.IsMatch( line ) )
				{
					entry.State		= ProviderFileState.Deleting;
					entry.FileName	= Parse.UserString( revisionDeleteRegex, line, 0 );
					entry.Revision	= new CvsRevision( Parse.UserString( revisionDeleteRegex, line, 1 ) );
					entry.Flags		= Parse.UserString( revisionDeleteRegex, line, 2 ).ToLower( );
					entry.Tag		= string.Empty;
					// Deleted and added entries carry no usable timestamp, so they are dated one
					// day before now.
					entry.Date		= System.DateTime.Now.AddDays( -1 );
					InnerList.Add( entry );
				}
				else if ( revisionDateRegex.IsMatch( line ) )
				{
					// Group numbering assumes the revision pattern adds no capture groups of its
					// own: 3 is the month name, 4 the day, 5 to 7 the hour, minute and second, 8
					// the year, 9 the flags and 10 the tag.
					Match m			= revisionDateRegex.Match( line );
					entry.State		= ProviderFileState.Normal;
					entry.FileName	= m.Groups[ 1 ].Value;
					entry.Revision	= new CvsRevision( m.Groups[ 2 ].Value );
					entry.Flags		= m.Groups[ 9 ].Value.ToLower( );
					entry.Tag		= ParseTag( m.Groups[ 10 ].Value );
					// For a timestamp such as "Sun Apr 7 14:02:11 2002", this gives 7 April 2002
					// at 14:02:11; the weekday is matched but not kept. An unknown month name
					// yields 0, which the DateTime constructor rejects with an exception.
					entry.Date		= new DateTime( Parse.ToInteger( m.Groups[ 8 ].Value, 1970 ), MonthNameToNumber( m.Groups[ 3 ].Value ), Parse.ToInteger( m.Groups[ 4 ].Value, 1 ) )
										.AddHours( Parse.ToInteger( m.Groups[5].Value, 1 ) )
										.AddMinutes( Parse.ToInteger( m.Groups[ 6 ].Value, 1 ) )
										.AddSeconds( Parse.ToInteger( m.Groups[ 7 ].Value, 1 ) );
					InnerList.Add( entry );
				}
				else if ( revisionMerge2Regex.IsMatch( line ) )
				{
					// Same layout as the plain timestamp case, but preceded by "Result of merge"
					// and one separator character.
					Match m			= revisionMerge2Regex.Match( line );
					entry.State		= ProviderFileState.Normal;
					entry.FileName	= m.Groups[ 1 ].Value;
					entry.Revision	= new CvsRevision( m.Groups[ 2 ].Value );
					entry.Flags		= m.Groups[ 9 ].Value.ToLower( );
					entry.Tag		= ParseTag( m.Groups[ 10 ].Value );
					entry.Date		= new DateTime( Parse.ToInteger( m.Groups[ 8 ].Value, 1970 ), MonthNameToNumber( m.Groups[ 3 ].Value ), Parse.ToInteger( m.Groups[ 4 ].Value, 1 ) )
										.AddHours( Parse.ToInteger( m.Groups[ 5 ].Value, 1 ) )
										.AddMinutes( Parse.ToInteger( m.Groups[ 6 ].Value, 1 ) )
										.AddSeconds( Parse.ToInteger( m.Groups[ 7 ].Value, 1 ) );
					InnerList.Add( entry );
				}
				else if ( revisionMerge1Regex.IsMatch( line ) )
				{
					entry.State		= ProviderFileState.Normal;
					entry.FileName	= Parse.UserString( revisionMerge1Regex, line, 0 );
					entry.Revision	= new CvsRevision( Parse.UserString( revisionMerge1Regex, line, 1 ) );
					entry.Flags		= Parse.UserString( revisionMerge1Regex, line, 2 ).ToLower( );
					entry.Tag		= ParseTag( Parse.UserString( revisionMerge1Regex, line, 3 ) );
					// The Entries file sits in the CVS folder, so going up two levels from its
					// path reaches the working directory that holds the file.
					FileInfo fi		= new FileInfo( FileSystem.Combine( FileSystem.GetParentPath( FileSystem.GetParentPath( path ) ), entry.FileName ) );
					if ( fi.Exists )
						entry.Date = fi.LastWriteTime;
					else
						entry.Date	= System.DateTime.UtcNow.Subtract( TimeSpan.FromMinutes( 10.0 ) );
					InnerList.Add( entry );
				}
				else if ( revisionMerge3Regex.IsMatch( line ) )
				{
					// Handled like a merge entry with no date: the date comes from the file on
					// disk, or ten minutes before now in UTC if the file is missing.
					entry.State = ProviderFileState.Normal;
					entry.FileName = Parse.UserString( revisionMerge3Regex, line, 0 );
					entry.Revision = new CvsRevision( Parse.UserString( revisionMerge3Regex, line, 1 ) );
					entry.Flags = Parse.UserString( revisionMerge3Regex, line, 2 ).ToLower( );
					entry.Tag = ParseTag( Parse.UserString( revisionMerge3Regex, line, 3 ) );
					FileInfo fi = new FileInfo( FileSystem.Combine( FileSystem.GetParentPath( FileSystem.GetParentPath( path ) ), entry.FileName ) );
					if ( fi.Exists )
						entry.Date = fi.LastWriteTime;
					else
						entry.Date = System.DateTime.UtcNow.Subtract( TimeSpan.FromMinutes( 10.0 ) );
					InnerList.Add( entry );
				}
				else if ( revisionAdd2Regex.IsMatch( line ) )
				{
					entry.State		= ProviderFileState.Adding;
					entry.FileName	= Parse.UserString( revisionAdd2Regex, line, 0 );
					entry.Revision	= new CvsRevision( Parse.UserString( revisionAdd2Regex, line, 1 ) );
					entry.Flags		= Parse.UserString( revisionAdd2Regex, line, 2 ).ToLower( );
					entry.Tag		= ParseTag( Parse.UserString( revisionAdd2Regex, line, 3 ) );
					entry.Date		= System.DateTime.Now.AddDays( -1 );
					InnerList.Add( entry );
				}
				else if ( revisionAdd1Regex.IsMatch( line ) )
				{
					entry.State		= ProviderFileState.Adding;
					entry.FileName	= Parse.UserString( revisionAdd1Regex, line, 0 );
					// A revision of 0 marks a newly added file that has no server revision yet.
					entry.Revision	= new CvsRevision( "0" );
					entry.Flags		= Parse.UserString( revisionAdd1Regex, line, 1 ).ToLower( );
					entry.Tag		= ParseTag( Parse.UserString( revisionAdd1Regex, line, 2 ) );
					entry.Date		= System.DateTime.Now.AddDays( -1 );
					InnerList.Add( entry );
				}
				else
				{
					// Lines matching none of the patterns, such as directory lines or blank lines,
					// add nothing.
					Log.Trace( "Skipping Entry!" );
				}
			}
		}

		public Entry this[ int k ]
		{
			// The list holds boxed Entry values, so each read unboxes a copy; changing the result
			// does not change the stored entry.
			get { return ( Entry ) InnerList[ k ]; }
		}

		public Entry FindByFileName( string fileName )
		{
			foreach ( Entry entry in InnerList )
				if ( entry.FileName == fileName )
					return entry;
			// When no name matches, the default Entry is returned, whose IsValid is false; the
			// match is an exact, case-sensitive comparison.
			return default( Entry );
		}

		private static int MonthNameToNumber( string name )
		{
			// Months are matched by exact three-letter name, so "Mar" gives 3; any other spelling
			// gives 0.
			for ( int i = 0; i < 12; i++ )
				if ( months[ i ] == name )
					return i + 1;
			return 0;
		}

		private static string ParseTag( string tag )
		{
			// Only a value starting with 'T' and having at least one more character is a tag, so
			// "Trel1" gives "rel1", while "T" alone or any other prefix gives an empty string.
			if ( tag.Length >= 2 && tag[ 0 ] == 'T' )
				return tag.Substring( 1 );
			return string.Empty;
		}

		/// <summary>
		/// Every pattern anchors at the start of the line and splits fields on slashes.
		/// </summary>
		private static Regex revisionDateRegex = new Regex( @"^/([^/]+)/(" + CvsRevision.RevisionRegex + @")/\w+\s+(\w+)\s+(\d+)\s+(\d+):(\d+):(\d+)\s+(\d+)[^/]*/([^/]*)/([^/]*).*",
			RegexOptions.Compiled | RegexOptions.IgnoreCase );
		private static Regex revisionMerge1Regex = new Regex( @"^/([^/]+)/(" + CvsRevision.RevisionRegex + @")/Result of merge[^/]*/([^/]*)/([^/]*).*",
			RegexOptions.Compiled | RegexOptions.IgnoreCase );
		private static Regex revisionMerge2Regex = new Regex( @"^/([^/]+)/(" + CvsRevision.RevisionRegex + @")/Result of merge.\w+\s+(\w+)\s+(\d+)\s+(\d+):(\d+):(\d+)\s+(\d+)[^/]*/([^/]*)/([^/]*).*",
			RegexOptions.Compiled | RegexOptions.IgnoreCase );
		private static Regex revisionMerge3Regex = new Regex( @"^/([^/]+)/(" + CvsRevision.RevisionRegex + @")/dummy timestamp from new-entry[^/]*/([^/]*)/([^/]*)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase );
		private static Regex revisionAdd1Regex = new Regex( @"^/([^/]+)/0/[^/]+/([^/]*)/([^/]*)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase );
		private static Regex revisionAdd2Regex = new Regex( @"^/([^/]+)/(" + CvsRevision.RevisionRegex + @")/dummy timestamp[^/]*/([^/]*)/([^/]*)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase );
		private static Regex revisionDeleteRegex = new Regex( @"^/([^/]+)/-(" + CvsRevision.RevisionRegex + @")/[^/]+/(.*)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase );
		private static string[] months =
			{
				"Jan",
				"Feb",
				"Mar",
				"Apr",
				"May",
				"Jun",
				"Jul",
				"Aug",
				"Sep",
				"Oct",
				"Nov",
				"Dec"
			};
	}
}
