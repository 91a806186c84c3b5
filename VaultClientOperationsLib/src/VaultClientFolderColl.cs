using System;
using System.Collections;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// Introducing a typed ArrayList for Folders
	/// </summary>
	[Serializable()]
	public class VaultClientFolderColl: ArrayList
	{
        /// <summary>
        /// Default constructor
        /// </summary>
        /// 
        public VaultClientFolderColl()
        {
        }

        /// <summary>
        /// Removes an element at the specified index
        /// </summary>
        /// 
        override public void RemoveAt(int index)
        {
            lock (SyncRoot)
            {
                base.RemoveAt(index);
            }
        }

        /// <summary>
        /// Adds a folder to the array, the returned value is the index
        /// </summary>
        /// 
        public int Add(VaultClientFolder f)
        {
            int index;

            lock (SyncRoot)
            {
                index = base.Add(f);
            }

            return index;
        }

        /// <summary>
        /// Removes a folder from the array
        /// </summary>
        /// 
        public void Remove(VaultClientFolder f)
        {
            lock (SyncRoot)
            {
                base.Remove(f);
            }
        }

        /// <summary>
        /// Removes a folder from the array based on the folder ID
        /// </summary>
        /// 
        /// <param name="ID">        Folder id</param>
        /// 
        public void Remove(long ID)
        {
            // Matches are collected first and removed afterwards, because removing from the list
            // inside the foreach would throw an InvalidOperationException on the next step of the
            // enumeration.
            ArrayList forRemove = new ArrayList();
            
            lock (SyncRoot)
            {
                foreach (VaultClientFolder folder in this)
                {
                    if (folder.ID == ID)
                    {
                        forRemove.Add(folder);
                    }
                }
            }
            
            // Each match is removed under its own lock, so other threads may change the list
            // between removals; a match is not found again if it has already gone.
            foreach (VaultClientFolder folder in forRemove)
            {
                lock (SyncRoot)
                {
                    // The lock is re-entrant, so the nested lock in Remove(VaultClientFolder) does
                    // not block. That call removes only the first equal element, but a duplicate
                    // appears once per copy in forRemove.
                    Remove(folder);
                }
            }
        }

        /// <summary>
        /// Retrieves a folder from the array based on the folder ID; if not found, null is returned
        /// </summary>
        /// 
        /// <param name="ID">        Folder id</param>
        /// 
        /// <returns>
        /// Folder
        /// </returns>
        /// 
        public VaultClientFolder Get(long ID)
        {
            lock (SyncRoot)
            {
                // The first folder with the ID wins; later duplicates are never returned.
                foreach (VaultClientFolder folder in this)
                {
                    if (folder.ID == ID)
                    {
                        return folder;
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Retrieves a folder from the array based on the folder name; if not found, null is returned
        /// </summary>
        /// 
        /// <param name="name">        Folder name</param>
        /// 
        /// <returns>
        /// Folder
        /// </returns>
        /// 
        public VaultClientFolder Get(string name)
        {
            lock (SyncRoot)
            {
                foreach (VaultClientFolder folder in this)
                {
                    // The third argument makes the comparison ignore case. Two null names compare
                    // as equal, so a null name matches a folder whose Name is null.
                    if (string.Compare(folder.Name, name, true) == 0)
                    {
                        return folder;
                    }
                }
            }
            return null;
        }
	}
}
