/*
 * Wraps an integer ordinal as a PVCS file version, and builds PCLI command lines. One static
 * instance with ordinal 999999 stands for the local working copy. Serializing that instance writes
 * a LocalReference in its place, and LocalReference resolves back to the same static instance on
 * deserialization, so IsLocal's reference test still holds afterwards. PvcsCommand collects a
 * command name, raw arguments and files, and joins them into one line of a PCLI script.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Runtime.Serialization;

using DalteNex.Util;
using DalteNex.VersionControl.SimpleLocal;

namespace DalteNex.VersionControl.PVCS
{
	[Serializable]
	internal class PvcsVersionNumber : IProviderFileVersionNumberOrderable, IProviderFileVersionNumber, ISerializable
	{
		public static PvcsVersionNumber Local
		{
			get 
			{
				return _local;
			}
		}

		/// <summary>
		/// False for null or a non-PVCS argument.
		/// </summary>
		public override bool Equals(object v)
		{
			 PvcsVersionNumber r = v as PvcsVersionNumber;

			// Versions with different ordinals are unequal without consulting
			// VersionNumber.Equals.
			if (r == null || r.Ordinal != this.Ordinal)
				return false;

			return VersionNumber.Equals(this, r);
		}

		public string VCName
		{
			get { return string.Intern("PVCS"); }
		}

		public override int GetHashCode()
		{
			return VersionNumber.GetHashCode(this);
		}

		public int Ordinal
		{
			get { return _idx; }
		}

		#region Constructor and Serialization

		public PvcsVersionNumber(int index)
		{
			_idx = index;
		}

		private PvcsVersionNumber(SerializationInfo s, StreamingContext context)
		{
			_idx = s.GetInt32("idx");
		}

		public void GetObjectData(SerializationInfo s, StreamingContext context)
		{
			s.AddValue("idx", _idx);
			// Only the shared local instance is redirected, so every other instance deserializes
			// through the private constructor as a new object.
			if (object.ReferenceEquals(this, _local))
				s.SetType(typeof(LocalReference));
		}

		[Serializable]
		private sealed class LocalReference : IObjectReference, ISerializable
		{
			private LocalReference(SerializationInfo s, StreamingContext context)
			{
			}

			public void GetObjectData(SerializationInfo s, StreamingContext context)
			{
				s.AddValue("idx", _local._idx);
			}

			/// <summary>
			/// The deserializer swaps this placeholder for the static instance, so the result is
			/// _local itself and not a copy with 999999.
			/// </summary>
			public object GetRealObject(StreamingContext context)
			{
				return _local;
			}
		}

		#endregion

		#region IProviderFileVersionNumber Members

		/// <summary>
		/// Sentinel for the working copy; IsLocal checks reference identity, so another instance
		/// with 999999 is not local.
		/// </summary>
		private static PvcsVersionNumber _local = new PvcsVersionNumber(999999);

		public override string ToString()
		{
			return _idx.ToString();
		}

		public string Name
		{
			get { return _idx.ToString(); }
		}

		public string FullName
		{
			get { return _idx.ToString(); }
		}

		public bool IsLocal
		{
			get { return object.ReferenceEquals(this, _local); }
		}

		public ProviderFileVersionType VersionType
		{
			get { return ProviderFileVersionType.Unknown; }
		}

		#endregion

		#region Private Members

		private int _idx;

		#endregion

	}

	#region PvcsCommand Class

	internal class PvcsCommand
	{
		private string _command;

		public ProviderFileCollection Files = new ProviderFileCollection();
		public StringCollection Arguments = new StringCollection();

		public PvcsCommand(string command)
		{
			_command = command;
		}

		/// <summary>
		/// Arguments and paths are joined with single spaces; a path that contains spaces
		/// is quoted as the other pcli arguments are (Transform.EscapeForCommandLine).
		/// </summary>
		public string GetCommandLine()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.AppendFormat("{0}", _command);

			// Arguments are appended unchanged, so callers must escape them first, as
			// EnumerateServerPaths does; only file names are escaped here.
			foreach(string str in Arguments)
			{
				sb.Append(" " + str);
			}

			foreach(ProviderFile file in Files)
			{
				sb.Append(" " + DalteNex.Util.Transform.EscapeForCommandLine(file.FullName));
			}

			return sb.ToString();
		}
	}
	#endregion
}
