using System;
using System.Collections;
using Interop.SourceSafe.Cls783CD4E4;

namespace DalteNex.VersionControl.SourceSafe
{
	/// <summary>
	/// Strongly-typed collection of <see cref="VssVersion"/> items.
	/// </summary>
	internal class VssVersionCollection : CollectionBase
	{
		/// <summary>
		/// Initializes a new empty instance of the
		/// <see cref="VssVersionCollection"/> class.
		/// </summary>
		public VssVersionCollection()
		{
			// empty
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VssVersionCollection"/>
		/// class, containing elements copied from another collection.
		/// </summary>
		/// <param name="c">
		/// The collection whose elements are to be added to the new
		/// <see cref="VssVersionCollection"/>.
		/// </param>
		public VssVersionCollection(VssVersionCollection c)
		{
			this.AddRange(c);
		}

		/// <summary>
		/// Adds a <see cref="VssVersion"/> with the specified value to the
		/// <see cref="VssVersionCollection"/>.
		/// </summary>
		/// <param name="x">The <see cref="VssVersion"/> to add.</param>
		public void Add(VssVersion x)
		{
			InnerList.Add(x);
		}

		/// <summary>
		/// Copies the elements of another <see cref="VssVersionCollection"/>
		/// to the end of the <see cref="VssVersionCollection"/>.
		/// </summary>
		/// <param name="c">
		/// The <see cref="VssVersionCollection"/> containing the elements
		/// to be added to the end of the <see cref="VssVersionCollection"/>.
		/// </param>
		public void AddRange(VssVersionCollection c)
		{
			InnerList.AddRange(c);
		}

		/// <summary>
		/// Gets the <see cref="VssVersion"/> at the specified index.
		/// </summary>
		public VssVersion this[int i]
		{
			get { return (VssVersion)InnerList[i]; }
		}

		public VssVersionCollection(Interop.SourceSafe.Cls783CD4E4.IVSSVersions list)
		{
			foreach (IVSSVersion version in list)
			{
				Add(new VssVersion(version));
			}

			int num = 0;
			int num2 = 0;
			// Walks from the last item to the first. A non-label version whose number is not above
			// the highest number already seen gets a dotted sub-number; the counter runs across
			// the whole list. Reading 1, 3, 2 backward, the 2 becomes "2.1".
			for (int i = Count; i-- > 0; )
			{
				VssVersion version = this[i];

				if (!version.IsLabel)
				{
					if (version.VersionNumber > num)
						num = version.VersionNumber;
					else
						version.VersionString = string.Format(
							"{0}.{1}", version.VersionNumber, ++num2);
				}
			}
		}

		public bool HasVersionsBetween(DateTime earliestTime, DateTime latestTime)
		{
			foreach (VssVersion version in this)
			{
				// Both ends of the range are inclusive.
				if (version.Date.CompareTo( earliestTime ) >= 0 &&
					version.Date.CompareTo( latestTime ) <= 0 )
					return true;
			}
			return false;
		}

		public VssVersionCollection RemoveBeforeSaveOne(
			DateTime earliestDate, DateTime latestDate)
		{
			// Drops every version dated after latestDate, scanning backward so removals don't
			// shift unvisited indices.
			for (int i = Count; i-- > 0; )
				if (this[i].Date.CompareTo( latestDate ) > 0)
					InnerList.RemoveAt(i);

			// DateTime.MinValue means there is no lower bound.
			if (earliestDate.CompareTo( DateTime.MinValue ) == 0)
				return this;

			// remove all items before earliestDate
			if (Count > 0 && this[Count-1].Date.CompareTo( earliestDate ) < 0)
			{
				InnerList.Clear();
				return this;
			}

			// Index of the last non-label version dated before earliestDate. Labels never count as
			// the version to keep.
			int lastKeep = -1;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Date.CompareTo( earliestDate ) < 0)
				{
					if (!this[i].IsLabel)
						lastKeep = i;
				}
				else
					break;
			}

			if (lastKeep >= 0)
				InnerList.RemoveRange( 0, lastKeep );

			return this;
		}
	}
}
