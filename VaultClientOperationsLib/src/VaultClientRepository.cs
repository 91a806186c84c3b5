using System;
using System.Collections;
using System.IO;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// The client's copy of one repository: its tree at revision RevID and the IDs of shared
	/// objects. Read, ReadSummary and Write use the binary layout of VaultClientFolder.Write and
	/// VaultClientFile.Write, after a header of RepID, RepName, RevID and the share IDs.
	/// </summary>
	public class VaultClientRepository
	{
		private int _repID;
		private string _repName;
		private long _revID;
		private VaultClientFolder _root;
		private Hashtable _shares = new Hashtable();
		private bool _mustSaveEntireRepository = false;

		public VaultClientRepository(int repID, string repName, long revID, VaultClientFolder root)
		{
			_repID = repID;
			_repName = repName;
			_revID = revID;
			_root = root;
		}

		public int RepID
		{
			get { return _repID; }
			set { _repID = value; }
		}

		public string RepName
		{
			get { return _repName; }
			set { _repName = value; }
		}

		public long RevID
		{
			get { return _revID; }
			set { _revID = value; }
		}

		public VaultClientFolder Root
		{
			get { return _root; }
			set { _root = value; }
		}

		/// <summary>
		/// Keys are the IDs of shared objects.
		/// </summary>
		public Hashtable Shares
		{
			get { return _shares; }
		}

		/// <summary>
		/// Set when the tree changed in a way that must be written even if RevID is not newer.
		/// </summary>
		public bool MustSaveEntireRepository
		{
			get { return _mustSaveEntireRepository; }
			set { _mustSaveEntireRepository = value; }
		}

		public void Write(Stream stream)
		{
			BinaryWriter bw = new BinaryWriter(stream);
			bw.Write(_repID);
			bw.Write(_repName);
			bw.Write(_revID);
			bw.Write(_shares.Count);
			foreach (long id in _shares.Keys)
			{
				bw.Write(id);
			}
			bw.Write(_root != null);
			if (_root != null)
			{
				_root.Write(bw);
			}
			bw.Flush();
		}

		/// <summary>
		/// Reads the header only (no shares, no tree).
		/// </summary>
		public static VaultClientRepository ReadSummary(Stream stream)
		{
			BinaryReader br = new BinaryReader(stream);
			return new VaultClientRepository(br.ReadInt32(), br.ReadString(), br.ReadInt64(), null);
		}

		public static VaultClientRepository Read(Stream stream)
		{
			BinaryReader br = new BinaryReader(stream);
			VaultClientRepository repository = new VaultClientRepository(br.ReadInt32(), br.ReadString(), br.ReadInt64(), null);
			int shareCount = br.ReadInt32();
			for (int i = 0; i < shareCount; i++)
			{
				repository._shares[br.ReadInt64()] = null;
			}
			if (br.ReadBoolean())
			{
				repository._root = ReadFolder(br, null);
			}
			return repository;
		}

		private static VaultClientFolder ReadFolder(BinaryReader br, VaultClientFolder parent)
		{
			VaultClientFolder folder = new VaultClientFolder();
			folder.Parent = parent;
			folder.ID = br.ReadInt64();
			folder.Version = br.ReadInt64();
			folder.ObjVerID = br.ReadInt64();
			folder.Name = br.ReadString();
			folder.ModifiedDate = new DateTime(br.ReadInt64());
			folder.TxDate = new DateTime(br.ReadInt64());
			folder.PinFromObjVerID = br.ReadInt64();
			folder.Labeled = br.ReadBoolean();
			folder.Branched = br.ReadBoolean();
			int fileCount = br.ReadInt32();
			for (int i = 0; i < fileCount; i++)
			{
				VaultClientFile file = new VaultClientFile();
				file.Parent = folder;
				file.ID = br.ReadInt64();
				file.Version = br.ReadInt64();
				file.ObjVerID = br.ReadInt64();
				file.Name = br.ReadString();
				file.Mergable = br.ReadInt32();
				file.ModifiedDate = new DateTime(br.ReadInt64());
				file.TxDate = new DateTime(br.ReadInt64());
				file.PinFromObjVerID = br.ReadInt64();
				file.Labeled = br.ReadBoolean();
				file.Branched = br.ReadBoolean();
				file.EOL = br.ReadInt32();
				file.FileLength = br.ReadInt64();
				file.FileCRC = br.ReadUInt32();
				folder.Files.Add(file);
			}
			int folderCount = br.ReadInt32();
			for (int i = 0; i < folderCount; i++)
			{
				folder.Folders.Add(ReadFolder(br, folder));
			}
			return folder;
		}
	}
}
