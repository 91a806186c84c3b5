using System;
using System.Collections;
using System.IO;

namespace DalteNex.Util {
  /// <summary>
  /// Keeps a list of paths in a list on disk.  Probably a bit slow, but as long as we're
  /// only using it for backup operations it should be ok.
  /// 
  /// Be sure to call Dispose() on this when you're done with it to delete the temporary file.
  /// </summary>
  public class PathListOnDisk : IPathList {
    private string _lastPathWritten = "";
    private string _listFile;
    private StreamWriter _writer = null;
    private int _numFiles;
    private char sepChar;

    public PathListOnDisk() { }

    public string Save(string filename) {
      string path = FileSystem.Combine(Environment.CurrentDirectory, filename);
      StreamWriter writer = null;
      try {
        writer = new StreamWriter(path);

        foreach (string srcPath in this) {
          writer.WriteLine(srcPath);
        }
      } catch( Exception e) { 
        Log.Write(LogLevel.CRITICAL,
          "Exception trying to write file list to {0}: {1}", path, e.ToString());
        // Callers get null on failure and the full path on success.
        return null;
      } finally {
        if (writer != null) {
          writer.Flush();
          writer.Close();
        }
      }
      return path; ; //success

    }

    public void AddFile(string fullPath) { 
      if (_writer == null) {
        if (_listFile == null) { _listFile = TemporaryFiles.GetTemporaryPath("txt"); }
        _writer = new StreamWriter(_listFile, true);
      }

      int prefixDirs;
      string lastPath = FileSystem.GreatestCommonDirectoryPath(
        _lastPathWritten, fullPath, true, out prefixDirs);

      // The count of shared leading folders is stored as one letter counting from 'a', so 3 shared
      // folders gives 'd'; the reader subtracts 'a' to get it back.
      _writer.Write((char)('a' + prefixDirs));
      // The path equals the shared prefix, so only the count is stored.
      if (lastPath.Length == fullPath.Length) {
        _writer.WriteLine("");
      } else if (lastPath.Length > 0) {
        sepChar = fullPath[lastPath.Length];
        // The +1 drops the separator after the shared prefix; the reader puts one back using the
        // last separator recorded here.
        _writer.WriteLine(fullPath.Remove(0, lastPath.Length+1));
      } else {
        _writer.WriteLine(fullPath);
      }

      _lastPathWritten = fullPath;
      _numFiles++;

    }

    public void AddFiles(System.Collections.ICollection fullPaths) {
      foreach ( string path in fullPaths ) {
        AddFile(path);
      }
    }

    /// <summary>
    /// Returns the number of files (or, at least, lines) in this list.  Currently O(1) but
    /// if our implementation changes be sure that this is still fast because we use it
    /// extensively
    /// </summary>
    public int NumFiles {
      get { return _numFiles; }
    }

    public IEnumerator GetEnumerator() {
      // Closing flushes pending lines so the reader sees every path written so far.
      if (_writer != null) {
        _writer.Flush();
        _writer.Close();
        _writer = null;
      }

      return new PathEnumerator(_listFile, sepChar);
    }

    /// <summary>
    /// Close our file stream and delete the file on disk.
    /// </summary>
    public void Dispose() {
      if (_writer != null) {
        _writer.Flush();
        _writer.Close();
        _writer = null;
      }

      try {
        FileInfo info = new FileInfo(_listFile);
        info.Delete();
      } catch {
      }
    }

    ~PathListOnDisk() {
      // The writer may already be finalized, so it is not flushed here.
      _writer = null;
      Dispose();
    }

    /// <summary>
    /// Enumerate through a list of file/directory entries in a file on disk.
    /// </summary>
    private class PathEnumerator : IEnumerator, IDisposable {
      private string _listFile;
      private char _sepChar;
      private string _lastPathRead;
      private FileLineEnumerator _lineEnumerator;

      public PathEnumerator(string listFile, char sepChar) { 
        _listFile = listFile;
        _sepChar = sepChar;
        _lastPathRead = String.Empty;
      }

      public void Reset() {
        throw new System.NotSupportedException("PathListOnDisk.PathEnumerator.Reset()");
      }

      public object Current {
        get {
          if (_lineEnumerator == null) { throw new InvalidOperationException(); }
          string line = (string)_lineEnumerator.Current;

          int prefixDirs = line[0] - 'a';
          // Each path is rebuilt from the one before it, so Current must be read exactly once per
          // line and in order.
          _lastPathRead = FileSystem.FirstNDirectories(_lastPathRead, prefixDirs);

          // Avoids a doubled separator when the kept prefix already ends with one.
          if (_lastPathRead.Length > 0 && _lastPathRead[_lastPathRead.Length-1] != _sepChar) {
            _lastPathRead = _lastPathRead.Insert(_lastPathRead.Length, _sepChar.ToString());
          }
          _lastPathRead += line.Remove(0,1);
          return _lastPathRead;
        }
      }

      public bool MoveNext() {
        // No file was ever added, so there is nothing to read.
        if (_listFile == null) { return false; }
        if (_lineEnumerator == null) {
          _lineEnumerator = new FileLineEnumerator(_listFile);
        }

        return _lineEnumerator.MoveNext();
      }

      public void Dispose() {
        if (_lineEnumerator != null) { _lineEnumerator.Dispose(); _lineEnumerator = null; }
      }

      ~PathEnumerator() { Dispose(); }
    }

  }
}
