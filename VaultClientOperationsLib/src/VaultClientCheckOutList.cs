/*
 * Holds the repository's check-out items with the revision they were read at and the local time of
 * that read, and saves them to or loads them from a binary stream. Write lays out the revision,
 * the last-update ticks and the item count, then for each item its file ID, its user count and
 * each user's fields. Read must consume exactly that order, so a field added to one must go in at
 * the same place in the other. Strings and the lock date carry a leading presence flag, so nulls
 * survive the round trip.
 */
using System;
using System.Collections;
using System.IO;
using VaultLib;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// The repository's check-outs (VaultCheckOutItem) as last read from the server at Revision.
	/// Read and Write store them in a binary file of the client cache.
	/// </summary>
	public class VaultClientCheckOutList : ArrayList
	{
		private long _revision = 0;
		private DateTime _lastUpdate = DateTime.MinValue;

		public VaultClientCheckOutList()
		{
		}

		public VaultClientCheckOutList(VaultCheckOutItem[] items, long revision)
		{
			if (items != null)
			{
				AddRange(items);
			}
			_revision = revision;
			// LastUpdate is the local clock at construction, not a server time; the empty
			// constructor leaves it at MinValue.
			_lastUpdate = DateTime.Now;
		}

		public long Revision
		{
			get { return _revision; }
		}

		public DateTime LastUpdate
		{
			get { return _lastUpdate; }
		}

		public void Write(Stream stream)
		{
			BinaryWriter bw = new BinaryWriter(stream);
			bw.Write(_revision);
			bw.Write(_lastUpdate.Ticks);
			bw.Write(Count);
			foreach (VaultCheckOutItem item in this)
			{
				// A null CheckOutUsers is written as zero users, so Read gives back an empty array
				// rather than null.
				VaultCheckOutUser[] users = (item.CheckOutUsers == null) ? new VaultCheckOutUser[0] : item.CheckOutUsers;
				bw.Write(item.FileID);
				bw.Write(users.Length);
				foreach (VaultCheckOutUser user in users)
				{
					WriteString(bw, user.Name);
					bw.Write(user.LockType);
					// The cast to object makes this a plain reference null test, even if
					// VaultDateTime defines its own equality operators.
					bw.Write((object)user.LockedWhen != null);
					if ((object)user.LockedWhen != null)
					{
						bw.Write(user.LockedWhen.Ticks);
					}
					bw.Write(user.FolderID);
					bw.Write(user.Version);
					WriteString(bw, user.RepPath);
					WriteString(bw, user.LocalPath);
					WriteString(bw, user.Hostname);
					WriteString(bw, user.Comment);
					WriteString(bw, user.MiscInfo);
				}
			}
			bw.Flush();
		}

		public static VaultClientCheckOutList Read(Stream stream)
		{
			BinaryReader br = new BinaryReader(stream);
			VaultClientCheckOutList list = new VaultClientCheckOutList();
			list._revision = br.ReadInt64();
			list._lastUpdate = new DateTime(br.ReadInt64());
			int count = br.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				long fileID = br.ReadInt64();
				VaultCheckOutUser[] users = new VaultCheckOutUser[br.ReadInt32()];
				for (int j = 0; j < users.Length; j++)
				{
					VaultCheckOutUser user = new VaultCheckOutUser();
					user.Name = ReadString(br);
					user.LockType = br.ReadByte();
					if (br.ReadBoolean())
					{
						user.LockedWhen = new VaultDateTime();
						user.LockedWhen.Ticks = br.ReadInt64();
					}
					user.FolderID = br.ReadInt64();
					user.Version = br.ReadInt64();
					user.RepPath = ReadString(br);
					user.LocalPath = ReadString(br);
					user.Hostname = ReadString(br);
					user.Comment = ReadString(br);
					user.MiscInfo = ReadString(br);
					users[j] = user;
				}
				list.Add(new VaultCheckOutItem(fileID, users));
			}
			return list;
		}

		private static void WriteString(BinaryWriter bw, string s)
		{
			bw.Write(s != null);
			if (s != null)
			{
				bw.Write(s);
			}
		}

		private static string ReadString(BinaryReader br)
		{
			// Reads the flag WriteString put first; false means the value was null.
			return br.ReadBoolean() ? br.ReadString() : null;
		}
	}
}
