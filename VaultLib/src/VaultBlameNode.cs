/*
 * Holds one blame range, a run of CountLines lines starting at FirstLine credited to a version,
 * user and comment, and tests whether two ranges overlap. overlapsAnywhere is true when either
 * one-sided check is true. Each one-sided check also accepts the case where the other range lies
 * wholly inside this one.
 */
using System.Xml.Serialization;
namespace VaultLib
{	
	[System.Serializable]
	public class VaultBlameNode
	{
		public long OriginatingVersion = -1;
		public int FirstLine = -1;
		public int CountLines = -1;
		public string UserName = "";
		public long ObjverID = 0;
		public string Comment = "";
		[XmlIgnore]
		public int lastLine
		{
			// The range is inclusive: FirstLine 10 with CountLines 3 gives 12. With the -1
			// defaults this yields -3.
			get { return FirstLine + CountLines - 1; }
		}
		public bool overlapsAnywhere(VaultBlameNode other)
		{
			if (overlapsBeginingOf(other) || overlapsEndOf(other))
				return true;
			return false;
		}
		public bool overlapsBeginingOf(VaultBlameNode other)
		{
			//Begining check
			if (other.FirstLine <= lastLine
				&& other.lastLine >= lastLine)
			{
				return true;
			}
			//this range within other range
			if (other.FirstLine >= FirstLine
				&& other.lastLine <= lastLine)
			{
				return true;
			}
			return false;
		}
		public bool overlapsEndOf(VaultBlameNode other)
		{
			//End Check
			if (other.lastLine >= FirstLine
				&& other.FirstLine <= FirstLine)
			{
				return true;
			}
			//this range within other range
			if (other.FirstLine >= FirstLine
				&& other.lastLine <= lastLine)
			{
				return true;
			}
			return false;
		}
	}
}
