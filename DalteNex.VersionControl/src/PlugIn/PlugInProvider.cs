/*
 * Adapts a scriptable plug-in to the provider interface by forwarding listing, path-mapping and
 * history queries to the configuration held by the connection. A PlugInConnection must be assigned
 * through Connection before the path and listing members are used, since they read its
 * Configuration. Listings come back from the configuration as enumerators. File history arrives as
 * an XML stream, which LoadProviderFileMetaDataInDirectory walks to build version collections for
 * the matching files. The write operations throw NotImplementedException, and several queries
 * return fixed or empty results.
 */
using System;
using System.Collections.Specialized;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Windows.Forms;

using DalteNex.Util;

namespace DalteNex.VersionControl.PlugIn
{
  public class PlugInProvider : IProviderInteractive
  {
    private PlugInConnection _connection;

    public string Name
    {
      get
      {
        // Falls back to a fixed name until a connection is set.
        return (_connection == null) ? "PlugIn" : _connection.Configuration.Title;
      }
    }

    public string NameToken
    {
      get
      {
        return "plugin";
      }
    }

    public int NumWorkerThreads
    {
      get
      {
        return 10;
      }
    }

    public bool HasCompleteHistory
    {
      get
      {
        return true;
      }
    }

    public bool changeIDsAreMeaningful
    {
      get
      {
        return false;
      }
    }

    public IProviderConnectionParameters Connection
    {
      get
      {
        return _connection;
      }
      set
      {
        // The cast throws InvalidCastException for any other connection type; null is accepted.
        _connection = (PlugInConnection)value;
      }
    }

    public IConnectionEditor ConnectionEditor
    {
      get
      {
        return new PlugInConnectionUI();
      }
    }

    public IProviderFile CreateIProviderFile(string serverPath)
    {
      return new PlugInFile(_connection, serverPath);
    }

    public string MapServerPathToLocalPath(string serverPath)
    {
      // Returns null when the configuration has no local paths.
      return (_connection.Configuration.HasLocalPaths) ? _connection.Configuration.ServerToLocalPath(serverPath) : null;
    }

    /// <summary>
    /// Maps the given path through LocalToServerPath into a one-item list, or returns an empty list
    /// when the configuration has no local paths.
    /// </summary>
    public StringCollection MapLocalPathToServerPath(string serverPath)
    {
      if (_connection.Configuration.HasLocalPaths)
      {
        StringCollection list = new StringCollection();
        list.Add(_connection.Configuration.LocalToServerPath(serverPath));
        return list;
      }
      return new StringCollection();
    }

    public string ServerRootPath
    {
      get
      {
        return _connection.Configuration.RootServerPath;
      }
    }

    public bool PathExists(string serverPath)
    {
      // The scripts list a folder's files and its folders apart (EnumerateServerPaths takes one
      // kind at a time), so both lists of the parent are searched; a failing script means no.
      try
      {
        string parentPath = FileSystem.GetParentPath(serverPath);
        // A match requires exact string equality, so a listed path must equal serverPath character
        // for character.
        foreach (IEnumerator en in new IEnumerator[] { _connection.Configuration.ListFiles(parentPath, false), _connection.Configuration.ListDirectories(parentPath) })
          while (en.MoveNext())
            if ((string)en.Current == serverPath) return true;
      }
      catch
      {
      }
      return false;
    }

    public IEnumerator EnumerateServerPaths(string serverRootPath, bool recursive,
                                            bool includeDirectories, bool includeFiles,
                                            DateTime earliestTime, DateTime latestTime)
    {
      // Only two combinations are supported: directories alone without recursion, or files alone
      // with or without recursion. The time range is ignored, and any other combination, including
      // both kinds together, throws.
      if (includeDirectories && (!includeFiles) && (!recursive))
      {
        return _connection.Configuration.ListDirectories(serverRootPath);
      }
      else if (includeFiles && (!includeDirectories))
      {
        return _connection.Configuration.ListFiles(serverRootPath, recursive);
      }
      throw new ApplicationException(string.Format("Scriptable plug-ins cannot enumerate: {0}, {1}, {2}, {3}, {4}, {5}",
                                                   serverRootPath, recursive,
                                                   includeDirectories, includeFiles,
                                                   earliestTime, latestTime));
    }

    /// <summary>
    /// Always empty, so no path is ever reported as modified.
    /// </summary>
    public IEnumerator EnumerateModifiedServerPaths(string serverRootPath, bool recursive)
    {
      return new ArrayList().GetEnumerator();
    }

    public void LoadProviderFileMetaDataInDirectory(ProviderFileCollectionReadOnly files,
                                                    string serverDirectory,IProgressProvider progress)
    {
      // Collects the names of the files to ask the script about, in collection order.
      string[] serverPaths = new string[files.Count];
      for (int i = 0; i < serverPaths.Length; i++)
      {
        serverPaths[i] = files[i].Name;
      }
      XmlReader reader = _connection.Configuration.GetFileChanges(serverDirectory, serverPaths);
      // A null reader means there is no history. The outer loop scans for file elements and skips
      // those missing from the collection; the children of a skipped file are then read as
      // ordinary nodes and ignored.
      while ((reader != null) && reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "file"))
        {
          string value;
          Log.Write (LogLevel.DEBUG,"path: {0}",reader.GetAttribute("name"));
          ProviderFile pvi = files.FindByServerPath(reader.GetAttribute("name"));
          if (pvi != null)
          {
            Log.Write (LogLevel.DEBUG,"\twe have that file");
            // A self-closing file element has no changes, but its empty version list is still
            // applied below.
            bool isEmptyFile = reader.IsEmptyElement;
            // Counts the changes within this file from 1 in document order; each count becomes the
            // sequence part of that change's PlugInVersionNumber.
            int number = 0;
            ProviderFileVersionCollection versions = new ProviderFileVersionCollection();
            while (!isEmptyFile && reader.Read())
            {
              if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "file"))
              {
                break;
              }
              if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "change"))
              {
                string fileversion = reader.GetAttribute("file-version");
                ++number;
                Change c = new Change();
                value = reader.GetAttribute("author");
                if (value != null)
                {
                  c.Author = value;
                }
                value = reader.GetAttribute("date");
                if (value != null)
                {
                  // Dates are parsed with the invariant culture and converted to UTC.
                  c.TimeStampGmt = DateTime.Parse(value, CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.AdjustToUniversal);
                }
                // A missing id, and one that Parse.ToInteger can't read, fall back to a hash of
                // the change's text; that hash is taken before Message is set below.
                value = reader.GetAttribute("id");
                if (value != null)
                {
                  c.Id = Parse.ToInteger(value, c.ToString().GetHashCode());
                }
                else
                {
                  c.Id = c.ToString().GetHashCode();
                }
                // ReadString consumes the change element's text, and the loop then continues with
                // the next node inside the file element.
                c.Message = reader.ReadString();
                Log.Write (LogLevel.DEBUG,"\tloaded change {0} - {1}, {2}, {3}",c.Id,c.TimeStampGmt,c.Author,c.Message);
                versions.Add(new ProviderFileVersion(pvi, new PlugInVersionNumber(number, fileversion), c));
              }
            }
            pvi.ProviderUpdateVersions(versions, PlugInVersionNumber.Local);
          }
        }
      }
    }

    public void LoadProviderFileVersionsInDirectory(ProviderFileCollectionReadOnly files,
                                                    string serverDirectory, IProgressProvider progress)
    {
    }

    /// <summary>
    /// Returns null, not an empty list.
    /// </summary>
    public StringCollection GetUserList(bool force, IProgressProvider progress)
    {
      return null;
    }

    public void Commit(ProviderFileCollectionReadOnly files, string comment,
                       bool leaveCheckedOut, bool commitUnmodifiedFiles, IProgressProvider progress)
    {
      throw new NotImplementedException("Plug-in Commit not yet implemented");
    }

    public void Revert(ProviderFileCollectionReadOnly files)
    {
      throw new NotImplementedException("Plug-in Revert not yet implemented");
    }

    public void BringUpToDate(string[] directories, bool recursive, 
      bool overwriteLocalChanges, IProgressProvider progress)
    {
      throw new NotImplementedException("Plug-in BringUpToDate not yet implemented");
    }
  }
}
