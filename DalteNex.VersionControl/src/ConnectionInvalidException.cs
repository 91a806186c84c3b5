using System;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// IProviderConnectionParameters.ValidateConnection found a problem with the connection
	/// </summary>
	public class ConnectionInvalidException : Exception
	{
		public ConnectionInvalidException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
