/*
 * Keeps provider file versions sorted, so lookups, insertions and removals use binary search over
 * the inner list. The order comes from ProviderFileVersion's own comparison, and a version that
 * compares equal to one already held counts as a duplicate. Add logs and drops duplicates, while
 * Merge updates the held entry from the incoming one instead.
 */
using System;
using System.Text;
using System.Collections.Generic;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
  public sealed class ProviderFileVersionCollection : ProviderFileVersionCollectionReadOnly
  {
    public ProviderFileVersionCollection()
    {
    }

    public ProviderFileVersionCollection(ProviderFileVersionCollectionReadOnly c)
    {
      InnerList.AddRange(c);
    }

    public void Add(ProviderFileVersion x)
    {
      int i = InnerList.BinarySearch(x);
      if (i >= 0)
      {
        Log.Write(LogLevel.WARNING, "Duplicate version not added: {0}, existing={1}",
                  x.VersionNumber.FullName, this[i].VersionNumber.FullName);
        return;
      }
      // A negative search result is the bitwise complement of the insertion point; for example, -3
      // becomes 2, which keeps the list sorted.
      i = ~i;
      InnerList.Insert(i, x);
    }

    public void Remove(ProviderFileVersion x)
    {
      int i = InnerList.BinarySearch(x);
      if (i >= 0)
      {
        InnerList.RemoveAt(i);
      }
    }

    /// <summary>
    /// Keeps the target and the entry after it: with the target at index 3 of 7, old indices 3 and
    /// 4 remain, and a target in last place remains alone. Nothing changes if the target is absent.
    /// </summary>
    public void RemoveAllButTwo(ProviderFileVersion target)
    {
      int i = InnerList.BinarySearch(target);
      if (i >= 0)
      {
        while (InnerList.Count > i+2)
        {
          InnerList.RemoveAt(InnerList.Count - 1);
        }
        while (i-- > 0)
        {
          InnerList.RemoveAt(0);
        }
      }
    }

    public void RemoveNotInHeadBranch(ProviderFile file, IProviderFileVersionNumber head)
    {
      if (head != null)
      {
        // Iterates from the end so that RemoveAt doesn't shift entries not yet checked; a null
        // head keeps every version.
        for (int i = Count; i-- > 0; )
        {
          if (!file.IProviderFile.InSameBranch(head,this[i].VersionNumber))
          {
            RemoveAt(i);
          }
        }
      }
    }

    public void Merge(ProviderFileVersionCollectionReadOnly src)
    {
      foreach (ProviderFileVersion x in src)
      {
        int i = InnerList.BinarySearch(x);
        if (i >= 0)
        {
          this[i].UpdateFrom(x);
        }
        else
        {
          Add(x);
        }
      }
    }

    public string Dump()
    {
      StringBuilder b = new StringBuilder();
      foreach (ProviderFileVersion v in this)
      {        
        b.AppendFormat(",{0}",v.VersionNumber.Name);
      }
      // Drops the comma written before the first name; for example, names 1.1 and 1.2 give
      // "1.1,1.2".
      if (b.Length > 0)
      {
        b.Remove(0, 1);
      }
      return b.ToString();
    }
  }
}
