/*
 * Holds an ordered list of ProviderFile references and offers lookups, grouping and batch
 * operations over it. The read-only base exposes no mutators, while the sealed
 * ProviderFileCollection subclass adds them for building results. Revert, MarkForActivity,
 * LoadDifferences, Commit and LoadLabels first split the list with BreakIntoProviders and hand
 * each provider only its own files; LoadVersions splits by server directory instead. The split
 * methods return new collections holding the same ProviderFile objects. Filtering a group
 * therefore never changes this list, but changes made to a file are seen through every collection
 * that holds it.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using DalteNex.Util;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// A wrapper around ArrayList which allows only typesafe reading. This is used when accepting a list
	/// of files from the client. For example, the methods on Provider
	/// accept this version of the list as an argument; the language of C# protects us against modification.
	/// </summary>
	public class ProviderFileCollectionReadOnly : ReadOnlyCollectionBase, Util.IXmlExportable
    {
		public ProviderFileCollectionReadOnly()
		{
		}

        /// <summary>
        /// A null file is skipped, giving an empty collection.
        /// </summary>
        public ProviderFileCollectionReadOnly (ProviderFile c)
        {
            if (c != null)
                InnerList.Add (c);
        }

        /// <summary>
        /// Copies the references, not the files: later changes to c's list are not reflected here,
        /// but both lists share the same ProviderFile objects. Null gives an empty collection.
        /// </summary>
        public ProviderFileCollectionReadOnly (ProviderFileCollectionReadOnly c)
        {
            if (c != null)
                InnerList.AddRange (c);
        }

        public void ExportXml (XmlWriter writer)
        {
            writer.WriteStartElement ("file-list");

            foreach (ProviderFile file in this)
                file.ExportXml(writer);

            writer.WriteEndElement();
        }

		/// <summary>
		/// The index must be in 0..Count-1, otherwise ArrayList throws ArgumentOutOfRangeException.
		/// </summary>
		public ProviderFile this[int k]
		{
			get
			{
				return (ProviderFile)InnerList[k];
			}
		}

        public int IndexOf (ProviderFile x)
		{
	        return InnerList.IndexOf(x);
        }

        public ProviderFile FindByFullName (string name)
        {
            if (name == null)
                return null;

            foreach (ProviderFile f in InnerList)
                if (f.IsYourFullName(name))
                    return f;

            return null;
        }

        /// <summary>
        /// Matching is delegated to each file's IProviderFile.AreServerPathsEqual, so case and
        /// separator rules depend on that file's provider. Files without an IProviderFile are
        /// skipped, and the first match in list order wins.
        /// </summary>
        public ProviderFile FindByServerPath (string name)
        {
            if (name == null)
                return null;

            foreach (ProviderFile f in InnerList)
                if (f.IProviderFile != null && f.IProviderFile.AreServerPathsEqual(name, f.IProviderFile.FullName))
                    return f;

            return null;
        }

        /// <summary>
        /// Works like FindByServerPath but compares against the IProviderFile's Name instead of its
        /// FullName.
        /// </summary>
        public ProviderFile FindByServerName (string name)
        {
            if (name == null)
                return null;

            foreach (ProviderFile f in InnerList)
                if (f.IProviderFile != null && f.IProviderFile.AreServerPathsEqual(name, f.IProviderFile.Name))
                    return f;

            return null;
        }

        /// <summary>
        /// Compares the local file Name using a case-sensitive String.Compare and returns the first
        /// match in list order.
        /// </summary>
        public ProviderFile FindByLocalName (string name)
        {
            if (name == null)
                return null;

            foreach (ProviderFile f in InnerList)
                if (f.LocalFile != null && String.Compare(f.LocalFile.Name, name, false) == 0)
                    return f;

            return null;
        }

        public ProviderFile FindByLocalPath (FileInfo fullPath)
        {
            return FindByLocalPath (fullPath.FullName);
        }

        /// <summary>
        /// Compares full local paths case-sensitively, so paths that differ only in case or in a
        /// trailing separator do not match.
        /// </summary>
        public ProviderFile FindByLocalPath (string fullPath)
        {
            foreach (ProviderFile f in InnerList)
                if (f.LocalFile != null && String.Compare(f.LocalFile.FullName, fullPath, false) == 0)
                    return f;

            return null;
        }

        /// <summary>
        /// Paths that match no file are dropped, so the result may be shorter than paths; its order
        /// follows paths.
        /// </summary>
        public ProviderFileCollection FindByLocalPaths (ICollection paths)
        {
            ProviderFileCollection results = new ProviderFileCollection();

            foreach (string path in paths)
            {
                ProviderFile file = FindByLocalPath(path);
                if (file != null)
                    results.Add (file);
            }

            return results;
        }

        public ProviderFileCollection GetOutdatedFiles ()
        {
            ProviderFileCollection results = new ProviderFileCollection();

            foreach (ProviderFile file in InnerList)
                if (file.IsOutdated)
                    results.Add (file);

            return results;
        }

        /// <summary>
        /// Relies on the ProviderFileType ordering: every type declared after Local counts as
        /// controlled.
        /// </summary>
        public int CountControlled
        {
            get
            {
                int n = 0;

                foreach (ProviderFile f in this)
                    if (f.Type > ProviderFileType.Local)
                        n++;

                return n;
            }
        }

        /// <summary>
        /// With one file, the whole collection is passed along with the file's parent server path.
        /// With several, files are grouped by server parent directory, and files that
        /// NeedsVersionLoading rejects are dropped. Each non-empty group then goes to the provider
        /// of its first file. Example: a/x, a/y and b/z, where only a/y already has versions, give
        /// two calls: [a/x] for a and [b/z] for b.
        /// </summary>
        public void LoadVersions(IProgressProvider progress)
        {
            if (Count == 0)
                return;

            if (Count == 1)
            {
			    if (NeedsVersionLoading (this[0]))
			    {
                    if (progress != null)
                        progress.Activity = "Loading file history for:\n" + this[0].FullName;

			        this[0].Provider.IProvider.LoadProviderFileVersionsInDirectory (this, FileSystem.GetParentPath(this[0].FullName), progress);
			    }
			}
			else
			{
				IDictionary directories = BreakIntoFullNameDirectories();
				IDictionaryEnumerator e = directories.GetEnumerator();
				while (e.MoveNext())
				{
					ProviderFileCollection files = new ProviderFileCollection();

					foreach (ProviderFile file in (ProviderFileCollectionReadOnly)e.Value)
                    {
						if (NeedsVersionLoading (file))
							files.Add(file);
                    }

					if (files.Count > 0)
					{
						string directory = e.Key.ToString();

                        // Names the directory when several files load, or the file itself when
                        // only one does.
                        if (progress != null)
                            progress.Activity = "Loading file history for:\n" + (files.Count > 1 ? directory : files[0].FullName);

						files[0].Provider.IProvider.LoadProviderFileVersionsInDirectory (files, directory, progress);
					}
				}
			}
		}

        static bool NeedsVersionLoading (ProviderFile file)
        {
            if (file.Versions == null || file.Versions.Count == 0)
                return true;

            // special case VSS here; it returns versions whether or not they're needed. local files that have already
            // been checked back in don't need a load. we determine whether this is the case by looking at the state
            // of the file.

            if (file.Versions.Count == 1 && file.Type > ProviderFileType.Local && file.State != ProviderFileState.Adding && file.Versions[0].VersionNumber.IsLocal)
                return true;

            return false;
        }

        /// <summary>
        /// Versions are loaded first so that difference loading can use them. Files are then
        /// handled one provider at a time, and that provider's ThreadPool.WaitForIdle is called
        /// before the next provider starts.
        /// </summary>
        public void LoadDifferences(IProgressProvider progress)
        {
            this.LoadVersions(progress);

			IDictionary providers = BreakIntoProviders();

			foreach (Provider provider in providers.Keys)
			{
				foreach (ProviderFile file in (ProviderFileCollectionReadOnly)providers[provider])
				    file.LoadDifferences (true, progress);

				provider.ThreadPool.WaitForIdle();
			}
        }

        /// <summary>
        /// Files without a Provider are left out by the grouping and so are not reverted.
        /// </summary>
        public void Revert(IProgressProvider progress)
		{
			if (Count == 0)
				return;

            if (progress != null)
                progress.Activity = "Reverting " + Count + " files...";

			IDictionary providers = BreakIntoProviders();
			foreach (Provider provider in providers.Keys)
				provider.Revert ((ProviderFileCollectionReadOnly)providers[provider], progress);
		}

		/// <summary>
		/// Providers with no IProviderLocal are skipped silently, so their files stay unmarked. The
		/// progress text is flushed before any provider work starts.
		/// </summary>
		public void MarkForActivity (ProviderFileState state, IChangeList changeList, IProgressProvider progress)
		{
            Log.Trace ("MarkForActivity: {1} files, state={2}, changelist={0}", (changeList == null ? "[null]" : changeList.DisplayString), Count, state);

			if (Count == 0) return;

            if (progress != null)
            {
                if (state == ProviderFileState.Adding)
                    progress.Activity = "Marking " + Count + " files for addition...";
                else if (state == ProviderFileState.Deleting)
                    progress.Activity = "Marking " + Count + " files for deletion...";
                else
                    progress.Activity = "Marking " + Count + " files for editing...";

                progress.Flush();
            }

			IDictionary providers = BreakIntoProviders();

			foreach (Provider provider in providers.Keys)
				if (provider.IProviderLocal != null)
					provider.IProviderLocal.MarkForActivity ((ProviderFileCollectionReadOnly)providers[provider], state, changeList, progress);

            Log.Trace ("MarkForActivity: finished");
		}

        /// <summary>
        /// Finds the longest directory containing every local file's directory, cut at backslashes.
        /// Files without a LocalFile are ignored, and null is returned if no file has one. A
        /// directory at or below the current result, and at least as long, leaves the result
        /// unchanged. Otherwise the shared character prefix is cut back to its last backslash.
        /// Example: C:\a\bc then C:\a\bd share C:\a\b (c=6), which is cut at the backslash at index
        /// 4, giving C:\a.
        /// </summary>
        public string GetCommonLocalParent ()
        {
            string mostParentalDirectory = null;

            foreach (ProviderFile f in InnerList)
            {
                if (f.LocalFile != null)
                {
                    string testDirectory = f.LocalFile.DirectoryName;

                    if (mostParentalDirectory == null)
                        mostParentalDirectory = testDirectory;
                    else if (testDirectory.Length < mostParentalDirectory.Length || (testDirectory + "\\").IndexOf ((mostParentalDirectory + "\\")) != 0)
                    {
                        int c = 0;
                        while (c < mostParentalDirectory.Length && c < testDirectory.Length)
                            {
                                if (testDirectory[c] != mostParentalDirectory[c])
                                    break;

                                c++;
                            }

                        // If one path ends exactly where the other continues with a backslash, the
                        // shorter path is itself the common parent: C:\a\b against C:\a gives c=4
                        // and the result C:\a.
                        if (mostParentalDirectory.Length > c && testDirectory.Length == c && mostParentalDirectory[c] == '\\' ||
                            testDirectory.Length > c && mostParentalDirectory.Length == c && testDirectory[c] == '\\')
                        {
                            // nop; c points past the terminating backslash
                        }
                        else if (c > 0)
                        {
                            // Searching back from c-1 stops a partly shared name, such as bc
                            // against bd, from being taken as a common directory.
                            int j = testDirectory.LastIndexOf ('\\', c - 1);
                            if (j >= 0)
                                c = j;
                        }

                        mostParentalDirectory = testDirectory.Substring(0, c);
                    }
                }
            }

            return mostParentalDirectory;
        }

        /// <summary>
        /// Groups files by the full path of each local file's directory, leaving out files without
        /// a LocalFile. Keys are compared as plain strings, so differently cased spellings form
        /// separate groups.
        /// </summary>
        public Hashtable BreakIntoLocalDirectories()
        {
            Hashtable directories = new Hashtable();

            foreach (ProviderFile f in InnerList)
            {
                if (f.LocalFile != null)
                {
                    string directoryName = f.LocalFile.Directory.FullName;
                    ProviderFileCollection files = (ProviderFileCollection)directories[directoryName];
                    if (files == null)
                    {
                        files = new ProviderFileCollection();
                        directories.Add(directoryName, files);
                    }
                    files.Add(f);
                }
            }

            return directories;
        }

        /// <summary>
        /// Groups every file by the parent of its server FullName; keys are the exact strings
        /// returned by FileSystem.GetParentPath.
        /// </summary>
        public Hashtable BreakIntoFullNameDirectories()
        {
            Hashtable directories = new Hashtable();

            foreach (ProviderFile f in InnerList)
            {
                string directoryName = FileSystem.GetParentPath(f.FullName);
                ProviderFileCollection files = (ProviderFileCollection)directories[directoryName];
                if (files == null)
                {
                    files = new ProviderFileCollection();
                    directories.Add(directoryName, files);
                }
                files.Add(f);
            }

            return directories;
        }

        /// <summary>
        /// Groups files so that each key is a directory with no other key above it, each group
        /// holding the files in or below it. If a key equals the file's directory or
        /// IsParentOf(directoryName, key) holds, the file joins that group. If IsParentOf(key,
        /// directoryName) holds, that group is taken over and its key removed. Example: a/b/x then
        /// a/y leave a single key a holding both files.
        /// </summary>
        public Hashtable BreakIntoFullNameParentDirectories()
        {
            Hashtable directories = new Hashtable();

            foreach (ProviderFile f in InnerList)
            {
                string directoryName = FileSystem.GetParentPath(f.FullName);
                ProviderFileCollection files = null;
                bool isNewDirectory = true;

                bool testAgain;
                do
                {
                    testAgain = false;

                    foreach (string testDirectoryName in directories.Keys)
                        if (testDirectoryName == directoryName || FileSystem.IsParentOf(directoryName, testDirectoryName))
                        {
                            files = (ProviderFileCollection)directories[testDirectoryName];

                            isNewDirectory = false;

                            break;
                        }
                        else if (FileSystem.IsParentOf(testDirectoryName, directoryName))
                        {
                            if (files == null)
                                files = (ProviderFileCollection)directories[testDirectoryName];

                            else
                                files.AddRange ((ProviderFileCollection)directories[testDirectoryName]);

                            // Enumerating Keys after a Remove would throw, so the loop breaks here
                            // and testAgain restarts the scan over the changed key set.
                            directories.Remove(testDirectoryName);

                            testAgain = true;

                            break;
                        }
                }
                while (testAgain);

                if (isNewDirectory)
                {
                    if (files == null)
                        files = new ProviderFileCollection();

                    directories.Add(directoryName, files);
                }

                files.Add(f);
            }

            return directories;
        }

        /// <summary>
        /// Keys are the Provider objects themselves. Files with a null Provider are dropped, so the
        /// groups together may hold fewer files than this list.
        /// </summary>
        public Hashtable BreakIntoProviders()
        {
            Hashtable providers = new Hashtable();

            foreach (ProviderFile f in InnerList)
            {
                if (f.Provider != null)
                {
                    ProviderFileCollection files = (ProviderFileCollection)providers[f.Provider];
                    if (files == null)
                    {
                        files = new ProviderFileCollection();
                        providers.Add(f.Provider, files);
                    }
                    files.Add(f);
                }
            }

            return providers;
        }

        /// <summary>
        /// Collects, through a Set, the server parent directory of each file that has an
        /// IProviderFile.
        /// </summary>
        public string[] GetServerDirectories ()
        {
            Set sdirs = new Set ();

            foreach (ProviderFile f in InnerList)
                if (f.IProviderFile != null)
                    sdirs.Add (FileSystem.GetParentPath(f.IProviderFile.FullName));

            return (string[])sdirs.ToArray(typeof(string));
        }

        public StringCollection GetLocalPaths ()
        {
            StringCollection paths = new StringCollection ();

            foreach (ProviderFile f in this)
                if (f.LocalFile != null)
                    paths.Add (f.LocalFile.FullName);

            return paths;
        }

        /// <summary>
        /// Only files with an IProviderFile contribute, but the path added is the ProviderFile's
        /// own FullName.
        /// </summary>
        public StringCollection GetServerPaths ()
        {
            StringCollection paths = new StringCollection ();

            foreach (ProviderFile f in this)
                if (f.IProviderFile != null)
                    paths.Add (f.FullName);

            return paths;
        }

		/// <summary>
		/// Commits one provider at a time, and only for providers with an IProviderLocal; an
		/// exception for one provider leaves earlier providers already committed. For each provider
		/// the files are reloaded by server path, then three checks run in order. Every file not
		/// being deleted must exist locally, unmodified files are handled per unchangedBehavior,
		/// and no remaining file may be outdated. A failing check throws ApplicationException
		/// before that provider's Commit is called.
		/// </summary>
		public void Commit (CommitParameters commitParms, CommitUnmodifiedFileBehavior unchangedBehavior, IProgressProvider progress)
		{
            Hashtable providers = BreakIntoProviders();

            foreach (Provider provider in providers.Keys)
            {
                if (provider.IProviderLocal != null)
                {
                    Log.Trace ("Commit: reloading files from scratch");

                    // Clearing the cache makes GetServerFiles reload the files rather than reuse
                    // what was loaded earlier.
                    provider.ClearProviderFileCache();
                    StringCollection paths = ((ProviderFileCollectionReadOnly)providers[provider]).GetServerPaths();
                    ProviderFileCollection files = new ProviderFileCollection(provider.GetServerFiles(Util.Transform.StringCollectionToArray(paths).GetEnumerator(), progress));

                    Log.Trace ("Commit: Loaded {0} files for {1}", files.Count, provider);

                    // check if all checked out files are locally here, and have a modified date of newer than or equal to the
                    // server date:

                    StringCollection problemPaths = new StringCollection();

                    foreach (ProviderFile file in files)
                    {
                        Log.Trace ("Commit: Checking file for local existence: {0} / {1} ({2})", file.FullName, file.LocalFile, file.State);

                        if (file.State != ProviderFileState.Deleting)
                            if (file.LocalFile == null || !file.LocalFile.Exists)
                                problemPaths.Add (file.LocalFile == null ? file.FullName : file.LocalFile.FullName);
                    }

                    if (problemPaths.Count > 0)
                        throw new ApplicationException (string.Format ("These files were reviewed but no longer exist:\n\n{0}\n\nCorrect this problem before submitting the review to version control.", Util.Parse.Join (problemPaths, "\n")));

                    Log.Trace ("Commit: Handling unmodified files");

                    // The flag is reset on every provider pass, so a value set for an earlier
                    // provider does not carry over. CommitNormally turns it on if at least one
                    // file is unmodified. The other behaviours remove unmodified files from the
                    // commit, and Uncheckout also reverts them through the local provider.
                    commitParms.CommitUnmodifiedFiles = false;
                    if (unchangedBehavior == CommitUnmodifiedFileBehavior.CommitNormally)
                    {
                        foreach (ProviderFile file in files)
                            if (file.IProviderFile != null && !file.IsLocallyModified(true))
                            {
                                commitParms.CommitUnmodifiedFiles = true;
                                break;
                            }
                    }
                    else
                    {
                        ProviderFileCollection unchangedFiles = new ProviderFileCollection ();
                        foreach (ProviderFile file in files)
                            if (file.IProviderFile != null && !file.IsLocallyModified(true))
                                unchangedFiles.Add (file);

                        if (unchangedFiles.Count > 0)
                        {
                            if (unchangedBehavior == CommitUnmodifiedFileBehavior.LeaveCheckedOut)
                                files.RemoveRange (unchangedFiles);
                            else if (unchangedBehavior == CommitUnmodifiedFileBehavior.Uncheckout)
                            {
                                files.RemoveRange (unchangedFiles);
                                provider.IProviderLocal.Revert (unchangedFiles);
                            }
                        }
                    }

                    // check if all the files are synched

                    if (progress != null)
                        progress.Activity = "Verifying local files properly synched with version control...";

                    Log.Trace ("Commit: verifying files are synched with version control");

                    // Runs after unmodified files have been removed, so those files never block
                    // the commit.
                    ProviderFileCollection outdatedFiles = files.GetOutdatedFiles();
                    if (outdatedFiles.Count > 0)
                        throw new ApplicationException (string.Format("The following files are not synchronized with version control:\n\n{0}\n\nYou must correct this before committing your changes.", Util.Parse.Join(outdatedFiles.GetLocalPaths(), "\n")));

                    // now we're ready for real and we can go ahead with the
                    // original request...

                    Log.Trace ("Commit: committing files");

                    provider.IProviderLocal.Commit (files, commitParms, progress);

                    Log.Trace ("Commit: finished");
                }
            }
		}

        /// <summary>
        /// The per-provider collections are fresh lists, so removing already-labelled files from
        /// them leaves this collection unchanged. Removal walks backwards so that RemoveAt never
        /// shifts files still to be checked. Remaining files are flagged as loaded even when the
        /// provider does not implement IProviderSupportsLabels, so they are not queried again.
        /// </summary>
        public void LoadLabels(IProgressProvider progress)
        {
			IDictionary providers = BreakIntoProviders();

			foreach (Provider provider in providers.Keys)
			{
                ProviderFileCollection files = (ProviderFileCollection)providers[provider];

                // remove all files with labels_loaded already

                int n = files.Count;
                while (n-- > 0)
                    if (files[n]._labels_loaded)
                        files.RemoveAt (n);

                if (files.Count > 0 && provider.IProvider is IProviderSupportsLabels)
                    ((IProviderSupportsLabels)provider.IProvider).LoadLabels(files, progress);

                foreach (ProviderFile f in files)
                    f._labels_loaded = true;
            }
        }

        /// <summary>
        /// Writes nothing unless tracing is enabled, so callers need not check first.
        /// </summary>
        public void Dump (string headerMsg)
        {
            if (Log.IsTracing)
            {
                Log.Trace (headerMsg);

                foreach (ProviderFile f in this)
                    Log.Trace ("\t" + f.FullName);
            }
        }
	}

	/// <summary>
	/// A wrapper around ArrayList which allows all types of use on it
	/// </summary>
	public sealed class ProviderFileCollection : ProviderFileCollectionReadOnly
	{
		public ProviderFileCollection()
		{
		}

        public ProviderFileCollection (ProviderFile c) : base(c)
        {
        }

        public ProviderFileCollection (ProviderFileCollectionReadOnly c) : base(c)
        {
        }

		/// <summary>
		/// Null entries are ignored, so Add never puts null into the list.
		/// </summary>
		public void Add(ProviderFile x)
		{
            if (x != null)
			    InnerList.Add(x);
		}

        public void AddRange (ProviderFileCollectionReadOnly c)
		{
            if (c != null)
			    InnerList.AddRange(c);
        }

        public void Clear ()
        {
            InnerList.Clear();
        }

        /// <summary>
        /// ArrayList.Remove removes only the first occurrence; a file that is not present is
        /// ignored.
        /// </summary>
        public void Remove (ProviderFile x)
		{
	        InnerList.Remove(x);
        }

        /// <summary>
        /// Removes one occurrence per element of c. c must not be this same collection, because
        /// Remove would change it during enumeration.
        /// </summary>
        public void RemoveRange (ProviderFileCollectionReadOnly c)
		{
            foreach (ProviderFile f in c)
                Remove (f);
        }

        public void RemoveAt (int idx)
		{
	        InnerList.RemoveAt(idx);
        }
	}
}
