using System;
using System.Collections;

namespace DalteNex.Util
{
	/// <summary>
	/// Keeps up to CacheSize objects by key, creating them through a delegate on a miss or when
	/// the kept one is stale. The least recently used object is purged first.
	/// </summary>
	public class ObjectCache
	{
		/// <summary>
		/// An object that can be kept in the cache.
		/// </summary>
		public interface ICacheable
		{
			bool IsStale { get; }
			void Purge();
		}

		/// <summary>
		/// Creates the object for a key; sender is the cache's Sender.
		/// </summary>
		public delegate ICacheable CreateFromKeyDelegate(object sender, object key);

		int _size;
		CreateFromKeyDelegate _create;
		object _sender;
		Hashtable _items = new Hashtable();
		ArrayList _usage = new ArrayList();		// keys, least recently used first

		public ObjectCache(int size, CreateFromKeyDelegate create)
		{
			_size = size;
			_create = create;
		}

		/// <summary>
		/// Passed to the create delegate.
		/// </summary>
		public object Sender
		{
			get { return _sender; }
			set { _sender = value; }
		}

		/// <summary>
		/// Setting the size empties the cache.
		/// </summary>
		public int CacheSize
		{
			get { return _size; }
			set
			{
				foreach (ICacheable item in _items.Values)
					item.Purge();
				_items.Clear();
				_usage.Clear();
				_size = value;
			}
		}

		public bool Contains(object key)
		{
			return _items.ContainsKey(key);
		}

		public ICacheable Get(object key)
		{
			ICacheable item = (ICacheable)_items[key];
			if (item != null && item.IsStale)
			{
				item.Purge();
				item = null;
			}
			if (item == null)
			{
				item = _create(_sender, key);
				_items[key] = item;
			}

			_usage.Remove(key);
			_usage.Add(key);
			// The object just returned is never purged, even with a size below one.
			while (_usage.Count > Math.Max(_size, 1))
			{
				object oldest = _usage[0];
				_usage.RemoveAt(0);
				((ICacheable)_items[oldest]).Purge();
				_items.Remove(oldest);
			}
			return item;
		}
	}
}
