using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Specialized;

using DalteNex.Util;

namespace DalteNex.VersionControl.Cvs
{
	/// <summary>
	/// One CVS working file, described by its entry from CvsEntries and the connection used to run
	/// the cvs client.
	/// </summary>
	internal class CvsFile : IProviderFile, IProviderFileVersionLoadDirect
	{
		#region Private Members
		private static Regex revisionSpecifierRegex = new Regex(
			string.Concat("^retrieving revision (", CvsRevision.RevisionRegex, ").*"),
			RegexOptions.Compiled);

		private CvsEntries.Entry _entry;
		private CvsConnection _conn;
		private String _filePath;
		private String _repositoryPath;


		private bool IsControlled { get { return _entry.IsValid; } }
		#endregion



		#region IProviderFile Members
		public string FullName { get { return _filePath; } }

		public bool AreServerPathsEqual(string path1, string path2)
		{
			return path2 == path1;
		}

		public string Name { get { return Path.GetFileName(_filePath); } }
		public string Username { get { return _conn.User; } }

		public IProviderFileVersionNumber LocalRevision
		{
			get
			{
				if (!this.IsControlled)
					return null;
				return _entry.Revision;
			}
		}

		public ProviderFileType Type
		{
			get
			{
				if (_conn == null)
					return ProviderFileType.Unknown;
				if (!this.IsControlled)
					return ProviderFileType.NotControlled;
				if (_entry.Flags.IndexOf("kb") >= 0)
					return ProviderFileType.Binary;
				return ProviderFileType.Text;
			}
		}
		public String TypeScm { get { return null; } }

		public ProviderFileState State
		{
			get { return _entry.State; }
		}

		public string LocalPath
		{
			get
			{
				if (_conn != null)
					return _conn.ProjectLocalPathMap.MapFrom1(this.FullName);
				return null;
			}
		}

		/// <summary>
		/// A later write time alone only suggests an edit; with checkContents the cvs client
		/// decides, and its exit code 0 means unchanged.
		/// </summary>
		public bool IsLocallyModified(ProviderFile file, bool checkContents)
		{
			bool result = false;
			Log.Write(LogLevel.Verbose, "CvsFile.IsLocallyModified({0}) -> IsControlled={1}, localpath={2}", FullName, IsControlled, file.LocalFile.FullName);
			if (this.IsControlled)
			{
				// Need a 3 second "slop" between the times due to rounding errors between host fs and our timestamps.
				result = ((file.LocalFile.LastWriteTime.ToUniversalTime().AddSeconds(-3)).CompareTo(_entry.Date) > 0);
				if (Log.LogLevelThreshold >= LogLevel.Verbose)
					Log.Write(LogLevel.Verbose, "\tLast Write: {0}; Entry Date: {1}; later: {2}", file.LocalFile.LastWriteTime.ToUniversalTime(), _entry.Date, result);
				if (result)
				{
					if (checkContents)
					{
						// User a brief/quick difference to just determine if the content has changed
						using (CvsClientProcessStream proc = new CvsClientProcessStream(
							   _conn,
							   string.Format("diff --brief "),
							   new ProviderFileCollectionReadOnly(file),
							   false,
							   false,
							   false))
						{
							proc.WaitForProcessExit();
							Log.Write(LogLevel.Verbose, "brief diff result: {0}", proc.ExitCode);
							result = proc.ExitCode != 0;	// 0 = same, 1 = different
						}
					}
				}
			}
			return result;
		}


		/// <summary>
		/// Path of the RCS file on the server; RcsAtticPath is where it lives once removed from the
		/// head.
		/// </summary>
		public string RcsPath { get { return FileSystem.Combine(RepositoryPath, Name) + ",v"; } }
		public string RcsAtticPath { get { return FileSystem.Combine(FileSystem.Combine(RepositoryPath, "Attic"), Name) + ",v"; } }
		public CvsEntries.Entry Entry { get { return _entry; } }
		#endregion

		public CvsFile()
		{
		}
		public CvsFile(CvsConnection conn, string path)
		{
			_conn = conn;
			_filePath = path;
		}

		internal void SetEntry(CvsEntries.Entry entry)
		{
			_entry = entry;
		}
		internal void SetLocalRevision(CvsRevision revision)
		{
			_entry.Revision = revision;
		}

		internal string RepositoryPath
		{
			get { return _conn.GetFullRepositoryPath(Path.GetDirectoryName(this.ModulePath)); }
			set
			{
				try
				{
					// Stored with forward slashes and no leading slash, so ModulePath joins it
					// with '/'; any failure leaves it null.
					string newValue = value.Replace('\\', '/');
					if (newValue.Length > 0 && newValue[0] == '/')
						newValue = newValue.Substring(1);
					_repositoryPath = newValue;
				}
				catch
				{
					_repositoryPath = null;
				}
			}
		}
		internal string ModulePath
		{
			get
			{
				if (_repositoryPath == null)
				{
					Log.Write(LogLevel.Error, "CVS: Missing repository path for {0}", _filePath);
					// Falls back to the local directory so a path can still be built, though it
					// may not match the repository.
					this.RepositoryPath = Path.GetDirectoryName(_filePath);
				}
				return _repositoryPath + '/' + Name;
			}
		}


		public void LoadVersion(string path, IProviderFileVersionNumber version)
		{
			// A partial file is deleted if loading fails, so no truncated copy is left at path.
			FileStream fs = File.Create(path);
			try
			{
				this.LoadVersionIntoStream(fs, version);
				fs.Close();
			}
			catch
			{
				fs.Close();
				File.Delete(path);
				throw;
			}
		}

		public byte[] LoadVersionDirect(IProviderFileVersionNumber version)
		{
			MemoryStream ms = new MemoryStream();
			this.LoadVersionIntoStream(ms, version);
			return ms.ToArray();
		}
		private void LoadVersionIntoStream(Stream dataStream, IProviderFileVersionNumber version)
		{
			// checkout -p writes the revision to stdout, which is copied before waiting for exit;
			// the exit code is checked only after.
			string args = string.Format("checkout -p -r {0} \"{1}\"", version, this.ModulePath);
			using (CvsClientProcessStream proc = new CvsClientProcessStream(_conn, args, null, false, true, true))
			{
				Streams.CopyStream(dataStream, proc.Stdout);
				proc.WaitForProcessExit();
				if (proc.ExitCode != 0)
				{
					throw new ApplicationException("cvs client error:\n\n" + proc.StderrReader.ReadToEnd());
				}
			}
		}

		/// <summary>
		/// Versions are expected newest first: each pair asks for the diff from versions[i] to
		/// versions[i-1]. Does nothing when there is no local file.
		/// </summary>
		public void UpdateDifferences(ProviderFile file, ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress)
		{
			if (file.LocalFile == null)
				return;
			int n = 0;
			if (progress != null)
				progress.IncreaseNumberOfSteps(versions.Count);

			// Get the diff headers
			StringBuilder arguments = new StringBuilder("diff -P");
			// Off Windows the stock cvs on PATH has no -P: one "diff -r rev1 [-r rev2]" per pair, read in turn.
			StringBuilder stockDiffs = new StringBuilder();
			for (int i = 1; i < versions.Count; i++)
			{
				string rev1 = versions[i].VersionNumber.ToString();
				string rev2 = versions[i - 1].VersionNumber.ToString();
				arguments.AppendFormat("{0},{1}:", rev1, rev2);
				if (Path.DirectorySeparatorChar == '/')
					using (CvsClientProcessStream pair = new CvsClientProcessStream(_conn, string.Format("diff -r {0} {1}", rev1, rev2.Length > 0 ? "-r " + rev2 : ""), new ProviderFileCollectionReadOnly(file), false, true, false))
						stockDiffs.Append(pair.StdoutReader.ReadToEnd());
			}
			using (CvsClientProcessStream proc = Path.DirectorySeparatorChar == '/' ? null : new CvsClientProcessStream(
				   _conn,
				   arguments.ToString(),
				   new ProviderFileCollectionReadOnly(file),
				   false, true, false))
			{
				PutbackReader reader = proc == null ? new PutbackReader(new StringReader(stockDiffs.ToString())) : proc.StdoutReader;
				string line = null;
				while (true)
				{
					if (progress != null)
					{
						progress.Activity = string.Format("Loading differences {1} of {2} for\n{0}", FullName, ++n, versions.Count);
						progress.CompleteSteps(1);
					}

					// Skip to the next separator line; reaching end of output ends the loop.
					line = null;
					while (!reader.Eof)
					{
						line = reader.ReadLine();
						if (IsSeparator(line))
							break;
					}
					if (reader.Eof)
						break;

					string revNum = null;
					while (!reader.Eof)
					{
						// The second "retrieving revision" line names the newer revision, which is
						// the one the diff belongs to.
						if (revisionSpecifierRegex.IsMatch(line))
						{
							if (revNum == null)
								revNum = Parse.UserString(revisionSpecifierRegex, line, 0);
							else
							{
								revNum = Parse.UserString(revisionSpecifierRegex, line, 0).Trim();
								break;
							}
						}
						else if (line.StartsWith("diff "))
						{
							// File was deleted.
							revNum = "";
							break;
						}

						line = reader.ReadLine();
					}
					if (revNum == null)
						break;
					ProviderFileVersion v = versions.FindByVersionNumber(revNum.Length > 0 ? new CvsRevision(revNum) : CvsRevision.Local);

					if (v == null)
						Log.Write(LogLevel.Verbose, "CVS Diff: version not found: \"{0}\"", revNum);
					else
					{
						StringCollection lines = new StringCollection();
						// Collects lines up to the next separator, pushing it back so the outer
						// loop sees it as the start of the next block.
						while (!reader.Eof || line.Length > 0)
						{
							lines.Add(line);
							line = reader.ReadLine();
							if (IsSeparator(line))
							{
								reader.PutBackLine(line);
								break;
							}
						}
						v.Diffs = LineDiffCollectionReadOnly.FromUnixDiff(lines);
					}
				}
			}

			// Versions that got no diff get an empty collection so Diffs is never null; the last
			// entry, versions.Count - 1, is skipped.
			for (int i = versions.Count - 1; i-- > 0; )
			{
				if (versions[i].Diffs == null)
					versions[i].Diffs = new LineDiffCollectionReadOnly();
			}
		}
		private static bool IsSeparator(string line)
		{
			return line.StartsWith("---------") || line.StartsWith("=========");
		}

		public int CompareVersions(IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2)
		{
			// Local always sorts after any repository revision.
			CvsRevision a = (CvsRevision)r1, b = (CvsRevision)r2;

			if (a.IsLocal)
			{
				if (!b.IsLocal)
					return 1;
				return 0;
			}
			else if (b.IsLocal)
				return -1;

			string[] arev = a.ToString().Split('.');
			string[] brev = b.ToString().Split('.');
			// The version number is invalid.
			// Sort it later than any others to make it easy to spot (and in the future, possible to update)
			bool arevValid = (arev.Length & 1) == 0 && arev.Length >= 2 && arev[0].Length > 0 && arev[1].Length > 0;
			bool brevValid = (brev.Length & 1) == 0 && brev.Length >= 2 && brev[0].Length > 0 && brev[1].Length > 0;
			if (!arevValid)
			{
				// At least one has to be valid or we can't compare
				return (brevValid) ? -1 : 0;
			}
			else if (!brevValid)
				return 1;

			int result = 0;
			for (int i = 0; result == 0 && i < arev.Length && i < brev.Length; i++)
			{
				// Parts compare numerically, so 1.10 follows 1.9; an unparsable part counts as 0.
				result = Parse.ToInteger(arev[i], 0) - Parse.ToInteger(brev[i], 0);
			}
			if (result == 0)
				return arev.Length - brev.Length;	// 1.2.1.1 follows 1.2
			else
				return result;
		}
		/// <summary>
		/// True when you lies on me's line of descent, for example 1.2 with 1.2.2.3.
		/// </summary>
		public bool InSameBranch(IProviderFileVersionNumber me, IProviderFileVersionNumber you)
		{
			// Will always work for local vers, which only have one child
			if (me.IsLocal || you.IsLocal)
				return true;
			CvsRevision meRev = (CvsRevision)me, youRev = (CvsRevision)you;

			int[] youv = youRev.SplitRevision();
			int[] mev = meRev.SplitRevision();
			if (((mev.Length | youv.Length) & 1) == 1)
				return false;	// Invalid number (an odd number means n.n.n, which is invalid)
			if (youv.Length > mev.Length)
				return false;	// You are further down the branch than I am
			int i = 0;
			for (; i < youv.Length; i++)
				if (youv[i] != mev[i])
					break;
			// there's a difference -- but is it significant to branching?
			// Can't be on the same branch if they differ by more than the last point number
			if (i < youv.Length - 2)
				return false;
			// Differing only in the second to last part counts as the same branch only when one of
			// those parts is 0.
			if (i == youv.Length - 2)	// last diff is at the next to the last point -- could be trunk vs. branch
			{
				if (youv[youv.Length - 2] == 0 || mev[youv.Length - 2] == 0)
					return true;	// trunk/branch difference is definitely branching
				return false;
			}

			if (youv.Length == mev.Length)
				return true;	// last digit differs, same branch

			// There's a difference in the last digit -- but they may still be on the same branch (i.e. just a later version)
			if (youv[youv.Length - 1] <= mev[youv.Length - 1])
				return true;

			return false;	// different versions in different branches
		}
	}
}
