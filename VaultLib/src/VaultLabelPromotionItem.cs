/*
 * Describes one item for label promotion, identified either by a path or by object ID, version and
 * object-version ID, together with a change type and an optional name. Properties give plain
 * access to the fields. Write and Read turn the item into a compact binary record and back again.
 */
using System;
using System.IO;

namespace VaultLib {
	[Serializable]
	public class VaultLabelPromotionItem {
		protected string _strItemPath;  // a Vault path might have been
									    // supplied
		protected Int64 _nObjVerID = 0; // if a Vault path is not used...
		protected Int64 _nObjID = 0;
		protected Int64 _nObjVersion = 0;

		protected int _nChangeType = 0;
		protected string _strItemName = null; // optional

		public VaultLabelPromotionItem() {}


		public VaultLabelPromotionItem(string strItemPath, Int64 nID, Int64 nVersion, Int64 nObjVerID, int nChgType) {
			_strItemPath = strItemPath;
			_nObjID = nID;
			_nObjVersion = nVersion;
			_nObjVerID = nObjVerID;
			_nChangeType = nChgType;
		}


		public VaultLabelPromotionItem(string strItemPath, Int64 nID, Int64 nVersion, Int64 nObjVerID, int nChgType, string strItemName) {
			_strItemPath = strItemPath;
			_nObjID = nID;
			_nObjVersion = nVersion;
			_nObjVerID = nObjVerID;
			_nChangeType = nChgType;
			_strItemName = strItemName;
		}


		public string ItemPath {
			get {
				return _strItemPath;
			}
			set {
				_strItemPath = value;
			}
		}


		public Int64 ObjVerID {
			get {
				return _nObjVerID;
			}
			set {
				_nObjVerID = value;
			}
		}


		public Int64 ID {
			get {
				return _nObjID;
			}
			set {
				_nObjID = value;
			}
		}


		public Int64 Version {
			get {
				return _nObjVersion;
			}
			set {
				_nObjVersion = value;
			}
		}


		public int ChangeType {
			get {
				return _nChangeType;
			}
			set {
				_nChangeType = value;
			}
		}


		public string ItemName {
			get {
				return _strItemName;
			}
			set {
				_strItemName = value;
			}
		}


		/// <summary>
		/// Record layout, in order: an Int32 format number (1), a presence flag and then the path,
		/// ObjVerID, ID and Version as Int64, ChangeType as Int32, and a presence flag and then the
		/// name. Read relies on this exact order, so the two methods must be changed together.
		/// </summary>
		public void Write(BinaryWriter bw) {
			bw.Write(1);  // version, put in case we ever need to change the format
			// BinaryWriter cannot write a null string, so a bool flag tells Read whether a string
			// follows.
			if (_strItemPath != null) {
				bw.Write(true);
				bw.Write(_strItemPath);
			}
			else {
				bw.Write(false);
			}
			bw.Write(_nObjVerID);
			bw.Write(_nObjID);
			bw.Write(_nObjVersion);
			bw.Write(_nChangeType);
			if (_strItemName != null) {
				bw.Write(true);
				bw.Write(_strItemName);
			}
			else {
				bw.Write(false);
			}
		}


		/// <summary>
		/// Reads fields in the order Write emits them. When a flag is false, the path or name keeps
		/// its current value and is not reset to null.
		/// </summary>
		public void Read(BinaryReader br) {
			// The format number must be read here so that the stream is positioned at the path
			// flag.
			int ver = br.ReadInt32();
			if (br.ReadBoolean()) {
				_strItemPath = br.ReadString();
			}
			_nObjVerID = br.ReadInt64();
			_nObjID = br.ReadInt64();
			_nObjVersion = br.ReadInt64();
			_nChangeType = br.ReadInt32();
			if (br.ReadBoolean()) {
				_strItemName = br.ReadString();
			}
		}
	}
}
