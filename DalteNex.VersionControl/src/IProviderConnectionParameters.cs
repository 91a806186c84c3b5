using System;

using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// <para>
	/// A collection of string-based arguments that can be used
	/// to connect to a version control repository.
	/// For example, a hostname and a username for a network repository,
	/// a directory path and password for a local repository, etc.
	/// </para>
	/// </summary>
	public abstract class IProviderConnectionParameters
	{
		/// <summary>
		/// Subclasses rebuild this hash on every get, so callers may edit the returned copy; the
		/// setter is also how deserialization restores state.
		/// </summary>
		public abstract StringHash Parameters { get; set; }
		public abstract StringHash SanitizedParameters { get; }
		public virtual string DisplayString { get { return ToString(); } }
		public override string ToString()
		{
			return Parameters.ToString("=", ";");
		}
		public override int GetHashCode()
		{
			return Parameters.GetHashCode();
		}
		public override bool Equals(object x)
		{
			if(x == null)
			{
				return false;
			}
			// The cast throws InvalidCastException when x is not connection parameters, rather
			// than returning false.
			return ((object)((IProviderConnectionParameters)x).Parameters).Equals(
				Parameters);
		}
		public abstract void ValidateConnection(IProgressProvider progress);
	}
}
