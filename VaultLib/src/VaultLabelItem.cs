using System;

namespace VaultLib
{
	[Serializable]
	public class VaultLabelItem
	{
		public VaultLabelItem()
		{
		}

		public string ItemPath
		{
			get {return _strItemPath;}
			// Keeps SearchItemPath as the lowercase copy, using the current culture. A null value
			// throws at ToLower.
			set 
			{
				_strItemPath = value;
				_strSearchItemPath = _strItemPath.ToLower();
			}
		}

		public string ImportItemPath
		{
			get {return _strImportItemPath;}
			set {_strImportItemPath = value;}
		}

		public bool Recursive
		{
			get {return _recursive;}
			set {_recursive = value;}
		}

		/* This is a semi-redundant method to get a lower case search name.  It was added because the ItemPath
		 * must be the same as a sourcesafe path, and is mixed case.  This SearchItemPath is necessary to make
		 * the matches when fetching versions. */
		[System.Xml.Serialization.XmlIgnore]
		public string SearchItemPath
		{
			get {return _strSearchItemPath;}
			// Setting this leaves ItemPath unchanged. After XML loading it is rebuilt through the
			// ItemPath setter.
			set {_strSearchItemPath = value.ToLower();}
		}

		public string Label
		{
			get {return _strLabel;}
			set {_strLabel = value;}
		}

		public long ObjVerID
		{
			get {return _nObjVerID;}
			set {_nObjVerID = value;}
		}

		public string Comment
		{
			get {return _strComment;}
			set {_strComment = value;}
		}

		public VaultDateTime LabelDate
		{
			get {return _dtLabelDate;}
			set {_dtLabelDate = value;}
		}

		public VaultLabelResult LabelResult
		{
			get {return _vlr;}
			set {_vlr = value;}
		}

		public bool IsImportLabel
		{
			get {return _bImportLabel;}
			set {_bImportLabel = value;}
		}

		/// <summary>
		/// Each overload replaces any earlier result with a new one, so only the fields it sets
		/// carry values.
		/// </summary>
		public void SetLabelResult(long nLabelID)
		{
			_vlr = new VaultLabelResult();
			_vlr.LabelID = nLabelID;
		}

		public void SetLabelResult(long nExistingRootObjID, string strExistingRoot)
		{
			_vlr = new VaultLabelResult();
			_vlr.ExistingRootID = nExistingRootObjID;
			_vlr.ExistingRootPath = strExistingRoot;
		}

		/// <summary>
		/// New items are recursive unless told otherwise.
		/// </summary>
		protected bool		_recursive = true;
		protected string	_strItemPath = null;
		protected string	_strSearchItemPath = null;
		protected string	_strImportItemPath = null;

		protected string	_strLabel = null;
		protected long		_nObjVerID = 0;
		protected string	_strComment = null;
		protected VaultDateTime	_dtLabelDate = VaultDate.EmptyDate();

		protected VaultLabelResult _vlr = null;
		protected bool _bImportLabel = false;
	}
}
