/*
 * Base of the cached tree's nodes, holding each node's identity, version numbers, dates and label
 * and branch flags as freely settable fields with no checks. Nodes link upward only through
 * Parent, and FullPath is rebuilt from that chain on every read, so renaming or reparenting a
 * folder changes the paths of everything below it at once.
 */
using System;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// A file or folder of the cached repository tree. FullPath joins the names from the root down
	/// with '/'; the root's name is "$", so paths read "$/folder/file".
	/// </summary>
	[Serializable]
	public abstract class VaultClientTreeObject
	{
		protected VaultClientFolder _parent;
		protected long _id;
		protected long _version;
		protected long _objVerID;
		protected string _name;
		protected DateTime _modifiedDate;
		protected DateTime _txDate;
		protected long _pinFromObjVerID;
		protected bool _labeled;
		protected bool _branched;

		public VaultClientTreeObject(VaultClientFolder parent, long id, long version, long objVerID, string name, DateTime modifiedDate, DateTime txDate, long pinFromObjVerID, bool labeled, bool branched)
		{
			_parent = parent;
			_id = id;
			_version = version;
			_objVerID = objVerID;
			_name = name;
			_modifiedDate = modifiedDate;
			_txDate = txDate;
			_pinFromObjVerID = pinFromObjVerID;
			_labeled = labeled;
			_branched = branched;
		}

		public VaultClientFolder Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public long ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public long Version
		{
			get { return _version; }
			set { _version = value; }
		}

		public long ObjVerID
		{
			get { return _objVerID; }
			set { _objVerID = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public DateTime ModifiedDate
		{
			get { return _modifiedDate; }
			set { _modifiedDate = value; }
		}

		public DateTime TxDate
		{
			get { return _txDate; }
			set { _txDate = value; }
		}

		public long PinFromObjVerID
		{
			get { return _pinFromObjVerID; }
			set { _pinFromObjVerID = value; }
		}

		public bool Labeled
		{
			get { return _labeled; }
			set { _labeled = value; }
		}

		public bool Branched
		{
			get { return _branched; }
			set { _branched = value; }
		}

		public string FullPath
		{
			// Recursive walk up to the root, one concatenation per level: a file b in folder a
			// under the root gives "$/a/b", and a node with no parent returns only its own name.
			get { return (_parent == null) ? _name : _parent.FullPath + "/" + _name; }
		}
	}
}
