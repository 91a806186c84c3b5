/*
 * Reads INI files into a map from section name to key/value hash. Lines may carry a "(tag)" after
 * the key name, and such a line is kept only when that tag is among the lowercase filters added
 * beforehand. Filters must therefore be set before Parse is called. An "#include" line parses
 * another file with the same filters into a separate IniFile. That file's sections are then merged
 * into this one at the point where the include line appears.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;

namespace DalteNex.Util
{
	/// <summary>
	/// INI configuration-file parser.
	/// </summary>
	public class IniFile
	{
        /// <summary>
        /// Maps a section name to its StringHash of entries. Sections are created on first access
        /// through GetSection.
        /// </summary>
        Hashtable _sectionMap = new Hashtable();
		/// <summary>
		/// Holds the tags a "(tag)" key must match to be kept. Parse lowercases each tag it reads,
		/// so filters must be added in lowercase.
		/// </summary>
		StringCollection _filters = new StringCollection();

		/// <summary>
		/// Creates INI configuration-file parser.
		/// </summary>
		public IniFile()
		{
		}

		/// <summary>
		/// Resets filters.
		/// </summary>
		public void ResetFilters()
		{
			_filters.Clear();
		}

		/// <summary>
		/// Adds filter.
		/// </summary>
		/// <param name="filter">Filter to add.</param>
		public void AddFilter(string filter)
		{
			_filters.Add(filter);
		}
		/// <summary>
		/// Used only to copy this parser's filters into the parser that reads an included file.
		/// </summary>
		void AddFilters(ICollection filters)
		{
			foreach (string s in filters)
				AddFilter(s);
		}

		/// <summary>
		/// Adds non-user local filters.
		/// </summary>
		public void AddNonUserLocalFilters()
		{
			_filters.Add("nt");
			_filters.Add("pc");
			_filters.Add("win");
			_filters.Add("cl");
			// The machine name is lowercased so it can match the lowercased tags that Parse
			// extracts.
			_filters.Add(SmartEnvironment.MachineName.ToLower());
		}
		/// <summary>
		/// Adds local filters.
		/// </summary>
		public void AddLocalFilters()
		{
			AddNonUserLocalFilters();
			_filters.Add(SmartEnvironment.UserName.ToLower());
		}

		/// <summary>
		/// Merges data with another INI data.
		/// </summary>
		/// <param name="data">INI file to merge with.</param>
		public void Merge(IniFile data)
		{
			// For each section of the other file, GetSection creates the matching section here if
			// it is missing, and that section's entries are passed to StringHash.Add.
			foreach (string section in data.Sections)
				this.GetSection(section).Add(data.GetSection(section));
		}

		/// <summary>
		/// List of sections.
		/// </summary>
		public StringCollection Sections
		{
			get
			{
				StringCollection list = new StringCollection();
				foreach (string s in _sectionMap.Keys)
					list.Add(s);
				return list;
			}
		}

		/// <summary>
		/// Determines if section exists.
		/// </summary>
		/// <param name="section">Section name to lookup.</param>
		/// <returns>True if section exists.</returns>
		public bool SectionExists(string section)
		{
			return _sectionMap.ContainsKey(section);
		}
		/// <summary>
		/// Gets section.
		/// </summary>
		/// <param name="section">Section name to lookup.</param>
		/// <returns>Section hash.</returns>
		public StringHash GetSection(string section)
		{
			// The Hashtable indexer yields null for a missing key. A missing section is then
			// created and stored, so this method never returns null.
			StringHash hash = (StringHash)_sectionMap[section];
			if (hash == null)
			{
				hash = new StringHash();
				_sectionMap.Add(section, hash);
			}
			return hash;
		}

		/// <summary>
		/// Parses INI file (along with #include ).
		/// </summary>
		/// <param name="iniPath">INI file path.</param>
		/// <returns>Final location of INI file, after all #includes, if any.</returns>
		public string Parse(string iniPath)
		{
			StringReader reader = null;
			try
			{
				Log.Write("INI", "Reading from {0} (filters: {1})", iniPath, DalteNex.Util.Parse.Join(_filters, ","));

				// parse INI file
				string s = string.Empty;
				StringCollection col = Streams.ReadFileAsLines(iniPath);
				foreach (string line in col)
				{
					Log.Write("INI", "RAW: `{0}`", line);

					// Blank lines and lines starting with ';' are skipped. Lines are not trimmed
					// first, so an indented '[' or ';' is not recognised.
					if (line.Length > 0 && line[0] != ';')
					{
						if (line[0] == '[' && line[line.Length - 1] == ']')
						{
							// Keys that appear before any section header go into the section named
							// by the empty string.
							s = line.Substring(1, line.Length - 2);
						}
						else
						{
							int i = line.IndexOf('=');
							// i > 0 requires a non-empty key, so a line starting with '=' is not
							// read as an entry and falls through to the include check.
							if (i > 0)
							{
								string name = line.Substring(0, i).Trim();
								string val = line.Substring(i + 1).Trim();
								int j = name.IndexOf('(');
								int k = name.IndexOf(')');
								// Example: "path(Win) = C:\x" gives the filter "win" and the key
								// "path"; if "win" is not in _filters, the line is dropped.
								if (j > 0 && k > j)
								{
									string filter = name.Substring(j + 1, k - j - 1).Trim().ToLower();
									name = name.Substring(0, j).Trim();
									if (!_filters.Contains(filter))
										continue;
								}

								Log.Write("INI", "[{2}] `{0}` = `{1}`", name, val, s);
								// A key that appears again later overwrites the earlier value in
								// the same section.
								GetSection(s)[name] = val;
							}
							// load next INI
							else if (line.ToLower().StartsWith("#include"))
							{
								// Substring(8) drops the "#include" keyword. The included name is
								// resolved against the directory of iniPath, which is then
								// reassigned to the included file's path.
								iniPath = FileSystem.Combine(Path.GetDirectoryName(iniPath), line.Substring(8).Trim());
								IniFile import = new IniFile();
								import.AddFilters(_filters);
								iniPath = import.Parse(iniPath);
								// The merge happens when the include line is reached, so entries
								// later in this file are assigned after the included ones.
								Merge(import);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(LogLevel.Error, "INI error: {0}", ex);
				// The error is logged and then rethrown unchanged.
				throw;
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}

			// After any #include this is the path returned by the last nested Parse, not the path
			// that was passed in.
			return iniPath;
		}
	}
}
