/*
 * Defines request data for branch-type operations. An abstract base carries the source object's
 * ID, version ID, target parent folder ID and whether to keep the original modification time. Two
 * concrete requests build on it: a copy branch to a destination path and a snapshot to a snapshot
 * path. Each concrete constructor stamps its request type code into the inherited type field.
 * Paths are kept twice, as given and lower-cased, and the lower-cased copy is rebuilt whenever the
 * main path is set.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public abstract class VaultRequestBranch : VaultRequestItem
	{
		protected long _nObjID = 0,
					   _nObjVerID = 0;
		protected bool _bBranchWithOrigModTime = false;
		protected long _nParentFolderObjID = 0;		// new destination parent ID of a branched object

		public VaultRequestBranch() { }

		//---PROPERTIES------------------------------------------------------------------------------------------------//
		[System.Xml.Serialization.XmlIgnore]
		public long ID
		{
			get { return _nObjID; }
			set { _nObjID = value; }
		}
		/// <summary>
		/// ID and ParentFolderID are excluded from XML, so after an XML round trip both read 0, and
		/// only ObjVerID and BranchWithOrigModTime carry over from this base.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public long ParentFolderID { get { return _nParentFolderObjID; } set { _nParentFolderObjID = value; } }
		public long ObjVerID { get { return _nObjVerID; } set { _nObjVerID = value; } }
		public bool BranchWithOrigModTime { get { return _bBranchWithOrigModTime; } set { _bBranchWithOrigModTime = value; } }
	}

	[Serializable()]
	public class VaultRequestCopyBranch : VaultRequestBranch
	{
		protected String _strDestBranchPath = null,
						 _strSearchDestBranchPath = null;

		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultRequestCopyBranch()
		{
			_mtType = VaultRequestType.CopyBranch;
		}
		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public String DestBranchPath
		{
			get { return _strDestBranchPath; }
			// Setting the path also stores its lower-case copy, so XML reading, which calls this
			// setter, rebuilds the excluded search path. A null value throws because ToLower is
			// called on it.
			set { _strDestBranchPath = value; _strSearchDestBranchPath = _strDestBranchPath.ToLower(); }
		}
		[System.Xml.Serialization.XmlIgnore]
		public String SearchDestBranchPath { get { return _strSearchDestBranchPath; } set { _strSearchDestBranchPath = value.ToLower(); } }
	}

	[Serializable()]
	public class VaultRequestSnapshot : VaultRequestBranch
	{
		public String SnapshotPath
		{
			get { return _strSnapshotPath; }
			set { _strSnapshotPath = value; _strSearchSnapshotPath = _strSnapshotPath.ToLower(); }
		}
		[System.Xml.Serialization.XmlIgnore]
		public String SearchSnapshotPath { get { return _strSearchSnapshotPath; } set { _strSearchSnapshotPath = value.ToLower(); } }

		protected String _strSnapshotPath = null,
						 _strSearchSnapshotPath = null;
		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultRequestSnapshot()
		{
			_mtType = VaultRequestType.Snapshot;
		}
	}
}
