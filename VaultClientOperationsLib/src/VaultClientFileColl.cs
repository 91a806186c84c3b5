/*
 * Stores VaultClientFile objects in an ArrayList, taking a lock on SyncRoot around additions,
 * removals and lookups. Files can be found or removed by ID and found by name, ignoring case.
 * Lookups return the first match or null. UnknownFile is a plain record that pairs a file with a
 * working-folder path, a disk path and an exact-match flag.
 */
using System;
using System.Collections;

namespace VaultClientOperationsLib
{
	//--------------------------------------------------------------
	[Serializable()]
	public class VaultClientFileColl : ArrayList
	{

		//Constructor
		//------------------------------------------------------
		public VaultClientFileColl()
		{
		}

		//------------------------------------------------------
		public override void RemoveAt(int index)
		{
			lock (this.SyncRoot)
			{
				base.RemoveAt(index);
			}
		}

		//------------------------------------------------------
		public int Add(VaultClientFile f)
		{
			int i;
			lock (this.SyncRoot)
			{
				i = base.Add(f);
			}
			return i;
		}

		//------------------------------------------------------
		public void Remove(VaultClientFile f)
		{
			lock (this.SyncRoot) { base.Remove(f); }
		}

		//------------------------------------------------------
		public void Remove(long ID)
		{
			// Matches are collected first and removed afterwards, because removing items during
			// the foreach would invalidate its enumerator. Every file with the given ID is
			// removed, not just the first.
			ArrayList l = new ArrayList();
			lock (this.SyncRoot)
			{
				foreach (VaultClientFile f in this)
				{
					if (f.ID == ID)
						l.Add(f);
				}
			}

			foreach (VaultClientFile f in l)
			{
				lock (this.SyncRoot) { Remove(f); }
			}
		}

		//------------------------------------------------------
		public VaultClientFile Get(long ID)
		{
			lock (this.SyncRoot)
			{
				foreach (VaultClientFile f in this)
				{
					if (f.ID == ID)
						return f;
				}
			}
			return null;
		}

		//------------------------------------------------------
		public VaultClientFile Get(string name)
		{
			lock (this.SyncRoot)
			{
				foreach (VaultClientFile f in this)
				{
					// The true argument makes the comparison case-insensitive, so names that
					// differ only in case match.
					if (String.Compare(f.Name, name, true) == 0)
						return f;
				}
			}
			return null;
		}


	};

	//--------------------------------------------------------------
	public class UnknownFile
	{
		public VaultClientFile file = null;
		public string workingfolderpath = null;
		public string diskpath = null;
		public bool foundexactmatch = false;
	}
}
