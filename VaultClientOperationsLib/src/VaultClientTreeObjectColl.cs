/*
 * An ArrayList of tree objects whose typed add, remove and lookup methods each lock on SyncRoot;
 * lookups match by ID or by case-insensitive name and return the first match or null. Removal by
 * ID finds the matches under one lock, then removes each under its own lock, so other threads can
 * change the list between the two passes.
 */
using System;
using System.Collections;

namespace VaultClientOperationsLib
{
	#region VaultClientTreeObjectColl
	[Serializable]
	public class VaultClientTreeObjectColl : ArrayList
	{
		#region Constructor
		public VaultClientTreeObjectColl() : base()
		{
		}

		#endregion

		public override void RemoveAt(int index)
		{
			lock(this.SyncRoot) 
			{
				base.RemoveAt(index);
			}
		}

		public int Add(VaultClientTreeObject o)
		{
			int idx;
			lock(this.SyncRoot)
			{
				idx = base.Add(o);
			}
			return idx;
		}

		public void Remove(VaultClientTreeObject o)
		{
			lock(this.SyncRoot)
			{
				base.Remove(o);
			}
		}
			
		/// <summary>
		/// Matches are copied to a separate list first, because removing items while a foreach
		/// enumerates this ArrayList would throw.
		/// </summary>
		public void Remove(long ID)
		{
			ArrayList objs = new ArrayList();
			lock(this.SyncRoot)
			{
				foreach (VaultClientTreeObject o in this)
				{
					if (o.ID == ID)
						objs.Add(o);
				}
			} // release lock

			foreach (VaultClientTreeObject o in objs)
			{
				lock(this.SyncRoot)
				{
					// The typed Remove locks SyncRoot again; Monitor locks are reentrant, so
					// taking the lock twice here does not deadlock.
					this.Remove(o);
				}
			}
		}

		public bool Contains(long ID)
		{
			lock(this.SyncRoot)
			{
				foreach (VaultClientTreeObject o in this)
				{
					if (o.ID == ID)
						return true;
				}
			} // release lock

			return false; // not found
		}

		public VaultClientTreeObject Get(long ID)
		{
			lock(this.SyncRoot)
			{
				foreach (VaultClientTreeObject o in this)
				{
					if (o.ID == ID)
						return o;
				}
			} // release lock

			return null;
		}

		public VaultClientTreeObject Get(String name)
		{
			lock(this.SyncRoot)
			{
				foreach (VaultClientTreeObject o in this)
				{
					// Passing true ignores case, so "Docs" matches "docs".
					if (String.Compare(o.Name, name, true) == 0)
						return o;
				}
			} // release lock

			return null;
		}
	}
	#endregion
}
