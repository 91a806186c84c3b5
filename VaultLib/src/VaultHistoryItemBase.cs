/*
 * Holds the fields shared by history records (object ID, version, object version ID, type,
 * transaction ID and date, label date, name, comment and user) and moves them to and from a binary
 * stream. Write and Read use one fixed order and width per field, so the two must change together.
 * Clear returns every field to its initial value, and the shown subclasses override it, calling
 * base.Clear before resetting their own fields.
 */
using System;
using System.IO;

namespace VaultLib
{
	/// <summary>
	///	VaultHistoryItemBase is the base class for all history items
	/// </summary>
	///
	/// 
	[Serializable]
	public abstract class VaultHistoryItemBase
	{
		#region protected member
		
		protected long _nObjID = (long)0;
		protected long _nObjVersion = (long)0;
		protected long _nObjVerID = (long)0;
		protected ushort _nType = 0;

		protected long _nTxID = (long) 0;
		protected VaultDateTime _dtTxDate = VaultDate.EmptyDate();
		protected VaultDateTime _dtLabelDate = VaultDate.EmptyDate();
		protected string _strName = null;
		protected string _strComment = null;
		protected string _strUserName = null;
		protected string _strUserLogin = null;		
		
		#endregion protected member
		
		// Constructor
		public VaultHistoryItemBase()
		{
		}

		#region public accessors

		public long ID
		{
			get {return _nObjID;}
			set {_nObjID = value;}
		}

		public long Version
		{
			get {return _nObjVersion;}
			set {_nObjVersion = value;}
		}

		public long ObjVerID
		{
			get {return _nObjVerID;}
			set {_nObjVerID = value;}
		}

		public string Name
		{
			get {return _strName;}
			set {_strName = value;}
		}

		public string Comment
		{
			get {return _strComment;}
			set {_strComment = value;}
		}

		public long TxID
		{
			get {return _nTxID;}
			set {_nTxID = value;}
		}

		public VaultDateTime TxDate
		{
			get {return _dtTxDate;}
			set {_dtTxDate = value;}
		}

		public VaultDateTime LabelDate
		{
			get {return _dtLabelDate;}
			set {_dtLabelDate = value;}
		}

		public string UserName
		{
			get {return _strUserName;}
			set {_strUserName = value;}
		}

		public string UserLogin
		{
			get {return _strUserLogin; }
			set {_strUserLogin = value;}
		}

		public ushort Type
		{
			get {return _nType;}
			set {_nType = value;}
		}	

		#endregion public accessors

		public virtual void Clear()
		{
			_nObjID = _nObjVersion = _nObjVerID = _nTxID = (long) 0;
			_nType = 0;
			_dtTxDate = _dtLabelDate = VaultDate.EmptyDate();
			_strName = _strComment = _strUserName = _strUserLogin = null;
		}

		/// <summary>
		/// The fixed part is 50 bytes: four longs and a ushort for ids and type, one long for TxID,
		/// and two longs of ticks. Each string then follows a one-byte presence flag, so a record
		/// with all four strings null takes 54 bytes.
		/// </summary>
		public virtual void Write(BinaryWriter bw) 
		{
			bw.Write(_nObjID);
			bw.Write(_nObjVersion);
			bw.Write(_nObjVerID);
			bw.Write(_nType);
			
			bw.Write(_nTxID);
			// Dates go out as the Ticks of ToUniversalDateTime(); Read rebuilds each one from
			// those ticks and calls ToLocalTime.
			bw.Write(_dtTxDate.ToUniversalDateTime().Ticks);
			bw.Write(_dtLabelDate.ToUniversalDateTime().Ticks);

			//
			// strings may be null
			//

			bw.Write(_strName != null);
			if(_strName != null) bw.Write(_strName);
			
			bw.Write(_strComment != null);
			if(_strComment != null) bw.Write(_strComment);
			
			bw.Write(_strUserName != null);
			if(_strUserName != null) bw.Write(_strUserName);

			bw.Write(_strUserLogin != null);
			if(_strUserLogin != null) bw.Write(_strUserLogin);
			
		}

		// This is Read function specific for the base class
		public virtual void Read(BinaryReader br)
		{
			// Reads must match Write in the same order and widths, or every later field is
			// misaligned.
			_nObjID = br.ReadInt64();
			_nObjVersion = br.ReadInt64();
			_nObjVerID = br.ReadInt64();
			_nType = br.ReadUInt16();

			_nTxID = br.ReadInt64();
			_dtTxDate = new VaultDateTime(br.ReadInt64()).ToLocalTime();
			_dtLabelDate = new VaultDateTime(br.ReadInt64()).ToLocalTime();

			// A false flag skips the string and leaves the field unchanged, so an instance read a
			// second time should be cleared first or its earlier strings carry over.
			if (br.ReadBoolean())
				_strName = br.ReadString();
			if (br.ReadBoolean())
				_strComment = br.ReadString();
			if (br.ReadBoolean())
				_strUserName = br.ReadString();
			if (br.ReadBoolean())
				_strUserLogin = br.ReadString();
		}
	}
}
