using System;

using CollectionBase = System.Collections.CollectionBase;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// A collection of VersionControl versions
	/// </summary>
	public class ProviderFileVersionCollectionReadOnly : System.Collections.CollectionBase, DalteNex.Util.IXmlExportable
	{
		public ProviderFileVersionCollectionReadOnly()
		{
		}
		/// <summary>Constructs a collection that starts with 1 version (ignored if null is passed in)</summary>
		public ProviderFileVersionCollectionReadOnly(ProviderFileVersion x)
		{
			if (x != null)
				InnerList.Add(x);
		}
		/// <summary>Constructs a collection that contains the same contents of original example</summary>
		public ProviderFileVersionCollectionReadOnly(ProviderFileVersionCollectionReadOnly original)
		{
			// A null original throws here, unlike the single-version constructor, which ignores
			// null.
			InnerList.AddRange(original);
		}
		/// <summary>
		/// Simple typecast wrapper to access collection by index value without typecasting
		/// </summary>
		public ProviderFileVersion this[int k]
		{
			get {return (ProviderFileVersion) InnerList[k];}
		}
		public void ExportXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("file-version-list");
			foreach (ProviderFileVersion v in this)
				v.ExportXml(writer);
			writer.WriteEndElement();
		}
		/// <summary>
		/// Finds the index of the specified provider file version, or -1 if not found in collection
		/// </summary>
		public int IndexOf(ProviderFileVersion version)
		{
			if (version == null)
				return -1;
			return InnerList.IndexOf(version);
		}
		/// <summary>
		/// Finds the index of the first version whose time stamp is before the specified time,
		/// or Count if there is no such version.
		/// </summary>
		public int IndexOfBefore(DateTime time)
		{
			// This assumes newest-first order. For timestamps 5, 4 and 2 with time 3, the result
			// is index 2.
			for (int i = 0; i < Count; i++)
				if (this[i].Change.TimeStampGmt.CompareTo(time) < 0)
					return i;
			return Count;
		}
		/// <summary>
		/// Finds the index of the last version whose time stamp is after the specified time,
		/// or -1 if there is no such version.
		/// </summary>
		public int IndexOfAfter(DateTime time)
		{
			int i = Count;
			// Scans from the end. If nothing matches, i has been decremented to -1, which is the
			// not-found value.
			while (i-- > 0)
				if (this[i].Change.TimeStampGmt.CompareTo(time) > 0)
					return i;
			return i;
		}
		/// <summary>Finds the version which has the given label, or null (no exception) if not found.</summary>
		public ProviderFileVersion FindByLabel(string label)
		{
			foreach (ProviderFileVersion v in this)
				foreach (string s in v.Labels)
					if (s == label)
						return v;
			return null;
		}
		/// <summary>
		/// Copies the specified collection of versions that fall in the given date region (inclusive) and returns it.
		/// </summary>
		public ProviderFileVersionCollectionReadOnly GetBetween(DateTime early, DateTime late)
		{
			ProviderFileVersionCollection c = new ProviderFileVersionCollection();
			foreach (ProviderFileVersion v in this)
			{
				DateTime d = v.Change.TimeStampGmt;
				// Both bounds are inclusive.
				if (d.CompareTo(early) >= 0)
					if (v.Change.TimeStampGmt.CompareTo(late) <= 0)
						c.Add(v);
			}
			return c;
		}
		/// <summary>
		/// Retrieves all the versions between the given labels inclusive (and excludes the local version when
		/// there is no late label)
		/// </summary>
		public ProviderFileVersionCollectionReadOnly GetBetweenTags(string early, string late, bool includeLocal)
		{
			Log.Write(LogLevel.Info, "GetBetweenTags(`{0}`,`{1}`,{3}) in {2} versions", early, late, Count, includeLocal);
			ProviderFileVersionCollection pfvc = new ProviderFileVersionCollection();
			
			ProviderFileVersion pfvEarly = null;
			ProviderFileVersion pfvLate = null;
			foreach (ProviderFileVersion v in this)
			{
				Log.Write(LogLevel.Info, "\t{0} --> {1}", v.VersionNumber.FullName, Parse.Join(v.Labels, ","));
				// If a label appears on several versions, the last one in list order wins for both
				// early and late.
				if (v.HasLabel(early))
					pfvEarly = v;
				if (v.HasLabel(late))
					pfvLate = v;
			}
			
			// if we found no labels, then no match was happened, so we emit an empty list
			if (pfvEarly == null && pfvLate == null)
				return pfvc;
			
			// otherwise returned the matching versions and all those in between (excluding the local if no late).
			foreach (ProviderFileVersion v in this)
			{
				// Collection runs from the late label, or from the start when there is no late
				// label, down to the early label. If the early label is missing, it continues to
				// the end of the list.
				if (v == pfvEarly)
				{
					pfvc.Add(v);
					break;
				}
				else if (pfvc.Count > 0 || pfvLate == null || v == pfvLate)
				{
					// Local is left out unless includeLocal is set, even when the local version
					// lies inside the labelled range.
					if (includeLocal || !v.VersionNumber.IsLocal)
						pfvc.Add(v);
				}
			}
			return pfvc;
		}
		/// <summary>
		/// Merely returns the total number of versions with the changelist line comparisons loaded.
		/// </summary>
		public int CountWithDiffs
		{
			get
			{
				int j = 0;
				foreach (ProviderFileVersion pfv in InnerList)
					if (pfv.Diffs != null)
						j++;
				return j;
			}
		}
		public ProviderFileVersion FindByVersionNumber(IProviderFileVersionNumber versionNumber)
		{
			if (versionNumber == null)
				return null;
			foreach (ProviderFileVersion pfv in InnerList)
				if (pfv.VersionNumber.Equals(versionNumber))
					return pfv;
			return null;
		}
		public ProviderFileVersion FindByVersionName(string versionName)
		{
			if (versionName != null)
				foreach (ProviderFileVersion pfv in InnerList)
					if (pfv.VersionNumber.FullName.Equals(versionName))
						return pfv;
			return null;
		}
		/// <remarks>
		/// Normally you might expect the 'FindByVersionNumber()' method to do the job. However that method
		/// returns the version with an underlying version number, whereas this one will return one
		/// whose *version number* has an underlying version number. When orderable in this way it means
		/// you can get or compare against this version number.
		/// </remarks>
		/// <returns>
		/// A ProviderFileVersion whose VersionNumber has an underlying class that acquires IProviderFileVersionNumberOrderable,
		/// or null if the given file version has no such representation.
		/// </returns>
		public ProviderFileVersion FindOrderableVersionByVersionNumber(IProviderFileVersionNumber versionNumber)
		{
			ProviderFileVersion pfv = FindByVersionNumber(versionNumber);
			// Returns null both when the version is not found and when it is found but not
			// orderable.
			if (pfv == null || !(pfv.VersionNumber is IProviderFileVersionNumberOrderable))
				return null;
			return pfv;
		}
		public IProviderFileVersionNumberOrderable FindOrderableVersionNumber(IProviderFileVersionNumber versionNumber)
		{
			ProviderFileVersion pfv = FindOrderableVersionByVersionNumber(versionNumber);
			if (pfv != null)
				return (IProviderFileVersionNumberOrderable) pfv.VersionNumber;
			return null;
		}
		public ProviderFileVersion GetHead()
		{
			foreach (ProviderFileVersion pfv in InnerList)
				if (!pfv.VersionNumber.IsLocal)
					return pfv;
			return null;
		}
		/// <summary>
		/// Returns the version whose version number, as interpreted by the underlying VCS, has a local
		/// construct.
		/// </summary>
		/// <returns>ProviderFileVersion, or null if not found</returns>
		public ProviderFileVersion GetLocal()
		{
			if (Count == 0)
				return null;

			// this is a worthwhile optimization, since almost every VCS in existence stores the local
			// version at index 0
			if (this[0].VersionNumber.IsLocal)
				return this[0];

			// otherwise must search linearly.
			foreach (ProviderFileVersion pfv in InnerList)
				if (pfv.VersionNumber.IsLocal)
					return pfv;
			return null;
		}
		/// <summary>
		/// Returns the highest (latest/newest) version object in the given version history which:
		/// <ol><li> has an underlying orderable version number, and </li>
		/// <li> has an orderability result which comes BEFORE (less than) that given by version (if inclusive==false) </li>
		/// <li> has an orderability result which equals or comes BEFORE (less than) that given by version (if inclusive==true) </li>
		/// </ol>
		/// NOTE: there may not be such a version, in which case this method returns null.  This is used
		/// as a detection technique.  Secondly, note that "preceding version number" may NOT be the
		/// return value's version number -1; this happens when branched "parent" versions are present.
		/// </summary>
		public ProviderFileVersion GetOlderInBranch(IProviderFile file, IProviderFileVersionNumber version, bool inclusive)
		{
			ProviderFileVersion older = null;
			IProviderFileVersionNumberOrderable ov = VersionNumber.MakeOrderable(version);
			foreach (ProviderFileVersion pfv in this)
			{
				// if in same branch, find pfv with the nearest (largest) orderable version number
				// that is less than this version
				if (file.InSameBranch(pfv.VersionNumber, version))
					if (pfv.VersionNumber.Equals(version))
					{
						if (inclusive)
							return pfv;
						continue;
					}
					else
					{
						IProviderFileVersionNumberOrderable ovpfv = VersionNumber.MakeOrderable(pfv.VersionNumber);
						// Versions without an orderable number, or a target without one, are
						// skipped, so the result may be null even when older versions exist.
						if (ovpfv != null && ov != null && file.CompareVersions(ovpfv, ov) < 0)
							if (older == null ||
									file.CompareVersions(
										VersionNumber.MakeOrderable(older.VersionNumber),
										ovpfv) < 0)
									older = pfv;
					}
			}
			return older;
		}
		public int BinarySearch(ProviderFileVersion version)
		{
			// The result is only meaningful if the list is sorted by the versions' own comparison.
			return InnerList.BinarySearch(version);
		}
		/// <summary>
		/// Inclusively collects one version early and all those between early and late dates.
		/// </summary>
		public ProviderFileVersionCollectionReadOnly GetRangePlusOneEarly(DateTime earliestDate, DateTime latestDate)
		{
			ProviderFileVersionCollection tmp = new ProviderFileVersionCollection();
			foreach (ProviderFileVersion pfv in this)
			{
				if (pfv.VersionNumber.IsLocal)
					Log.Trace("GetRangePlusOneEarly: found local version, skipping");
				else
				{
					Log.Write(LogLevel.Info, "GetRangePlusOneEarly: {0} : {1} : {2}",
							earliestDate, pfv.Change.TimeStampGmt, latestDate);
					// Assumes newest-first order: versions after latestDate are skipped, and the
					// first version before earliestDate is added and ends the scan.
					if (pfv.Change.TimeStampGmt.CompareTo(latestDate) > 0)
					{
						Log.Trace("too late");
					}
					else if (pfv.Change.TimeStampGmt.CompareTo(earliestDate) < 0)
					{
						Log.Trace("adding early one");
						tmp.Add(pfv);
						break;
					}
					else
					{
						Log.Trace("just right!");
						tmp.Add(pfv);
					}
				}
			}
			return tmp;
		}
		public System.Collections.Specialized.StringCollection GetAuthors()
		{
			System.Collections.Specialized.StringCollection authors = new System.Collections.Specialized.StringCollection();
			foreach (ProviderFileVersion v in this)
				if (!authors.Contains(v.Change.Author))
					authors.Add(v.Change.Author);
			Transform.Sort(authors);
			return authors;
		}
	}
}
