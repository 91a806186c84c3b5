using System;

namespace VaultLib
{
	/// <summary>
	/// Rename a specific item and all its attributes from its old name
	/// to a new name.
	/// 
	/// This is NOT a branch!
	/// </summary>
	[Serializable()]
	public class VaultRequestRename : VaultRequestItem
	{
		protected String	_strNewName = null,
			_strSearchNewName = null;

		public VaultRequestRename()
		{
			_mtType = VaultRequestType.Rename;
		}

		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public String NewName
		{
			get { return _strNewName; }
			// Follows the same rule as ItemPath. The lowered copy tracks every assignment, null
			// throws, and deserializing NewName restores SearchNewName.
			set { _strNewName = value; _strSearchNewName = _strNewName.ToLower(); }
		}
		[System.Xml.Serialization.XmlIgnore]
		public String SearchNewName { get { return _strSearchNewName; } set { _strSearchNewName = value.ToLower(); } }
	}
}
