/*
 * Declares XML-serializable response types that derive from VaultResponseItem and, like the
 * request types, consist only of public fields. VaultResponseChangeProperty and
 * VaultResponseChangeExtProperty add nothing to VaultResponseShare. All three therefore carry ID,
 * Version and ObjVerID and differ in the XML only by their xsi:type.
 */
using System;
using System.Xml.Serialization;

namespace VaultClientNetLib.ClientService
{

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultResponseUndelete : VaultResponseItem
	{
		public VaultResponseUndelete()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultResponseObliterate : VaultResponseItem
	{
		public int Count;
		public string[] BranchedConflicts;
		public string[] ObliteratedObjects;

		public VaultResponseObliterate()
		{
		}
	}

	/// <summary>
	/// These includes let a member typed as VaultResponseShare hold either of its two subclasses.
	/// </summary>
	[XmlInclude(typeof(VaultResponseChangeProperty))]
	[XmlInclude(typeof(VaultResponseChangeExtProperty))]
	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultResponseShare : VaultResponseItem
	{
		public long ID;
		public long Version;
		public long ObjVerID;

		public VaultResponseShare()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultResponseChangeProperty : VaultResponseShare
	{
		public VaultResponseChangeProperty()
		{
		}
	}

	[XmlType(Namespace="http://www.vendor.example/schemas/vault")]
	public class VaultResponseChangeExtProperty : VaultResponseShare
	{
		public VaultResponseChangeExtProperty()
		{
		}
	}

}
