using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Runtime.Serialization;
using DalteNex.Util;

namespace DalteNex.VersionControl.ClearCase
{
	/// <summary>
	/// The ClearCase wrapper for VersionControlConnection
	/// </summary>
	[Serializable()]
	public class ClearCaseConnection : IProviderConnectionParameters, IProviderConnectionIdentity, ISerializable
	{
		#region Data

		// The server info
		private ClearCaseAPI _clearCase;
		public ClearCaseAPI CAL { get { return _clearCase; } }

		private string _username = String.Empty;
		public string Username { get { return _username; } }

		private string _viewRoot = String.Empty;
		public string ViewRoot { get { return _viewRoot; } }

		private string _vobList = String.Empty;
		public string VobList { get { return _vobList; } }

		private bool updatedConfiguration = false;

		#endregion

		#region IProviderConnectionParameters Members

		/// <summary>
		/// The connection parameters
		/// </summary>
		public override DalteNex.Util.StringHash Parameters
		{
			set
			{
				_username = value["username"];
				_viewRoot = value["viewroot"];
				_vobList = value["voblist"];
			}
			get
			{
				DalteNex.Util.StringHash parms = new DalteNex.Util.StringHash();
				parms["username"] = Username;
				parms["viewroot"] = ViewRoot;
				parms["voblist"] = VobList;
				return parms;
			}
		}

		public override DalteNex.Util.StringHash SanitizedParameters
		{
			get { return Parameters; }
		}

		#endregion

		#region IProviderConnectionIdentity Members

		public string Identity { get { return ViewRoot; } }

		#endregion

		#region Initialize/Uninitialize

		private string validServerRoot = null;
		/// <summary>
		/// Each of these getters validates lazily, so the first read may contact ClearCase and
		/// throw ApplicationException.
		/// </summary>
		public string ValidServerRoot { get { ValidateConnection(null); return validServerRoot; } }

		private StringCollection validViewRoots = null;
		protected StringCollection ValidViewRoots { get { ValidateConnection(null); return validViewRoots; } }

		private StringCollection validViewPaths = null;
		internal StringCollection ValidViewPaths { get { ValidateConnection(null); return validViewPaths; } }

		private bool isInitialized = false;
		protected bool IsInitialized { get { return isInitialized; } }

		/// <summary>
		/// Stores the validated roots and sets the initialized flag, after which ValidateConnection
		/// returns at once.
		/// </summary>
		internal void Initialize(string serverRoot, StringCollection viewRoots, StringCollection viewPaths)
		{
			validServerRoot = serverRoot;
			validViewRoots = viewRoots;
			validViewPaths = viewPaths;
			isInitialized = true;
			if (Log.IsTracing)
			{
				Log.Trace("ClearCase initialized: Server Root={0}", serverRoot);
				string l = "View roots:";
				foreach (string s in viewRoots) l += " " + s;
				Log.Trace(l);
				Log.Trace("View paths:");
				foreach (string s in viewPaths) { Log.Trace("\t{0}", s); }
			}
		}

		#endregion

		#region Constructors

		internal ClearCaseConnection()
		{
			_clearCase = new ClearCaseAPI();
		}

		public ClearCaseConnection(SerializationInfo info, StreamingContext context)
		{
			// Only the parameters are serialized; validated state is rebuilt on first use.
			this.Parameters = StringHash.FromSerializationInfo(info, "params");

			_clearCase = new ClearCaseAPI();
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("params", this.Parameters);
		}

		#endregion

		#region Validation

		public override string DisplayString
		{
			get
			{
				string username;
				try
				{
					// The try lets a display string be built even when validation fails.
					username = ValidServerRoot;
				}
				catch
				{
					username = "Invalid configuration";
				}
				// The View field shows the server root, or the error text when it cannot be
				// resolved.
				return String.Format("View={0} User={1}", username, Username);
			}
		}


		/// <summary>
		/// Validate the connection settings on this object by authenticating/configuring.
		/// </summary>
		public override void ValidateConnection(IProgressProvider progress)
		{
			// Once Initialize has run, validation is never repeated, even if Parameters is set
			// again later.
			if (this.IsInitialized)
				return;

			// Make sure the user gave us path and view root before trying to connect to clearcase
			if (progress != null)
				progress.IncreaseNumberOfSteps(4);
			if (ViewRoot == null)
				throw new ApplicationException("No view root directory specified");
			if (ViewRoot.Length == 0)
				throw new ApplicationException("Must specify an absolute path for the view root.");
			if (!FileSystem.IsAbsolutePath(ViewRoot))
				throw new ApplicationException("Must specify an absolute path for the view root.");
			if (!System.IO.Directory.Exists(ViewRoot))
				throw new ApplicationException("The given view root directory doesn't exist:\n\t" + ViewRoot);
			if (progress != null)
				progress.CompleteSteps(1);

			string exceptionText = null;
			try
			{
				// Initialize view root
				StringCollection localViewRoot = new StringCollection();
				// Trailing separators are stripped so that prefix matching and path joining use
				// one form of the root.
				string normalizedViewRoot = this.ViewRoot.TrimEnd(ClearCaseAPI.PathSeparators);
				localViewRoot.Add(normalizedViewRoot);

				// Initialize view path list
				StringCollection viewPathList = new StringCollection();

				// 1. Parse the Vob List setting
				StringCollection parsedVobs = ClearCaseAPI.ConvertVobs(VobList);

				// 2. If that resulted in no paths, that means either no VOB list was setup in the Settings tab, or we got a VOB list
				// from the legacy file.xml VersionControl configuration section (which likely didn't contain the VOB list). Regardless,
				// in this case we will be asking clearcase for a complete VOB list, then checking their validity manually. We
				// also need to revalidate the configuration.
				StringCollection vobs = null;
				// An empty or legacy VOB list is replaced by the full list from ClearCase, and
				// vobs collects only the entries that prove valid, so the setting can be rewritten
				// below.
				if (parsedVobs.Count == 0 || HaveLegacyVobs(parsedVobs))
				{
					Log.Trace("ClearCase: Create new VOB list");
					vobs = new StringCollection();
					parsedVobs = CAL.ListVobs(false);
				}

				// 3. Attempt to acquire an array of vob directories. Sort of an ironic way of validating the view
				if (parsedVobs != null)
				{
					Log.Trace("Validating {0} VOB paths:", parsedVobs.Count);
					if (parsedVobs.Count > 0)
					{
						if (progress != null)
						{
							progress.IncreaseNumberOfSteps(parsedVobs.Count);
							progress.Activity = "Validating VOB paths...";
						}
						foreach (string vob in parsedVobs)
						{
							string vobDir = vob.TrimStart(ClearCaseAPI.PathSeparators);
							string fullVobDir = FileSystem.Combine(ViewRoot, vobDir);
							Log.Trace("Validating VOB {0} path {1}", vob, fullVobDir);
							// A VOB counts as present in this view when an lscheckout on its
							// directory succeeds; failing VOBs are skipped silently.
							if (CAL.LsCheckout(fullVobDir, null, false, false))
							{
								viewPathList.Add(fullVobDir);
								if (vobs != null) vobs.Add(vob);
								Log.Trace("Found valid vob path in view {0}", fullVobDir);
							}
							if (progress != null)
								progress.CompleteSteps(1);
						}
						if (progress != null)
							progress.Finished();
					}
				}

				// 4. If we have at least one valid VOB directory then we can get the server's address
				if (viewPathList.Count > 0)
				{
					// If we had to modify the VobList param above, it's time to update it in the settings
					if (vobs != null)
					{
						// Only reached when the list was rebuilt, so ConfigurationChanged()
						// reports true only when the stored VobList was replaced.
						this._vobList = ClearCaseAPI.ConvertVobs(vobs);
						this.updatedConfiguration = true;
					}

					if (progress != null)
					{
						progress.CompleteSteps(1);
						progress.Activity = "Determining view name...";
					}

					// First test if ClearCase can translate our view root to its view name. This fails
					// on snapshot views even if they are set correctly
					Log.Trace("ClearCase.ValidateConnection: Normalizing {0}", ViewRoot);
					string normalizedView = FileSystem.NormalizePath(ViewRoot);
					// If the gave us a UNC path to the view root instead or a local path, then we probably got that (legacy file.xml files give UNC paths)
					if (normalizedView != null && normalizedView.StartsWith("\\\\"))
					{
						normalizedView = normalizedView.TrimEnd(ClearCaseAPI.PathSeparators);
						// The UNC form is kept as a second root, after the configured root, so
						// paths given in either form can be normalized.
						if (String.Compare(normalizedView, normalizedViewRoot, true) != 0)
							localViewRoot.Add(normalizedView);
					}

					Log.Trace("ClearCase.ValidateConnection: GetViewDecoratedName {0}", ViewRoot);
					// Second test if ClearCase if our dynamic view name is listed in the ClearCase registry. For mapped dynamic views, this should return a drive letter
					string serverRoot = CAL.GetViewDecoratedName(ViewRoot);
					if (serverRoot == null)
					{
						// If we didn't get a drive letter, then we could have a UNC version of a view path.
						// If that's the case we know our server view name
						if (normalizedView != null && normalizedView.StartsWith(DynamicMappedView.MvfsViewName + "\\"))
						{
							// Takes everything after the MVFS view name and its backslash as the
							// server view name.
							serverRoot = normalizedView.Substring(DynamicMappedView.MvfsViewName.Length + 1);
						}
					}
					else
					{
						// Strip trailing path separators from the decorated view name
						serverRoot = serverRoot.TrimEnd(ClearCaseAPI.PathSeparators);
					}
					if (serverRoot == null)
					{
						exceptionText = String.Format("Error configuring ClearCase: Cannot determine view name");
					}
					else
					{
						if (progress != null)
							progress.CompleteSteps(1);

						// We passed our tests: either GetViewDecoratedName() returned a view name, or we were able to parse the view root as a view name, so we are done
						Initialize(serverRoot, localViewRoot, viewPathList);
					}
				}
				else
				{
					exceptionText = String.Format("Error configuring ClearCase: No valid VOB paths found in view directory {0}", this.ViewRoot);
				}
			}
			catch (Exception e)
			{
				// Any failure, including a ClearCase call throwing, is rewrapped as
				// ApplicationException with the full exception text.
				exceptionText = "ClearCase authentication or communication error: " + e;
			}

			if (exceptionText != null)
			{
				Log.Trace(exceptionText);
				throw new ApplicationException(exceptionText);
			}

			if (progress != null)
			{
				progress.CompleteSteps(1);
				progress.Finished();
			}
		}

		public static bool HaveLegacyVobs(StringCollection vobs)
		{
			foreach (string vob in vobs)
			{
				if (ClearCaseAPI.IsLegacyVob(vob))
				{
					Log.Write(LogLevel.RoutineErrors, "Found legacy format vob " + vob);
					return true;
				}
			}
			return false;
		}

		public bool ConfigurationChanged()
		{
			return this.updatedConfiguration;
		}

		#endregion

		#region Conversions

		internal string NormalizeViewRoot(string localPath)
		{
			if (localPath != null && localPath.Length > 0)
			{
				foreach (string viewRoot in ValidViewRoots)
				{
					localPath = localPath.TrimEnd(ClearCaseAPI.PathSeparators);
					// Only a prefix of the first viewRoot.Length characters is compared,
					// case-insensitively, so any alternate root (such as the UNC form) is
					// rewritten onto ValidViewRoots[0]. Returns null for a null or empty path or
					// when no root is a prefix.
					if (String.Compare(localPath, 0, viewRoot, 0, viewRoot.Length, true) == 0)
						return ValidViewRoots[0] + localPath.Substring(viewRoot.Length);
				}
			}
			return null;
		}

		internal string GetMatchingViewPath(ref string localPath)
		{
			string normalizedViewRoot = NormalizeViewRoot(localPath);
			if (normalizedViewRoot != null)
			{
				foreach (string viewPath in ValidViewPaths)
				{
					// A view path matches when it is a case-insensitive prefix of the normalized
					// path, so the first VOB directory in list order wins and no separator
					// boundary is checked.
					if (String.Compare(normalizedViewRoot, 0, viewPath, 0, viewPath.Length, true) == 0)
					{
						// In the case of a view root that is part of a VOB path, we update the localPath parameter as a side effect here
						localPath = normalizedViewRoot;
						return viewPath;
					}
				}
				Log.Trace("ClearCase: No view path matches {0}", normalizedViewRoot);
			}
			return null;
		}

		private void FixupLocalPathToServerPath(IList localPaths)
		{
			for (int i = 0; i < localPaths.Count; i++)
				localPaths[i] = FixupLocalPathToServerPath(localPaths[i].ToString());
		}

		private string FixupLocalPathToServerPath(string localPath)
		{
			string viewRoot = ViewRoot.TrimEnd(ClearCaseAPI.PathSeparators);
			// Assumes localPath starts with ViewRoot (without trailing separators); the prefix is
			// cut by length only, so a path from the UNC root of another length would be cut at
			// the wrong place.
			return ValidServerRoot + localPath.Substring(viewRoot.Length);
		}

		private string FixupServerPathToLocalPath(string serverPath)
		{
			string viewRoot = ViewRoot.TrimEnd(ClearCaseAPI.PathSeparators);
			// Cuts by ValidServerRoot.Length only, so callers must first confirm serverPath starts
			// with the server root, as MapServerPathToLocalPath does.
			return viewRoot + serverPath.Substring(ValidServerRoot.Length);
		}

		public string MapServerPathToLocalPath(string serverPath)
		{
			// Reading ValidServerRoot runs ValidateConnection, so this first mapping can throw if
			// the view cannot be validated.
			if (String.Compare(serverPath, ValidServerRoot, true) == 0)
			{

				return ViewRoot;
			}
			else if (String.Compare(serverPath, 0, ValidServerRoot, 0, ValidServerRoot.Length, true) == 0)
			{
				string localPath = FixupServerPathToLocalPath(serverPath);
				// The result is returned only if it lies under one of the validated VOB
				// directories; GetMatchingViewPath may also rewrite localPath onto the primary
				// view root.
				if (GetMatchingViewPath(ref localPath) != null)
					return localPath;
			}
			Log.Trace("Clearcase: MapServerPathToLocalPath {0} failed", serverPath);
			return null;
		}

		public StringCollection MapLocalPathToServerPath(string localPath)
		{
			StringCollection paths = new StringCollection();
			// The exact view root maps to the server root alone; any other path yields an empty
			// collection unless it falls under a validated VOB directory.
			if (String.Compare(localPath, ViewRoot, true) == 0)
			{
				paths.Add(ValidServerRoot);
			}
			else
			{
				string matchingViewPath = GetMatchingViewPath(ref localPath);
				if (matchingViewPath != null)
				{
					string serverPath = FixupLocalPathToServerPath(localPath);
					paths.Add(serverPath);
				}
			}
			return paths;
		}

		public bool PathExists(string serverPath)
		{
			try
			{
				// Our ls call throws unless the specified path actually exists on the server
				return EnumerateServerPaths(serverPath, false, false, true, true, DateTime.MinValue).Count > 0;
			}
			catch
			{
				return false;
			}
		}

		#endregion

		#region File enumeration

		internal void EnumerateVersions(Hashtable results, string lsoutput)
		{
			if (lsoutput != null)
			{
				System.IO.StringReader reader = new System.IO.StringReader(lsoutput);
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					ClearCaseHeadInfo versionInfo = new ClearCaseHeadInfo();
					if (versionInfo.ParseFromLs(line))
					{
						// Keyed by name, so a later line for the same name replaces an earlier
						// one, and lines that do not parse are skipped.
						results[versionInfo.Name] = versionInfo;
					}
				}
			}
		}

		internal void EnumerateSourceFiles(ArrayList results, string localPath, bool recursive, bool includeFiles, bool includeDirectories, DateTime earliestTime)
		{
			// A non-minimum time switches to history since that time, in which case includeFiles
			// and includeDirectories are not applied.
			if (earliestTime != DateTime.MinValue)
			{
				string cmdoutput = CAL.LsHistorySince(localPath, earliestTime);
				if (cmdoutput != null)
					ClearCaseAPI.ParseLsHistorySince(cmdoutput, results);
			}
			else
			{
				string cmdoutput = CAL.Ls(localPath, true, recursive, 1, true);
				if (cmdoutput != null)
					ClearCaseAPI.ParseLs(cmdoutput, results, includeFiles, includeDirectories);
			}
		}

		public IList EnumerateServerPaths(string serverPath, bool subObjects, bool recursive, bool includeDirectories, bool includeFiles, DateTime earliestTime)
		{
			Log.Trace("ClearCase EnumerateServerPaths " + serverPath);
			ArrayList results = new ArrayList();
			// The server root is not a real path, so its children are the validated VOB
			// directories, listed directly.
			if (String.Compare(serverPath, ValidServerRoot, true) == 0)
			{
				foreach (string viewPath in ValidViewPaths)
				{
					if (includeDirectories)
						results.Add(viewPath);
					if (recursive)
						EnumerateSourceFiles(results, viewPath, recursive, includeFiles, includeDirectories, earliestTime);
				}
			}
			else
			{
				string localPath = MapServerPathToLocalPath(serverPath);
				if (localPath != null)
				{
					EnumerateSourceFiles(results, localPath, recursive, includeFiles, includeDirectories, earliestTime);
				}
			}
			// Fixup results to return paths relative to the server's perspective.
			for (int i = 0; i < results.Count; i++)
				results[i] = FixupLocalPathToServerPath(results[i].ToString());

			return results;
		}

		/// <summary>
		/// This overload takes no parameterss because it returns every modified path in this view configuration, AKA
		/// "all checked out files in this view".
		/// </summary>
		/// <returns>The modified file paths in server form.</returns>
		public IList EnumerateModifiedServerPaths()
		{
			ArrayList results = new ArrayList();
			// This call populates CAL.CmdOutput
			if (CAL.LsCheckout(ViewRoot, VobList.Replace('|', ' '),
				false, true))
			{
				ClearCaseFileInfoEnumerator locals = new ClearCaseFileInfoEnumerator(CAL.CmdOutput);

				while (locals.MoveNext())
				{
					// Only entries whose event is a checked-out version are kept, so other
					// lscheckout records are dropped.
					if (((ClearCaseFileInfo)locals.Current).Event == "checkout version")
					{
						results.Add(((ClearCaseFileInfo)locals.Current).Name);
					}
				}
			}
			FixupLocalPathToServerPath(results);

			return results;
		}

		public IList EnumerateModifiedServerPaths(string serverPath, bool recursive)
		{
			ArrayList results = new ArrayList();
			string localPath = MapServerPathToLocalPath(serverPath);
			// An unmappable path is logged and returns an empty list rather than throwing.
			if (localPath == null)
			{
				Log.Write(LogLevel.RoutineErrors, "EnumerateModifiedServerPaths could not map " + serverPath);
			}
			else if (CAL.LsCheckout(localPath, null, recursive, true))	// This call populates CAL.CmdOutput
			{
				ClearCaseFileInfoEnumerator locals = new ClearCaseFileInfoEnumerator(CAL.CmdOutput);

				while (locals.MoveNext())
				{
					if (((ClearCaseFileInfo)locals.Current).Event == "checkout version")
					{
						results.Add(((ClearCaseFileInfo)locals.Current).Name);
					}
				}
			}
			FixupLocalPathToServerPath(results);
			return results;
		}

        public StringCollection GetAdds(string serverPath)
        {
            StringCollection results = new StringCollection();
            try {
                string localPath = MapServerPathToLocalPath(serverPath);
                if (localPath == null)
                    return results;

                string s = CAL.Describe(localPath, true);
                GetAdds(s, results);
            }
            catch (Exception se)
            {
                Log.Write(LogLevel.RoutineErrors, "GetAdds {0}", se);
            }
            return results;
        }
        public void GetAdds(string s, StringCollection results) 
        {
            if (s == null)
            {
                return;
            }

            System.IO.StringReader reader = new System.IO.StringReader(s);

            // Read the first line for clues
            if ((s = reader.ReadLine()) == null)
            {
                return;
            }

            // Later lines are read only when the first line shows a checked-out element; otherwise
            // nothing is added.
            if (ClearCaseAPI.IsCheckedOut(s))
            {
                while ((s = reader.ReadLine()) != null)
                {
                    // The quoted name is the second token after splitting on double quotes, as in:
                    // Added file element "name".
                    string[] tokens = s.Split(new Char[] { '"' });
                    if (tokens.Length > 1 && (tokens[0].StartsWith("Added file element")))
                        results.Add(tokens[1]);
                }
            }
        }

	public StringCollection GetDeletes(string serverPath)
	{
	    StringCollection results = new StringCollection();
	    return results;
	}

		public Hashtable GetHeads(ProviderFileCollectionReadOnly files, string serverPath)
		{
			try
			{
				string localpath;
				// With several files the listing runs on the mapped directory; with one it runs on
				// that file's own local path, which assumes the provider file is a ClearCaseFile.
				if (files.Count > 1)
				{
					localpath = MapServerPathToLocalPath(serverPath);
				}
				else
				{
					localpath = ((ClearCaseFile)files[0].IProviderFile).LocalPath;
				}
				if (localpath != null)
				{
					string cmdoutput = CAL.Ls(localpath, false, false, 1, true);
					return GetHeads(cmdoutput);
				}
			}
			catch (Exception e)
			{
				Log.Write(LogLevel.RoutineErrors, "GetHeads {0}", e);
			}
			// Errors and unmappable paths both give an empty table, so callers cannot tell failure
			// from no heads.
			return new Hashtable();
		}

		public Hashtable GetHeads(string lsoutput)
		{
			Hashtable results = new Hashtable();
			EnumerateVersions(results, lsoutput);
			return results;
		}
		#endregion

	}
}
