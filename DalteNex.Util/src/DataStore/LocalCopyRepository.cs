/*
 * Presents a local repository as the working store while keeping it merged with a remote one.
 * Reads, writes and deletes go only to the local repository. The remote supplies the display
 * title, takes part in Optimize, and is reconciled with the local copy through
 * Repository.MergeRepositories whenever either side reports a page list update. The constructor
 * subscribes to events on both repositories, and Dispose disposes both.
 */
namespace DalteNex.Util.DataStore {
    using System;
    using System.IO;

    public class LocalCopyRepository : IRepositoryImplementation, IDisposable {
        private Repository _remote;
        private Repository _local;
        /// <summary>
        /// Latest condition reported by each repository's RepositoryCondition event, together with
        /// the exception that came with it.
        /// </summary>
        private bool _localOk, _remoteOk;
        private Exception _localEx, _remoteEx;

        public LocalCopyRepository(Repository local, Repository remote) {
            _remote = remote;
            // Both repositories share the PageCreated and PageDeleted handlers, while condition
            // and list-update events get a handler per side.
            _remote.PageCreated += new Repository.PageCreatedHandler(PageCreated);
            _remote.PageDeleted += new Repository.PageDeletedHandler(PageDeleted);
            _remote.RepositoryCondition += new Repository.RepositoryConditionHandler(RepositoryConditionRemote);
            _remote.PageListUpdated += new Repository.PageListUpdateHandler(PageListUpdatedRemote);
            _local = local;
            _local.PageCreated += new Repository.PageCreatedHandler(PageCreated);
            _local.PageDeleted += new Repository.PageDeletedHandler(PageDeleted);
            _local.RepositoryCondition += new Repository.RepositoryConditionHandler(RepositoryConditionLocal);
            _local.PageListUpdated += new Repository.PageListUpdateHandler(PageListUpdatedLocal);
        }

        public void Dispose() {
            _remote.Dispose();
            _local.Dispose();
        }

        // ======================================================================
        // INTERFACE: IRepositoryImplementation

        public string DisplayTitle {
            get {
                return _remote.DisplayTitle;
            }
        }

        public bool IsRepositoryAccessible {
            get {
                // The whole idea is to be able to continue operating through networking loss.
                return true;
            }
        }

        public PageInfoCollectionReadOnly GetPageInfos() {
            return _local.GetPageList(Int32.MaxValue, /* use all */ null /* ignore thread caching */);
        }

        public Stream LoadPageContent(PageInfo pageInfo) {
            return _local.LoadPageStream(pageInfo);
        }

        public Stream StartPageCreate(PageInfo pageInfo) {
            // Page creation runs entirely through the writer the local repository returns, and
            // EndPageCreate below does no further work.
            return _local.GetPageWriter(pageInfo.Name);
        }

        public void EndPageCreate(PageInfo pageInfo, Stream s) {
        }

        public void DeletePageByName(string pageName) {
            _local.DeletePage(pageName);
        }

        public bool CopyPage(PageInfo dst, PageInfo src) {
            // Always reports copying as unsupported, without touching either repository.
            return false;
        }

        public void Optimize() {
            // Local first, then remote; an exception from the local side skips the remote
            // optimization.
            _local.Optimize();
            _remote.Optimize();
        }

        // ======================================================================
        // PRIVATE METHODS

        private void PageCreated(PageInfo pageInfo, bool createdBySelf) {
        }

        private void PageDeleted(PageInfo pageInfo, bool deletedBySelf) {
        }

        private void RepositoryConditionLocal(bool isOk, Exception ex) {
            _localOk = isOk;
            _localEx = ex;
        }

        private void RepositoryConditionRemote(bool isOk, Exception ex) {
            _remoteOk = isOk;
            _remoteEx = ex;
        }

        private void PageListUpdatedLocal(int currNumPages, int numAdditions, int numDeletions) {
            // Either side's update makes the same call with the remote repository passed first, so
            // the merge arguments do not depend on which side changed.
            Repository.MergeRepositories(_remote, _local);
        }

        private void PageListUpdatedRemote(int currNumPages, int numAdditions, int numDeletions) {
            Repository.MergeRepositories(_remote, _local);
        }
    }
}
