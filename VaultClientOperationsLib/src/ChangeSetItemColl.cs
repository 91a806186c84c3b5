/*
 * Keeps a list of change set items and raises Changed after each typed Add, AddRange, Remove or
 * indexer set, so listeners can react to edits. Clone builds a separate list whose entries are
 * per-item clones.
 */
using System;
using System.Collections;

namespace VaultClientOperationsLib
{
	[Serializable()]
	public class ChangeSetItemColl : ArrayList
	{
		/// <summary>
		/// Not serialized, so a deserialized list starts with no subscribers and NotifyChanged does
		/// nothing until someone subscribes again.
		/// </summary>
		[NonSerialized()]
		private EventHandler _changed;
		public event EventHandler Changed
		{
			add
			{
				_changed += value;
			}

			remove
			{
				_changed -= value;
			}
		}

		public ChangeSetItemColl()
		{

		}

		/// <summary>
		/// The new list has no subscribers, so the Add calls here raise no events.
		/// </summary>
		public ChangeSetItemColl Clone()
		{
			ChangeSetItemColl ret = new ChangeSetItemColl();

			foreach (ChangeSetItem item in this)
			{
				ret.Add(item.Clone());
			}

			return ret;
		}

		public int Add(ChangeSetItem item)
		{
			int ret = base.Add(item);

			NotifyChanged();
			
			return ret;
		}

		public void AddRange(ChangeSetItemColl items)
		{
			base.AddRange(items);

			NotifyChanged();
		}

		public void AddRange(ChangeSetItem[] items)
		{
			base.AddRange(items);

			NotifyChanged();
		}

		public void Remove(ChangeSetItem item)
		{
			base.Remove(item);

			NotifyChanged();
		}

		public bool Contains(ChangeSetItem item)
		{
			// Compares with item.Equals, so a null item throws once the list has any entries.
			foreach (ChangeSetItem coll_item in this)
			{
				if (item.Equals(coll_item))
				{
					return true;
				}
			}

			return false;
		}

		public new ChangeSetItem this[int index]
		{
			get
			{
				return (ChangeSetItem)base[index];
			}

			set
			{
				base[index] = value;

				NotifyChanged();
			}
		}

		private void NotifyChanged()
		{
			if (_changed != null)
			{
				// Passes null event args, so handlers must not read them.
				_changed(this, null);
			}
		}
	}
}
