using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;

using DalteNex.Util;

namespace DalteNex.VersionControl.Frozen
{
	/// <summary>
	/// "Frozen" is a means of storing remotely cached Provider file data for offline access by other machines.
	///
	/// Files and versions are stored in XML, binary contents are stored base-64 encoded.
	/// 
	/// The tool should only freeze cached files *as needed*, but under the current
	/// GUI there's no user-specified context where you 'need' them, you just need them yourself to verify that they
	/// got frozen properly and so you can upload the description of them to a web server and make sure you believe that
	/// the thing points to things that exist.  Anyway, similar problem to the fact that it should unfreeze files as needed.
	/// </summary>
	[Serializable]
	public class FrozenFile : IProviderFile, IProviderFileVersionLoadDirect, ISerializable, IXmlExportable
	{
		/// <summary>
		/// Holds a snapshot of a file's metadata and its versions for offline use; it has no local
		/// workspace state.
		/// </summary>
		string _fullName;
		string _name;
		string _username;
		ProviderFileType _providerFileType;
		ProviderFileState _state;
		FrozenVersionCollection _frozenVersions;
		string _creator_id = "";

		public FrozenFile(ProviderFile file, DateTime earliestChange, IProgressProvider progress)
		{
			Log.Write(LogLevel.Major, "Freezing File ({1} versions, {2}): {0}", file.FullName, file.Versions == null ? 0 : file.Versions.Count, file.State);
			this._fullName = file.FullName;
			this._name = file.Name;
			this._username = file.Username;
			this._providerFileType = file.Type;
			// Keeps every version when there are none or when earliestChange is MinValue;
			// otherwise only versions from earliestChange onward are kept.
			this._frozenVersions = new FrozenVersionCollection(file, this, file.Versions == null || earliestChange == DateTime.MinValue ? file.Versions : file.Versions.GetBetween(earliestChange, DateTime.MaxValue), progress);
			this._state = file.State;
			this._creator_id = Product.UniqueMachineUserString;
		}
		protected FrozenFile(SerializationInfo info, StreamingContext context)
		{
			this._fullName = info.GetString("fullName");
			this._name = info.GetString("name");
			this._username = info.GetString("userName");
			this._providerFileType = (ProviderFileType)info.GetInt32("type");
			this._frozenVersions = (FrozenVersionCollection)info.GetValue("versions", typeof(FrozenVersionCollection));

			// An unparsable state falls back to Unknown instead of failing the whole
			// deserialization.
			try
			{
				this._state = (ProviderFileState)System.Enum.Parse(typeof(ProviderFileState), info.GetString("state"), true);
			}
			catch
			{
				this._state = ProviderFileState.Unknown;
			}

			// Streams without "localLocation" leave the creator id empty.
			try
			{
				this._creator_id = info.GetString("localLocation");
			}
			catch
			{
			}
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("fullName", this._fullName);
			info.AddValue("name", this._name);
			info.AddValue("userName", this._username);
			// The type is stored through the enum and read back with GetInt32, so these two must
			// stay in step.
			info.AddValue("type", this._providerFileType);
			info.AddValue("versions", this._frozenVersions);
			info.AddValue("state", this._state.ToString());
			// The creator id is stored under the key "localLocation"; the reader and the XML
			// export use the same key.
			info.AddValue("localLocation", this._creator_id);
		}

		public void ExportXml(XmlWriter writer)
		{
			writer.WriteStartElement("file");
			writer.WriteAttributeString("fullName", this._fullName);
			writer.WriteAttributeString("name", this._name);
			writer.WriteAttributeString("userName", this._username);
			writer.WriteAttributeString("type", this._providerFileType.ToString());
			writer.WriteAttributeString("state", this._state.ToString());
			writer.WriteAttributeString("localLocation", this._creator_id);
			this._frozenVersions.ExportXml(writer);
			writer.WriteEndElement();
		}

		public bool AreServerPathsEqual(string path1, string path2)
		{
			return FileSystem.DoLocalFilesystemPathsMatch(path1, path2);
		}

		public string FullName
		{
			get { return this._fullName; }
		}
		public string Name
		{
			get { return this._name; }
		}
		public string Username
		{
			get { return this._username; }
		}
		public ProviderFileType Type
		{
			get { return this._providerFileType; }
		}
		public ProviderFileState State
		{
			get { return this._state; }
		}
		public IProviderFileVersionNumber LocalRevision
		{
			get { return null; }
		}
		public string LocalPath
		{
			get { return null; }
		}
		public string TypeScm
		{
			get { return null; }
		}
		public bool IsLocallyModified(ProviderFile file, bool checkContents)
		{
			return false;
		}

		public void LoadVersion(string path, IProviderFileVersionNumber version)
		{
			Streams.WriteFile(path, this.LoadVersionDirect(version));
		}
		public byte[] LoadVersionDirect(IProviderFileVersionNumber version)
		{
			// Only accepts a FrozenVersion; any other version type throws InvalidCastException.
			return ((FrozenVersion)version).Bytes;
		}
		public void UpdateDifferences(ProviderFile file, ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress)
		{
		}

		public int CompareVersions(IProviderFileVersionNumberOrderable r1, IProviderFileVersionNumberOrderable r2)
		{
			FrozenVersion v1 = (FrozenVersion)r1;
			FrozenVersion v2 = (FrozenVersion)r2;
			// Reversed subtraction so that earlier versions compare greater, as
			// IProviderFile.CompareVersions requires.
			return v2.Ordinal - v1.Ordinal;
		}
	
		public bool InSameBranch(IProviderFileVersionNumber ver, IProviderFileVersionNumber branch)
		{
			// we toss it all in, whatever, YAGNI
			return true;
		}

		/// <summary>
		/// Rebuilds live versions from the frozen data. Raw bytes take priority over lines, and
		/// labels are marked loaded because they come with the snapshot.
		/// </summary>
		internal ProviderFileVersionCollection MakeVersions(ProviderFile file)
		{
			ProviderFileVersionCollection versions = new ProviderFileVersionCollection();
			foreach (FrozenVersion frozenVersion in this._frozenVersions)
			{
				ProviderFileVersion version = new ProviderFileVersion(file, frozenVersion, frozenVersion.Change);
				versions.Add(version);

				version.Labels = frozenVersion.LabelsRaw;

				if (frozenVersion.Bytes != null)
					version.SetContent(frozenVersion.Bytes);
				else if (frozenVersion.Lines != null)
					version.SetContent(frozenVersion.Lines);

				if (frozenVersion.Diffs != null)
					version.Diffs = frozenVersion.Diffs;
			}
			file.MarkLabelsLoaded();
			return versions;
		}

		public void InsertVersion(string versionName, Change change, byte[] data)
		{
			this._frozenVersions.Insert(versionName, change, data);
		}
	}
}
