using System;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultLabelResult.
    /// </summary>
	[Serializable()]
	public class VaultLabelResult
	{
		/// <summary>
		/// The LabelID of the label which would have been applied.
		/// </summary>
		public Int64 LabelID
		{
			get
			{
				return _nLabelID;
			}
			set
			{
				_nLabelID = value;
			}
		}

		/// <summary>
		/// The ObjectID of the repository object that already has a 
		/// label with this name.
		/// </summary>
		public Int64 ExistingRootID
		{
			get
			{
				return _nExistingRootObjID;
			}
			set
			{
				_nExistingRootObjID = value;
			}
		}

		/// <summary>
		/// The full path of the repository object that already has a 
		/// label with this name. An empty string here means there is already
		/// a label with this name at the root of the repository.
		/// </summary>
		public String ExistingRootPath
		{
			get
			{
				return _strExistingRootPath;
			}
			set
			{
				_strExistingRootPath = value;
			}
		}

		/// <summary>
		/// Zero IDs and a null path are the defaults. A null path differs from an empty path, which
		/// marks a label that already exists at the repository root.
		/// </summary>
		protected Int64 _nLabelID = 0;
		protected Int64 _nExistingRootObjID = 0;
		protected String _strExistingRootPath = null;

		public VaultLabelResult(){}
	}
}
