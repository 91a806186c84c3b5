/*
 * Typed list of IChangeList items built on CollectionBase; AddRange appends another collection's
 * items in order, and the indexer casts them back.
 */
using System;
using System.Collections;

namespace DalteNex.VersionControl
{
	public class ChangeListCollection : System.Collections.CollectionBase
	{
		public void Add(IChangeList x)
		{
			InnerList.Add(x);
		}
		public void AddRange(ChangeListCollection changes)
		{
			InnerList.AddRange(changes);
		}
		public IChangeList this[int k]
		{
			get
			{
				return (IChangeList)InnerList[k];
			}
		}
	}
}
