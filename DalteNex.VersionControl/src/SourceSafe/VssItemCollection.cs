/*
 * Wraps VssItem objects in a typed list, built empty, copied from another collection, or from a
 * SourceSafe IVSSItems enumeration with each element bound to the given database. The filters and
 * the name lookup scan the list in order, returning new collections or the first match.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Interop.SourceSafe.Cls783CD4E4;

namespace DalteNex.VersionControl.SourceSafe
{
    class VssItemCollection : CollectionBase
    {
        public VssItemCollection() { }
        /// <summary>
        /// Shares the same VssItem objects with the source collection rather than cloning them.
        /// </summary>
        public VssItemCollection(VssItemCollection c) { AddRange(c); }
        public void Add(VssItem x) { InnerList.Add(x); }
        public void AddRange(VssItemCollection c) { InnerList.AddRange(c); }
        public VssItem this[int i] { get { return (VssItem)InnerList[i]; } }
        public VssItemCollection(VssDatabase db, IVSSItems c)
        {
            foreach (IVSSItem t in c) { Add(new VssItem(db, t)); }
        }

        public VssItemCollection Directories
        {
            get
            {
                VssItemCollection results = new VssItemCollection();
                foreach (VssItem i in this) { if (i.ItemType == VssItemType.Directory) { results.Add(i); } }
                return results;
            }
        }
        public VssItemCollection Files
        {
            get
            {
                VssItemCollection results = new VssItemCollection();
                // Any item type other than Directory counts as a file.
                foreach (VssItem i in this) { if (i.ItemType != VssItemType.Directory) { results.Add(i); } }
                return results;
            }
        }
        public VssItem FindByName(string name)
        {
            // Uses exact, case-sensitive comparison and returns the first match, or null if none
            // matches.
            foreach (VssItem i in this) { if (i.Name == name) { return i; } }
            return null;
        }
    }
}
