/*
 * Version number for the simple local provider, holding an index used as its ordinal and an
 * optional name used for display. Equality first compares ordinals and then defers to
 * VersionNumber.Equals, and GetHashCode defers to the same helper so the two stay consistent.
 * Serialization writes and reads the index and name under the keys "idx" and "name".
 */
using System;
using System.Runtime.Serialization;   
   
namespace DalteNex.VersionControl.SimpleLocal
{
	[Serializable]
	public class SimpleLocalVersionNumber : IProviderFileVersionNumberOrderable, ISerializable
	{
		/// <summary>
		/// A single shared instance stands for the working copy; IsLocal matches its index and name,
		/// so a deserialized copy of it also counts as local.
		/// </summary>
		private static SimpleLocalVersionNumber _local = new SimpleLocalVersionNumber( 999999999, "local" );

		public override bool Equals(object v)
		{
			// Returns false when v is null or not a SimpleLocalVersionNumber.
			SimpleLocalVersionNumber other = v as SimpleLocalVersionNumber;
			// Two versions with different ordinals are unequal without calling the shared helper.
			if (other == null || other.Ordinal != Ordinal)
				return false;
			else
				return VersionNumber.Equals(this, (IProviderFileVersionNumber) v);
		}

        public string VCName
        {
            get { return string.Intern( "SimpleLocal" ); }
        }

		public override int GetHashCode()
		{
			return VersionNumber.GetHashCode(this);
		}

		public SimpleLocalVersionNumber( int versionIndex, string versionName )
		{
			_idx = versionIndex;
			_name = versionName;
		}

		/// <summary>
		/// Used by the formatter on deserialization; its keys must match those written in
		/// GetObjectData.
		/// </summary>
		private SimpleLocalVersionNumber(SerializationInfo s, StreamingContext context)
		{
			_idx = s.GetInt32("idx");
			_name = s.GetString("name");
		}

		public void GetObjectData(SerializationInfo s, StreamingContext context)
		{
			s.AddValue("idx", _idx);
			s.AddValue("name", _name);
		}

		public static SimpleLocalVersionNumber Local
		{
			get { return _local; }
		}

		public override string ToString()
		{
			// A null name falls back to the index, so index 7 with no name prints as "7".
			if (_name != null)
				return _name;
			else
				return _idx.ToString();
		}

		public string Name
		{
			get { return this.ToString(); }
		}

		public string FullName
		{
			get { return this.ToString(); }
		}

		public bool IsLocal
		{
			get { return ReferenceEquals(this, _local) || (_idx == _local._idx && _name == _local._name); }
		}

		public ProviderFileVersionType VersionType
		{
			// Always Unknown, whatever the index or name.
			get { return ProviderFileVersionType.Unknown; }
		}

		public int Ordinal
		{
			get { return this._idx; }
		}

		private int _idx;
		private string _name;
	}
}
