/*
 * Holds the fields that describe one deleted object and moves them to and from a binary stream in
 * a fixed layout tagged with version number 2. WriteVersion2 and ReadVersion2 must stay mirror
 * images, with the same fields, types and order, because the stream carries no markers besides the
 * leading version and two string presence flags. Deserialize builds an empty instance and fills it
 * through ReadVersion2.
 */
using System;
using System.IO;

namespace VaultLib
{
	[Serializable]
	public class VaultDeletedObject
	{
		private int _properties = 0;
		private long _objid = 0;
		private long _deletionid = 0;
		private string _name = String.Empty;
		private string _fullPath = String.Empty;
		private VaultDateTime _deletionDate = VaultDate.EmptyDate();
		private long _txid = 0;
		private VaultDateTime _txbegin = VaultDate.EmptyDate();

		public VaultDeletedObject()
		{
		}

		public VaultDeletedObject(int in_properties, long in_objid, string in_name, string in_fullPath, 
									VaultDateTime in_deletionDate, long in_deletionid, long in_txid,
									VaultDateTime in_txbegin)
		{
			_fullPath = in_fullPath;
			_properties = in_properties;
			_objid = in_objid;
			_deletionid = in_deletionid;
			_name = in_name;
			_deletionDate = in_deletionDate;
			_txid = in_txid;
			_txbegin = in_txbegin;
		}

		public int Properties 
		{
			get {return _properties;}
			set {_properties = value;}
		}

		public long ID
		{
			get	{return _objid;}
			set	{_objid = value;}
		}

		public string Name
		{
			get	{return _name;}
			set	{_name = value;}
		}

		public string FullPath
		{
			get	{return _fullPath;}
			set	{_fullPath = value;}
		}

		public VaultDateTime DeletionDate
		{
			get	{return _deletionDate;}
			set	{_deletionDate = value;}
		}

		public long DeletionID
		{
			get	{return _deletionid;}
			set	{_deletionid = value;}
		}

		public long TxID
		{
			get	{return _txid;}
			set	{_txid = value;}
		}

		public VaultDateTime TxBegin
		{
			get	{return _txbegin;}
			set	{_txbegin = value;}
		}

		public void WriteVersion2(BinaryWriter bw)
		{
			const int nVersion = 2;
			bw.Write(nVersion);

			bw.Write(_properties);
			bw.Write(_objid);
			bw.Write(_deletionid);

			// Each string is preceded by a presence flag so that a null field can be written;
			// BinaryWriter.Write(string) throws on null.
			bool bWrite = (_name != null);
			bw.Write(bWrite);
			if (bWrite)
				bw.Write(_name);

			bWrite = (_fullPath != null);
			bw.Write(bWrite);
			if (bWrite)
				bw.Write(_fullPath);

			// Dates go out as Int64 ticks taken from ToUniversalDateTime; ReadVersion2 rebuilds
			// them with the VaultDateTime tick constructor followed by ToLocalTime.
			bw.Write(_deletionDate.ToUniversalDateTime().Ticks);
			bw.Write(_txid);
			bw.Write(_txbegin.ToUniversalDateTime().Ticks);
		}

		public void ReadVersion2(BinaryReader br)
		{
			// The version number is read only to advance the stream; its value is not checked, so
			// any tag is parsed with the version 2 layout.
			br.ReadInt32();

			_properties = br.ReadInt32();
			_objid = br.ReadInt64();
			_deletionid = br.ReadInt64();

			// When a flag is false the field keeps its current value; on an instance made by
			// Deserialize that is String.Empty, not the null that was written.
			if (br.ReadBoolean())
				_name = br.ReadString();
			if (br.ReadBoolean())
				_fullPath = br.ReadString();

			_deletionDate = new VaultDateTime(br.ReadInt64()).ToLocalTime();
			_txid = br.ReadInt64();
			_txbegin = new VaultDateTime(br.ReadInt64()).ToLocalTime();
		}

		public static VaultDeletedObject Deserialize(BinaryReader br)
		{
			VaultDeletedObject vdo = new VaultDeletedObject();

			vdo.ReadVersion2(br);

			return vdo;
		}

	}
}
