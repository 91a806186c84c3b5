namespace DalteNex.VersionControl
{
	/// <summary>
	/// Represents ability of a connection to provide a completely clarified version of itself to somebody trying to clear ambiguity
	/// </summary>
	public interface IProviderConnectionIdentity
	{
		/// <summary>
		/// Returns the best known string representing a completely qualified version of this connection
		/// </summary>
		string Identity
		{
			// Used to resolve which connection is meant when two connections look alike.
			get;
		}
	}
}
