/*
 * Represents one Subversion item by URL for the provider layer, answering type, state and revision
 * questions from an SvnEntry and an SvnStatus that are attached after construction through
 * SetEntry and SetStatus. Until those are set, the file counts as not controlled, unmodified and
 * in normal state, unless IsControlled is set. Content and info requests run svn commands through
 * the shared connection, writing either to a file or to a returned string.
 */
using System;
using System.IO;
using DalteNex.Util;

namespace DalteNex.VersionControl.Subversion
{
	internal class SvnFile : IProviderFile
	{
		public SvnFile(SvnConnection conn, string url)
		{
			_conn = conn;
			_url = url;
		}


		internal void SetEntry(SvnEntry entry)
		{
			_entry = entry;
		}


		internal void SetStatus(SvnStatus status)
		{
			_status = status;
		}


		/// <summary>
		/// False for uncontrolled items and for statuses with any NotLoggableMask bit; true when no
		/// status is known.
		/// </summary>
		internal bool IsLoggable
		{
			get
			{
				if (Type == ProviderFileType.NotControlled)
				{
					return false;
				}
				if (_status == null)
				{
					return true;
				}
				if ( (_status.LocalState & SvnStatusLocalState.NotLoggableMask) != 0 )
				{
					return false;
				}
				return true;
			}
		}


        #region IProviderFile Members

        public string FullName
        {
            get { return _url; }
        }

        public bool AreServerPathsEqual(string path1, string path2)
        {
            // Exact, case-sensitive string comparison.
            return path2 == path1;
        }

        public string Name
        {
            // Takes the part after the last slash of the URL, so ".../trunk/a.txt" gives "a.txt".
            get { return Path.GetFileName(FullName); }
        }

        public string Username
        {
            get { return _conn.LocalUser; }
        }

        public IProviderFileVersionNumber LocalRevision
        {
            get 
            { 
                if (_entry != null)
                {
                    return new SvnVersionNumber(_entry.CurrentRevision, this.FullName);
                }
                return null;
            }
        }

        public ProviderFileType Type
        {
            get
            {
                // An item marked controlled but with no entry falls through to the Binary branch.
                if (_entry == null && !_isControlled)
                {
                    return ProviderFileType.NotControlled;
                }
                else if (_entry != null && _entry.Kind == SvnEntryKind.Directory)
                {
                    return ProviderFileType.Directory;
                }
                else
                {
                    // Every controlled non-directory is reported as Binary.
                    return ProviderFileType.Binary;
                }
            }
        }
        public bool IsControlled
        {
            set { _isControlled = value; }
        }

        public string TypeScm
        {
            get { return null; }
        }

        public string LocalPath
        {
            // The local path comes from the connection's project map applied to the URL.
            get { return _conn.ProjectLocalPathMap.MapFrom1( this.FullName ); }
        }

        /// <summary>
        /// Depends only on the attached status; the file and checkContents arguments are not used.
        /// </summary>
        public bool IsLocallyModified( ProviderFile file, bool checkContents )
        {
            if (_status == null)
            {
                return false;
            }
            return (_status.LocalState & SvnStatusLocalState.LocallyChangedMask) != 0;
        }

        public ProviderFileState State
        {
            get
            {
                if (_status == null)
                {
                    return ProviderFileState.Normal;
                }
                // The order sets priority: a status with both Adding and Deleting bits reports
                // Adding.
                if ( ( _status.LocalState & SvnStatusLocalState.Adding ) != 0 )
                {
                    return ProviderFileState.Adding;
                }
                else if ( ( _status.LocalState & SvnStatusLocalState.Deleting ) != 0 )
                {
                    return ProviderFileState.Deleting;
                }
                else if ( ( _status.LocalState & ( SvnStatusLocalState.Unknown | SvnStatusLocalState.Uncontrolled | SvnStatusLocalState.Missing ) ) != 0 )
                {
                    return ProviderFileState.Unknown;
                }

                return ProviderFileState.Normal;
            }
        }

        public void LoadVersion( string path, IProviderFileVersionNumber version )
        {
            // Throws InvalidCastException if the version is not an SvnVersionNumber.
            SvnVersionNumber ver = (SvnVersionNumber)version;
            string url = SvnClientProcessManager.UsesLegacyPaths ? ver.LegacyUrl : ver.ServerUrl;
            // A null or empty URL for the chosen path style falls back to this file's URL.
            if (url == null || url.Length == 0)
            {
                url = this.FullName;
            }
            // Writes the content at that revision, using TreeId as the revision number, to the
            // given path.
            _conn.ExecuteCommandToFile( path, new string[] { "cat", "--non-interactive", "--revision", ver.TreeId.ToString(), url }, true );
        }

        public string Info()
        {
            return _conn.ExecuteCommandToString( new string[] { "info", FullName }, false );
        }

        public void UpdateDifferences( ProviderFile file, ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress )
        {
            file.UpdateDifferencesByCompleteVersions( versions, progress );
        }

        public int CompareVersions( IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2 )
        {
            SvnVersionNumber ver1 = (SvnVersionNumber) r1;
            SvnVersionNumber ver2 = (SvnVersionNumber)r2;
            // Ordinals decide first, so 5 against 3 gives 2; only equal ordinals go on to compare
            // LegacyUrl text.
            int ret = ver1.Ordinal - ver2.Ordinal;
            if ( ret == 0 )
            {
                ret = ver1.LegacyUrl.CompareTo( ver2.LegacyUrl );
            }
            return ret;
        }

        public bool InSameBranch( IProviderFileVersionNumber ver, IProviderFileVersionNumber branch )
        {
            // Every version is treated as being on the same branch.
            return true;
        }

        #endregion

		private SvnConnection _conn;
		private string _url;
		private SvnEntry _entry;
		private SvnStatus _status;
        private bool _isControlled;
    }
}
