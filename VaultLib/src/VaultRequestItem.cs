/*
 * Base for every request type. It holds the numeric request type, the item path with a lower-cased
 * copy for case-insensitive lookups, an optional comment and a slot for the matching response. The
 * XmlInclude attributes list the concrete request classes so that XmlSerializer can write and read
 * them through a VaultRequestItem reference.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestAddFile))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestGetFile))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestCheckIn))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestCheckOut))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestUndoCheckOut))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestDelete))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestUndelete))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestShare))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestShareBranch))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestCopyBranch))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestAddFolder))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestSnapshot))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestSystemDelete))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestGetProperties))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestChangeExtProperty))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestRollback))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestMove))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestPin))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestUnpin))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestObliterate))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestRename))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultRequestChangeProperty))]

	public abstract class VaultRequestItem
	{
		// Type is excluded from XML, so a deserialized request gets this code back from its
		// subclass constructor rather than from the stream.
		protected int _mtType = 0;
		protected String _strItemPath = null,
						 _strSearchItemPath = null;
		protected VaultResponseItem _vrItem = null;
		protected String _strComment = null;
		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultRequestItem() { }

		//---PROPERTIES------------------------------------------------------------------------------------------------//
		[System.Xml.Serialization.XmlIgnore]
		public int Type { get { return _mtType; } set { _mtType = value; } }
		public string ItemPath
		{
			get { return _strItemPath; }
			// ItemPath is serialized but SearchItemPath is not, so XML reading rebuilds the search
			// copy through this setter. Setting either property to null throws because ToLower is
			// called on the value.
			set { _strItemPath = value; _strSearchItemPath = _strItemPath.ToLower(); }
		}
		[System.Xml.Serialization.XmlIgnore]
		public string SearchItemPath { get { return _strSearchItemPath; } set { _strSearchItemPath = value.ToLower(); } }
		// Response is not excluded from XML, so a stored request carries its response with it.
		public VaultResponseItem Response { get { return _vrItem; } set { _vrItem = value; } }
		public string Comment { get { return _strComment; } set { _strComment = value; } }
	}
}
