using System;
using System.Collections;
using System.IO;
using System.Text;
using VaultLib;		// VaultClientNetLib

namespace VaultClientOperationsLib
{
	/// <summary>
	/// Expand Vault keywords in strings.
	/// </summary>
	public class KeywordExpander
	{
		#region "Keyword constants"
		public const string Archive		= "Archive" ;
		public const string Author		= "Author" ;
		public const string Date		= "Date" ;
		public const string Header		= "Header" ;
		public const string History		= "History" ;
		public const string JustDate	= "JustDate" ;
		public const string Log			= "Log" ;
		public const string Logfile		= "Logfile" ;
		public const string Modtime		= "Modtime" ;
		public const string Revision	= "Revision" ;
		public const string UTCDate		= "UTCDate" ;
		public const string UTCModtime	= "UTCModtime" ;
		public const string Workfile	= "Workfile" ;
		public const string NoKeywords	= "NoKeywords" ;

		/// <summary>
		/// Keyword names longer than this many characters, counting neither delimiter, cannot be
		/// any of the constants above; "UTCModtime" and "NoKeywords" are exactly ten.
		/// </summary>
		public const int MaxLength		= 10 ;	// Not including '$''s
		#endregion

		/// <summary>
		/// Given a keyword name (kw), fill an expansion string (in - output, may be null).
		/// </summary>
		public static bool Expand(string kw, ClientInstance ci, ChangeSetItem csi, ref string expand, ref ArrayList extra)
		{
			// Expand returns true for every name except NoKeywords, including names it does not
			// recognise, which come back with expand left null. Callers must check IsKeyword first
			// if unknown names matter.
			bool bHandled = true ;
			// expand is cleared on entry, so keywords that only add to extra (none here) or the
			// default case always return null rather than a stale value.
			expand = null ;

			switch(kw)
			{
				case Archive:
				case Logfile:
					//
					// Full path to the archive relative to the server configuration
					//
					// Archive (Logfile): $/VCTest/Folder5/File3.cpp
					//
					if (csi.DisplayRepositoryPath[0] == '$')
					{
						expand = csi.DisplayRepositoryPath.Substring(1);
					}
					else
					{
						expand = (string)csi.DisplayRepositoryPath.Clone();
					}
					break ;

				case Author:
					//
					// Name of the client that committed the change.
					//
					expand = (string)ci.Connection.Username.Clone() ;
					break ;

				case Date:
					//
					// Date that the archive was committed (including time zone); $Date: 2005-09-18 00:15:38+04:30 $.
					//
					// Date: 2005-09-18 00:15:38+04:30
					//
					expand = csi.Time.ToString("yyyy\\-MM\\-dd HH\\:mm\\:sszzz") ;
					break ;

				case Header:
					//
					// Text that looks similar to the output of the $Log and $Date keywords; $Header: 
					// logfile, version, date and time of check in (including time zone), committer $ .
					//
					// Header:
					// $/VCTest/Folder5/File3.cpp   1   2005-09-18 00:15:38+04:30   (user)
					// 
					{
						StringBuilder sb = new StringBuilder() ;
						if (csi.DisplayRepositoryPath[0] == '$')
						{
							sb.Append(csi.DisplayRepositoryPath.Substring(1)) ;
						}
						else
						{
							sb.Append(csi.DisplayRepositoryPath) ;
						}
						sb.Append("   ") ;

						//
						// Get version of server file.  We have to add 1 because we're expanding
						//	keywords on a cache set that hasn't happened yet.
						//
						long lVersion = 1 ;
						// The tree cache holds the version before this commit, so the expanded
						// number is cache version + 1. A file not yet in the cache (a new add) is
						// taken as version 1.
						VaultClientFile cachefile = ci.TreeCache.Repository.Root.FindFileRecursive(csi.DisplayRepositoryPath) ;
						if (cachefile != null)
						{
							lVersion = cachefile.Version + 1 ;
						}
						sb.Append(lVersion.ToString()) ;
						sb.Append("   ") ;
						sb.Append(csi.Time.ToString("yyyy\\-MM\\-dd HH\\:mm\\:sszzz")) ;

						sb.Append("   ") ;
						sb.Append(ci.Connection.Username) ;

						expand = sb.ToString() ;
					}
					break ;

				case History:
					//
					// Text that contains the comments with prepended with the header information from 
					// the $Header keyword.
					//
					// History:
					// $/VCTest/Folder5/File3.cpp   1   2005-09-18 00:15:38+04:30   (user)
					//
					// (comment lines...)
					//
					{
						if (csi.DisplayRepositoryPath[0] == '$')
						{
							expand = csi.DisplayRepositoryPath.Substring(1) ;
						}
						else
						{
							expand = (string)csi.DisplayRepositoryPath.Clone() ;
						}

						//
						// Get version of server file.  We have to add 1 because we're expanding
						//	keywords on a cache set that hasn't happened yet.
						//
						long lVersion = 1 ;
						VaultClientFile cachefile = ci.TreeCache.Repository.Root.FindFileRecursive(csi.DisplayRepositoryPath) ;
						if (cachefile != null)
						{
							lVersion = cachefile.Version + 1 ;
						}

						// History and Log write their multi-line body into extra, which the caller
						// supplies and must not pass as null. Each line is wrapped in one leading
						// and one trailing space.
						extra.Add(" ") ;
						extra.Add(String.Format(" ****************** Version {0} ****************** ", lVersion)) ;
						extra.Add(
							String.Format(" User: {0}   Date: {1}   Time: {2} ",
							ci.Connection.Username,
							csi.Time.ToString("yyyy\\-MM\\-dd"),
							csi.Time.ToString("HH\\:mm\\:sszzz"))) ;
						// With no cache entry, the folder is derived from the path with its '$'
						// removed. GetDirectoryName returns backslashes on Windows, so they are
						// turned back into repository slashes, e.g. "/VCTest/Folder5".
						if (cachefile == null)
						{
							extra.Add(
								String.Format(" Updated in: {0} ",
								Path.GetDirectoryName(expand).Replace('\\', '/'))) ;
						}
						else
						{
							if (cachefile.Parent.FullPath[0] == '$')
							{
								extra.Add(
									String.Format(" Updated in: {0} ",
									cachefile.Parent.FullPath.Substring(1))) ;
							}
							else
							{
								extra.Add(
									String.Format(" Updated in: {0} ",
									cachefile.Parent.FullPath)) ;
							}
						}
						// A comment on the item wins over the change set's interactive comment.
						// Either one is trimmed, so leading and trailing blank lines never become
						// empty output lines.
						string sComment = string.Empty ;
						if (csi.Comment != null && csi.Comment.Length > 0)
						{
							sComment = (string)csi.Comment.Trim().Clone() ;
						}
						else if (ci.InternalChangeSet_GetComment() != null && ci.InternalChangeSet_GetComment().Length > 0)
						{
							// Use interactive comment.
							sComment = (string)ci.InternalChangeSet_GetComment().Trim().Clone() ;
						}

						// This loop wraps the comment at 76 characters. Within each 76-character
						// window an embedded CR or LF ends the line first. Otherwise the line
						// breaks after the last space, or at exactly 76 characters when there is
						// no space.
						int i = 0 ;
						while (i < sComment.Length)
						{
							// The count is capped at the characters left, so IndexOfAny never
							// scans past the end of the string.
							int j = sComment.IndexOfAny(new char[]{'\r', '\n'}, i, ((i + 76) > sComment.Length) ? (sComment.Length - i) : (76)) ;
							if (j == -1)
							{
								// no EOL
								if (i + 76 > sComment.Length)
								{
									// end of comment: we're done
									extra.Add(String.Format(" {0} ", sComment.Substring(i))) ;
									i = sComment.Length ;
								}
								else
								{
									// Find last space before line length.
									// If no spaces, break ugly at line length.
									// If there are spaces, put break there.

									// Search one less than line length so we include spaces on line break.
									int k = sComment.LastIndexOf(' ', i + 76 - 1, 76) ;
									if (k == -1)
									{
										// No loose spaces, break ugly at linelength
										extra.Add(String.Format(" {0} ", sComment.Substring(i, (i + 76 > sComment.Length ? sComment.Length - i : 76)))) ;
										i += 76 ;
									}
									else
									{
										// Break at found space and continue
										extra.Add(String.Format(" {0} ", sComment.Substring(i, k - i + 1).TrimEnd(new char[]{}))) ;
										i = k + 1 ;
									}
								}
							}
							else
							{
								// The substring includes the CR or LF itself; TrimEnd with an
								// empty array strips trailing whitespace, so the newline and any
								// trailing spaces drop off.
								extra.Add(String.Format(" {0} ", sComment.Substring(i, j - i + 1).TrimEnd(new char[]{}))) ;
								// j is never the last index here, because the comment was trimmed
								// and cannot end in CR, so j + 1 is always in range. A CRLF pair
								// is consumed as one break.
								if (sComment[j] == '\r' && sComment[j + 1] == '\n')
								{
									i = j + 2 ;	
								}
								else
								{
									i = j + 1 ;
								}
							}
						}
					}
					break ;

				case JustDate:
					//
					// Date that the archive was committed; $JustDate: 2005-09-17 $.
					//
					// JustDate: 2005-09-17
					//
					expand = csi.Time.ToString("yyyy\\-MM\\-dd") ;
					break ;

				case Log:
					//
					// Text that contains the comment of this commit, preceded by revision, date 
					// and committer information.
					//
					// Log:
					// $/VCTest/Folder5/File3.cpp
					// 
					// Revision: 1   Date: 2005-09-18 00:15:38Z   User: (user)
					//
					// (comment lines...)
					//
					{
						if (csi.DisplayRepositoryPath[0] == '$')
						{
							expand = csi.DisplayRepositoryPath.Substring(1) ;
						}
						else
						{
							expand = (string)csi.DisplayRepositoryPath.Clone() ;
						}

						//
						// Get version of server file.  We have to add 1 because we're expanding
						//	keywords on a cache set that hasn't happened yet.
						//
						long lVersion = 1 ;
						VaultClientFile cachefile = ci.TreeCache.Repository.Root.FindFileRecursive(csi.DisplayRepositoryPath) ;
						if (cachefile != null)
						{
							lVersion = cachefile.Version + 1 ;
						}

						extra.Add(" ") ;
						extra.Add(
							String.Format(" Revision: {0}   Date: {1}   User: {2} ",
							lVersion,
							csi.Time.ToUniversalTime().ToString("yyyy\\-MM\\-dd HH\\:mm\\:ss\\Z"),
							ci.Connection.Username)) ;
						string sComment = string.Empty ;
						if (csi.Comment != null && csi.Comment.Length > 0)
						{
							sComment = (string)csi.Comment.Trim().Clone() ;
						}
						else if (ci.InternalChangeSet_GetComment() != null && ci.InternalChangeSet_GetComment().Length > 0)
						{
							// Use interactive comment.
							sComment = (string)ci.InternalChangeSet_GetComment().Trim().Clone() ;
						}

						int i = 0 ;
						while (i < sComment.Length)
						{
							int j = sComment.IndexOfAny(new char[]{'\r', '\n'}, i, ((i + 76) > sComment.Length) ? (sComment.Length - i) : (76)) ;
							if (j == -1)
							{
								// no EOL
								if (i + 76 > sComment.Length)
								{
									// end of comment: we're done
									extra.Add(String.Format(" {0} ", sComment.Substring(i))) ;
									i = sComment.Length ;
								}
								else
								{
									// Find last space before line length.
									// If no spaces, break ugly at line length.
									// If there are spaces, put break there.

									// Search one less than line length so we include spaces on line break.
									int k = sComment.LastIndexOf(' ', i + 76 - 1, 76) ;
									if (k == -1)
									{
										// No loose spaces, break ugly at linelength
										extra.Add(String.Format(" {0} ", sComment.Substring(i, (i + 76 > sComment.Length ? sComment.Length - i : 76)))) ;
										i += 76 ;
									}
									else
									{
										// Break at found space and continue
										extra.Add(String.Format(" {0} ", sComment.Substring(i, k - i + 1).TrimEnd(new char[]{}))) ;
										i = k + 1 ;
									}
								}
							}
							else
							{
								extra.Add(String.Format(" {0} ", sComment.Substring(i, j - i + 1).TrimEnd(new char[]{}))) ;
								if (sComment[j] == '\r' && sComment[j + 1] == '\n')
								{
									i = j + 2 ;	
								}
								else
								{
									i = j + 1 ;
								}
							}
						}
					}
					break ;

				case Modtime:
					//
					// Modification time (including time zone) of the file when it was checked in; $Modtime: 
					// 2005-09-18 00:15:38+04:30 $.
					//
					// Modtime: 2005-09-18 00:15:38+04:30
					//
					{
						// Modtime falls back to the commit time whenever the file is not cached,
						// has no working folder or has no working file name. Only a resolved local
						// file gives its own last-write time.
						VaultClientFile csifile = ci.TreeCache.Repository.Root.FindFileRecursive(csi.DisplayRepositoryPath) ;
						if (csifile == null)
						{
							expand = csi.Time.ToString("yyyy\\-MM\\-dd HH\\:mm\\:sszzz") ;
							break ;
						}
						
						WorkingFolder wf = ci.GetWorkingFolder(csifile) ;
						if (wf == null)
						{
							expand = csi.Time.ToString("yyyy\\-MM\\-dd HH\\:mm\\:sszzz") ;
							break ;
						}

						string diskFile = wf.GetWorkingFilename(csifile) ;
						if (diskFile == null || diskFile.Length <= 0)
						{
							expand = csi.Time.ToString("yyyy\\-MM\\-dd HH\\:mm\\:sszzz") ;
							break ;
						}

						// get file date
						expand = File.GetLastWriteTime(diskFile).ToString("yyyy\\-MM\\-dd HH\\:mm\\:sszzz") ;
					}
					break ;

				case Revision:
					//
					// Revision number of the commit; $Revision: 1 $.
					//
					// Revision: 1
					//
					{
						//
						// Get version of server file.  We have to add 1 because we're expanding
						//	keywords on a cache set that hasn't happened yet.
						//
						long lVersion = 1 ;
						VaultClientFile cachefile = ci.TreeCache.Repository.Root.FindFileRecursive(csi.DisplayRepositoryPath) ;
						if (cachefile != null)
						{
							lVersion = cachefile.Version + 1 ;
						}

						expand = lVersion.ToString() ;
					}
					break ;

				case UTCDate:
					//
					// Date and time that the archive was committed (UTC); $UTCDate: 2005-09-17 19:45:38Z $.
					//
					// UTCDate: 2005-09-17 19:45:38Z
					//
					expand = csi.Time.ToUniversalTime().ToString("yyyy\\-MM\\-dd HH\\:mm\\:ss\\Z") ;
					break ;

				case UTCModtime:
					//
					// Modification time (UTC) of the file when it was checked in; $UTCModtime: 2005-09-17 19:45:38Z $.
					//
					// UTCModtime: 2005-09-17 19:45:38Z
					//
					{
						VaultClientFile csifile = ci.TreeCache.Repository.Root.FindFileRecursive(csi.DisplayRepositoryPath) ;
						if (csifile == null)
						{
							expand = csi.Time.ToUniversalTime().ToString("yyyy\\-MM\\-dd HH\\:mm\\:ss\\Z") ;
							break ;
						}

						WorkingFolder wf = ci.GetWorkingFolder(csifile) ;
						if (wf == null)
						{
							expand = csi.Time.ToUniversalTime().ToString("yyyy\\-MM\\-dd HH\\:mm\\:ss\\Z") ;
							break ;
						}

						string diskFile = wf.GetWorkingFilename(csifile) ;
						if (diskFile == null || diskFile.Length <= 0)
						{
							expand = csi.Time.ToUniversalTime().ToString("yyyy\\-MM\\-dd HH\\:mm\\:ss\\Z") ;
							break ;
						}

						// get file date
						expand = File.GetLastWriteTime(diskFile).ToUniversalTime().ToString("yyyy\\-MM\\-dd HH\\:mm\\:ss\\Z") ;
					}
					break ;

				case Workfile:
					//
					// Filename specified in the repository, not the CS_WORK_FOLDER; $Workfile: File3.cpp $.
					//
					// Workfile: File3.cpp
					//
					expand = (string)csi.DisplayName.Clone() ;
					break ;

				case NoKeywords:
					//
					// NoKeywords turns off keyword expansion for a file.
					//
					// NoKeywords:
					//
					bHandled = false ;		// This is handled at a higher level.
					break ;

				default:
					//
					// Not handled or shouldn't happen.
					//
					break ;
			}

			return bHandled ;
		}

		/// <summary>
		/// IsKeyword must list the same names as Expand's cases. A constant added in one place and
		/// not the other makes Expand return true with a null expansion, or leaves a keyword
		/// unrecognised.
		/// </summary>
		public static bool IsKeyword(string kw)
		{
			bool bHandled = false ;
			switch(kw)
			{
				case Archive:
				case Author:
				case Date:
				case Header:
				case History:
				case JustDate:
				case Log:
				case Logfile:
				case Modtime:
				case Revision:
				case UTCDate:
				case UTCModtime:
				case Workfile:
				case NoKeywords:
					bHandled = true ;
					break ;

				default:
					break ;
			}

			return bHandled ;
		}
	}
}
