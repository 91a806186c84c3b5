/*
 * Carries a share request: the inherited item path plus a destination folder path, kept both as
 * given and lower-cased. Setting DestFolderPath refreshes the lower-cased copy, which XML leaves
 * out and rebuilds through that setter.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultRequestShare : VaultRequestItem
	{
		protected String _strDestFolderPath = null,
			_strSearchDestFolderPath = null;

		public VaultRequestShare()
		{
			_mtType = VaultRequestType.Share;
		}
		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public String DestFolderPath
		{
			get { return _strDestFolderPath; }
			set { _strDestFolderPath = value; _strSearchDestFolderPath = _strDestFolderPath.ToLower(); }
		}
		[System.Xml.Serialization.XmlIgnore]
		public String SearchDestFolderPath { get { return _strSearchDestFolderPath; } set { _strSearchDestFolderPath = value.ToLower(); } }
	}
}
