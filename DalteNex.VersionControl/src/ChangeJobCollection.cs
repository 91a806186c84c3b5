/*
 * A list of IChangeJob objects, built on CollectionBase, with bulk operations that pass a status
 * change or a server push to each job in turn and gather the job names. Every add and remove goes
 * straight to InnerList.
 */
using System;
using System.Collections;

using DalteNex.Util;
using DalteNex.GuiUtil;

namespace DalteNex.VersionControl
{
    public class ChangeJobCollection : System.Collections.CollectionBase
    {
        public ChangeJobCollection() {}
        public ChangeJobCollection(ChangeJobCollection c)
        {
            // Copies the entries of c into a new list, so later adds or removes on either
            // collection leave the other unchanged.
            InnerList.AddRange(c);
        }
        public void Add(IChangeJob x)
        {
            InnerList.Add(x);
        }
        public void Remove(IChangeJob x)
        {
            // ArrayList.Remove drops only the first matching entry and does nothing if the job is
            // absent.
            InnerList.Remove(x);
        }
        public void Remove(ChangeJobCollection c)
        {
            // Each entry in c removes one occurrence, so a job listed twice here and once in c
            // stays once.
            foreach (IChangeJob x in c)
                Remove(x);
        }
        public void AddRange(ChangeJobCollection changes)
        {
            InnerList.AddRange(changes);
        }
        public void Sort()
        {
            // Uses the default comparer, so every job must implement IComparable or ArrayList.Sort
            // throws InvalidOperationException.
            InnerList.Sort();
        }
        /// <summary>
        /// Read-only; an index outside 0..Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public IChangeJob this[int k]
        {
            get
            {
                return (IChangeJob)InnerList[k];
            }
        }
        public void SetStatus(Provider provider, string status)
        {
            foreach (IChangeJob j in this)
                j.SetStatus(provider, status);
        }
        public void PushStatusToServer(Provider provider)
        {
            foreach (IChangeJob j in this)
                j.PushStatusToServer(provider);
        }
        public System.Collections.Specialized.StringCollection GetJobNames()
        {
            System.Collections.Specialized.StringCollection collection = new System.Collections.Specialized.StringCollection();
            // Names follow list order and duplicates are kept.
            foreach (IChangeJob j in this)
                collection.Add(j.Name);
            return collection;
        }
    }
}
