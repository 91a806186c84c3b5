using System;
using System.Collections;
using System.Collections.Specialized;

namespace DalteNex.Util
{
	/// <summary>
	/// Ordered list of From/To pairs; several pairs may share a From or a To, so every lookup
	/// returns a collection and the ...1 variants take the first in insertion order.
	/// </summary>
	[Serializable]
	public sealed class PathMap : CollectionBase
	{

		/// <summary>
		/// Stored inverted so the default constructor yields a case-sensitive map on both sides.
		/// </summary>
		bool _toCaseInsensitive;
		bool _fromCaseInsensitive;

		[Serializable]
		public sealed class Mapping
		{
			public string From;
			public string To;
		}

		public PathMap ()
		{
		}

		public void Dump (string prefix)
		{
			if (Log.LogLevelThreshold >= LogLevel.Detail)
			{
				string s = "Mapping from {0} to {1}";
				if (prefix != null) 
					s = prefix + " : " + s;
			    
				foreach (Mapping map in InnerList)
					Log.Write (LogLevel.Detail, s,  map.From, map.To);
			}
		}

		public PathMap (bool isFromCaseSensitive, bool isToCaseSensitive)
		{
			// Case-insensitive lookups lower-case both the query and each stored side before
			// comparing; stored strings keep their original case.
			_fromCaseInsensitive = ! isFromCaseSensitive;
			_toCaseInsensitive   = ! isToCaseSensitive;
		}

		public void AddMapping (string from, string to)
		{
			Mapping map = new Mapping ();
			map.From = from;
			map.To = to;
			InnerList.Add (map);
		}

		/// <summary>
		/// Shares the Mapping objects with the source map rather than copying them, so editing one
		/// entry shows up in both maps.
		/// </summary>
		public void AddMapping (PathMap map)
		{
			foreach (Mapping m in map)
				InnerList.Add (m);
		}

		/// <summary>
		/// Swaps the sides and their case rules, so a case-insensitive To side becomes a
		/// case-insensitive From side in the converse.
		/// </summary>
		public PathMap GetConverse ()
		{
			PathMap conv = new PathMap (! _toCaseInsensitive, ! _fromCaseInsensitive);
			foreach (Mapping map in this)
				conv.AddMapping (map.To, map.From);

			return conv;
		}

		/// <summary>
		/// Removes every pair whose From or whose To equals the new one, so afterwards each side of
		/// the new pair appears in exactly one mapping.
		/// </summary>
		public void ReplaceMapping (string from, string to)
		{
		    string fromCaseInsensitive = _fromCaseInsensitive ? from.ToLower() : from; 
		    string toCaseInsensitive   = _toCaseInsensitive   ? to.ToLower()   : to; 

			// Matches are collected first because removing from InnerList while enumerating it
			// would throw.
			ArrayList remove = null;
			foreach (Mapping m in InnerList)
				if ((_fromCaseInsensitive ? m.From.ToLower() : m.From) == fromCaseInsensitive ||
				    (_toCaseInsensitive   ? m.To.ToLower()   : m.To)   == toCaseInsensitive)
				{
					if (remove == null)
						remove = new ArrayList ();
					remove.Add (m);
				}

			if (remove != null)
				foreach(object m in remove)
					InnerList.Remove (m);

			AddMapping (from, to);
		}

		public StringCollection MapFromExact(string from)
		{
		    string fromCaseInsensitive = _fromCaseInsensitive ? from.ToLower() : from; 

			StringCollection ret = new StringCollection ();
			foreach (Mapping m in InnerList)
				if ((_fromCaseInsensitive ? m.From.ToLower() : m.From) == fromCaseInsensitive)
					ret.Add(m.To);
			return ret;
		}

		public StringCollection MapToExact(string to)
		{
		    string toCaseInsensitive   = _toCaseInsensitive   ? to.ToLower()   : to; 

			StringCollection ret = new StringCollection ();
			foreach (Mapping m in InnerList)
				if ((_toCaseInsensitive ? m.To.ToLower() : m.To) == toCaseInsensitive)
					ret.Add(m.From);
			return ret;
		}

		/// <summary>
		/// Maps a path to a path, e.g. "c:/whatever" to "/some/dir/whatever"
		/// Does not consider stuff below the file system root.
		/// </summary>
		/// <param name="from"></param>
		/// <returns></returns>
		public StringCollection MapFrom(string from)
		{
		    string fromCaseInsensitive = _fromCaseInsensitive ? from.ToLower() : from; 

			string matched_from = null;

			foreach (Mapping m in InnerList)
			{
				// make sure the thing we're looking at is at least as long as this guy
				if (from.Length >= m.From.Length)
				{
					// Shorter candidates are skipped once a longer prefix has matched, so the
					// result does not depend on list order except among equal-length Froms.
					if (matched_from == null || matched_from.Length < m.From.Length)
					{
						// see if "from" starts with this From
						// Note that checking length isn't enough because there could be multiple starts with of the same length
						if (fromCaseInsensitive.StartsWith(_fromCaseInsensitive ? m.From.ToLower() : m.From))
						{
							// found a match... now see if it's complete
							if (from.Length == m.From.Length ||
							    m.From.Length == 0 ||
							    isPathSeparator(from[m.From.Length]) || 
							    isPathSeparator(from[m.From.Length-1]))
							{
								matched_from = m.From;
								// see if it's an exact match
								if (_fromCaseInsensitive ? matched_from.ToLower() == fromCaseInsensitive : matched_from == from)
									return MapFromExact(matched_from);
							}
						}
					}
				}
			}

			// now matched_from should be the longest successful prefix of "from".  Let's combine all the 
			// files matching the prefix with whatever is left
			if (matched_from == null)
				return new StringCollection();



			StringCollection ret = new StringCollection();
			foreach (string prefix in MapFromExact(matched_from))
			{
				// The output uses one separator style, chosen from the target prefix: backslash if
				// the prefix contains one, otherwise forward slash. Example: To "c:\data",
				// remainder "a/b" gives "c:\data\a\b".
				char oldfashioned = prefix.IndexOf('\\') >= 0 ? '\\' : '/';
				string stripped_prefix = prefix;
				// A trailing separator on the prefix and a leading one on the remainder are both
				// dropped so the join adds exactly one separator.
				if (prefix.Length > 0 &&
				    isPathSeparator(prefix[prefix.Length-1]))
				    stripped_prefix = prefix.Remove(prefix.Length-1,1);
				
				string stripped_from = from.Substring (matched_from.Length);
				if (stripped_from.Length > 0 &&
				    isPathSeparator(stripped_from[0]))
				    stripped_from = stripped_from.Substring(1);
				
				// With an empty To this yields a leading separator, unlike MapTo, which returns
				// the bare remainder for an empty prefix.
				ret.Add ((stripped_prefix + oldfashioned + stripped_from).Replace('/',oldfashioned).Replace('\\',oldfashioned));
			}

			return ret;
		}

		
		/// <summary>
		/// Unlike MapFrom, returns a result for every matching From, not only the longest, so
		/// shorter overlapping mappings also contribute.
		/// </summary>
		public StringCollection MapFromAll (string from)
		{
		    string fromCaseInsensitive = _fromCaseInsensitive ? from.ToLower() : from; 

			StringCollection ret = new StringCollection();

			foreach (Mapping m in InnerList)
			{
				// make sure the thing we're looking at is at least as long as this guy
				if (from.Length >= m.From.Length)
				{
					// see if "from" starts with this From
					if (fromCaseInsensitive.StartsWith(_fromCaseInsensitive ? m.From.ToLower() : m.From))
					{
						// found a match... now see if it's complete
						if (from.Length == m.From.Length ||
						    m.From.Length == 0 ||
						    isPathSeparator(from[m.From.Length]) ||
						    isPathSeparator(from[m.From.Length-1]))
						{
							string prefix = m.To;
							char oldfashioned = prefix.IndexOf('\\') >= 0 ? '\\' : '/';
							string stripped_prefix = prefix;
							if (prefix.Length > 0 &&
							    isPathSeparator(prefix[prefix.Length-1]))
							    stripped_prefix = prefix.Remove(prefix.Length-1,1);
							
							string stripped_from = from.Substring(m.From.Length);
							if (stripped_from.Length > 0 &&
							    isPathSeparator(stripped_from[0]))
							    stripped_from = stripped_from.Substring(1);
							
							ret.Add ((stripped_prefix + oldfashioned + stripped_from).Replace('/',oldfashioned).Replace('\\',oldfashioned));
						}
					}
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Reverse of MapFrom, matching against To and rebasing onto From; same longest-prefix and
		/// component-boundary rules.
		/// </summary>
		public StringCollection MapTo(string to)
		{
		    string toCaseInsensitive   = _toCaseInsensitive   ? to.ToLower()   : to; 

			string matched_to = null;

			foreach (Mapping m in InnerList)
			{
				// make sure the thing we're looking at is at least as long as this guy
				if (to.Length >= m.To.Length)
				{
					if (matched_to == null || matched_to.Length < m.To.Length)
					{
						// see if "to" starts with this To
						// Note that checking length isn't enough because there could be multiple starts with of the same length
						if (toCaseInsensitive.StartsWith(_toCaseInsensitive ? m.To.ToLower() : m.To))
						{
							if(to.Length == m.To.Length ||
							   m.To.Length == 0 ||
							   isPathSeparator(to[m.To.Length]) || 
							   isPathSeparator(to[m.To.Length-1]))
							{
							// found a match... now see if it's complete
								matched_to = m.To;
								// see if it's an exact match
								if (_toCaseInsensitive ? matched_to.ToLower() == toCaseInsensitive : matched_to == to)
									return MapToExact(matched_to);
							}
						}
					}
				}
			}

			// now matched_to should be the longest successful prefix of "to".  Let's combine all the 
			// files matching the prefix with whatever is left
			if (matched_to == null)
				return new StringCollection();

			StringCollection ret = new StringCollection();
			foreach (string prefix in MapToExact(matched_to))
			{
				char oldfashioned = prefix.IndexOf('\\') >= 0 ? '\\' : '/';
				string stripped_prefix = prefix;
				if (prefix.Length > 0 &&
				    isPathSeparator(prefix[prefix.Length-1]))
				    stripped_prefix = prefix.Remove(prefix.Length-1,1);
				
				string stripped_to = to.Substring (matched_to.Length);
				if (stripped_to.Length > 0 &&
				    isPathSeparator(stripped_to[0]))
				    stripped_to = stripped_to.Substring(1);
				
				// An empty From prefix returns the remainder without a leading separator.
				if (prefix.Length > 0)
					ret.Add ((stripped_prefix + oldfashioned + stripped_to).Replace('/',oldfashioned).Replace('\\',oldfashioned));
				else
					ret.Add (stripped_to.Replace('/',oldfashioned).Replace('\\',oldfashioned));
			}

			return ret;
		}
		
		/// <summary>
		/// A null argument returns an empty collection here, whereas the other lookups dereference
		/// their argument.
		/// </summary>
		public StringCollection MapToAll (string to)
		{
			StringCollection ret = new StringCollection();

			if (to != null)
			{
			    string toCaseInsensitive   = _toCaseInsensitive   ? to.ToLower()   : to; 

				foreach (Mapping m in InnerList)
				{
				    	
					// make sure the thing we're looking at is at least as long as this guy
					if (to.Length >= m.To.Length)
					{
						// see if "to" starts with this To
						if (toCaseInsensitive.StartsWith(_toCaseInsensitive ? m.To.ToLower() : m.To))
						{
							if(to.Length == m.To.Length ||
							    m.To.Length == 0 ||
							    isPathSeparator(to[m.To.Length]) || 
							    isPathSeparator(to[m.To.Length-1]))
							{
								// found a match... now see if it's complete
								string prefix = m.From;
								char oldfashioned = prefix.IndexOf('\\') >= 0 ? '\\' : '/';
								string stripped_prefix = prefix;
								if (prefix.Length > 0 &&
								    isPathSeparator(prefix[prefix.Length-1]))
								    stripped_prefix = prefix.Remove(prefix.Length-1,1);
								
								string stripped_to = to.Substring(m.To.Length);
								if (stripped_to.Length > 0 &&
								    isPathSeparator(stripped_to[0]))
								    stripped_to = stripped_to.Substring(1);
								
								if (prefix.Length > 0)
									ret.Add ((stripped_prefix + oldfashioned + stripped_to).Replace('/',oldfashioned).Replace('\\',oldfashioned));
								else
									ret.Add (stripped_to.Replace('/',oldfashioned).Replace('\\',oldfashioned));
							}
						}
					}
				}
			}
			return ret;
		}
		
		public string MapFromExact1(string from)
		{
			StringCollection s = MapFromExact(from);
			if (s.Count == 0)
				return null;
			return s[0];
		}
		public string MapToExact1(string to)
		{
			StringCollection s = MapToExact(to);
			if (s.Count == 0)
				return null;
			return s[0];
		}
		public string MapFrom1(string from)
		{
			StringCollection s = MapFrom (from);
			if (s.Count == 0)
				return null;
			return s[0];
		}

		/// <summary>
		/// Maps and Adjusts a path that is in a dir not mapped [ E.G. "/dir/not/mapped/file" ] 
		/// to a path that is indirectly mapped [ via a parent dir mapping ; e.g. mapping of "/dir" => "c:/dir"
		/// @return The mapped path if successful, or null otherwise
		/// **NB** 
		/// This method compromises the strict "one-to-one" relationship of a path mapping
		/// and thus should ONLY be used for cases where exhaustive mapping may not be possible. 
		/// Typically this happens when mapping paths in DataWarehouse database backups,which
		/// seem to be ad-hoc based.
		/// 
		/// Since paths can be OS dependant and concatenated with the platform SLASH, this method will
		/// check that the _from mapping has at least one SLASH before it concats a path using it. 
		/// </summary>
		/// <param name="from">the path to map (input/output)</param>
		/// <returns>string of the mapped path</returns>
		public string MapFromDescendent( ref string from )
		{
		    // first, locate a 'from' mapping that shares a common root with 'from',
			// preferring the shortest such mapping
			string bestMatchFromDirMapping = null;
			string remainsOfFrom = null;
    
			foreach (Mapping entry in InnerList)
			{
				// Considers every mapping that shares any common root with the path and keeps the
				// shortest such From, the opposite preference to MapFrom.
				int commonRootLength = FileSystem.GetCommonRoot(from,entry.From,_fromCaseInsensitive);
				if ( commonRootLength > 0 )
			    {
					if ( bestMatchFromDirMapping == null || bestMatchFromDirMapping.Length > entry.From.Length )
					{
						bestMatchFromDirMapping = entry.From;
						// The part of the chosen From beyond the shared root is appended to the
						// caller's path, so the ref argument changes only when a mapping is
						// returned.
						remainsOfFrom = bestMatchFromDirMapping.Remove(0,commonRootLength);
					}
			    }
			}

			// if any match, map as such and return 
			if ( bestMatchFromDirMapping != null )
			{
				string valueToRet = MapFromExact1(bestMatchFromDirMapping);
				if ( valueToRet != null )
				{
					// append remains of the mapping to the 'from'
					from += remainsOfFrom;
					return valueToRet;
				}
			}

			// otherwise return null
			return null;
		}

		public string MapTo1(string to)
		{
			StringCollection s = MapTo (to);
			if (s.Count == 0)
				return null;
			return s[0];
		}


		/// <summary>
		/// Duplicate Froms collapse here: the last pair with a given From wins.
		/// </summary>
		public StringHash ToStringHash()
		{
			StringHash output = new StringHash();
			foreach (Mapping map in this)
				output[map.From] = map.To;
			return output;
		}

		static public PathMap FromStringHash (StringHash hash, bool isFromCaseSensitive, bool isToCaseSensitive)
		{
			PathMap output = new PathMap (isFromCaseSensitive, isToCaseSensitive);
			foreach (StringHash.Pair map in hash)
				output.AddMapping(map.Key, map.Value);
			return output;
		}

		static private bool isPathSeparator (char ch)
		{
			return ch == '/' || ch == '\\';
		}

		public bool IsFromCaseSensitive
		{
			get {return ! _fromCaseInsensitive; }
		}
		public bool IsToCaseSensitive
		{
			get {return ! _toCaseInsensitive; }
		}
	}
}
