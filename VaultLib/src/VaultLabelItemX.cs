/*
 * Holds one label record on top of the shared history fields: label ID, root object, change count,
 * last change, label type, three paths and a user ID. Label is an alias for the base Name. Clear
 * chains to the base reset. Write and Read are inherited unchanged, so only the base fields travel
 * through the binary form.
 */
using System;

namespace VaultLib
{
	[Serializable]
	public class VaultLabelItemX : VaultHistoryItemBase
	{

		public VaultLabelItemX()
		{
		}

		//
		// public accessors
		//
		public long LabelID
		{
			get { return _nLabelID; }
			set { _nLabelID = value; }
		}

		public long RootID
		{
			get { return _nRootObjID; }
			set { _nRootObjID = value; }
		}

		public string Label
		{
			// Label uses the base _strName field, so Label and Name always read the same value,
			// and Write sends it as the name string.
			get { return _strName; }
			set { _strName = value; }
		}

		public int NumberChanges
		{
			get { return _nNumChanges; }
			set { _nNumChanges = value; }
		}

		public VaultDateTime LastChange
		{
			get { return _dtLastChange; }
			set { _dtLastChange = value; }
		}

		public ushort LabelType
		{
			get { return _cbLabelType; }
			set { _cbLabelType = value; }
		}

		public string LabelCreationPath
		{
			get { return _strLabelCreationPath; }
			set { _strLabelCreationPath = value; }
		}

		public string LabelPath
		{
			get { return _strLabelPath; }
			set { _strLabelPath = value; }
		}

		public string CurrentPath
		{
			get { return _strCurrentPath; }
			set { _strCurrentPath = value; }
		}

		public int UserID
		{
			get { return _nUserID; }
			set { _nUserID = value; }
		}

		public override  void Clear()
		{
			// Base fields are reset first, then this class's own. Label is cleared by the base
			// step because it lives in _strName.
			base.Clear();

			_nLabelID = _nRootObjID = (long) 0;
			_nUserID = _nNumChanges = 0;
			_cbLabelType = 0;
			_dtLastChange = VaultDate.EmptyDate();
			_strLabelCreationPath = _strLabelPath = _strCurrentPath = null;
		}


		//
		// protected members
		//
		protected long _nLabelID = (long)0;
		protected long _nRootObjID = (long)0;
		protected int  _nNumChanges = 0;
		protected ushort _cbLabelType = 0;
		protected int _nUserID = 0;
		protected VaultDateTime _dtLastChange = VaultDate.EmptyDate();
		protected string _strLabelCreationPath = null;
		protected string _strLabelPath = null;
		protected string _strCurrentPath = null;

	}
}
