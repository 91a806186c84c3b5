/*
 * Loads the entries of a Subversion working-copy directory from the entries file in its control
 * folder. That folder is ".svn", or "_svn" when the SVN_ASP_DOT_NET_HACK environment variable is
 * set. The file is read either in the line-based format (when it starts with a digit) or as XML,
 * and each entry becomes an SvnEntry. The entry with an empty name stands for the directory
 * itself: other entries take their missing URL and zero revision from it. Static helpers give or
 * test the control folder name for both naming schemes.
 */
using System;
using DalteNex.Util;

namespace DalteNex.VersionControl.Subversion
{
	class SvnDoesNotControlException : System.Exception
	{
		public SvnDoesNotControlException(string path) : base ("Subversion does not control:\n\n" + path) {}
	}

	class SvnDirectoryInfo
	{
		private System.Collections.ArrayList _entries = new System.Collections.ArrayList();

		public SvnDirectoryInfo(string dir)
		{
			string entriesFile = FileSystem.Combine(dir, getSvnControlDirectoryName(), "entries");
			
			Log.Write(LogLevel.Trace, "SvnDirectoryInfo: looking for: {0}", entriesFile);

			// Throws when the entries file is missing, marking the directory as not under
			// Subversion control.
			if(!System.IO.File.Exists(entriesFile))
				throw new SvnDoesNotControlException(dir);

			System.IO.StreamReader reader = null;
			System.Xml.XmlTextReader xmlReader = null;

			try
			{
				reader = new System.IO.StreamReader(entriesFile);

				// Peek returns -1 on an empty file, which is not a digit, so an empty file is read
				// as XML.
				if (char.IsDigit ((char) reader.Peek ())) {
					// new in Subversion 1.4: custom format file (not to be confused with Subversion 1.3, which uses XML)
					Log.Trace ("Subversion 1.4 format entries file");

					// The first line holds the format number and is skipped before the entries are
					// read.
					reader.ReadLine ();
					SvnEntry entry;
					while ((entry = SvnEntry.ReadEntry (reader)) != null) {
						_entries.Add (entry);
					}
				} else {
					// legacy: xml format file
					Log.Trace ("Subversion XML format entries file");

					xmlReader = new System.Xml.XmlTextReader(reader);
					// With the resolver set to null, the XML reader does not resolve external
					// references while reading the file.
					xmlReader.XmlResolver = null;
					xmlReader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;

					while (xmlReader.Read()) {
						if (xmlReader.Name == "entry") {
							_entries.Add (new SvnEntry (xmlReader));
						}
					}
				}
			}
			finally
			{
				if (xmlReader != null)
					xmlReader.Close();
				else if (reader != null)
					reader.Close();
			}

			// The entry with an empty name is the directory itself; backslashes in its URL are
			// written as %5C.
			SvnEntry root = GetEntryByFileName("");
			root.ServerUrl = root.ServerUrl.Replace("\\", "%5C");

			foreach (SvnEntry entry in _entries)
			{
				// An entry with no URL gets the root URL plus "/" plus its name, so root
				// ".../trunk" and entry "a.c" give ".../trunk/a.c".
				if (entry.ServerUrl == null || entry.ServerUrl == string.Empty)
					entry.ServerUrl = root.ServerUrl + "/" + entry.Name;
				entry.ServerUrl = entry.ServerUrl.Replace("\\", "%5C");
					
				// A revision of 0 means none was recorded, so the entry takes the directory's
				// revision.
				if (entry.CurrentRevision == 0)
					entry.CurrentRevision = root.CurrentRevision;
			}
		}

		public SvnEntry GetEntryByFileName(string name)
		{
			foreach(SvnEntry entry in _entries)
				if(entry.Name == name)
					return entry;

			return null;
		}

		public System.Collections.ICollection Entries
		{
			get
			{
				return _entries;
			}
		}

		private static bool isAspDotNetHack
		{
			get
			{
				return (SmartEnvironment.GetEnvironmentVariable("SVN_ASP_DOT_NET_HACK") != null);
			}
		}

		public static string getSvnControlDirectoryName()
		{
			return isAspDotNetHack ? "_svn" : ".svn";
		}

		public static bool isSvnControlDirectory(string dir)
		{
			return dir.ToLower() == getSvnControlDirectoryName();
		}

		public static string getSvnEntriesName()
		{
			return getSvnControlDirectoryName() + @"\entries";
		}

		public static bool containsSvnControlDirectory(string path)
		{
			// Looks only for forward-slash forms, matching the folder in the middle or at the end
			// of the path.
			return isAspDotNetHack ? (path.IndexOf("/_svn/") >= 0 || path.EndsWith("/_svn")) : (path.IndexOf("/.svn/") >= 0 || path.EndsWith("/.svn"));
		}
	}
}
