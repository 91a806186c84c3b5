/*
 * Keeps PageInfo entries in an inner list sorted by ContentId, so lookups, inserts and removals
 * use binary search. The read-only type only queries and the derived type adds and removes;
 * BinarySearch gives correct answers only while that sort order holds.
 */
namespace DalteNex.Util.DataStore {
    using System;
    using System.Collections;

    public class PageInfoCollectionReadOnly : CollectionBase {

        public PageInfo this[int k] {
            get {
                return (PageInfo) this.InnerList[k];
            }
        }

        public bool Contains(PageInfo p) {
            int i = this.InnerList.BinarySearch(p);
            return i >= 0;
        }

        public PageInfo Find(PageInfo p) {
            int i = this.InnerList.BinarySearch(p);
            if (i >= 0) {
                return this[i];
            }
            return null;		
        }

        /** Finds first page with matching name, or returns null.
         **/
        public PageInfo FindByName(string pageName) {
            // A linear scan in id order, because the list is not sorted by name.
            foreach (PageInfo p in this.InnerList) {
                if (p.Name == pageName) {
                    return p;
                }
            }
            return null;
        }
    }

    public class PageInfoCollection : PageInfoCollectionReadOnly
    {
        public void Add(PageInfo p) {
            // A found index means an entry with the same ContentId exists, and the new one is
            // dropped. Otherwise ~i is the insertion point: -3 becomes 2.
            int i = this.InnerList.BinarySearch(p);
            if (i < 0) {
                this.InnerList.Insert(~i, p);
            }
        }

        public void AddRange(PageInfoCollectionReadOnly p) {
            foreach (PageInfo x in p) this.Add(x);
        }

        internal void Append(PageInfo p) {
            // Fast path for input already in ascending order, appending past the last entry
            // without a search. Anything else, including a repeat of the last id, falls back to
            // Add.
            if (Count == 0 || ((PageInfo) this[Count-1]).CompareTo(p) < 0) {
                this.InnerList.Add(p);
            } else {
                this.Add(p);
            }
        }

        public void Remove(PageInfo p) {
            int i = this.InnerList.BinarySearch(p);
            if (i >= 0) {
                this.InnerList.RemoveAt(i);
            }
        }

        public static PageInfoCollection Subtract(
            PageInfoCollectionReadOnly master, PageInfoCollectionReadOnly subset) {

            PageInfoCollection ret = new PageInfoCollection();

            // Keeps master's order, so the result is sorted too; each membership test is a binary
            // search in subset.
            foreach (PageInfo p in master) {
                if (!subset.Contains(p)) {
                    ret.InnerList.Add(p);
                }
            }
            
            return ret;
        }
    }
}
