/*
 * Loads an XML file that names external scripts and general settings, then offers path listing,
 * change queries and file fetching. When all five needed scripts are present these go through the
 * scripts; otherwise server paths are mapped straight onto local drives, "/C:/dir" standing for
 * "C:\dir". Script lookup by name throws when a name is absent, and HasServerPaths uses that to
 * decide the mode once and cache it. RootServerPath is also computed once and cached.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using DalteNex.Util;

namespace DalteNex.VersionControl.PlugIn
{
	public class PlugInConfiguration
	{
		/// <summary>
		/// Reads title, author, contact, max-connections and path-separator under "general", and
		/// each "script" element's name, exe and script attributes under "scripts"; a missing file,
		/// an open failure or bad XML surface as ApplicationException.
		/// </summary>
		public PlugInConfiguration(string scriptPath)
		{
            // load the configuration file...
            FileStream fs = null;
            XmlTextReader xr = null;
            try 
			{
				if (!File.Exists(scriptPath)) 
				{
					throw new ApplicationException("Script configuration file doesn't exist:\n\n" + scriptPath);
				}

                _scriptDirectory = new DirectoryInfo(FileSystem.GetParentPath(scriptPath));

                try 
				{
					fs = File.Open(scriptPath, FileMode.Open, FileAccess.Read, FileShare.Read);
				} 
				catch (Exception ex) 
				{
					throw new ApplicationException("Script configuration file could not be opened:\n\n" + ex.Message, ex);
				}

                xr = new XmlTextReader(fs);
				xr.WhitespaceHandling = WhitespaceHandling.None;
				// With no resolver the reader does not fetch external DTDs or entities.
				xr.XmlResolver = null;
                while (xr.Read()) 
				{
                    if (xr.NodeType == XmlNodeType.Element && xr.Name == "general") 
					{
                        while (xr.Read() && !(xr.NodeType == XmlNodeType.EndElement && xr.Name == "general")) 
						{
                            if (xr.NodeType == XmlNodeType.Element && xr.Name == "title") 
							{
                                _title = xr.ReadString().Trim();
                            }
                            if (xr.NodeType == XmlNodeType.Element && xr.Name == "author") 
							{
                                _author = xr.ReadString().Trim();
                            }
                            if (xr.NodeType == XmlNodeType.Element && xr.Name == "contact") 
							{
                                _contact = xr.ReadString().Trim();
							}
							if (xr.NodeType == XmlNodeType.Element && xr.Name == "max-connections") 
							{
								_maxConnections = Parse.ToInteger(xr.ReadString(), _maxConnections);
							}
							if (xr.NodeType == XmlNodeType.Element && xr.Name == "path-separator") 
							{
								string literal = xr.ReadString().Trim();
								// The separator changes only when the trimmed text is exactly one
								// character; anything else keeps '/'.
								if (literal.Length == 1)
								{
									_pathSeparator = literal[0];
								}
							}
						}
					} 
					else if (xr.NodeType == XmlNodeType.Element && xr.Name == "scripts") 
					{
						while (xr.Read() && !(xr.NodeType == XmlNodeType.EndElement && xr.Name == "scripts")) 
						{
							if (xr.NodeType == XmlNodeType.Element && xr.Name == "script") 
							{
								Script s = new Script(this);
								s.Name = xr.GetAttribute("name");
								s.ExecutablePath = xr.GetAttribute("exe");
								s.ScriptFileName = xr.GetAttribute("script");
								_scripts.Add(s);
							}
						}
					}
				}
			} 
			catch (XmlException xe) 
			{
				throw new ApplicationException("XML error in script configuration file:\n\n" + xe.Message, xe);
			} 
			finally 
			{
				// The stream is closed directly only when no reader was ever created around it.
				if (xr != null) xr.Close(); else
				if (fs != null) fs.Close();
			}
		}

        /// <summary>
        /// Returns the first script whose name matches exactly; HasServerPaths depends on the
        /// exception thrown when none does.
        /// </summary>
        public Script GetScriptByName(string name) 
		{
            foreach (Script s in _scripts) 
			{
                if (s.Name == name) 
				{
                    return s;
                }
            }
            throw new ScriptDoesNotExistException(name);
        }

        #region Interface...

        public bool HasServerPaths 
		{
            get 
			{
                // Any failed lookup among the five names selects local mode, and the answer is
                // fixed after the first read.
                if (!_hasServerPathsInited) 
				{
                    try 
					{
                        GetScriptByName("root-path");
                        GetScriptByName("dir-list");
                        GetScriptByName("file-list");
                        GetScriptByName("change-xml");
						GetScriptByName("file-data");
                        _hasServerPaths = true;
                    } 
					catch 
					{
                        _hasServerPaths = false;
                    }
                    _hasServerPathsInited = true;
                }
                return _hasServerPaths;
            }
		}

        public bool HasLocalPaths 
		{
            get 
			{
                return !HasServerPaths;
            }
        }

        public string RootServerPath
		{
            get {
                if (_rootServerPath == null) {
                    if (HasServerPaths) {
                        // The script's output is trimmed and kept, so the script runs at most once
                        // per instance.
                        _rootServerPath = GetScriptByName("root-path").ExecuteIntoString().Trim();
                    } else {
                        // absolute path to the root, so we simply pass paths through
                        _rootServerPath = "/";
                    }
                }
                return _rootServerPath;
            }
        }

        public IEnumerator ListDirectories(string serverPath) 
		{
            ArrayList items = new ArrayList();

			// special imposed "absolute" server paths...
			if (!HasServerPaths) 
			{
				// In local mode "/" lists drives, e.g. "C:\" becomes "/C:/".
				if (serverPath == "/") 
				{
					foreach (string drive in System.IO.Directory.GetLogicalDrives()) 
					{
						items.Add(this.LocalToServerPath(drive));
					}
				} 
				else 
				{
					string localPath = ServerToLocalPath(serverPath);
					foreach (string dir in System.IO.Directory.GetDirectories(localPath)) 
					{
						items.Add(this.LocalToServerPath(FileSystem.Combine(localPath, dir)));
					}
				}
				return items.GetEnumerator();
			}

            Script lister = GetScriptByName("dir-list");
            using (PutbackReader results = lister.ExecuteIntoText(serverPath)) 
			{
                while (!results.Eof) 
				{
                    string item = results.ReadLine().Trim();
                    if (item.Length > 0) 
					{
                        string name = System.IO.Path.GetFileName(item);
						// A trailing separator leaves GetFileName empty, so such entries pass this
						// check and then lose that one separator, e.g. "/proj/src/" becomes
						// "/proj/src".
						if (name != "." && name != "..")
						{
                            if (IsPathSeparator(item[item.Length - 1])) 
							{
                                item = item.Substring(0, item.Length - 1);
                            }
                            items.Add(item);
                        }
                    }
                }
            }
            return items.GetEnumerator();
        }

        public IEnumerator ListFiles(string serverPath, bool recursive) 
		{
            ArrayList items = new ArrayList();

			// special imposed "absolute" server paths...
			if (!HasServerPaths) 
			{
				// In local mode the root holds drives only, so it yields no files.
				if (serverPath != "/") 
				{
					string localPath = ServerToLocalPath(serverPath);
					foreach (string file in FileSystem.FindFilesAndDirectories(localPath, recursive, false, true)) 
					{
						items.Add(this.LocalToServerPath(file));
					}
				}	 
				return items.GetEnumerator();
			}

            Script lister = GetScriptByName("file-list");
            using (PutbackReader results = lister.ExecuteIntoText(serverPath, recursive ? "recursive=yes" : "recursive=no")) 
			{
                while (!results.Eof) 
				{
                    string item = results.ReadLine().Trim();
                    // Script lines that do not start with the requested path are dropped.
                    if (item.Length > 0 && item.StartsWith(serverPath))
					{
						items.Add(item);
                    }
                }
            }
            return items.GetEnumerator();
        }
		
        public XmlReader GetFileChanges(string parent, string[] files)
		{
            if (!HasServerPaths) 
			{
                return null;
            }

            // Arguments are the parent followed by the files in order, e.g. parent "p" with files
            // a and b gives p, a, b.
            string[] args = new string[files.Length + 1];
            args[0] = parent;
            for (int i = 1; i <= files.Length; i++) 
			{
                args[i] = files[i - 1];
            }
            return GetScriptByName("change-xml").ExecuteIntoXml(args);
        }

		public void LoadFileContents(string outputPath, string serverFile, string version) 
		{
			// special imposed "absolute" server paths...
			if (!HasServerPaths) 
			{
				// Local mode ignores the version and uses a "current-data" script, which throws if
				// that name is not configured.
				GetScriptByName("current-data").Execute(outputPath, ServerToLocalPath(serverFile));
				return;
			}

			GetScriptByName("file-data").Execute(outputPath, serverFile, version);
        }

        public string ServerToLocalPath(string serverPath) 
		{
            // Drops the leading '/' and turns '/' into '\', e.g. "/C:/dir" gives "C:\dir"; "/" or
            // "" gives "".
            if (serverPath.Length < 2) 
			{
                return "";
            } 
			else 
			{
                return serverPath.Substring(1).Replace('/', '\\');
            }
        }

        public string LocalToServerPath(string localPath) 
		{
			// Inverse of ServerToLocalPath, e.g. "C:\dir" gives "/C:/dir"; strings shorter than
			// two characters give "/".
			if (localPath.Length < 2)
			{
				return "/";
            } 
			else 
			{
                return "/" + localPath.Replace('\\', '/');
            }
        }

        #endregion

        #region Private methods...

        private static bool IsPathSeparator(char ch) 
		{
            return ch == '/' || ch == '\\';
        }

        /// <summary>
        /// Drops one separator at the join on each side and uses PathSeparator, e.g. "a/" and "/b"
        /// give "a/b"; an empty side returns the other unchanged.
        /// </summary>
        private String CombinePaths(String basePath, String relativePath) 
		{
			if (basePath.Length == 0) 
			{
				return relativePath;
			} 
			if (relativePath.Length == 0) 
			{
				return basePath;
			} 
			if (IsPathSeparator(basePath[basePath.Length - 1])) 
			{
				basePath = basePath.Substring(0, basePath.Length - 1);
			} 
			if (IsPathSeparator(relativePath[0])) 
			{
				relativePath = relativePath.Substring(1);
			} 
			return basePath + PathSeparator + relativePath;
		}

        #endregion

        #region Properties...

        private bool _hasServerPaths;
        /// <summary>
        /// Guards the cached HasServerPaths answer, since false is also a valid cached value.
        /// </summary>
        private bool _hasServerPathsInited;
        private string _rootServerPath;
        private DirectoryInfo _scriptDirectory;

        public DirectoryInfo ScriptDirectory
		{
            get {
                return _scriptDirectory;
            }
        }

        private string _title = "No Title";
        public string Title
		{
            get {
                return _title;
            }
        }

        private string _author = "Anonymous";
        public string Author
		{
            get {
                return _author;
            }
        }

        private string _contact = "anonymous@nowhere.com";
        public string Contact
		{
            get {
                return _contact;
            }
        }
		
		private char _pathSeparator = '/';
		public char PathSeparator
		{
            get {
                return _pathSeparator;
            }
        }

		/// <summary>
		/// Default used unless "max-connections" supplies a value.
		/// </summary>
		private int _maxConnections = 2;
		public int MaxConnections
		{
			get 
			{
				return _maxConnections;
			}
		}

		private ArrayList _scripts = new ArrayList();

		#endregion
	}
}
