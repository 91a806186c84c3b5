using System;
using System.IO;
using System.Collections;

//------------------
namespace VaultClientOperationsLib
{
	internal class MB_Helpers
	{
		//------------------
		public static void CollectFiles(ArrayList a, VaultClientFolder folder)
		{
			// Depth-first: a folder's own files are added before those of its subfolders.
			foreach (VaultClientFile f in folder.Files)
			{
				a.Add(f);
			}
			foreach (VaultClientFolder cf in folder.Folders)
			{
				CollectFiles(a, cf);
			}
		}
		//----------------------------------------------
		internal static bool IdenticalFiles(string f1, string f2)
		{
			//Test lengths first
			FileInfo fi1 = new FileInfo(f1);
			FileInfo fi2 = new FileInfo(f2);
			// Length is compared first so files of different size skip the CRC reads.
			if (fi1.Length != fi2.Length)
				return false;

			//lengths are the same, test CRCs
			VaultLib.FileCRC32 crc = new VaultLib.FileCRC32();
			System.UInt32 n1 = crc.GetCRC(f1);
			System.UInt32 n2 = crc.GetCRC(f2);
			// Equal length and CRC count as identical; a CRC collision would give a false true.
			if (n1 != n2)
				return false;
            
            //Identical in length and crc = we assume identical in content

			return true;
		}

		//----------------------------------------------
		//Primative to see if file versions are different
		internal static bool ContentChanged(VaultClientFile f1, VaultClientFile f2)
		{
			// Same object version means same content without reading any data.
			if (f1.ObjVerID == f2.ObjVerID)
				return false;

			// Different versions with equal length and CRC are treated as unchanged.
			if (f1.FileLength == f2.FileLength
				&& f1.FileCRC == f2.FileCRC)
				return false;  
			
			//not identical in length or crc = different content
			//we don't test actual content - i.e. this really means "might have changed"

			return true;
		}
	}
}
