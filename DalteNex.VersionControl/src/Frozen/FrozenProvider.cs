/*
 * Stores snapshots of provider files as FrozenFile objects and serves them through the IProvider
 * interface, so they can be browsed like a version-control server that never updates.
 * FrozenProvider owns a FrozenConnection whose map from server path to FrozenFile is the only
 * state that gets serialized. The Provider wrapper and the cached file list are rebuilt lazily,
 * and ClearFileCache drops them whenever files are added. ExportBinary writes a small header
 * followed by the binary-serialized provider, optionally gzip-compressed. ImportBinary reads it
 * back and must be given the same compression setting.
 */
using System;
using System.IO;
using System.Xml;
using Util = DalteNex.Util;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Diagnostics;
using DalteNex.Util;
using ICSharpCode.SharpZipLib.GZip;

namespace DalteNex.VersionControl.Frozen
{
    [Serializable]
    public class FrozenProvider : IProvider, ISerializable, IXmlExportable
    {
        /// <summary>
        /// Written as the first byte of an exported stream and gives the number of header bytes
        /// that follow. ImportBinary reads this count and consumes that many bytes before
        /// deserializing.
        /// </summary>
        const byte diskHeaderBytes = 1;
        /// <summary>
        /// The single header byte counted by diskHeaderBytes; ImportBinary reads it but does not
        /// interpret its value.
        /// </summary>
        const byte diskVersion = 1;

        FrozenConnection _connection;

        /// <summary>
        /// Created on first use by the Provider property and never serialized, so after
        /// deserialization it is rebuilt around the restored instance.
        /// </summary>
        Provider _provider;
        /// <summary>
        /// Cache of the full file list built by FrozenFiles; null means it must be rebuilt.
        /// ClearFileCache resets it after every change to the frozen set.
        /// </summary>
        ProviderFileCollectionReadOnly _files;

        public FrozenProvider ()
        {
            this._connection = new FrozenConnection("Frozen Files");
        }

        public FrozenProvider(string title, ProviderFileCollectionReadOnly files, DateTime earliestChange, IProgressProvider progress)
        {
            this._connection = new FrozenConnection(title);
            if (files != null)
                AddFiles(files, earliestChange, progress);
        }

        /// <summary>
        /// Restores only the connection; _provider and _files start null and are rebuilt on demand.
        /// </summary>
        protected FrozenProvider(SerializationInfo info, StreamingContext context)
        {
            this._connection = (FrozenConnection)info.GetValue("connection", typeof(FrozenConnection));
        }

        public void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            info.AddValue("connection", this._connection);
        }

        /// <summary>
        /// Freezes only files whose FullName is not yet in the connection's map, so with
        /// overlapping lists the first snapshot of each path is kept. Progress gains one step per
        /// input file, skipped ones included. The caches are cleared once at the end rather than
        /// per file. A null list does nothing.
        /// </summary>
        public void AddFiles(ProviderFileCollectionReadOnly files, DateTime earliestChange, IProgressProvider progress)
        {
            if (files != null)
            {
                int n = 0;

                if (progress != null)
                    progress.IncreaseNumberOfSteps (files.Count);

                foreach (ProviderFile file in files)
                {
                    if (progress != null)
                        progress.Activity = "Saving file " + (++n) + " of " + files.Count + "\n" + file.FullName;

                    if (this._connection.GetFrozenFile(file.FullName) == null)
                        this._connection.FreezeFile(file, earliestChange, progress);

                    if (progress != null)
                        progress.CompleteSteps(1);
                }

                ClearFileCache ();
            }
        }

        /// <summary>
        /// Looks the path up through the Provider wrapper first, so an already frozen file is
        /// returned as it is instead of being frozen again. Otherwise the file is frozen, the
        /// caches are cleared and the wrapper's ProviderFile for the new entry is returned. One
        /// progress step is completed in both cases; null input returns null without touching
        /// progress.
        /// </summary>
        public ProviderFile AddFile(ProviderFile file, DateTime earliestChange, IProgressProvider progress)
        {
            if (file != null)
            {
                ProviderFile newFile = Provider.GetServerFile (file.FullName, null);
                if (newFile == null)
                {
                    if (progress != null)
                        progress.Activity = "Saving file:\n" + file.FullName;

                    FrozenFile frozen = this._connection.FreezeFile(file, earliestChange, progress);
                    // Must run before the lookup below, otherwise the cached file data would
                    // predate the entry just added.
                    ClearFileCache ();
                    newFile = Provider.GetServerFile(frozen.FullName, null);
                }
                else if (progress != null)
                    progress.Activity = "";

                if (progress != null)
                    progress.CompleteSteps(1);

                return newFile;
            }

            return null;
        }

        public string Name
        {
            get
            {
                return "Frozen";
            }
        }

        public string NameToken
        {
            get
            {
                return "frozen";
            }
        }

        public int NumWorkerThreads
        {
            get
            {
                return 2;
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

        /// <summary>
        /// The setter casts, so assigning any other IProviderConnectionParameters type throws
        /// InvalidCastException.
        /// </summary>
        public IProviderConnectionParameters Connection
        {
            get
            {
                return this._connection;
            }
            set
            {
                this._connection = (FrozenConnection)value;
            }
        }

        Provider Provider
        {
            get
            {
                if (this._provider == null)
                    this._provider = new Provider(this);

                return this._provider;
            }
        }

        public void ClearFileCache()
        {
            this._files = null;
            this.Provider.ClearProviderFileCache();
        }

        /// <summary>
        /// Enumerates every frozen path recursively from the empty root, files only, and resolves
        /// them through the wrapper; the result is cached until ClearFileCache.
        /// </summary>
        public ProviderFileCollectionReadOnly FrozenFiles
        {
            get
            {
                if (this._files == null)
                    this._files = this.Provider.GetServerFiles(this.Provider.EnumerateServerPaths (this.ServerRootPath, true, false, true), true, null);

                return this._files;
            }
        }

        /// <summary>
        /// Returns null when the path was never frozen.
        /// </summary>
        public IProviderFile CreateIProviderFile(string serverPath)
        {
            return this._connection.GetFrozenFile (serverPath);
        }

        public void BringUpToDate(string[] directories, bool recursive, bool overwriteLocalChanges, IProgressProvider progress)
        {
            throw new NotImplementedException("frozen provider cannot update from server");
        }

        public string ServerRootPath
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Linear scan over the map's keys with exact, case-sensitive string comparison; the keys
        /// are the FullName values of frozen files.
        /// </summary>
        public bool PathExists(string serverPath)
        {
            foreach (object filePath in this._connection.ServerFilePaths)
                if (filePath.ToString() == serverPath)
                    return true;

            return false;
        }

        /// <summary>
        /// Builds the whole list eagerly from the frozen paths. An empty root matches every path.
        /// Otherwise, recursive mode keeps paths for which FileSystem.IsParentOf(path,
        /// serverRootPath) holds, and non-recursive mode keeps paths whose parent path equals the
        /// root exactly.
        /// </summary>
        public IEnumerator EnumerateServerPaths(string serverRootPath, bool recursive, bool includeDirectories, bool includeFiles, DateTime earliestTime, DateTime latestTime)
        {
            ArrayList outputFilePaths = new ArrayList();

            if (includeFiles)
                foreach (object serverFilePath in this._connection.ServerFilePaths)
                {
                    string path = serverFilePath.ToString();

                    if (serverRootPath.Length == 0 || recursive && FileSystem.IsParentOf(path, serverRootPath) || !recursive && FileSystem.GetParentPath (path) == serverRootPath)
                        outputFilePaths.Add (path);
                }

            return outputFilePaths.GetEnumerator();
        }

        /// <summary>
        /// Version history comes from each file's FrozenFile snapshot, so every file passed here
        /// must carry a FrozenFile as its IProviderFile or the cast throws.
        /// </summary>
        public void LoadProviderFileMetaDataInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
        {
            foreach (ProviderFile file in files)
                file.ProviderUpdateVersions (((FrozenFile)file.IProviderFile).MakeVersions(file), null);
        }

        public void LoadProviderFileVersionsInDirectory(ProviderFileCollectionReadOnly files, string serverDirectory, IProgressProvider progress)
        {
        }

        public StringCollection GetUserList(bool force, IProgressProvider progress)
        {
            return null;
        }

        public void ExportXml(XmlWriter writer)
        {
            this._connection.ExportXml (writer);
        }

        /// <summary>
        /// When compression is requested, a gzip stream wraps the caller's stream. The stream is
        /// closed at the end in either case, so the caller cannot write to it afterwards.
        /// </summary>
        public void ExportBinary (Stream output, bool compressed)
        {
            if (compressed)
                output = new GZipOutputStream(output);

            output.WriteByte (diskHeaderBytes);         // because we may alter the header format someday
            output.WriteByte (diskVersion);             // because we may alter the header format someday

            // Serializes this provider, which through GetObjectData writes only the connection and
            // its file map.
            Transform.SerializeBinary (this, output);

            output.Close();
        }

        /// <summary>
        /// The compressed flag must match the one used when exporting. The first byte gives the
        /// header length, those header bytes are read and discarded, and the rest is deserialized;
        /// with the current constants that is a count of 1 followed by one version byte.
        /// </summary>
        public static FrozenProvider ImportBinary(Stream input, bool compressed)
        {
            if (compressed)
                input = new GZipInputStream(input);

            byte numHeaderBytes = (byte)input.ReadByte();

            byte[] headerBytes = new byte[numHeaderBytes];
            input.Read (headerBytes, 0, numHeaderBytes);

            return (FrozenProvider)Transform.UnserializeBinary(input);
        }

        /// <summary>
        /// Always writes compressed, so a file created here must be read with ImportBinary(path) or
        /// ImportBinary(stream, true).
        /// </summary>
        public void ExportBinary (string path)
        {
            Stream output = new FileStream (path, FileMode.Create, FileAccess.Write, FileShare.None);

            try
            {
                this.ExportBinary (output, true);
            }
            finally
            {
                output.Close();
            }
        }

        public static FrozenProvider ImportBinary(string path)
        {
            Stream input = new FileStream (path, FileMode.Open, FileAccess.Read, FileShare.Read);

            try
            {
                return ImportBinary (input, true);
            }
            finally
            {
                input.Close();
            }
        }
    }

    [Serializable]
    public class FrozenConnection : IProviderConnectionParameters, ISerializable, IXmlExportable
    {
        /// <summary>
        /// Connection parameters; holds the "title" entry that DisplayString returns.
        /// </summary>
        Util.StringHash _params;

        /// <summary>
        /// Maps each frozen file's FullName to its FrozenFile. It is serialized whole, so it is the
        /// provider's entire persistent content.
        /// </summary>
        Hashtable _fileMap = new Hashtable();

        public FrozenConnection(string title)
        {
            this._params = new Util.StringHash();
            this._params["title"] = title;
        }

        protected FrozenConnection (SerializationInfo info, StreamingContext context)
        {
            this._params = Util.StringHash.FromSerializationInfo (info, "params");

            this._fileMap = (Hashtable)info.GetValue("fileMap", typeof(Hashtable));
        }

        public void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            info.AddValue ("params", this._params);
            info.AddValue ("fileMap", this._fileMap);

            Log.Write (LogLevel.Trace, "Writing frozen {0}: num files: {1}", this.DisplayString, this._fileMap.Count);
        }

        /// <summary>
        /// Writes a frozen-connection element holding the parameters, then a files element with one
        /// file element per map key. Each file element carries a path attribute and the
        /// FrozenFile's own XML. Element order follows Hashtable enumeration, which is not stable.
        /// </summary>
        public void ExportXml (XmlWriter writer)
        {
            writer.WriteStartElement ("frozen-connection");

            this._params.ExportXml(writer, "parameters");

            writer.WriteStartElement("files");

            foreach (string serverPath in this._fileMap.Keys)
            {
                writer.WriteStartElement("file");
                writer.WriteAttributeString ("path", serverPath);

                FrozenFile frozen = GetFrozenFile(serverPath);
                frozen.ExportXml(writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public FrozenFile GetFrozenFile (string serverPath)
        {
            return (FrozenFile)this._fileMap[serverPath];
        }

        /// <summary>
        /// Snapshots the file, then clears the ProviderFile's content caches. Hashtable.Add throws
        /// ArgumentException if the FullName is already frozen, so callers check GetFrozenFile or
        /// GetServerFile first.
        /// </summary>
        public FrozenFile FreezeFile(ProviderFile file, DateTime earliestChange, IProgressProvider progress)
        {
            FrozenFile frozen = new FrozenFile(file, earliestChange, progress);

            file.ClearContentCaches ();

            this._fileMap.Add (file.FullName, frozen);

            return frozen;
        }

        /// <summary>
        /// Live view of the map keys, not a copy; freezing a file while a caller enumerates it
        /// invalidates that enumeration.
        /// </summary>
        public ICollection ServerFilePaths
        {
            get
            {
                return this._fileMap.Keys;
            }
        }

        public override StringHash Parameters
        {
            get
            {
                return this._params;
            }

            set
            {
                this._params = value;
            }
        }

        /// <summary>
        /// Returns the same object as Parameters, so nothing is filtered out.
        /// </summary>
        public override StringHash SanitizedParameters
        {
            get
            {
                return Parameters;
            }
        }

        public override void ValidateConnection(IProgressProvider progress)
        {
        }

        public override string DisplayString
        {
            get
            {
                return this._params["title"];
            }
        }
    }
}
