using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace DalteNex.Util
{
	/// <summary>
	/// Map from string to string that keeps the order in which keys were first added. An absent
	/// key reads as null. Two hashes are equal when they hold the same keys with the same values.
	/// </summary>
	[Serializable]
	public class StringHash : IEnumerable
	{
		/// <summary>
		/// One entry of the hash.
		/// </summary>
		[Serializable]
		public class Pair
		{
			string _key;
			string _value;

			public Pair(string key, string value)
			{
				_key = key;
				_value = value;
			}
			public string Key { get { return _key; } }
			public string Value { get { return _value; } set { _value = value; } }
		}

		ArrayList _pairs = new ArrayList();			// Pair objects in insertion order
		[NonSerialized] Hashtable _index;			// key -> Pair, rebuilt when needed

		public StringHash()
		{
		}

		Hashtable Index
		{
			get
			{
				if (_index == null)
				{
					_index = new Hashtable();
					foreach (Pair p in _pairs)
						_index[p.Key] = p;
				}
				return _index;
			}
		}

		public string this[string key]
		{
			get
			{
				Pair p = (Pair)Index[key];
				return p == null ? null : p.Value;
			}
			set
			{
				Pair p = (Pair)Index[key];
				if (p != null)
					p.Value = value;
				else
				{
					p = new Pair(key, value);
					_pairs.Add(p);
					Index[key] = p;
				}
			}
		}

		public void Add(string key, string value)
		{
			this[key] = value;
		}

		/// <summary>
		/// Copies every entry of the other hash into this one; its values win.
		/// </summary>
		public void Add(StringHash other)
		{
			foreach (Pair p in other)
				this[p.Key] = p.Value;
		}

		public void Remove(string key)
		{
			Pair p = (Pair)Index[key];
			if (p != null)
			{
				_pairs.Remove(p);
				Index.Remove(key);
			}
		}

		public void Clear()
		{
			_pairs.Clear();
			Index.Clear();
		}

		public bool ContainsKey(string key)
		{
			return Index.ContainsKey(key);
		}

		public int Count
		{
			get { return _pairs.Count; }
		}

		/// <summary>
		/// A copy of the keys, so the hash may be changed while they are enumerated.
		/// </summary>
		public string[] Keys
		{
			get
			{
				string[] keys = new string[_pairs.Count];
				for (int i = 0; i < keys.Length; i++)
					keys[i] = ((Pair)_pairs[i]).Key;
				return keys;
			}
		}

		public string[] Values
		{
			get
			{
				string[] values = new string[_pairs.Count];
				for (int i = 0; i < values.Length; i++)
					values[i] = ((Pair)_pairs[i]).Value;
				return values;
			}
		}

		/// <summary>
		/// Enumerates the entries as Pair objects, in insertion order.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _pairs.GetEnumerator();
		}

		/// <summary>
		/// A new hash with keys and values swapped.
		/// </summary>
		public StringHash GetConverse()
		{
			StringHash converse = new StringHash();
			foreach (Pair p in _pairs)
				converse[p.Value] = p.Key;
			return converse;
		}

		public override bool Equals(object x)
		{
			StringHash other = x as StringHash;
			if (other == null || other.Count != Count)
				return false;
			foreach (Pair p in _pairs)
				if (!other.ContainsKey(p.Key) || other[p.Key] != p.Value)
					return false;
			return true;
		}

		public override int GetHashCode()
		{
			// Order-independent, as Equals is.
			int hash = 0;
			foreach (Pair p in _pairs)
				hash += p.Key.GetHashCode() ^ (p.Value == null ? 0 : p.Value.GetHashCode());
			return hash;
		}

		#region text forms

		public string ToString(string keyValueSeparator, string pairSeparator)
		{
			return ToString(keyValueSeparator, pairSeparator, true);
		}

		/// <summary>
		/// Joins the entries as key, separator, value; with includeEmpty false, entries with an
		/// empty or null value are left out.
		/// </summary>
		public string ToString(string keyValueSeparator, string pairSeparator, bool includeEmpty)
		{
			StringBuilder sb = new StringBuilder();
			foreach (Pair p in _pairs)
			{
				if (!includeEmpty && (p.Value == null || p.Value.Length == 0))
					continue;
				if (sb.Length > 0)
					sb.Append(pairSeparator);
				sb.Append(p.Key).Append(keyValueSeparator).Append(p.Value);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reverse of ToString(keyValueSeparator, pairSeparator). Empty entries are skipped; an
		/// entry without the key/value separator is a key with an empty value. A null text gives
		/// an empty hash.
		/// </summary>
		public static StringHash FromString(string text, string keyValueSeparator, string pairSeparator, bool trim, bool lowerCaseKeys)
		{
			StringHash hash = new StringHash();
			if (text == null)
				return hash;

			foreach (string entry in text.Split(new string[] { pairSeparator }, StringSplitOptions.None))
			{
				if ((trim ? entry.Trim() : entry).Length == 0)
					continue;
				int i = entry.IndexOf(keyValueSeparator);
				string key = i < 0 ? entry : entry.Substring(0, i);
				string value = i < 0 ? string.Empty : entry.Substring(i + keyValueSeparator.Length);
				if (trim)
				{
					key = key.Trim();
					value = value.Trim();
				}
				if (lowerCaseKeys)
					key = key.ToLower();
				hash[key] = value;
			}
			return hash;
		}

		/// <summary>
		/// One-line form that keeps any text, including null values: key=value pairs joined by
		/// ';', with '\', '=' and ';' escaped by a backslash; a null value has no '='.
		/// </summary>
		public string ToSerializableString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Pair p in _pairs)
			{
				if (sb.Length > 0)
					sb.Append(';');
				AppendEscaped(sb, p.Key);
				if (p.Value != null)
				{
					sb.Append('=');
					AppendEscaped(sb, p.Value);
				}
			}
			return sb.ToString();
		}

		static void AppendEscaped(StringBuilder sb, string s)
		{
			foreach (char c in s)
			{
				if (c == '\\' || c == '=' || c == ';')
					sb.Append('\\');
				sb.Append(c);
			}
		}

		public static StringHash FromSerializableString(string text)
		{
			StringHash hash = new StringHash();
			if (text == null || text.Length == 0)
				return hash;

			StringBuilder key = new StringBuilder();
			StringBuilder value = null;		// null until the '=' of the entry is seen
			for (int i = 0; i <= text.Length; i++)
			{
				if (i == text.Length || text[i] == ';')
				{
					hash[key.ToString()] = value == null ? null : value.ToString();
					key.Length = 0;
					value = null;
				}
				else if (text[i] == '=' && value == null)
					value = new StringBuilder();
				else
				{
					if (text[i] == '\\' && i + 1 < text.Length)
						i++;
					(value == null ? key : value).Append(text[i]);
				}
			}
			return hash;
		}

		#endregion

		/// <summary>
		/// Reads a hash stored with info.AddValue(name, hash).
		/// </summary>
		public static StringHash FromSerializationInfo(SerializationInfo info, string name)
		{
			return (StringHash)info.GetValue(name, typeof(StringHash));
		}

		#region XML

		/// <summary>
		/// All attributes of the reader's current element; the reader is left on the element.
		/// </summary>
		public static StringHash FromAttributes(XmlReader reader)
		{
			StringHash hash = new StringHash();
			if (reader.MoveToFirstAttribute())
			{
				do
					hash[reader.Name] = reader.Value;
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			return hash;
		}

		/// <summary>
		/// Writes one element with an attribute for each entry (read back by FromAttributes).
		/// </summary>
		public void ExportXml(XmlWriter writer, string elementName)
		{
			writer.WriteStartElement(elementName);
			foreach (Pair p in _pairs)
				writer.WriteAttributeString(p.Key, p.Value);
			writer.WriteEndElement();
		}

		#endregion
	}
}
