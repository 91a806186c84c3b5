using System;
using System.Net.Sockets;
using System.Threading;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.IO;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DalteNex.Util.DataStore
{
	/// <summary>
	/// Base class for a repository database
	/// </summary>
	public class Repository : IDisposable
	{
		#region events
		/// <summary>
		/// Delegate for the PageCreated event
		/// </summary>
		/// <param name="pageInfo">The page</param>
		/// <param name="createdBySelf">Was it created by this object</param>
		public delegate void PageCreatedHandler (PageInfo pageInfo, bool createdBySelf);
		/// <summary>
		/// Delegate for the PageDeleted event
		/// </summary>
		/// <param name="pageInfo">The page</param>
		/// <param name="deletedBySelf">Was it deleted by this object</param>
		public delegate void PageDeletedHandler (PageInfo pageInfo, bool deletedBySelf);
		/// <summary>
		/// Delegate for the RepositoryCondition event
		/// </summary>
		/// <param name="isOk">Is the repository OK</param>
		/// <param name="ex">Exception (if any)</param>
		public delegate void RepositoryConditionHandler (bool isOk, Exception ex);
		/// <summary>
		/// Delegate for the PageListUpdated event
		/// </summary>
		/// <param name="currNumPages">The number of pages after the update</param>
		/// <param name="numAdditions">The number of additions to the page list</param>
		/// <param name="numDeletions">The number of deletions from the page list</param>
		public delegate void PageListUpdateHandler (int currNumPages, int numAdditions, int numDeletions);

		/// <summary>
		/// This event occurs let others know that a page was created
		/// </summary>
		public event PageCreatedHandler PageCreated;
		/// <summary>
		/// This event occurs let others know that a page was deleted
		/// </summary>
		public event PageDeletedHandler PageDeleted;
		/// <summary>
		/// This event occurs let others know that the repository is in an error state
		/// </summary>
		public event RepositoryConditionHandler RepositoryCondition;
		/// <summary>
		/// This event occurs let others know that the cached page list was updated
		/// </summary>
		public event PageListUpdateHandler PageListUpdated;
		#endregion

		#region private data
		/// <summary>
		/// Cached (local) copy of PageInfos -- not like the real master list (which might just be remotely available)
		/// </summary>
		PageInfoCollection _pages = new PageInfoCollection();
		/// <summary>
		/// is UpdatePageCache currently running
		/// </summary>
		bool _inside_UpdatePageCache = false;
		/// <summary>
		/// The implementation object
		/// </summary>
		IRepositoryImplementation _impl;
		/// <summary>
		/// How long between cache updates
		/// </summary>
		TimeSpan _minimumCacheTime;
		/// <summary>
		/// If the cache updating fails, how long to wait before attempting to restart
		/// </summary>
		TimeSpan _autoUpdateCacheErrorWaitTime = TimeSpan.FromMinutes (1);
		/// <summary>
		/// When was the last cache update?
		/// </summary>
		DateTime _lastCacheUpdate = DateTime.MinValue;
		/// <summary>
		/// The thread doing the cache updates
		/// </summary>
		Thread _cacheUpdateThread;
		/// <summary>
		/// Did we ever have any repository error?
		/// </summary>
		bool _hadRepositoryError = false;
		#endregion

		#region construction, initialization
		/// <summary>
		/// Create the ObjectDB object
		/// </summary>
		/// <param name="repositoryImplementation">repositoryImplementation</param>
		/// <param name="minimumCacheTime">Minimum amount of time between internal refreshes of page info from repository</param>
		/// <param name="automaticUpdates">True for background automatic updates, False for only when needed</param>
		public Repository (IRepositoryImplementation repositoryImplementation, TimeSpan minimumCacheTime, bool automaticUpdates)
		{
			// The implementation is kept as given; every call into it receives escaped page names,
			// while the cache holds unescaped names.
			_impl = repositoryImplementation;
			_minimumCacheTime = minimumCacheTime;
			if (automaticUpdates) {
				// The background thread is started only when automatic updates are asked for;
				// otherwise the cache is refreshed only from the page access calls, at most once
				// per minimum cache time.
				_cacheUpdateThread = new Thread (new ThreadStart (CacheUpdateThreadMain));
				_cacheUpdateThread.Name = "RepoUpdate";
				_cacheUpdateThread.Start ();
			}
		}
		#endregion

		#region string conversion
		/// <summary>
		/// The title of this repository suitable for display to humans
		/// </summary>
		public string DisplayTitle {
			get {
				return _impl.DisplayTitle;
			}
		}

		/// <summary>
		/// convert to string for diagnostics
		/// </summary>
		/// <returns>string for humans</returns>
		public override string ToString ()
		{
			return DisplayTitle;
		}
		#endregion

		#region page access
		/// <summary>
		/// Querys the number of pages in the database from cache
		/// </summary>
		/// <param name="namePattern">Regex for filtering names</param>
		/// <returns>number of pages (minus filtered out pages)</returns>
		public int GetPageCount (Regex namePattern)
		{
			int retval = 0;
			lock (_pages) {
				// The refresh runs inside the same lock as the count, so the count reflects the
				// list as it stands after the refresh.
				UpdatePageCache (false);

				foreach (PageInfo pageInfo in _pages) {
					if ((namePattern == null) || namePattern.IsMatch (pageInfo.Name)) {
						retval++;
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Get a list of all of the pages in the repository from cache
		/// </summary>
		/// <param name="limit">max pages to return</param>
		/// <param name="namePattern">Regex for filtering names</param>
		/// <returns>List of PageInfos</returns>
		public PageInfoCollectionReadOnly GetPageList (int limit, Regex namePattern)
		{
			PageInfoCollection retval = new PageInfoCollection ();
			lock (_pages) {
				UpdatePageCache (false);

				foreach (PageInfo pageInfo in _pages) {
					if ((namePattern == null) || namePattern.IsMatch (pageInfo.Name)) {
						retval.Append (pageInfo);
						// The limit is checked after appending, so a limit of zero or less still
						// returns one matching page if any exist.
						if (retval.Count >= limit)
							break;
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Get specific PageInfo from cache
		/// </summary>
		/// <param name="pageName">page name</param>
		/// <returns>PageInfo -- or null if not found</returns>
		public PageInfo GetPage (string pageName)
		{
			PageInfo retval;
			lock (_pages) {
				UpdatePageCache (false);
				retval = _pages.FindByName (pageName);
			}
			return retval;
		}


		/// <summary>
		/// See if a page is loaded in the cache
		/// </summary>
		/// <param name="page">PageInfo of the page</param>
		/// <returns>True IFF it is there</returns>
		public bool HasPage (PageInfo page)
		{
			bool retval;
			lock (_pages) {
				UpdatePageCache (false);
				retval = _pages.Contains (page);
			}
			return retval;
		}

		/// <summary>
		/// Start loading from a page in the database
		/// </summary>
		/// <param name="pageInfo">page info</param>
		/// <returns>Stream for loading</returns>
		public Stream LoadPageStream (PageInfo pageInfo)
		{
			// The exception is constructed with a null page here, since that is the only case that
			// reaches it.
			if (pageInfo == null)
				throw new PageNotFoundException (pageInfo);
			try {
				// The name is escaped before reaching the implementation, while the content id
				// passes through unchanged.
				Stream retval = _impl.LoadPageContent (new PageInfo (EscapePageName (pageInfo.Name), pageInfo.ContentId));
				DoRepositoryConditionOk ();
				return retval;
			} catch (PageNotFoundException) {
				throw;
			} catch (Exception ex) {
				DoRepositoryCondition (false, ex);
				throw;
			}
		}
		#endregion

		#region page manipulation functions
		/// <summary>
		/// Remove an existing page from the repository, no error if doesn't exist
		/// </summary>
		/// <param name="name">String that identifies the page</param>
		public void DeletePage (string name)
		{
			lock (_pages) {
				try {
					// The implementation is asked to delete even when the cache does not hold the
					// page, so a page that the cache has not yet seen is still removed.
					_impl.DeletePageByName (EscapePageName (name));
					DoRepositoryConditionOk ();
				} catch (Exception ex) {
					DoRepositoryCondition (false, ex);
					throw;
				}
				// The cache is searched by the unescaped name, which is the form stored in it.
				PageInfo pageInfo = _pages.FindByName (name);
				if (pageInfo != null) {
					_pages.Remove (pageInfo);
					DoPageDeleted (pageInfo, true);
				}
			}
		}

		/// <summary>
		/// Deletes set of pages
		/// </summary>
		/// <param name="pages">The pages, sub need not include content</param>
		public void DeletePages (PageInfoCollectionReadOnly pages)
		{
			lock (_pages) {
				// The outer lock keeps the whole set of deletions together; DeletePage takes the
				// same lock again, which the Monitor permits on the same thread.
				foreach (PageInfo pg in pages) {
					DeletePage (pg.Name);
				}
			}
		}

		/// <summary>
		/// While the repository pages are being seen to change, call UpdatePages to re-synchronize local cache
		/// </summary>
		/// <param name="force">Force an update, even if minimum wait time hasn't elapsed since last update</param>
		/// <returns>Time till this function should next be called</returns>
		public TimeSpan UpdatePageCache (bool force)
		{
			int numAdds, numDels, numPages;
			bool didSet_InsideUpdatePageCache = false;
			// The unlocked check lets a caller return at once without waiting on the lock while
			// another refresh runs; the check is repeated inside the lock because the flag can
			// change in between.
			if (_inside_UpdatePageCache) {
				return _minimumCacheTime;
			}
			try {
				lock (_pages) {
					// A refresh can re-enter through an event handler on the same thread, which
					// already holds the lock; this check stops that nested refresh.
					if (_inside_UpdatePageCache) {
						return _minimumCacheTime;
					}

					{
						_inside_UpdatePageCache = true;
						didSet_InsideUpdatePageCache = true;
					}
					// only update once every once-in-a-while
					if (!force) {
						TimeSpan timeLeft = DateTime.UtcNow.Subtract (_lastCacheUpdate);
						if (timeLeft.CompareTo (_minimumCacheTime) < 0) {
							// This returns the remaining wait rather than the full period, e.g.
							// with a 30 second minimum and 20 seconds elapsed, it returns 10
							// seconds.
							return _minimumCacheTime.Subtract (timeLeft);
						}
					}

					PageInfoCollectionReadOnly wholeRepositoryPages;
					try {
						wholeRepositoryPages = _impl.GetPageInfos ();
						DoRepositoryConditionOk ();
					} catch (Exception ex) {
						DoRepositoryCondition (false, ex);
						throw;
					}

					// The cache is updated by difference: pages only in the repository are added
					// and pages only in the cache are removed. The Subtract method decides what
					// counts as the same page.
					PageInfoCollection need = PageInfoCollection.Subtract (wholeRepositoryPages, _pages);
					PageInfoCollection stale = PageInfoCollection.Subtract (_pages, wholeRepositoryPages);

					foreach (PageInfo pi in stale) {
						_pages.Remove (pi);
						DoPageDeleted (pi, false);
					}

					// now put in the new ones
					foreach (PageInfo need1 in need) {
						{
							// Names from the implementation arrive escaped and are unescaped
							// before they enter the cache.
							PageInfo newItem = new PageInfo (UnescapePageName (need1.Name), need1.ContentId);
							_pages.Add (newItem);
							DoPageCreated (newItem, false);
						}
					}

					_lastCacheUpdate = DateTime.UtcNow;

					numPages = _pages.Count;
					numAdds = need.Count;
					numDels = stale.Count;
				}
				// PageListUpdated is raised outside the lock so its handlers do not hold up other
				// callers; the flag stays set until the finally block runs.
				if (PageListUpdated != null) {
					PageListUpdated (numPages, numAdds, numDels);
				}
			} finally {
				// Only the call that set the flag clears it, so an early return from a nested call
				// does not clear a flag another call owns.
				if (didSet_InsideUpdatePageCache) {
					_inside_UpdatePageCache = false;
				}
			}
			return _minimumCacheTime;
		}
		#endregion
		
		#region file copying, repository copying
		/// <summary>
		/// Get a stream for writing a new page to the repository
		/// </summary>
		/// <param name="name">String that identifies the name of the page</param>
		/// <returns>a Stream for writing</returns>
		public Stream GetPageWriter (string name)
		{
			// A fresh unique content id is used, so the write counts as a new page, and any page
			// with the same name is deleted first.
			IComparable uq = Hashing.UniqueGuidInHex;
			PageInfo page = new PageInfo (name, uq);
			return StartPageWrite (page, true);
		}

		/// <summary>
		/// Get a stream for writing a new page to the repository
		/// </summary>
		/// <param name="page">the page</param>
		/// <returns>a Stream for writing</returns>
		public Stream GetPageWriter (PageInfo page)
		{
			// This path keeps the caller's content id and returns null if the cache already has
			// that exact page.
			return StartPageWrite (page, false);
		}

		/// <summary>
		/// Do the work of StartPageWrite
		/// </summary>
		/// <param name="newPage">the page</param>
		/// <param name="deleteExistingPageByName">delete any page by same name?</param>
		/// <returns>stream</returns>
		Stream StartPageWrite (PageInfo newPage, bool deleteExistingPageByName)
		{
			try {
				if (deleteExistingPageByName) {
					DeletePage (newPage.Name);
				}
				else {
					if (HasPage (newPage)) {
						return null;
					}
				}
				Stream inner = _impl.StartPageCreate (new PageInfo (EscapePageName (newPage.Name), newPage.ContentId));
				DoRepositoryConditionOk ();
				// The page enters the cache only when the returned stream is closed; see
				// EndPageWrite.
				return new PageStream (inner, newPage, this);
			} catch (Exception ex) {
				DoRepositoryCondition (false, ex);
				throw;
			}
		}

		/// <summary>
		/// Used internally, by PageStream
		/// </summary>
		/// <param name="newPage">newPage</param>
		/// <param name="s">Stream originally returned</param>
		void EndPageWrite (PageInfo newPage, Stream s)
		{
			lock (_pages) {
				try {
					_impl.EndPageCreate (new PageInfo (EscapePageName (newPage.Name), newPage.ContentId), s);
					DoRepositoryConditionOk ();
				} catch (Exception ex) {
					DoRepositoryCondition (false, ex);
					throw;
				}
				// The unescaped page is added only after the implementation finishes the page
				// without error.
				_pages.Add (newPage);
				DoPageCreated (newPage, true);
			}
		}

		/// <summary>
		/// Optimize the storage of the repository.  Don't call this too often, because it might be expensive
		/// </summary>
		public void Optimize ()
		{
			_impl.Optimize ();
		}

		/// <summary>
		/// Copy the page to another page -- doesn't check if pages exist etc.
		/// If fancy copying isn't support, just copy the easy way
		/// </summary>
		/// <param name="dstPage">absolute page name</param>
		/// <param name="srcPage">source page</param>
		internal void CopyPage (PageInfo dstPage, PageInfo srcPage)
		{
			lock (_pages) {
				try {
					if (_impl.CopyPage (
						new PageInfo (EscapePageName (dstPage.Name), dstPage.ContentId),
						new PageInfo (EscapePageName (srcPage.Name), srcPage.ContentId))) {
						// The implementation copied the page on its own, so the cache is not
						// updated here; resetting the last update time makes the next access
						// refresh the cache at once.
						_lastCacheUpdate = DateTime.MinValue;
						return;
					}
				} catch (Exception ex) {
					DoRepositoryCondition (false, ex);
					throw;
				}
			}

			// if not supported, copy the hard way...
			Stream srcRead = null;
			Stream dstWrite = null;
			bool copied = false;
			try {
				srcRead = LoadPageStream (srcPage);
				dstWrite = GetPageWriter (dstPage);
				Streams.CopyStream (dstWrite, srcRead);
				copied = true;
				dstWrite.Close ();
			} finally {
				// Each close has its own try, so a failure in closing one stream still lets the
				// other close. Closing the destination stream is what commits the new page, so it
				// is closed only after a complete copy, and a failure to commit is passed on.
				try {
					if (dstWrite != null && copied)
						dstWrite.Close ();
				} catch {
				}
				try {
					if (srcRead != null)
						srcRead.Close ();
				} catch {
				}
			}
		}

		/// <summary>
		/// Copy the page to another page
		/// </summary>
		/// <param name="dstPath">absolute page name</param>
		/// <param name="srcPath">source page</param>
		public void CopyPage (string dstPath, string srcPath)
		{
			lock (_pages) {
				// The destination always gets a new unique content id, so the copy never equals
				// the source page.
				PageInfo dstPage = new PageInfo (dstPath, Hashing.UniqueGuidInHex);
				PageInfo srcPage = GetPage (srcPath);
				if (srcPage == null) {
					throw new FileNotFoundException ("Source page does not exist: " + srcPath);
				}
				CopyPage (dstPage, srcPage);
			}
		}

		/// <summary>
		/// Read content from one repository, copy it to another
		/// </summary>
		/// <param name="dst">Destination repository</param>
		/// <param name="src">Source repository</param>
		/// <param name="pageInfo">Page to copy</param>
		public static void CopyPage (Repository dst, Repository src, PageInfo pageInfo)
		{
			Log.Write (LogLevel.DEBUG, "CopyPage: from {0}: to {1}: {2}", src, dst, pageInfo);
			Stream srcRead = null;
			Stream dstWrite = null;
			bool copied = false;
			try {
				srcRead = src.LoadPageStream (pageInfo);
				// Any destination page with that name is deleted first, and the copy keeps the
				// content id of the source page.
				dstWrite = dst.StartPageWrite (pageInfo, true);
				Streams.CopyStream (dstWrite, srcRead);
				copied = true;
				dstWrite.Close ();
				return;
			} finally {
				// As in the other CopyPage, the destination is closed (and so committed) only
				// after a complete copy.
				try {
					if (dstWrite != null && copied)
						dstWrite.Close ();
				} catch {
				}
				try {
					if (srcRead != null)
						srcRead.Close ();
				} catch {
				}
			}
		}

		/// <summary>
		/// Merge the content of one repository into another.  Not like "master", "master" and "slave"
		/// don't indicate anything but which order copies copy to one direction but not others.
		/// Note that new content made in either will be copied into the other (added).  Stuff removed
		/// (since last merge) from one will be removed from the other.  If a page is changed in both,
		/// there will be collisions and one page will be simply thrown away.  (which one is undefined)
		/// </summary>
		/// <param name="master">alpha repo</param>
		/// <param name="slave">beta repo</param>
		public static void MergeRepositories (Repository master, Repository slave)
		{
			Log.Write (LogLevel.DEBUG, "MergeRepositories: {0} & {1}", master, slave);

			PageInfoCollectionReadOnly masterPages = master.GetPageList (int.MaxValue, null);
			PageInfoCollectionReadOnly slavePages = slave.GetPageList (int.MaxValue, null);

			// The cached list of each repository is used as is, so pages that are still unseen by
			// a cache are left out of this merge.
			PageInfoCollection del1 = PageInfoCollection.Subtract (slavePages, masterPages);
			PageInfoCollection del2 = PageInfoCollection.Subtract (masterPages, slavePages);

			foreach (PageInfo page in del2) {
				CopyPage (slave, master, page);
			}
			foreach (PageInfo page in del1) {
				CopyPage (master, slave, page);
			}
		}

		#region internals
		/// <summary>
		/// Stop the cache update thread and release the implementation
		/// </summary>
		public virtual void Dispose ()
		{
			if (_cacheUpdateThread != null) {
				Thread kill = _cacheUpdateThread;
				_cacheUpdateThread = null;
				// The field is cleared before the abort, so the loop test in CacheUpdateThreadMain
				// also ends the thread.
				kill.Abort ();
			}
			// After disposal, any call that locks _pages throws, since a null reference cannot be
			// locked.
			_pages = null;
			_impl.Dispose ();
		}
		#endregion
		
		/// <summary>
		/// Keeps letters and digits, turns every other character into "-" and its hex code
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		internal static string EscapePageName (string str)
		{
			StringBuilder retval = new StringBuilder (str.Length + 32);
			foreach (char c in str) {
				if (Char.IsLetterOrDigit (c)) {
					retval.Append (c);
				} else {
					// e.g. a space becomes "-20"; a character above code 255 takes four hex
					// digits behind "--", e.g. "\u20ac" becomes "--20ac".
					retval.Append (String.Format (c > 0xff ? "--{0:x4}" : "-{0,2:x}", (int) c));
				}
			}
		 	return retval.ToString ();
		}

		/// <summary>
		/// Does the opposite
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		internal static string UnescapePageName (string str)
		{
			StringBuilder retval = new StringBuilder (str.Length);
			int i = 0;
			while (i < str.Length) {
				if (str[i] == '-') {
					// Each "-" must be followed by exactly two hex digits, or by "-" and four,
					// as EscapePageName writes them; a "-" near the end of the string throws.
					bool wide = str[i + 1] == '-';
					retval.Append ((char) int.Parse (wide ? str.Substring (i + 2, 4) : str.Substring (i + 1, 2), NumberStyles.HexNumber));
					i += wide ? 6 : 3;
				} else {
					retval.Append (str[i++]);
				}
			}
			return retval.ToString ();
		}
		#endregion
		
		#region Cache update thread
		void CacheUpdateThreadMain ()
		{
			// The first refresh is delayed by two seconds after construction.
			Thread.Sleep (TimeSpan.FromSeconds (2));
			while (_cacheUpdateThread != null) {
				try {
					if (_hadRepositoryError) {
						Thread.Sleep (_autoUpdateCacheErrorWaitTime);
						// After an error, the thread waits the error wait time and checks that the
						// repository is reachable before it tries a refresh again.
						if (!_impl.IsRepositoryAccessible) {
							_hadRepositoryError = true;
							continue;
						} else {
							_hadRepositoryError = false;
						}
					}
					TimeSpan waitForNext = UpdatePageCache (false);
					Thread.Sleep (waitForNext);
				} catch (ThreadAbortException) {
					break;
				} catch (Exception ex) {
					Log.Write (LogLevel.WARNING, "Repository cache update thread exception: {0}", ex);
				}
			}
		}

		/// <summary>
		/// Generate a PageCreated event
		/// </summary>
		/// <param name="pageInfo"></param>
		/// <param name="createdBySelf"></param>
		void DoPageCreated (PageInfo pageInfo, bool createdBySelf)
		{
			if (PageCreated != null)
				PageCreated (pageInfo, createdBySelf);
		}
		/// <summary>
		/// Generate a PageDeleted event
		/// </summary>
		/// <param name="pageInfo"></param>
		/// <param name="deletedBySelf"></param>
		void DoPageDeleted (PageInfo pageInfo, bool deletedBySelf)
		{
			if (PageDeleted != null)
				PageDeleted (pageInfo, deletedBySelf);
		}
		/// <summary>
		/// Generate a RepositoryCondition event
		/// </summary>
		/// <param name="isOk">Is server reporting true</param>
		/// <param name="ex">Exception (if not null)</param>
		void DoRepositoryCondition (bool isOk, Exception ex)
		{
			// Every outcome sets the flag, so a single successful call clears an earlier error.
			_hadRepositoryError = !isOk;
			if (_hadRepositoryError) {
				Log.Write (LogLevel.WARNING, "Repository Error: {0}", ex);
			}
			if (RepositoryCondition != null) {
				RepositoryCondition (isOk, ex);
			}
		}
		/// <summary>
		/// Generate a RepositoryCondition event with isOk=true
		/// </summary>
		void DoRepositoryConditionOk ()
		{
			DoRepositoryCondition (true, null);
		}
		#endregion
		
		/// <summary>
		/// Respond to disposal of PageStream
		/// </summary>
		class PageStream : StreamWrapper
		{
			public PageStream (Stream inner, PageInfo page, Repository repo) : base (inner, false, true, false)
			{
				_repo = repo;
				_page = page;
			}
			public override void Close ()
			{
				if (_closed)
					return;
				_closed = true;
				base.Close ();
				// The base stream is closed before the page is recorded; the inner stream is still
				// passed on for the implementation to finish the page.
				_repo.EndPageWrite (_page, _inner);
			}
			Repository _repo;
			PageInfo _page;
			bool _closed;
		}
	}
}
