using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Windows.Forms;

using DalteNex.Util;

namespace DalteNex.VersionControl {

  /// <summary>
  /// Represents a specific <see cref="IProviderFileVersionNumber"/>.
  /// Has operations on its version information, the file contents, and its
  /// metrics.  Normally, there is only one instance of this class per version
  /// and per <see cref="ProviderFile"/> instance.  If the <see cref="ProviderFile"/>
  /// for this <see cref="ProviderFileVersion"/> is closed, its instances are destroyed.
  /// </summary>
  public sealed class ProviderFileVersion : IComparable, IXmlExportable {
    
    #region Constructor
    
    /// <summary>
    /// Create an instance that represents a file version that came from the given parent path.
    /// </summary>
    /// <param name="file"><see cref="ProviderFile"/> owning this version.</param>
    /// <param name="versionNumber">the <see cref="IProviderFileVersionNumber"/> of the desired version.</param>
    /// <param name="change">The <see cref="Change"/> for this version.</param>
    /// <exception cref="ApplicationException"></exception>
    public ProviderFileVersion(ProviderFile file, IProviderFileVersionNumber versionNumber, Change change) {
      if (file == null) {
        // A version always needs its owning file, because content, hashing and ordering all go
        // through _file.
        throw new ApplicationException("cannot create ProviderFileVersion with no ProviderFile!\n" + Environment.StackTrace);
      }
      _file = file;
      _versionNumber = versionNumber;
      _change = change;
    }
    
    #endregion
    
    #region Version Controls
    
    /// <summary>
    /// Format the <see cref="Change"/> associated with this
    /// <see cref="ProviderFileVersion"/> to a valid XML representation.
    /// </summary>
    /// <param name="writer"><see cref="System.Xml.XmlWriter"/> to format to.</param>
    public void ExportXml(System.Xml.XmlWriter writer) {
      writer.WriteStartElement("file-version");
      writer.WriteAttributeString("version", VersionNumber.FullName);
      writer.WriteAttributeString("number-lines-added", System.Xml.XmlConvert.ToString(CountLinesAdded));
      writer.WriteAttributeString("number-lines-deleted", System.Xml.XmlConvert.ToString(CountLinesDeleted));
      Change.ExportXml(writer);
      if (Diffs != null) {
        Diffs.ExportXml(writer);
      }
      writer.WriteEndElement();
    }
    
    #endregion
    
    #region Operations
    
    /// <summary>
    /// Gets the <see cref="IProviderFileVersionNumber"/> for this <see cref="ProviderFileVersion"/>
    /// instance.
    /// </summary>
    public IProviderFileVersionNumber VersionNumber {
      get {
        return _versionNumber;
      }
    }
    
    /// <summary>
    /// Gets the version type from <see cref="IProviderFileVersionNumber">VersionNumber.VersionType</see>.
    /// </summary>
    public ProviderFileVersionType VersionType {
      get {
        return VersionNumber.VersionType;
      }
    }
    
    /// <summary>
    /// Gets the <see cref="Change"/> associated with this version.
    /// </summary>
    public Change Change {
      get {
        return _change;
      }
    }
    
    /// <summary>
    /// Gets or sets the <see cref="LineDiffCollectionReadOnly"/> associated with this
    /// <see cref="ProviderFileVersion"/>.  This contains all of the calculated differences
    /// between this <see cref="ProviderFileVersion"/> and its parents.
    /// </summary>
    public LineDiffCollectionReadOnly Diffs {
      get {
        return _diffs;
      }
      set {
        _diffs = value;
      }
    }
    
    /// <summary>
    /// Get the number of line differences associated with this version.  This is the number
    /// of differences between this <see cref="ProviderFileVersion"/> and its parents.
    /// The parents may be in other branches of the revision tree.
    /// </summary>
    public int NumDiffs {
      get {
        if (Diffs != null) {
          return Diffs.Count;
        }
        return 0;
      }
    }
    
    /// <summary>
    /// Get the number of lines added in this version compared to all of its parents.
    /// </summary>
    public int CountLinesAdded {
      get {
        int total = 0;
        // Diffs may be null; NumDiffs returns 0 in that case, so the loop is skipped.
        if (NumDiffs > 0) {
          foreach (LineDiff diff in Diffs) {
            total += diff.NumAdded;
          }
        }
        return total;
      }
    }
    
    /// <summary>
    /// Get the number of lines deleted in this version compared to all of its parents.
    /// </summary>
    public int CountLinesDeleted {
      get {
        int total = 0;
        if (NumDiffs > 0) {
          foreach (LineDiff diff in Diffs) {
            total += diff.NumRemoved;
          }
        }
        return total;
      }
    }
    
    /// <summary>
    /// Gets or sets an array of label names that are attached to this file and
    /// version.
    /// </summary>
    public string[] Labels {
      get {
        if (_labels == null) {
          // This shared empty array is handed to every caller when there are no labels, and
          // callers must not write into it.
          return _labels_empty;
        }
        return _labels;
      }
      set {
        // Null and empty are both stored as null, so LabelsRaw returns null whenever there are no
        // labels.
        if (value == null || value.Length == 0) {
          _labels = null;
          return;
        }
        _labels = new string[value.Length];
        for (int i = 0; i < _labels.Length; i++) {
          // Label strings are interned so that many versions share one copy of each name.
          _labels[i] = string.Intern(value[i]);
        }
      }
    }
    
    /// <summary>
    /// Get the <see cref="Labels"/> array as stored; null when there are no labels.
    /// </summary>
    public string[] LabelsRaw {
      get {
        return _labels;
      }
    }
    
    /// <summary>
    /// Add a label name to this file and version as a string.
    /// </summary>
    /// <param name="label"></param>
    public void AddLabel(string label) {
      if (_labels == null) {
        _labels = new string[] {string.Intern(label)};
        return;
      }
      // The array grows by one element per new label, so adding n labels copies the array n times.
      // For example, a fourth label copies the three existing ones into a new array of four.
      for (int i = _labels.Length; i-- > 0; ) {
        if (_labels[i] == label) {
          // exists on file, so this is a no-op
          return;
        }
      }
      
      // would supply to ArrayList, but ArrayList is slow
      string[] oldLabels = _labels;
      _labels = new string[oldLabels.Length + 1];
      oldLabels.CopyTo(_labels, 0);
      _labels[_labels.Length-1] = string.Intern(label);
    }
    
    /// <summary>
    /// Retrieve a boolean value indicating if this file is labeled with the given label.
    /// </summary>
    public bool HasLabel(string label) {
      if (_labels == null || label == null || label.Length == 0) {
        return false;
      }
      
      foreach (string l in _labels) {
        if (l == label)
          return true;
      }
      return false;
    }
    
    #region Content
    
    /// <summary>
    /// Returns a boolean value indicating whether the content is already available for this version.
    /// </summary>
    internal bool IsContentCached {
      get {
        // A local version counts as available because it can always be read from the working file.
        return _cachedData != null || _cachedLines != null || VersionNumber.IsLocal;
      }
    }
    
    /// <summary>
    /// Sets the cached data for this version.  NULL can be given to clear it.
    /// </summary>
    /// <param name="data"></param>
    public void SetContent(byte[] data) {
      _cachedData = data;
    }
    
    /// <summary>
    /// Sets cached data for this version from the given line values.
    /// </summary>
    /// <param name="lines">a <see cref="LinkedLineCollectionReadOnly"/> to set the cached data to</param>
    public void SetContent(LinkedLineCollectionReadOnly lines) {
      _cachedLines = lines;
    }
    
    /// <summary>
    /// Sets cached data for this version from the given line values.
    /// </summary>
    /// <param name="lines">the lines to set the cached data to</param>
    public void SetContent(StringCollection lines) {
      SetContent(new LinkedLineCollectionReadOnly(lines));
    }
    
    /// <summary>
    /// Sets cached data for this version from the given line values.
    /// </summary>
    /// <param name="lines">the lines to set the cached data to</param>
    public void SetContent(string[] lines) {
      SetContent(new LinkedLineCollectionReadOnly(lines));
    }
    
    /// <summary>
    /// Acquire the version and present it at the same path every time this is called.
    /// </summary>
    /// <param name="path">path to save to</param>
    public void LoadContent(string path) {
      // The sources are tried in a fixed order: cached bytes, then the local working file, then
      // cached lines, and only then the provider. Cached bytes are written out exactly as held.
      // Cached lines are rewritten with the writer's default line ending.
      if (_cachedData != null) {
        Streams.WriteFile(path, _cachedData);
        return;
      }
      if (VersionNumber.IsLocal) {
        // source control says local is readonly, so clear that
        _file.LocalFile.CopyTo(path, true);
        FileSystem.ClearReadOnly(path);
        return;
      }
      if (_cachedLines != null) {
        StreamWriter writer = File.CreateText(path);
        try {
          foreach (LinkedLine line in _cachedLines) {
            writer.WriteLine(line.Text);
          }
        }
        finally {
          writer.Close();
        }
        return;
      }
      _file.IProviderFile.LoadVersion(path, _versionNumber);
      // Provider output may arrive read-only, and callers expect a writable file at the path.
      FileSystem.ClearReadOnly(path);
    }
    
    /// <summary>
    /// Acquire the version as a temporary file and give its full path.
    /// </summary>
    public string LoadContentAsTemporaryFile() {
      try {
        string path = TemporaryFiles.GetTemporaryPath(".vc");
        LoadContent(path);
        return path;
      }
      catch (Exception e) {
        Log.Trace("LoadContentAsTemporaryFile failed: {0}", e.ToString());
        // "throw e" starts a new stack trace at this line, so the trace written to the log is the
        // only record of where the failure began.
        throw e;
      }
    }
    
    /// <summary>
    /// Load the content of this version into the give path.  If the path exists
    /// and is read-only, ask the user if they would like to overwrite the read-only
    /// file.  This function is synchronous.
    /// </summary>
    /// <param name="path"></param>
    /// <returns>true if the operation completed, false if it was aborted</returns>
    public bool LoadContentOverReadonly(string path) {
      bool wasReadOnly = false;
      if (File.Exists(path) &&
          (File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
        // This shows a modal dialog and waits for the user's answer, so it must only be called
        // from the UI thread.
        if (DialogResult.No == MessageBox.Show(null, "Overwrite this file?\n\nA read-only file at this path already exists:\n\n" + path,
          "Overwrite Read-Only File?", MessageBoxButtons.YesNo)) {
          return false;
        }
        wasReadOnly = true;
        // File.Delete fails on a read-only file, so the flag must be cleared first.
        FileSystem.ClearReadOnly(path);
        File.Delete(path);
      }
      LoadContent(path);
      if (wasReadOnly) {
        // The read-only flag was cleared so that the file could be replaced. It is put back here,
        // so the file keeps the attribute it had before.
        File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.ReadOnly);
      }
      return true;
    }
    
    /// <summary>
    /// Acquire the version and give the byte representation.
    /// </summary>
    public byte[] LoadContent() {
      if (_cachedData != null) {
        return _cachedData;
      }
      if (VersionNumber.IsLocal) {
        // For the local version the working file is read once and kept in the cache. Later edits
        // to that file are not seen until the caches are cleared.
        return _cachedData = Streams.ReadAll(_file.LocalFile.FullName);
      }

      byte[] retval;
      if (_cachedLines != null) {
        MemoryStream memoryStream = new MemoryStream();
        StreamWriter writer = new StreamWriter(memoryStream, Encoding.UTF8);
        try {
          foreach (LinkedLine line in _cachedLines) {
            writer.WriteLine(line.Text);
          }
          writer.Flush();
          retval = memoryStream.ToArray();
        }
        finally {
          writer.Close();
        }
      }
      else {
        // Providers that can return bytes directly skip the temporary file. Their result is cached
        // and returned as is.
        if (_file.IProviderFile != null &&
            _file.IProviderFile is IProviderFileVersionLoadDirect) {
          // optimization: ask provider to give the bytes directly
          return _cachedData = ((IProviderFileVersionLoadDirect) _file.IProviderFile).LoadVersionDirect(VersionNumber);
        }
        try {
          retval = _cachedData = Streams.ReadAll(LoadContentAsTemporaryFile());
        }
        catch {
          // On failure the cache is left empty before the exception is rethrown, so later calls
          // try the provider again.
          SetContent((byte[]) null);
          throw;
        }
      }
      return retval;
    }
    
    /// <summary>
    /// Acquire the version as a sequence of lines.
    /// </summary>
    public LinkedLineCollectionReadOnly LoadContentAsLinkedLine() {
      if (_cachedLines != null) {
        return _cachedLines;
      }
      if (VersionNumber.IsLocal) {
        return _cachedLines = new LinkedLineCollectionReadOnly(Streams.ReadFileAsLines(_file.LocalFile.FullName));
      }
      if (_cachedData != null) {
        return _cachedLines = new LinkedLineCollectionReadOnly(Parse.BreakIntoLines(Transform.GetStringFromBytes(_cachedData, DefaultFileEncoding)));
      }
      
      // Older revisions are rebuilt from the next revision in the branch by reversing that
      // revision's differences, which avoids a provider fetch. This only works when the next
      // revision exists and has at least one line; otherwise the raw bytes are decoded instead.
      ProviderFileVersion next = _file.GetNextInBranch(this);
      // Reading next.Lines can itself load the next revision's content. That load may recurse down
      // the branch toward its newest revision.
      if (next == null || next.Lines == 0) {
        return _cachedLines = new LinkedLineCollectionReadOnly(Parse.BreakIntoLines(Transform.GetStringFromBytes(LoadContent(), DefaultFileEncoding)));
      }
      // next version exists, use as a clone-from-source for building lines
      _file.LoadDifferences(this, null);
      // The next revision's lines are copied into a new mutable collection, so applying the
      // differences never changes the next revision's own cache.
      LinkedLineCollection retval = new LinkedLineCollection(next.LoadContentAsLinkedLine());
      if (next.Diffs != null) {
        next.Diffs.ApplyOldToNew(retval);
      }
      return _cachedLines = retval;
    }
    #endregion

    #region Metrics
    
    /// <value>
    /// Gets the number of bytes in this file version.  If the quantity is not already calculated,
    /// this may require the data to be downloaded from the associated <see cref="IProviderFile"/>.
    /// </value>
    public long Bytes {
      get {
        // -1 means the size has not been worked out yet. Every route below stores its result, so
        // later reads cost nothing.
        if (_bytes < 0L) {
          if (_cachedData != null) {
            return _bytes = _cachedData.Length;
          }
          if (VersionNumber.IsLocal) {
            return _bytes = _file.LocalFile.Length;
          }
          // if the provider can give this to us, that is faster
          if (_file.IProviderFile is IProviderFileVersionLength) {
            return _bytes = ((IProviderFileVersionLength) _file.IProviderFile).GetContentSize(this);
          }
          // The temporary file is left in place after its length is read.
          string temp = LoadContentAsTemporaryFile();
          return _bytes = new FileInfo(temp).Length;
        }
        return _bytes;
      }
    }
    
    /// <value>
    /// Gets the number of lines in this file version.  If the quantity is not already calculated,
    /// this may require the data to be downloaded from the associated <see cref="IProviderFile"/>.
    /// </value>
    public int Lines {
      get {
        // _lines is filled only by CacheLineInformation. Until then every call re-reads the line
        // collection, which is itself cached.
        if (_lines >= 0) {
          return _lines;
        }
        // Non-textual files count as zero lines here and in all the line-type counters.
        if (!_file.IsTextual) {
          return 0;
        }
        return LoadContentAsLinkedLine().Count;
      }
    }
    
    /// <value>
    /// Gets the number of source lines in this file version.  If the quantity is not already calculated,
    /// this may require the data to be downloaded from the associated <see cref="IProviderFile"/>.
    /// </value>
    public int LinesSource {
      get {
        CacheLineInformation();
        return _linesSource;
      }
    }
    
    /// <value>
    /// Gets the number of whitespace lines in this file version.  If the quantity is not already calculated,
    /// this may require the data to be downloaded from the associated <see cref="IProviderFile"/>.
    /// </value>
    public int LinesWhitespace {
      get {
        CacheLineInformation();
        return _linesWhitespace;
      }
    }
    
    /// <value>
    /// Gets the number of commented lines in this file version.  If the quantity is not already calculated,
    /// this may require the data to be downloaded from the associated <see cref="IProviderFile"/>.
    /// </value>
    public int LinesCommented {
      get {
        CacheLineInformation();
        return _linesComments;
      }
    }
    
    /// <value>
    /// Gets the number of line comments that are not source in this file version.
    /// If the quantity is not already calculated, this may require the data to be 
    /// downloaded from the associated <see cref="IProviderFile"/>.
    /// </value>
    public int LinesNonEffectual {
      get {
        CacheLineInformation();
        return _linesNonEffectual;
      }
    }

    /// <value>
    /// Gets an array of <see cref="IFileType.LineType"/> color indexes that
    /// describe the lines of this provider file version.  If not already
    /// cached, this may require the data to be downloaded from the associated
    /// <see cref="IProviderFile"/>.
    /// </value>
    public IFileType.LineType[] LineTypes {
      get {
        if (_lineTypes == null) {
          _lineTypes = _file.FileType.DetermineTypes(LoadContentAsLinkedLine().GetLines());
        }
        return _lineTypes;
      }
    }

    /// <summary>
    /// Calculates and caches the line counts of this version, by line type.
    /// </summary>
    private void CacheLineInformation() {
      if (_lines >= 0) {
        return;
      }
      // For a non-textual file only _lines is set. The other counters keep their default of zero.
      if (!_file.IsTextual) {
        _lines = 0;
        return;
      }
      LinkedLineCollectionReadOnly content = LoadContentAsLinkedLine();
      _lines = content.Count;
      IFileType.LineTypeCounter counter = new IFileType.LineTypeCounter();
      // LineTypes is read twice here, but it is computed only on the first read and then cached.
      counter.Accumulate(LineTypes, 0, LineTypes.Length);
      _linesWhitespace = counter.WhitespaceCount;
      _linesSource = counter.SourceCount;
      _linesComments = counter.CommentCount;
      _linesNonEffectual = counter.NonEffectiveSourceCount;
    }
    #endregion
    #endregion
    
    #region Implementation: IComparable
    /// <summary>
    /// Compare the <paramref name="x"/>'th instance to the current object.
    /// If the other object is descended from the current object, the value will
    /// be negative; if the other object is an ancestor to the current object,
    /// the value will be positive; if the two versions cannot be ordered, a
    /// <see cref="VersionsNotOrderableException"/> is thrown.
    /// </summary>
    /// <param name="x"></param>
    public int CompareTo(object x) {
      ProviderFileVersion compareTo = (ProviderFileVersion) x;
      if (compareTo.VersionNumber.Equals(this.VersionNumber)) {
        return 0;
      }
      // local is always the latest version, regardless of whether or not it is checked-out
      if (compareTo.VersionNumber.VCName == "GenericLocal") {
        return 1;
      }
      if (this.VersionNumber.VCName == "GenericLocal") {
        return -1;
      }
      
      IProviderFileVersionNumberOrderable orderable = DalteNex.VersionControl.VersionNumber.MakeOrderable(compareTo.VersionNumber);
      IProviderFileVersionNumberOrderable none = DalteNex.VersionControl.VersionNumber.MakeOrderable(this.VersionNumber);
      // If either version number cannot be made orderable, no order between them can be given, and
      // the exception is thrown.
      if (orderable == null || none == null) {
        throw new VersionsNotOrderableException(compareTo.VersionNumber, this.VersionNumber);
      }
      return _file.IProviderFile.CompareVersions(orderable, none);
    }
    #endregion
    
    #region Instance: Helpers
    
    /// <summary>
    /// Consulting <see cref="Object.GetHashCode"/>, calculate the hash code
    /// as string.GetHashCode(fullpath + versionnumber.FullName).
    /// </summary>
    public override int GetHashCode() {
      // The hash uses the provider file path and the version name, while Equals goes through
      // CompareTo. Two versions that compare equal under different names could therefore hash
      // differently.
      return (_file.IProviderFile.FullName + _versionNumber.FullName).GetHashCode();
    }
    
    /// <summary>
    /// Basic supplementations to Equals.
    /// </summary>
    public override bool Equals(object x) {
      // Equality goes through CompareTo, which can throw VersionsNotOrderableException for
      // versions that cannot be ordered.
      if (!(x is ProviderFileVersion)) {
        return false;
      }
      return (CompareTo(x) == 0);
    }
    
    /// <summary>
    /// Clear the retrieved version data.  This is cached data acquired while
    /// using the provider.
    /// </summary>
    public void ClearDataCache() {
      // Only the bytes are dropped here. Cached lines, and the line counts taken from them, stay
      // in place.
      _cachedData = null;
    }

    /// <summary>
    /// Clears all cached data and calculated information associated with this
    /// provider file version.  This forces recalculation on request.
    /// </summary>
    public void ClearCaches() {
      // _bytes and _lines are reset as well, so sizes and line counts are computed again.
      _cachedData = null;
      _cachedLines = null;
      _bytes = -1;
      _lines = -1;
      _diffs = null;
      _lineTypes = null;
    }
    
    /// <summary>
    /// Applies the interesting (union of) data between this version and the
    /// given version object; if they are equal they are not altered, if they
    /// are not equal, their data is matched or combined.
    /// </summary>
    internal void UpdateFrom(ProviderFileVersion src) {
      Change.UpdateFrom(src.Change);
    }
    #endregion
    
    #region Instance: Content
    
    /// <value>
    /// Gets the encoding used for input text files, which is
    /// <see cref="Encoding.Default"/>.
    /// </value>
    private Encoding DefaultFileEncoding {
      get {
        // Encoding.Default is the system ANSI code page. Text read through it can decode
        // differently on machines with different regional settings.
        return Encoding.Default;
      }
    }
    #endregion

    #region Fields
    private static string[] _labels_empty = new string[0];

    private ProviderFile _file;
    
    private IProviderFileVersionNumber _versionNumber;
    private Change _change;
    private LineDiffCollectionReadOnly _diffs;
    
    // version cache items
    private byte[] _cachedData;
    private LinkedLineCollectionReadOnly _cachedLines;
    
    // version metrics (optional)
    private long _bytes = -1;
    private int _lines = -1;
    
    private string[] _labels;
    
    private IFileType.LineType[] _lineTypes;
    private int _linesWhitespace;
    private int _linesComments;
    private int _linesSource;
    private int _linesNonEffectual;
    #endregion
  }
}
