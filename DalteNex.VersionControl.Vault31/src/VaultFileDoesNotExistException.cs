using System;

namespace DalteNex.VersionControl.Vault31
{
	/// <summary>
	/// Throw when file does not exist (e.g. after LocalPath).
	/// </summary>
	internal class VaultFileDoesNotExistException: ApplicationException
	{
		/// <summary>
		/// The path is only put into the message text and is not kept as a separate value.
		/// </summary>
		public VaultFileDoesNotExistException(string path): base("Vault file does not exist:\n\n" + path)
		{
		}

		/// <summary>
		/// Lets subclasses give their own message; the path argument is unused.
		/// </summary>
		protected VaultFileDoesNotExistException(string message, string path): base(message)
		{
		}
	}
}
