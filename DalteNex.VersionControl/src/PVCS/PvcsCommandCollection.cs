/*
 * Holds an ordered list of PVCS commands, optionally starting with one command passed to the
 * constructor.
 */
namespace DalteNex.VersionControl.PVCS
{
	internal class PvcsCommandCollection : System.Collections.CollectionBase
	{
		internal PvcsCommandCollection() {}

		internal PvcsCommandCollection(PvcsCommand cmd)
		{
			this.Add(cmd);
		}

		public void Add(PvcsCommand cmd)
		{
			InnerList.Add( cmd );
		}
	}
}
