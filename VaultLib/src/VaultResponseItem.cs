using System;

namespace VaultLib
{
	// XmlSerializer can only read or write a response through a VaultResponseItem reference if
	// its concrete type is listed here.
	[Serializable()]
	[System.Xml.Serialization.XmlInclude(typeof(VaultResponseAddFile))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultResponseGetFile))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultResponseDelete))]
	[System.Xml.Serialization.XmlInclude(typeof(VaultResponseObliterate))]
	public class VaultResponseItem
	{
		protected int _nStatus = 0;

		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultResponseItem() { }

		public VaultResponseItem(int nStatus) { _nStatus = nStatus; }

		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public int Status { get { return _nStatus; } set { _nStatus = value; } }
	}
}
