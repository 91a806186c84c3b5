// Part of the stand-in for the Vault server (see VaultServer.cs): the repository it serves.
//
// A store is a folder holding
//   index.txt   one line per check-in of one file version, oldest first, fields separated by tabs:
//               path  version  txid  author  date  comment
//               path is below $ with '/' (e.g. src/a.txt), version counts 1, 2, ... per file, txid
//               is the transaction (several files may share one), date is UTC yyyy-MM-ddTHH:mm:ssZ.
//   files/<path>/<version>   the contents of that version.
// The repository revision is the highest txid; the ObjVerID of a version is its line number in
// the index, and object IDs are given in order of first appearance (the root $ is 1), so both stay
// the same as lines are added.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using VaultLib;

namespace VaultServer
{
	public class VaultStore
	{
		private const int ChangeAdd = 1;
		private const int ChangeUpdate = 5;

		public class Entry
		{
			public string Path;
			public long Version;
			public long TxID;
			public string Author;
			public DateTime Date;
			public string Comment;
			public long ObjVerID;
		}

		private string _folder;
		private ArrayList _entries = new ArrayList();
		private Hashtable _ids = new Hashtable();
		private long _revision = 0;
		private static FileCRC32 _crcEngine = new FileCRC32();

		public VaultStore(string folder)
		{
			_folder = folder;
			_ids[""] = 1L;
			string index = System.IO.Path.Combine(folder, "index.txt");
			if (!File.Exists(index))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(index, Encoding.UTF8))
			{
				if (line.Trim().Length == 0)
				{
					continue;
				}
				string[] f = line.Split('\t');
				Entry e = new Entry();
				e.Path = f[0].Trim('/');
				e.Version = long.Parse(f[1]);
				e.TxID = long.Parse(f[2]);
				e.Author = f[3];
				e.Date = DateTime.ParseExact(f[4], "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
				e.Comment = (f.Length > 5) ? f[5] : "";
				e.ObjVerID = _entries.Count + 1;
				_entries.Add(e);
				_revision = Math.Max(_revision, e.TxID);
				string[] parts = e.Path.Split('/');
				string path = "";
				foreach (string part in parts)
				{
					path = (path.Length == 0) ? part : path + "/" + part;
					if (!_ids.ContainsKey(path))
					{
						_ids[path] = (long)_ids.Count + 1;
					}
				}
			}
		}

		public string Name
		{
			get { return System.IO.Path.GetFileName(_folder.TrimEnd('/', '\\')); }
		}

		public long Revision
		{
			get { return _revision; }
		}

		/// <summary>
		/// Made once per store, like the unique id a server gives a repository when it is created.
		/// </summary>
		public string UniqueID
		{
			get
			{
				string file = System.IO.Path.Combine(_folder, "uniqueid.txt");
				if (!File.Exists(file))
				{
					File.WriteAllText(file, Guid.NewGuid().ToString());
				}
				return File.ReadAllText(file).Trim();
			}
		}

		public long GetID(string path)
		{
			return (long)_ids[path];
		}

		/// <summary>
		/// "$/a/b" or "$" to the store's form "a/b" or "".
		/// </summary>
		public static string ToStorePath(string repositoryPath)
		{
			string p = repositoryPath.Trim().TrimEnd('/');
			if (p.StartsWith("$"))
			{
				p = p.Substring(1);
			}
			return p.Trim('/');
		}

		private static string ParentOf(string path)
		{
			int i = path.LastIndexOf('/');
			return (i < 0) ? "" : path.Substring(0, i);
		}

		private static string NameOf(string path)
		{
			return path.Substring(path.LastIndexOf('/') + 1);
		}

		private static bool IsBelow(string path, string folder)
		{
			return folder.Length == 0 || path.StartsWith(folder + "/");
		}

		public byte[] GetContents(Entry e)
		{
			return File.ReadAllBytes(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(_folder, "files"), e.Path.Replace('/', System.IO.Path.DirectorySeparatorChar)), e.Version.ToString()));
		}

		public Entry FindByObjVerID(long objVerID)
		{
			return (objVerID >= 1 && objVerID <= _entries.Count) ? (Entry)_entries[(int)objVerID - 1] : null;
		}

		/// <summary>
		/// The latest version of each file at the revision, by path.
		/// </summary>
		private Hashtable FilesAt(long revision)
		{
			Hashtable files = new Hashtable();
			foreach (Entry e in _entries)
			{
				if (e.TxID <= revision && (!files.ContainsKey(e.Path) || ((Entry)files[e.Path]).Version < e.Version))
				{
					files[e.Path] = e;
				}
			}
			return files;
		}

		/// <summary>
		/// The changes that lead from baseRevision (0: nothing) to the current revision: items that
		/// are new are added with all their contents, changed ones are updated, folders holding
		/// changes are updated, and unchanged items are left out.
		/// </summary>
		public VaultRepositoryDelta GetDelta(long baseRevision)
		{
			VaultRepositoryDelta delta = new VaultRepositoryDelta();
			delta.BaseRevision = baseRevision;
			delta.TargetRevision = _revision;
			if (baseRevision != _revision || baseRevision == 0)
			{
				delta.Root = MakeFolderDelta("", FilesAt(baseRevision), FilesAt(_revision), ChangeUpdate);
				delta.Root.Name = "$";
			}
			return delta;
		}

		private VaultFolderDelta MakeFolderDelta(string folder, Hashtable before, Hashtable after, int change)
		{
			VaultFolderDelta fd = new VaultFolderDelta();
			fd.ID = GetID(folder);
			fd.Name = NameOf(folder);
			fd.Change = change;
			fd.ModifiedDate = fd.TxDate = VaultDate.EmptyDate();
			SortedList subFolders = new SortedList();
			ArrayList files = new ArrayList();
			SortedList fileNames = new SortedList();
			foreach (Entry e in after.Values)
			{
				if (!IsBelow(e.Path, folder))
				{
					continue;
				}
				// The folder's version stands for the latest change below it.
				if (e.ObjVerID > fd.ObjVerID)
				{
					fd.ObjVerID = e.ObjVerID;
					fd.ModifiedDate = fd.TxDate = new VaultDateTime(e.Date.Ticks);
				}
				fd.Version = Math.Max(fd.Version, e.TxID);
				string rest = (folder.Length == 0) ? e.Path : e.Path.Substring(folder.Length + 1);
				int slash = rest.IndexOf('/');
				if (slash >= 0)
				{
					subFolders[rest.Substring(0, slash)] = null;
				}
				else
				{
					fileNames[rest] = e;
				}
			}
			ArrayList folderDeltas = new ArrayList();
			foreach (string name in subFolders.Keys)
			{
				string path = (folder.Length == 0) ? name : folder + "/" + name;
				bool existed = false;
				bool changed = false;
				foreach (Entry e in after.Values)
				{
					if (IsBelow(e.Path, path))
					{
						Entry old = (Entry)before[e.Path];
						existed |= (old != null);
						changed |= (old == null || old.Version != e.Version);
					}
				}
				if (!existed)
				{
					folderDeltas.Add(MakeFolderDelta(path, new Hashtable(), after, ChangeAdd));
				}
				else if (changed)
				{
					folderDeltas.Add(MakeFolderDelta(path, before, after, ChangeUpdate));
				}
			}
			foreach (Entry e in fileNames.Values)
			{
				Entry old = (Entry)before[e.Path];
				if (old == null || old.Version != e.Version)
				{
					files.Add(MakeFileDelta(e, (old == null) ? ChangeAdd : ChangeUpdate));
				}
			}
			fd.Folders = (VaultFolderDelta[])folderDeltas.ToArray(typeof(VaultFolderDelta));
			fd.Files = (VaultFileDelta[])files.ToArray(typeof(VaultFileDelta));
			return fd;
		}

		private VaultFileDelta MakeFileDelta(Entry e, int change)
		{
			byte[] contents = GetContents(e);
			VaultFileDelta f = new VaultFileDelta();
			f.ID = GetID(e.Path);
			f.Name = NameOf(e.Path);
			f.Version = e.Version;
			f.ObjVerID = e.ObjVerID;
			f.Change = change;
			f.ModifiedDate = new VaultDateTime(e.Date.Ticks);
			f.TxDate = new VaultDateTime(e.Date.Ticks);
			f.EOL = VaultEOLForm.None;
			f.FileLength = contents.Length;
			f.FileCRC = _crcEngine.GetCRC(contents);
			return f;
		}

		/// <summary>
		/// One item per version of each file directly in the folder (or anywhere below it when
		/// recursive), newest first, named "folder name/file name".
		/// </summary>
		public VaultHistoryItem[] GetHistory(string repositoryFolder, bool recursive, int rowLimit)
		{
			string folder = ToStorePath(repositoryFolder);
			ArrayList items = new ArrayList();
			for (int i = _entries.Count - 1; i >= 0 && items.Count < rowLimit; i--)
			{
				Entry e = (Entry)_entries[i];
				if (recursive ? IsBelow(e.Path, folder) : ParentOf(e.Path) == folder)
				{
					VaultHistoryItem item = new VaultHistoryItem();
					string parent = ParentOf(e.Path);
					item.ID = GetID(e.Path);
					item.Name = ((parent.Length == 0) ? "$" : NameOf(parent)) + "/" + NameOf(e.Path);
					item.Version = e.Version;
					item.ObjVerID = e.ObjVerID;
					item.TxID = e.TxID;
					item.TxDate = new VaultDateTime(e.Date.Ticks);
					item.UserLogin = e.Author;
					item.UserName = e.Author;
					item.Comment = e.Comment;
					items.Add(item);
				}
			}
			return (VaultHistoryItem[])items.ToArray(typeof(VaultHistoryItem));
		}

		public int FileCount
		{
			get { return FilesAt(_revision).Count; }
		}

		public int FolderCount
		{
			get
			{
				Hashtable folders = new Hashtable();
				foreach (string path in FilesAt(_revision).Keys)
				{
					for (string p = ParentOf(path); p.Length > 0; p = ParentOf(p))
					{
						folders[p] = null;
					}
				}
				return folders.Count;
			}
		}
	}
}
