using System;
using System.Runtime.Serialization;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// Version status of a particular provider file object
	/// </summary>
	public interface IProviderFileVersionNumber : System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// Return the name of the file -- including any {SVN} style normalization performed by a provider
		/// </summary>
		string Name
		{
			get;
		}

		/// <summary>
		/// Return the name of the file -- without any {SVN} style normalization
		/// </summary>
		string FullName
		{
			get;
		}

		/// <summary>
		/// Get whether or not this version is synchronized into LocalRoot
		/// </summary>
		bool IsLocal { get; }
		
		/// <summary>
		/// Version status type like "Add" or "Integrate" or whatever
		/// </summary>
		ProviderFileVersionType VersionType { get; }

		/// <summary>
		/// What does my UniqueVersion look like when converted to a string going into a Provider method call?
		/// </summary>
		string VCName
		{
			get;
		}

		/// <summary>
		/// Versions are compared by value, so implementers must keep Equals and GetHashCode
		/// consistent.
		/// </summary>
		bool Equals(object o);
		int GetHashCode();
	}
}
