/*
 * Typed wrapper over CollectionBase that stores Repository objects; the indexer casts each stored
 * item back to Repository.
 */
using System.Collections;

namespace DalteNex.Util.DataStore
{
	public class RepositoryCollection : CollectionBase
	{
     
		public RepositoryCollection()
		{
		}

		public Repository this[int k]
		{
			get {return (Repository) this.InnerList[k];}
			set {this.InnerList[k] = value;}
		}
        
		public void Add(Repository r)
		{
			this.InnerList.Add(r);
		}

		public void Remove(Repository r)
		{
			this.InnerList.Remove(r);
		}
	}
}
