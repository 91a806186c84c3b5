using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DalteNex.Util;

namespace DalteNex.Util
{
    // Note: For some reason, CollectionBase is marked to never serialize. Still, we need the hook
    // for it, so we're re-enabling it with the following declaration:
    [Serializable]
    public class Set : CollectionBase, ISerializable
    {
        /// <summary>
        /// Entry i holds the hash code of InnerList[i]; Add and Remove change both lists at the
        /// same index, so the two stay aligned.
        /// </summary>
        private IntArray _exists = new IntArray();

        public Set()
        {
        }

        protected override void OnClearComplete()
        {
            // Clear empties InnerList, so the hash list is replaced too; otherwise stale hashes
            // would no longer line up with the elements.
            _exists = new IntArray();
        }


        public Set(SerializationInfo info, StreamingContext context)
        {
            // Reads both lists back under the same keys GetObjectData writes, which keeps them
            // aligned.
            InnerList.AddRange((ArrayList)info.GetValue("objects", typeof(ArrayList)));
            _exists = (IntArray)info.GetValue("exists", typeof(IntArray));
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("objects", InnerList);
            info.AddValue("exists", _exists);
        }

        public Set(Set s)
        {
            // Adding the elements one by one builds this set's own lists instead of sharing the
            // storage of s.
            AddSet(s);
        }

        public static Set FromCollection(ICollection c)
        {
            Set s = new Set();
            foreach (Object o in c)
                s.Add(o);
            return s;
        }

        /// <summary>
        /// Index of x among the entries that share its hash code, or the complement of where it
        /// goes, so that different objects with one hash code are all kept.
        /// </summary>
        private int Find(object x)
        {
            int hash = x.GetHashCode();
            int index = _exists.FindSorted(hash);
            if (index < 0)
                return index;
            // The sorted search may land anywhere in a run of equal hashes, so step back to the
            // run's first entry before scanning. Example: with hashes 3,5,5,5,9 and x hashing to
            // 5, a landing at 2 steps back to 1 and scans 1 to 3. With no match it returns ~4, the
            // slot after the run.
            while (index > 0 && _exists[index - 1] == hash)
                index--;
            for (; index < _exists.Count && _exists[index] == hash; index++)
                if (object.Equals(InnerList[index], x))
                    return index;
            return ~index;
        }
        public bool Contains(object x)
        {
            return Find(x) >= 0;
        }
        public int Add(object x)
        {
            // The hash code is returned whether x was newly inserted or already present.
            int hash = x.GetHashCode();
            int index = Find(x);
            if (index < 0)
            {
                _exists.Insert(~index, hash);
                InnerList.Insert(~index, x);
            }
            return hash;
        }
        public void AddSet(Set s)
        {
            foreach (object o in s)
                Add(o);
        }
        public void Remove(object x)
        {
            int index = Find(x);
            if (index >= 0)
            {
                _exists.RemoveAt(index);
                InnerList.RemoveAt(index);
            }
        }
        public object ObjectFromKey(int key)
        {
            // When several objects share this hash, the one returned is whichever entry the search
            // lands on.
            int index = _exists.FindSorted(key);
            if (index < 0)
                return null;
            else
                return InnerList[index];
        }
        public Array ToArray(Type elType)
        {
            return InnerList.ToArray(elType);
        }
        public Set Subtract(Set s)
        {
            Set result = new Set();
            // Walks this set's elements in stored order and keeps those that s lacks, leaving both
            // sets unchanged.
            for (int i = 0; i < _exists.Count; i++)
                if (!s.Contains(InnerList[i]))
                    result.Add(InnerList[i]);
            return result;
        }
    }

}
