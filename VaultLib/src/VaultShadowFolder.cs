/*
 * Holds one pairing of a repository folder with a disk folder, plus a repository ID, a read-only
 * flag, an ID and two hashes. XML serialization keeps only the repository ID, read-only flag and
 * both folder paths, because the ID and hash properties are XmlIgnore.
 */
using System;
using System.Xml.Serialization;

namespace VaultLib
{
 
  [Serializable]
  public class VaultShadowFolder
  {
    /// <summary>
    /// XmlSerializer needs this parameterless constructor to create the object before it sets the
    /// public properties.
    /// </summary>
    public VaultShadowFolder()
    { 
    }

    /// <summary>
    /// ID and both hashes stay at 0 here, so this object carries only the fields that XML
    /// serialization keeps.
    /// </summary>
    public VaultShadowFolder( int repid, string repos, string disk, bool ro )
    {
      _repid = repid;
      _reposfolder = repos;
      _diskfolder = disk;
      _readonly = ro;
    }

    public VaultShadowFolder( int repid, long objid, int reposhash, string repos, int diskhash, string disk, bool ro )
    {
      _repid = repid;
      _objid = objid;
      _reposfolderhash = reposhash;
      _reposfolder = repos;
      _diskfolderhash = diskhash;
      _diskfolder = disk;
      _readonly = ro;
    }

    public int RepositoryID
    {
      get { return _repid; }
      set { _repid = value; }
    }

    /// <summary>
    /// Not written to XML, so after XML deserialization ID keeps its default of 0.
    /// </summary>
    [XmlIgnore]
    public long ID
    {
      get { return _objid; }
      set { _objid = value; }
    }

    public bool ReadOnly
    {
      get { return _readonly; }
      set { _readonly = value; }
    }

    [XmlIgnore]
    public int ReposFolderHash
    {
      get { return _reposfolderhash; }
      set { _reposfolderhash = value; }
    }

    public string ReposFolder
    {
      get { return _reposfolder; }
      set { _reposfolder = value; }
    }

    [XmlIgnore]
    public int DiskFolderHash
    {
      get { return _diskfolderhash; }
      set { _diskfolderhash = value; }
    }

    public string DiskFolder
    {
      get { return _diskfolder; }
      set { _diskfolder = value; }
    }

    protected int _repid = 0;
    protected long _objid = 0;
    protected int _reposfolderhash = 0;
    protected string _reposfolder = null;
    protected int _diskfolderhash = 0;
    protected string _diskfolder = null;
    protected bool _readonly = false;

  }
}
