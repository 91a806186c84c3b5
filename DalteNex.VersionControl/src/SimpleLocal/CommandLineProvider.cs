/*
 * Registers a provider that keeps the simple local base behaviour, adding only a fixed display
 * name and a connection editor created anew on each access.
 */
using DalteNex.Util;
using DalteNex.VersionControl.Cvs;

namespace DalteNex.VersionControl.SimpleLocal
{
	public class CommandLineProvider : SimpleLocalProviderBase
	{
		public CommandLineProvider()
		{
		}

		#region IVersionControlProvider Members

		public override string Name
		{
			get { return "Other (command-line interface)"; }
		}

		public override IConnectionEditor ConnectionEditor 
		{
			get { return new CommandLineConnectionUI(); }
		}

		#endregion

	}
}
