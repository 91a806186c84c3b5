/*
 * Wraps CollectionBase's InnerList to hold Provider objects. The base class adds only reading
 * members, and the sealed ProviderCollection subclass adds Add, AddRange, Insert and Remove.
 */
using System;
using System.Collections;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
    [Serializable]
    public class ProviderCollectionReadOnly : CollectionBase
    {
        public ProviderCollectionReadOnly() {}
        public ProviderCollectionReadOnly(ProviderCollectionReadOnly c) { this.InnerList.AddRange(c); }
        public ProviderCollectionReadOnly(Provider[] c) { this.InnerList.AddRange(c); }
        public Provider this[int k] { get { return (Provider)this.InnerList[k]; } }

        /// <summary>
        /// Returns -1 when x is absent.
        /// </summary>
        public int IndexOf(Provider x) { return this.InnerList.IndexOf(x); }

        /// <summary>
        /// Each entry becomes "[Name] DisplayString", and the entries are joined by Parse.Join with
        /// the given separator.
        /// </summary>
        public string ToString(string separator)
        {
            string[] s = new string[this.Count];
            for (int i = 0; i < this.Count; i++)
                s[i] = string.Format("[{0}] {1}", this[i].Name, this[i].Connection.DisplayString);
            return Parse.Join(s, separator);
        }
    }

    [Serializable]
    public sealed class ProviderCollection : ProviderCollectionReadOnly
    {
        public ProviderCollection() {}
        public ProviderCollection(ProviderCollectionReadOnly c) { this.InnerList.AddRange(c); }
        public ProviderCollection(Provider[] c) { this.InnerList.AddRange(c); }

        public void Add(Provider x) { this.InnerList.Add(x); }
        public void AddRange(ProviderCollectionReadOnly x) { this.InnerList.AddRange(x); }
        /// <summary>
        /// offset must lie between 0 and Count, or ArrayList throws ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int offset, Provider x) { this.InnerList.Insert(offset, x); }
        /// <summary>
        /// Removes only the first match and does nothing if x is absent.
        /// </summary>
        public void Remove(Provider x) { this.InnerList.Remove(x); }
    }
}
