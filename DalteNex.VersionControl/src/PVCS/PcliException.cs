using System;

namespace DalteNex.VersionControl.PVCS
{
	/// <summary>
	/// An exception occurred while invoking one of the PCLI utilities
	/// </summary>
	public class PcliException : System.Exception
	{
		/// <summary>
		/// Exit code, description and the client's stderr are joined into one message, separated by
		/// blank lines.
		/// </summary>
		public PcliException(int exitCode, string description, string stderr)
			: base(string.Format("PVCS Client Error ({0}):\n\n{1}\n\n{2}", exitCode, description, stderr))
		{
		}
	}
}
