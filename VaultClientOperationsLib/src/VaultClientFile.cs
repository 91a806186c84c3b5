/*
 * Holds client-side metadata for one repository file: the tree-object fields from
 * VaultClientTreeObject plus mergeability, end-of-line type, length and CRC. Instances are built
 * empty, from a VaultFileDelta, or from another VaultClientFile. Update overwrites every field
 * from a later delta in place. Clone copies all fields into a new object under a given parent.
 * Write emits the fields to a binary stream in a fixed order.
 */
using System;
using System.Runtime;
using VaultLib;

namespace VaultClientOperationsLib
{
	//--------------------------------------------------------------
	[Serializable()]
	public class VaultClientFile : VaultClientTreeObject
	{
		protected int _mergable;
		protected int _eol;			//invariant EOLtype format
		protected long _fileLength;
		protected uint _fileCRC;

		//Constructor
		//--------------------------------------------------------------
		public VaultClientFile() : base(null, //parent
		 0, //ID
		 0, //Version
		 0, //ObjVerID
		 null, //name
		 DateTime.Now, //modifieddate
		 DateTime.Now, //txdate
		 0, //pinfromversion
		 false, //labeled
		 false)	//branched
		{

			// Defaults: end-of-line type 2, length zero and a CRC with all bits set.
			_eol = 2;
			_fileLength = 0;
			_fileCRC = 0xffffffff;
		}

		//------------------------------------------------------
		public VaultClientFile(VaultFileDelta f, VaultClientFolder parent)
		 : base(parent,
		 f.ID,
		 f.Version,
		 f.ObjVerID,
		 f.Name,
		 f.ModifiedDate,
		 f.TxDate,
		 f.PinFromObjVerID,
		 f.Snapshot,
		 f.Branched)
		{
			this._mergable = f.Mergeable;
			this._eol = f.EOL;
			this._fileLength = f.FileLength;
			this._fileCRC = f.FileCRC;
		}

		//------------------------------------------------------
		public VaultClientFile(VaultClientFile f) : base(f == null ? null : f.Parent,
		 f.ID,
		 f.Version,
		 f.ObjVerID,
		 f.Name,
		 f.ModifiedDate,
		 f.TxDate,
		 f.PinFromObjVerID,
		 f.Labeled,
		 f.Branched)
		{
			// Reads the other instance's protected fields directly, which the same class is
			// allowed to do.
			_mergable = f._mergable;
			_eol = f._eol;
			_fileLength = f._fileLength;
			_fileCRC = f._fileCRC;
		}

		//------------------------------------------------------
		public void Update(VaultFileDelta f)
		{
			_id = f.ID;
			_version = f.Version;
			_objVerID = f.ObjVerID;
			_name = f.Name;
			_modifiedDate = f.ModifiedDate;
			_txDate = f.TxDate;
			_pinFromObjVerID = f.PinFromObjVerID;
			// The delta's Snapshot flag is stored as the labeled flag, matching what the delta
			// constructor passes to the base.
			_labeled = f.Snapshot;
			_branched = f.Branched;
			_mergable = f.Mergeable;
			_eol = f.EOL;
			_fileLength = f.FileLength;
			_fileCRC = f.FileCRC;
		}

		//------------------------------------------------------
		public VaultClientFile Clone(VaultClientFolder parent)
		{
			// Starts from the parameterless constructor and then overwrites every field, so none
			// of its defaults remain in the clone.
			VaultClientFile f = new VaultClientFile();
			// The new parent comes from the argument, not from this file, so the clone can sit in
			// a different folder tree.
			f.Parent = parent;
			f._id = this._id;
			f._version = this._version;
			f._objVerID = this._objVerID;
			f._name = this._name;
			f._modifiedDate = this._modifiedDate;
			f._txDate = this._txDate;
			f._pinFromObjVerID = this._pinFromObjVerID;
			f._labeled = this._labeled;
			f._branched = this._branched;
			f._mergable = this._mergable;
			f._eol = this._eol;
			f._fileLength = this._fileLength;
			f._fileCRC = this._fileCRC;
			return f;
		}

		//------------------------------------------------------
		public int Mergable
		{
			get { return _mergable; }
			set { _mergable = value; }
		}

		//------------------------------------------------------
		public int EOL
		{
			get { return _eol; }
			set { _eol = value; }
		}

		//------------------------------------------------------
		public long FileLength
		{
			get { return _fileLength; }
			set { _fileLength = value; }
		}

		//------------------------------------------------------
		public System.UInt32 FileCRC
		{
			get { return _fileCRC; }
			set { _fileCRC = value; }
		}

		//------------------------------------------------------
		public void Write(System.IO.BinaryWriter bw)
		{
			// The order and types of these writes fix the binary layout, with both dates stored as
			// Int64 ticks; any reader must consume them in exactly this order. Parent is not part
			// of the output.
			bw.Write(_id);
			bw.Write(_version);
			bw.Write(_objVerID);
			bw.Write(_name);
			bw.Write(_mergable);
			bw.Write(_modifiedDate.Ticks);
			bw.Write(_txDate.Ticks);
			bw.Write(_pinFromObjVerID);
			bw.Write(_labeled);
			bw.Write(_branched);
			bw.Write(_eol);
			bw.Write(_fileLength);
			bw.Write(_fileCRC);
		}
	};

}
