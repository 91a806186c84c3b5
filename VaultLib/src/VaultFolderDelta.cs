/*
 * Describes one folder in a delta as a tree node holding arrays of child file and folder deltas,
 * and Write serializes the whole subtree depth-first.
 */
using System;
using System.IO;

namespace VaultLib
{
	/// <summary>
	/// Summary description for VaultFolderDelta.
	/// </summary>
    [Serializable]
    public class VaultFolderDelta : VaultFSObjectDelta
	{
		public VaultFolderDelta()
            : base()
		{
		}

		public VaultFolderDelta[] Folders
		{
			set	{ _fdaFolders = value;	}
			get	{ return _fdaFolders;	}
		}

		public VaultFileDelta[] Files
		{
			set	{ _fdaFiles = value;	}
			get	{ return _fdaFiles;		}
        }

        public void Write(BinaryWriter bw)
        {
            bw.Write(_nID);
            bw.Write(_nObjVersion);
            bw.Write(_nObjVerID);
            bw.Write(_strName == null ? "" : _strName);
            bw.Write(_strName2 == null ? "" : _strName2);
            bw.Write(_dctChange);
            bw.Write(_dtModifiedDate.Ticks);
            bw.Write(_dtTxDate.Ticks);
            bw.Write(_nRefCount);
            bw.Write(_nPinFromObjVerID);
            bw.Write(_bSnapshot);
            bw.Write(_bBranched);
            bw.Write(_bVirtual);
            // After the common header come the files and then the subfolders, each group prefixed
            // by its count. A null array writes a count of 0, so null and empty look the same to a
            // reader. For example, a folder with two files and null Folders emits the header, 2,
            // two file records, then 0.
            if (_fdaFiles != null)
            {
                bw.Write(_fdaFiles.Length);
                foreach (VaultFileDelta f in _fdaFiles)
                    f.Write(bw);
            }
            else
                bw.Write(0);

            if (_fdaFolders != null)
            {
                bw.Write(_fdaFolders.Length);
                foreach (VaultFolderDelta f in _fdaFolders)
                    f.Write(bw);
            }
            else
                bw.Write(0);
        }

		/// <summary>
		/// Combines strParent with strName and returns this folder when the result equals strName,
		/// ignoring case. Otherwise it asks each entry of Folders in order, passing the combined
		/// path as the new parent, and returns the first non-null result, or null if none matches.
		/// </summary>
		private VaultFolderDelta FindFolderRecursive(string strParent, string strName)
		{
			VaultFolderDelta result	= null;
			string strPath			= RepositoryPath.Combine(strParent, strName);
			if (string.Compare(strPath.ToLower(), strName.ToLower()) == 0)
			{
				result = this;
			}
			else
			{
				foreach (VaultFolderDelta fdChild in this.Folders)
				{
					result = fdChild.FindFolderRecursive(strPath, strName);
					if (result != null)
						break;
				}
			}
			return result;
		}

		protected VaultFolderDelta[] _fdaFolders;
		protected VaultFileDelta[]   _fdaFiles;
	}
}
