using System;

namespace VaultLib
{
    /// <summary>
    /// When replacing an existing label, all of the previous label's item state is 
    /// known. This class exists to carry around the LabelID of the label being replaced
    /// so it can still be deleted after the ReplaceLabel has finished.
    /// </summary>
	[Serializable()]
	public class VaultReplaceLabelItem : VaultLabelItem
	{
		/// <summary>
		/// The ID of the label whose target object we're replacing.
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
		/// The object id and version we'll be changing targets to.
		/// </summary>
		public Int64 NewObjVerID
		{
			get
			{
				return _nNewObjVerID;
			}
			set
			{
				_nNewObjVerID = value;
			}
		}

		/// <summary>
		/// Both IDs default to 0 until they are set; the label and item state come from
		/// VaultLabelItem.
		/// </summary>
		protected Int64 _nLabelID = 0;
		protected Int64 _nNewObjVerID = 0;

		public VaultReplaceLabelItem()
		{}
	}
}
