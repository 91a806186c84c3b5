using System;

namespace VaultLib
{
	/// <summary>
	/// Move a specific item and all its attributes from its old path
	/// to a new location.
	/// 
	/// This is NOT a branch!
	/// </summary>
	[Serializable()]
	public class VaultRequestMove : VaultRequestItem
	{
		protected String	_strDestFolderPath = null,
							_strSearchDestFolderPath = null;

		public VaultRequestMove()
		{
			_mtType = VaultRequestType.Move;
		}

		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public String DestFolderPath
		{
			get { return _strDestFolderPath; }
			// Keeps the lowercased search copy in step, and a null path throws on ToLower.
			// SearchDestFolderPath is XmlIgnore, so this setter rebuilds it on deserialization.
			set { _strDestFolderPath = value; _strSearchDestFolderPath = _strDestFolderPath.ToLower(); }
		}
		[System.Xml.Serialization.XmlIgnore]
		public String SearchDestFolderPath { get { return _strSearchDestFolderPath; } set { _strSearchDestFolderPath = value.ToLower(); } }
	}
}
