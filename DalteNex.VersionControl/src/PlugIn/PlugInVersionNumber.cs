using System;
using System.Runtime.Serialization;
using DalteNex.VersionControl;

namespace DalteNex.VersionControl.PlugIn
{
	/// <summary>
	/// This is a sample from a local source, from which other classes can be derived
	/// </summary>
	[Serializable]
	public class PlugInVersionNumber : IProviderFileVersionNumberOrderable, ISerializable
	{
		/// <summary>
		/// Node can be small since it is never serialized natively; It is always encoded
		/// </summary>
		private int _idx;
		private string _name;

		/// <summary>
		/// Equality test - must use type specific tests to ensure speedy evaluation
		/// </summary>
		/// <param name="v">The v.</param>
		/// <returns></returns>
		public override bool Equals( object v )
		{
			// If the number isn't identical, can't possibly be same
			PlugInVersionNumber other = v as PlugInVersionNumber;
			if ( other == null || other.Ordinal != this.Ordinal )
				return false;
			// Another version number with same number could be equal according to our
			// rules, so fall back to general routine that will make the comparison.
			return VersionNumber.Equals( this, ( IProviderFileVersionNumber ) v );
		}

		/// <summary>
		/// Return the internal name of the plugin this is for (ie. user could assign arbitrary friendly alias for bindings)
		/// </summary>
		/// <returns></returns>
		public string VCName											{ get { return string.Intern( "PlugIn" ); } }

		/// <summary>
		/// If overriding Equals, must also override GetHashCode
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode( )
		{
			// Delegates to the shared routine so that numbers which the general Equals treats as
			// equal hash alike.
			return VersionNumber.GetHashCode( this );
		}

		public PlugInVersionNumber( int versionIndex, string versionName )
		{
			_idx = versionIndex;
			_name = versionName;
		}

		/// <summary>
		/// Deserialization constructor required by ISerializable; the keys must match those written
		/// by GetObjectData.
		/// </summary>
		private PlugInVersionNumber( SerializationInfo s, StreamingContext context )
		{
			_idx = s.GetInt32( "idx" );
			_name = s.GetString( "name" );
		}

		public void GetObjectData( SerializationInfo s, StreamingContext context )
		{
			s.AddValue( "idx", _idx );
			s.AddValue( "name", _name );
		}

		/// <summary>
		/// Represents local files
		/// </summary>												
		public static PlugInVersionNumber Local						{ get { return _local; } }

		public override string ToString( )
		{
			// The name wins over the index when both are set, so Local prints as "local" rather
			// than its ordinal.
			if ( _name != null )
				return _name;
			return _idx.ToString( );
		}

		/// <summary>
		/// Human readable name for the revision
		/// </summary>
		public string Name											{ get { return ToString( ); } }

		/// <summary>
		/// Fully qualified name for the revision, so type of revision is identifiable amongst various 
		/// revision types (not important for user, but useful for code for diagnostics).
		/// </summary>
		public string FullName										{ get { return ToString( ); } }

		/// <summary>
		/// Compares references, so only the shared Local instance counts as local, not an equal
		/// copy built separately.
		/// </summary>
		public bool IsLocal											{ get { return ( this == _local ); } }

		public ProviderFileVersionType VersionType					{ get { return ProviderFileVersionType.Unknown; } }

		/// <summary>
		/// Ordering uses the index alone; Local uses 999999999 so it sorts after any ordinary
		/// revision number.
		/// </summary>
		public int Ordinal											{ get { return _idx; } }

		// Helper members

		private static PlugInVersionNumber _local = new PlugInVersionNumber( 999999999, "local" );
	}
}
