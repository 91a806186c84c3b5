using System;

namespace VaultLib
{
	/// <summary>
	/// VaultTxDetailHistoryItem is a class encapsulating an operation performed from within
	/// one transaction.  It corresponds to a single operation (add, delete, modify, modify parent,
	/// modify name, label) that was performed in the course of doing a checkout, checkin, add, delete,
	/// rename, etc.
	/// </summary>
	[Serializable]
	public class VaultTxDetailHistoryItem : VaultHistoryItemBase
	{
		#region private memmbers
		
		/// <summary>
		/// This class adds no Read or Write, so none of its own fields take part in the binary
		/// format of the base class.
		/// </summary>
		protected int _nTxItem = 0;
		protected int _nRequestType = 0;
		protected ushort _nObjectType = 0;

		protected long _nOtherObjID = (long) 0;
		protected long _nOtherObjVersion = (long) 0;
		protected long _nOtherObjVerID = (long) 0;
		protected VaultDateTime _dtModDate = VaultDate.EmptyDate();
		protected int _nMergeable = (int) -1; // mergeable == true for add, false otherwise
		protected int _nEOL = 1;
		/// <summary>
		/// Paths start as, and reset to, empty strings, while the base class strings start as, and
		/// reset to, null.
		/// </summary>
		protected string	_strItemPath1 = string.Empty;	// fully qualified (vault) path
		protected string	_strItemPath2 = string.Empty;	// fully qualified (vault) path
		/// <summary>
		/// Null both initially and after Clear, not an empty array.
		/// </summary>
		protected VaultTransactionHistoryItem[] _histItems = null;
		
		#endregion private members

		// Constructor
		public VaultTxDetailHistoryItem()
		{
		}

		#region public accessors

		public int TxItem
		{
			get {return _nTxItem;}
			set {_nTxItem = value;}
		}

		public int RequestType
		{
			get {return _nRequestType;}
			set {_nRequestType = value;}
		}

		public ushort ObjectType
		{
			get {return _nObjectType;}
			set {_nObjectType = value;}
		}

		public long OtherID
		{
			get {return _nOtherObjID;}
			set {_nOtherObjID = value;}
		}

		public long OtherVersion
		{
			get {return _nOtherObjVersion;}
			set {_nOtherObjVersion = value;}
		}

		public long OtherObjVerID
		{
			get {return _nOtherObjVerID;}
			set {_nOtherObjVerID = value;}
		}

		public VaultDateTime ModDate
		{
			get {return _dtModDate;}
			set {_dtModDate = value;}
		}

		public int Mergeable
		{
			get {return _nMergeable;}
			set {_nMergeable = value;}
		}

		public int EOL
		{
			get {return _nEOL;}
			set {_nEOL = value;}
		}

		public string ItemPath1
		{
			get {return _strItemPath1;}
			set {_strItemPath1 = value;}
		}

		public string ItemPath2
		{
			get {return _strItemPath2;}
			set {_strItemPath2 = value;}
		}

		public VaultTransactionHistoryItem[] HistoryItems
		{
			get {
				return _histItems;
			}
			
			set {
				_histItems = value;
			}
		}
		#endregion public accesssors

		/// <summary>
		/// Restores every field to its initializer value, including Mergeable -1 and EOL 1, so a
		/// cleared item matches a new one.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			_nRequestType = _nTxItem = 0;
			_strItemPath1 = _strItemPath2 = string.Empty;
			_nObjectType = 0;
			_nOtherObjID = _nOtherObjVersion = _nOtherObjVerID = (long) 0;
			_dtModDate = VaultDate.EmptyDate();
			_nMergeable = (int) -1;
			_nEOL = 1;
			_histItems = null;
		}

	} // class VaultTxDetailsHistoryItem

} // namespace VaultLib
