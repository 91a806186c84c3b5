/*
 * Defines two response records. One is for an added file and carries a file token plus the new
 * object's ID, version ID and version number. The other is for an obliterate and carries a count
 * and two string arrays. Both can pass a status to the base response.
 */
using System;

namespace VaultLib
{
	[Serializable()]
	public class VaultResponseAddFile : VaultResponseItem
	{
		protected string _strFileToken;
		protected long _nObjID = 0,
					   _nObjVerID = 0,
					   _nObjVersion = 0;

		public VaultResponseAddFile()
		{
			// Every new instance, including one XmlSerializer builds through this constructor,
			// starts with a fresh random GUID string as its token. XML reading then overwrites it
			// with the stored FileToken.
			_strFileToken = Guid.NewGuid().ToString();
		}

		public VaultResponseAddFile(int nStatus)
			: base(nStatus)

		{
			_strFileToken = Guid.NewGuid().ToString();
		}

		//---PROPERTIES------------------------------------------------------------------------------------------------//
		public string FileToken { get { return _strFileToken; } set { _strFileToken = value; } }
		public long ID { get { return _nObjID; } set { _nObjID = value; } }
		public long ObjVerID { get { return _nObjVerID; } set { _nObjVerID = value; } }
		public long Version { get { return _nObjVersion; } set { _nObjVersion = value; } }
	}

	[Serializable()]
	public class VaultResponseObliterate : VaultResponseItem
	{
		protected int _count;
		protected string[] _branchedConflicts;
		protected string[] _obliteratedObjects = null;

		//---CTOR------------------------------------------------------------------------------------------------------//
		public VaultResponseObliterate() { }
		public VaultResponseObliterate(int nStatus) : base(nStatus) { }

		//---PROPERTIES------------------------------------------------------------------------------------------------// 
		public int Count { get { return _count; } set { _count = value; } }
		public string[] BranchedConflicts { get { return _branchedConflicts; } set { _branchedConflicts = value; } }
		public string[] ObliteratedObjects { get { return _obliteratedObjects; } set { _obliteratedObjects = value; } }
	}
}
