/*
 * Represents one file as seen by the version-control layer, combining an optional local FileInfo,
 * a provider-side IProviderFile set by SetProviderFile, and an ordered version list. Most version
 * and diff work needs SetProviderFile first. Name prefers the local file, while FullName, Type and
 * State prefer the provider object. ProviderUpdateVersions rebuilds the list from provider data in
 * a fixed order: merge, drop the local entry, drop other branches, drop versions newer than the
 * checkout (marking the file outdated), trim old or excess versions, then re-add the local entry.
 * LoadDifferences computes diffs locally where content is cached and hands runs of versions
 * without diffs to IProviderFile.UpdateDifferences. Static fields set process-wide limits, and the
 * class also writes XML and seven-column report rows.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Collections.Specialized;
using System.Xml;
using System.Runtime.Serialization;

using DalteNex.Util;


namespace DalteNex.VersionControl
{
public sealed class ProviderFile: IXmlExportable
{
	//--------------------------------------------------------------------
	// Class statics
	//--------------------------------------------------------------------


	private class GenericLocalVersionNumber: IProviderFileVersionNumberOrderable
	{
		//--------------------------------------------------------------------
		// Base interface implementation
		//--------------------------------------------------------------------

		public override bool Equals(Object v) { return VersionNumber.Equals(this, (IProviderFileVersionNumber)v); }
		public string VCName { get { return string.Intern("GenericLocal"); } }
		public override int GetHashCode() { return VersionNumber.GetHashCode(this); }

		/// <summary>
		/// The local entry has empty names, counts as local and has an Unknown version type;
		/// equality and hashing go through the VersionNumber helpers.
		/// </summary>
		public string Name { get { return ""; } }
		public string FullName { get { return ""; } }
		public bool IsLocal { get { return true; } }
		public ProviderFileVersionType VersionType { get { return ProviderFileVersionType.Unknown; } }

		public GenericLocalVersionNumber() { }
		private GenericLocalVersionNumber(SerializationInfo s, StreamingContext context) { }
		public void GetObjectData (SerializationInfo s, StreamingContext context) { }
	}

	/// <summary>
	/// One shared instance serves every local entry that SetLocalPath adds.
	/// </summary>
	private static ProviderFile.GenericLocalVersionNumber _genericLocalVersion = new ProviderFile.GenericLocalVersionNumber();

	/// <summary>
	/// Carries a batch of versions through UpdateDifferencesCallback's object parameter.
	/// </summary>
	private class DifferencesUpdate
	{
		public DifferencesUpdate(ProviderFileVersionCollection v)
		{
			versions = v;
		}
		public ProviderFileVersionCollection versions;
	}


	/// <summary>
	/// One shared empty diff set, given to every version when diffs are not meaningful.
	/// </summary>
	private static LineDiffCollectionReadOnly _emptyDiffs = new LineDiffCollectionReadOnly();
	private static DateTime _earlyDateLimiter = new DateTime(1970, 1, 1);
	/// <summary>
	/// Defaults to int.MaxValue, so trimming by count does nothing until this is lowered.
	/// </summary>
	public static int VersionCountLimiter = 2147483647;
	public static bool LoadCompleteVersionHistory = false;
	public static bool AutoDetectTextFiles = true;

	public static DateTime EarlyDateLimiter
	{
		get { return _earlyDateLimiter; }
		// Only dates at least 14 days before now are accepted; a later value such as yesterday is
		// silently ignored, so the most recent two weeks are never trimmed by date.
		set
		{
			if (
				value.CompareTo(DateTime.Now.Subtract(TimeSpan.FromDays(14)))
				<
				0)
				_earlyDateLimiter = value;
		}
	}


	//--------------------------------------------------------------------
	// Instance variables
	//--------------------------------------------------------------------

	private Annotation[] _annotations = null;
	private FileInfo _fileInfo = null;
	private IProviderFile _iProviderFile = null;
	private Provider _provider = null;
	private bool _outdated = false;
	internal bool _labels_loaded = false;
	private ProviderFileVersionCollection _versions = null;

	/// <summary>
	/// A version exempt from the trimming in ProviderUpdateVersions while it sits at the old end of
	/// the list.
	/// </summary>
	public IProviderFileVersionNumber RequiredVersionNumber = null;

	internal void Mark()
	{
	}

	//--------------------------------------------------------------------
	// Constructors
	//--------------------------------------------------------------------

	public ProviderFile() { }



	//--------------------------------------------------------------------
	// Export
	//--------------------------------------------------------------------

	public void ExportXml(XmlWriter writer)
	{
		// is-locally-modified is computed with checkContents true, so exporting may load
		// differences.
		writer.WriteStartElement("file");

		writer.WriteAttributeString("file-type", this.FileType.Name);
		writer.WriteAttributeString("version-file-type", Type.ToString());
		writer.WriteAttributeString("local-state", State.ToString());
		writer.WriteAttributeString("is-textual", XmlConvert.ToString(IsTextual));
		writer.WriteAttributeString("is-locally-modified", XmlConvert.ToString(IsLocallyModified(true)));
		writer.WriteAttributeString("is-outdated", XmlConvert.ToString(IsOutdated));

		if (LocalFile != null)
			writer.WriteAttributeString("local-path", LocalFile.FullName);

		writer.WriteStartElement("name");
		writer.WriteAttributeString("file-name", Name);
		writer.WriteElementString("full-name", FullName);
		writer.WriteEndElement();

		if (IProviderFile != null && IProviderFile is IXmlExportable)
			((IXmlExportable)IProviderFile).ExportXml(writer);

		if(Versions != null)
			Versions.ExportXml(writer);

		writer.WriteEndElement();
	}

	public override int GetHashCode()
	{
		// The static overload hashes a name the same way, so GetReportID gives equal results for a
		// file and for its full name.
		return FullName == null ? 0 : FullName.GetHashCode();
	}
	public static int GetHashCode(string fullName)
	{
		return fullName == null ? 0 : fullName.GetHashCode();
	}
	public override string ToString()
	{
		return FullName == null ? "[unknown]" : FullName;
	}


	//--------------------------------------------------------------------
	// Private services
	//--------------------------------------------------------------------

	private static void LoadContentJob(object userdata, IProgressProvider progress)
	{
		ProviderFileVersion version = (ProviderFileVersion) userdata;
		version.LoadContent();
	}

	private static StringCollection ContentToLines(ProviderFileVersion version)
	{
		// Content bytes are decoded with Encoding.Default before being split into lines.
		return Parse.BreakIntoLines(Transform.GetStringFromBytes(version.LoadContent(), Encoding.Default));
	}


	//--------------------------------------------------------------------
	// Public services
	//--------------------------------------------------------------------

	public FileInfo LocalFile
	{
		get
		{
			// Resolved lazily from the provider's LocalPath and cached only when the file exists,
			// so a missing file is looked up again on the next call; path errors are logged and
			// give null.
			if (_fileInfo == null && _iProviderFile != null)
			{
				string path = _iProviderFile.LocalPath;
				if (path != null)
				{
					string normalized = null;

					try
					{
						normalized = FileSystem.NormalizePath(path);
						if (File.Exists(normalized))
							_fileInfo = new FileInfo(normalized);
					}
					catch (Exception e)
					{
						Log.Write(
							LogLevel.Exceptions,
							"ProviderFile.LocalFile {0} -> {1} exception {2}",
							path,
							normalized == null ? "[null]" : normalized,
							e.ToString()
							);
						return null;
					}
				}
			}

			return _fileInfo;
		}
	}

	public IProviderFile IProviderFile { get { return _iProviderFile; } }
	public Provider Provider { get { return _provider;} }
	public ProviderFileVersionCollection Versions { get { return _versions; } }


	public string Name
	{
		get
		{
			if (_fileInfo != null)
				return _fileInfo.Name;
			if (_iProviderFile != null)
				return _iProviderFile.Name;
			return null;
		}
	}

	// Full name is always a server name, unless this is
	// a file which hasn't been assigned to a provider,
	// in which case it's a local name.

	public string FullName
	{
		get
		{
			if (_iProviderFile != null)
				return _iProviderFile.FullName;
			if (_fileInfo != null)
				return _fileInfo.FullName;

			return null;
		}
	}

	public bool IsYourFullName(string name)
	{
		// With a provider object, path equality is left to it; otherwise the names must match
		// exactly as strings.
		if (_iProviderFile != null)
			return _iProviderFile.AreServerPathsEqual(name, this.FullName);

		if (this.FullName != name)
			return false;

		return true;

	}

	public string Username
	{
		get
		{
			if (_iProviderFile != null)
				return _iProviderFile.Username;
			return SmartEnvironment.UserName;
		}
	}

	public IFileType FileType
	{
		get
		{
			return FileTypes.DetermineType(Name);
		}
	}

	public ProviderFileType Type
	{
		get
		{
			if (IProviderFile != null)
				return _iProviderFile.Type;

			if (LocalFile != null)
			{
				if (! LocalFile.Exists) return ProviderFileType.NotExist;
				return ProviderFileType.NotControlled;
			}

			return ProviderFileType.Unknown;
		}
	}

	public ProviderFileState State
	{
		get
		{
			if (IProviderFile != null)
				return IProviderFile.State;
			return ProviderFileState.Unknown;
		}
	}

	public ProviderFileVersion CurrentVersion
	{
		get
		{
			if (IProviderFile != null && Versions != null)
			{
				// Prefers the version matching the provider's LocalRevision, then the head, and
				// gives null without a provider object or version list.
				ProviderFileVersion cit = Versions.FindByVersionNumber(IProviderFile.LocalRevision);
				ProviderFileVersion head = Versions.GetHead();

				if (cit != null) return cit;
				if (head != null) return head;
			}

			return null;
		}
	}

	public bool IsLocallyModified(bool checkContents)
	{
		// Relies on enum order: NotControlled and every type before it are never reported as
		// modified.
		if (Type <= ProviderFileType.NotControlled) return false;
		if (State == ProviderFileState.Adding || State == ProviderFileState.Deleting)
			return true;
		if (LocalFile == null || ! LocalFile.Exists)
			return false;


		// When the newest entry is the local one, its diffs against Versions[1] decide;
		// checkContents loads them first, and if they are still absent the provider is asked
		// instead.
		if ( IsTextual
			&& Versions != null
			&& Versions.Count >= 2
			&& Versions[0].VersionNumber.IsLocal
			)
		{
			if(checkContents)
				LoadDifferences(Versions[1], null);
			if (Versions[0].Diffs != null)
				return Versions[0].NumDiffs > 0;
		}


		return _iProviderFile.IsLocallyModified(this, checkContents);
	}


	public bool IsTextual
	{
		get
		{
			// A provider Text type wins; a recognised file type then decides; only generic types
			// fall back to sniffing content.
			if (_iProviderFile != null && _iProviderFile.Type == ProviderFileType.Text)
				return true;

			if (!(FileType is FileTypes.FileTypeGeneric))
				return FileType.IsTextual;

			if(AutoDetectTextFiles && FileTypes.LooksTextual(GetDataExemplar()))
				return true;

			return false;
		}
	}


	public bool IsOutdated { get { return _outdated; } }
	/// <summary>
	/// Compares the local write time, converted to UTC, against the baseline, so the baseline
	/// should be UTC; without a local file nothing is stale.
	/// </summary>
	public bool IsStale(DateTime baseline)
	{
		if (LocalFile != null)
		{
			DateTime lwt = LocalFile.LastWriteTime;
			return lwt.ToUniversalTime().CompareTo(baseline) > 0;
		}
		else
			return false;
	}


	/// <summary>
	/// Sources in order: the first 4096 bytes of the local file, the full content of any cached
	/// version, then the first 4096 bytes of Versions[0] written to a temporary file; any error is
	/// logged and gives null.
	/// </summary>
	private byte[] GetDataExemplar()
	{
		try
		{
			if(LocalFile != null)
				return Streams.Read(LocalFile.FullName, 4096);

			if (Versions != null)
			{
				// If any version's content is preloaded, use that:

				foreach(ProviderFileVersion v in Versions)
				{
					if (v.IsContentCached)
						return v.LoadContent();
				}

				string fn = null;

				fn = Versions[0].LoadContentAsTemporaryFile();
				return Streams.Read(fn, 4096);
			}
		}
		catch(Exception e)
		{
			Log.Trace("GetDataExemplar error {0}", e.ToString());
		}

		return null;
	}


	public Annotation[] Annotations
	{
		get
		{
			// Computed once, after loading differences across all versions, and kept until the
			// object is discarded.
			if (! IsTextual)
				return null;

			if (_annotations == null)
			{
				LoadDifferences(null);
				_annotations = Annotation.FromVersions(Versions);
			}

			return _annotations;
		}
	}

	internal Change CreateLocalChange()
	{
		if (LocalFile == null)
			return null;

		// Refresh makes the timestamp reflect the file's current last-write time.
		LocalFile.Refresh();
		Change change = new Change();
		change.Author = Username;
		change.Message = "Local Version";
		change.TimeStampLocal = LocalFile.LastWriteTime;

		return change;
	}

	public void LoadVersions(
		IProgressProvider progress)
	{
		// Goes through a one-file collection so the same loading path serves single files and
		// groups.
		new ProviderFileCollectionReadOnly(this).LoadVersions(progress);
	}

	public void LoadDifferences(
		ProviderFileVersion minVersion, bool moreToCome, IProgressProvider progress)
	{
		// Don't you know they're textual?

		if (! IsTextual || Versions.Count < 2)
		{
			foreach(ProviderFileVersion v in Versions)
				v.Diffs = _emptyDiffs;
			return;
		}

		ProviderFileVersionCollection vc = new ProviderFileVersionCollection();

		Log.Write(
			LogLevel.ProviderComponent,
			"LoadDifferences: {0}, total versions = {1}",
			FullName, Versions.Count);

		for (int i = 0; i < Versions.Count; i ++)
		{
			ProviderFileVersion v = Versions[i];
			// A null minVersion takes every version; otherwise only versions comparing at or below
			// it are batched.
			if (minVersion == null || v.CompareTo(minVersion) <= 0)
			{
				vc.Add(v);

				// A diff is built locally when this version and the next-older one both have
				// cached content, with the older one passed first.
				if (v.Diffs == null
					&& v.IsContentCached
					&& i + 1 < Versions.Count
					&& Versions[i + 1].IsContentCached
					)
					v.Diffs = new LineDiffCollectionReadOnly(
						Versions[i+1].LoadContentAsLinkedLine().GetLineCollection(),
						v.LoadContentAsLinkedLine().GetLineCollection(),
						null);

				// Found a file version historically earlier than the version we're
				// selecting now, so update the diff and break out.

				if (v.Diffs != null)
				{
					// A version that already has diffs closes the current run. With versions A, B,
					// C, D where only C has diffs, the run [A, B, C] is sent to the provider, then
					// D alone is left and the count check skips it.
					if (vc.Count > 1)
						UpdateDifferencesCallback(new DifferencesUpdate(vc), progress);
					vc = new ProviderFileVersionCollection();
				}
			}
		}

		// Sends the trailing run, if it holds more than one version.
		if (vc.Count > 1)
			UpdateDifferencesCallback(new DifferencesUpdate(vc), progress);
	}

	private void UpdateDifferencesCallback(object userdata, IProgressProvider progress)
	{
		DifferencesUpdate u = (DifferencesUpdate) userdata;
		_iProviderFile.UpdateDifferences(
			this,
			u.versions,
			progress
			);
	}

	public void LoadDifferences(bool moreToCome, IProgressProvider progress) { LoadDifferences((ProviderFileVersion)null, moreToCome, progress); }
	public void LoadDifferences(IProgressProvider progress) { LoadDifferences((ProviderFileVersion)null, false, progress); }
	public void LoadDifferences(ProviderFileVersion minVersion, IProgressProvider progress) { LoadDifferences(minVersion, false, progress); }

	public void LoadDifferences(ProviderFileVersionCollectionReadOnly versions, bool moreToCome, IProgressProvider progress)
	{
		if (versions == null)
		{ LoadDifferences(moreToCome, progress); return; }
		if (versions.Count == 0)
			return;
		// The collection's last element serves as minVersion; an empty collection does nothing,
		// and null means all versions.
		LoadDifferences(versions[versions.Count - 1], moreToCome, progress);
	}

	public void LoadDifferences(ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress)
	{
		LoadDifferences(versions, false, progress);
	}

//-----------------------------------------------------------------------------------
// ReportTable

	public int GetReportID(int config_id)
	{
		// The full-name hash XOR the configuration id; the static overload gives the same value
		// from a name alone.
		return this.GetHashCode() ^ config_id;
	}

	public static int GetReportID(string filename, int config_id)
	{
		return GetHashCode(filename) ^ config_id;
	}

	public object[] GetReportData(int config_id)
	{
		// Row layout: id, configuration id, full name up to 255 chars, file type name up to 30, a
		// zero, SCM type up to 20, and the current UTC time.
		object[] data = new object[7];

		data[0] = GetReportID(config_id);
		data[1] = config_id;

		string fn;
		try
		{
			fn = this.FullName;
		}
		catch
		{
			fn = string.Empty;
		}
		if(fn == null)
			fn = string.Empty;
		if(fn.Length > 255)
			fn = fn.Substring(0, 255);
		data[2] = fn;

		string ft;
		try
		{
			ft = this.FileType.Name;
		}
		catch
		{
			ft = string.Empty;
		}
		if(ft.Length > 30)
			ft = ft.Substring(0, 30);
		data[3] = ft;

		data[4] = 0;

		string svt;
		try
		{
			svt = this.IProviderFile.TypeScm;
		}
		catch
		{
			svt = null;
		}
		try
		{
			// With no SCM type name from the provider, the lower-cased Type is used instead.
			if(svt == null || svt.Length == 0)
				svt = this.Type.ToString().ToLower();
		}
		catch
		{
			svt = string.Empty;
		}
		if(svt.Length > 20)
			svt = svt.Substring(0, 20);
		data[5] = svt;

		data[6] = DateTime.UtcNow;

		return data;
	}



	public void ClearContentCaches()
	{
		if (Versions != null)
		{
			foreach(ProviderFileVersion v in Versions)
				v.ClearCaches();
		}
	}


	//--------------------------------------------------------------------
	// Semi-public services
	//--------------------------------------------------------------------

	internal void ProviderUpdate() { }

	public ProviderFileVersion GetNextInBranch(ProviderFileVersion version)
	{
		if (version == null) return null;

		// Finds the version by binary search, then walks toward lower indexes for the first one
		// the provider puts in the same branch; gives null if none is found.
		int where = Versions.BinarySearch(version);
		if (where >= 0)
		{
			while(where-- > 0)
			{
				if (_iProviderFile.InSameBranch(version.VersionNumber, Versions[where].VersionNumber))
					return Versions[where];
			}
		}

		return null;
	}

	public void ProviderUpdateVersions(ProviderFileVersionCollectionReadOnly versions, IProviderFileVersionNumber localVersionNumber)
	{
		Log.Write(
			LogLevel.ProviderComponent,
			"ProviderUpdateVersions: {0} versions: {1}",
			versions == null ? -1 : versions.Count,
			FullName
			);

		// An absent list or one with a single entry, such as the local one from SetLocalPath, is
		// replaced outright; a longer list has the new versions merged in.
		if (_versions == null || _versions.Count == 1)
		{
			if (versions == null || versions.Count == 0)
				_versions = new ProviderFileVersionCollection();
			else
				_versions = new ProviderFileVersionCollection(versions);
		}
		else if (versions != null)
			_versions.Merge(versions);

		// The old local entry is dropped here and rebuilt at the end from localVersionNumber.
		_versions.Remove(_versions.GetLocal());

		Log.Write(
			LogLevel.ProviderComponent,
			"ProviderUpdateVersions: starting with {0} versions without local",
			_versions.Count
			);

		if (IProviderFile != null && IProviderFile.LocalRevision != null)
		{
			// Versions outside the branch of the checked-out revision are removed.
			_versions.RemoveNotInHeadBranch(this, IProviderFile.LocalRevision);

			Log.Write(
				LogLevel.ProviderComponent,
				"ProviderUpdateVersions: now with {0} versions without other branches",
				_versions.Count
				);

		}

		_outdated = false;

		ProviderFileVersion local = null;
		if (localVersionNumber != null && LocalFile != null && LocalFile.Exists)
		{
			IProviderFileVersionNumberOrderable checkoutVersion =
				IProviderFile == null
				? null
				: _versions.FindOrderableVersionNumber(IProviderFile.LocalRevision);

			if (checkoutVersion != null)
			{
				// Index 0 is the newest. With checkout 5 and versions 7, 6, 5, 4, versions 7 and 6
				// are removed and the file is marked outdated.
				while (	_versions.Count > 0 &&
					VersionNumber.MakeOrderable(_versions[0].VersionNumber) is IProviderFileVersionNumberOrderable head &&
					IProviderFile.CompareVersions(head, checkoutVersion) > 0
				)
				{
					Log.Write(
						LogLevel.ProviderComponent,
						"removing outdated version: checkoutVersion={0}, _versions[0]={1}",
						checkoutVersion.FullName,
						_versions.Count > 0 ? _versions[0].VersionNumber.FullName : "[null]"
						);
					_versions.RemoveAt(0);
					_outdated = true;
				}
			}

			local = new ProviderFileVersion(this, localVersionNumber, CreateLocalChange());
		}

		// Trims from the old end while more than two remain and either the count exceeds
		// VersionCountLimiter or the oldest predates EarlyDateLimiter. When the last entry is
		// RequiredVersionNumber, removal shifts to the entry above it. With a limit of 3 and a, b,
		// c, d, R, entries d and c go and a, b, R remain.
		int removeOffset = 1;
		bool inhibit = RequiredVersionNumber == null;

		while (
			_versions.Count > 2 &&
			(
				_versions.Count > VersionCountLimiter ||
				_versions[_versions.Count - removeOffset].Change.TimeStampGmt.CompareTo(EarlyDateLimiter) < 0
			)
		)
		{
			if (inhibit ||
				! _versions[_versions.Count - removeOffset].VersionNumber.Equals(RequiredVersionNumber)
			)
			{
				Log.Write(
					LogLevel.ProviderComponent,
					"removing early version: limit={0}/{3}, _versions[{1}]={2}",
					EarlyDateLimiter,
					_versions.Count - removeOffset,
					_versions[_versions.Count - removeOffset].Change.TimeStampGmt,
					VersionCountLimiter
					);
				_versions.RemoveAt(_versions.Count - removeOffset);
			}
			else
			{
				removeOffset = 2;
				inhibit = true;
			}
		}

		if (local != null)
			_versions.Add(local);

		// The version list is formatted only when this log level is enabled.
		if (Log.LogLevelThreshold >= LogLevel.ProviderComponent)
		{
			StringBuilder buf = new StringBuilder();
			foreach(ProviderFileVersion v in _versions)
				buf.AppendFormat(",{0}", v.VersionNumber.Name);
			if (buf.Length > 0)
				buf.Remove(0, 1);

			Log.Write(
				LogLevel.ProviderComponent,
				"ProviderUpdateVersions: ending with {0} versions: {1}",
				_versions.Count, FullName);
			Log.Write(
				LogLevel.ProviderComponent,
				"ProviderUpdateVersions: versions: {0}",
				buf);
		}
	}

	public void LoadLabels(IProgressProvider progress)
	{
		if (! _labels_loaded)
		{
			// Labels are loaded at most once; the flag is set even when the provider has no label
			// support.
			if (Provider.IProvider is IProviderSupportsLabels)
				((IProviderSupportsLabels)Provider.IProvider).LoadLabels(new ProviderFileCollectionReadOnly(this), progress);
			_labels_loaded = true;
		}
	}

	public void SetLocalPath(FileInfo path)
	{
		// The path is normalized before caching, and a local entry is added only if the list has
		// none.
		_fileInfo = new FileInfo(FileSystem.NormalizePath(path.FullName));

		if (_versions == null)
			_versions = new ProviderFileVersionCollection();
		if (_versions.GetLocal() == null)
			_versions.Add(new ProviderFileVersion(this, _genericLocalVersion, CreateLocalChange()));
		
	}


	public void SetProviderFile(Provider provider, IProviderFile file)
	{
		_provider = provider;
		_iProviderFile = file;
	}

	public void MarkLabelsLoaded() { _labels_loaded = true; }

	public void UpdateDifferencesByCompleteVersions(ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress)
	{
		// Loads content for every uncached non-local version, then diffs each version against the
		// next one, the later one passed first; the last version gets no diffs here.
		foreach(ProviderFileVersion v in versions)
			if (! v.IsContentCached && ! v.VersionNumber.IsLocal)
				LoadContentJob(v, progress);

		for (int i = 1; i < versions.Count; i ++)
		{
			versions[i - 1].Diffs = new LineDiffCollectionReadOnly(
				ContentToLines(versions[i]),
				ContentToLines(versions[i - 1]),
				null
				);
		}
	}
}


}
