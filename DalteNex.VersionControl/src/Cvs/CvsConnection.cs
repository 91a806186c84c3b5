/*
 * Parses a CVS root string into protocol, server, user and module path, and optionally finds the
 * top of a working copy by walking up through the CVS\Repository files of parent directories.
 * SetRoot is the single parser: both public constructors and the Parameters setter call it first,
 * then set Checkout and CheckoutRepository. Serialization keeps only the Parameters hash plus the
 * password and rebuilds every other field from them. ValidateConnection runs the cvs client
 * through CvsClientProcessStream, while the path helpers translate between server paths and local
 * repository files for the local protocol. ProjectLocalPathMap builds its checkout mapping once,
 * on first read, from Checkout and CheckoutRepository, so both must be set before then.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using DalteNex.Util;
using System.Runtime.Serialization;

namespace DalteNex.VersionControl.Cvs
{
    /// <summary>
    /// Only the "parameters" hash and the password are written out; Protocol, Server, UserSpec and
    /// ModulePath are rebuilt by SetRoot when the object is loaded.
    /// </summary>
    [Serializable]
    public class CvsConnection : IProviderConnectionParameters, IProviderConnectionIdentity, ISerializable
    {
        /// <summary>
        /// Built on first read of ProjectLocalPathMap and never rebuilt, so changing Checkout or
        /// CheckoutRepository later does not change the mapping.
        /// </summary>
        private PathMap _pathMap;                // mapping from remote to local paths

        /// <summary>
        /// Starts empty; ValidateConnection runs a cvs login only when this holds at least one
        /// character.
        /// </summary>
        public string Password = "";             // password for server (if using remote repository)
        public string Protocol;                  // CVS Protocol (pserver, local, etc)
        public string Server;                    // CVS Server ([:port:]server)
        public string UserSpec;                  // CVS User (anonymous, etc; optional on client)
        public string ModulePath;                // CVS repository path ([drive:]path[\path...])

        /// <summary>
        /// Holds the trimmed root as given, except for the local protocol, where SetRoot rewrites
        /// it to ":local:" followed by ModulePath.
        /// </summary>
        public string Root;                      // CVS checkout: remote location (protocol + user + server + modulePath)

        /// <summary>
        /// Stays null unless the directory constructor or the Parameters setter supplies a
        /// checkout; several members return early or show "[none]" when it is null.
        /// </summary>
        public DirectoryInfo Checkout;           // CVS Checkout: local location
        /// <summary>
        /// The directory constructor normalizes this and gives it a leading backslash; values from
        /// the Parameters setter are taken as given.
        /// </summary>
        public string CheckoutRepository;        // CVS Checkout: remote location (missing protocol and user)

        /// <summary>
        /// The root is trimmed before parsing, so surrounding whitespace never reaches Protocol or
        /// ModulePath.
        /// </summary>
        public CvsConnection (string root)
        {
            SetRoot (root.Trim ());
        }

        protected CvsConnection (SerializationInfo info, StreamingContext context)
        {
            // The Parameters setter runs SetRoot and restores the checkout fields; the password is
            // read separately because Parameters does not hold it.
            Parameters = StringHash.FromSerializationInfo (info, "parameters");
            Password = info.GetString ("password");
        }

        public void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            info.AddValue ("parameters", Parameters);
            info.AddValue ("password", Password);
        }

        /// <summary>
        /// Starts from the given directory and climbs while each parent belongs to the same
        /// checkout. Example: C:\work\proj\src holds "proj/src" and C:\work\proj holds "proj";
        /// "proj" combined with "src" normalizes to the same path, so Checkout moves up to
        /// C:\work\proj. A parent whose Repository file cannot be read, or whose repository plus
        /// child name does not match, ends the climb.
        /// </summary>
        public CvsConnection (string root, DirectoryInfo directoryExample) {
            SetRoot (root.Trim ());

            Checkout = directoryExample;
            CheckoutRepository = Streams.ReadFileAsString (
                FileSystem.Combine (directoryExample.FullName, @"CVS\Repository")).Trim ();

            // The length test stops before the parent is a bare drive root such as "C:\" (three
            // characters).
            while (CheckoutRepository.Length > 0 && Checkout.Parent.FullName.Length > 3) {
                try {
                    DirectoryInfo parent = Checkout.Parent;
                    string parentRepo = Streams.ReadFileAsString (
                        FileSystem.Combine (parent.FullName, @"CVS\Repository")).Trim ();
                    if (FileSystem.NormalizePath (FileSystem.Combine (parentRepo, Checkout.Name))
                            == FileSystem.NormalizePath (CheckoutRepository)) {
                        Checkout = parent;
                        CheckoutRepository = parentRepo;
                    } else {
                        break;
                    }
                } catch {
                    break;
                }
            }

            // Normalizing here and adding a leading backslash turns a value like "proj/src" into
            // "\proj\src", the form ProjectLocalPathMap maps from.
            CheckoutRepository = FileSystem.NormalizePath (CheckoutRepository);
            if (CheckoutRepository.Length > 0 && CheckoutRepository [0] != '\\')
                CheckoutRepository = '\\' + CheckoutRepository;
        }

        /// <summary>
        /// The getter stores "root", "checkout" and "checkoutrepo", using empty strings for null
        /// fields. The setter parses "root" through SetRoot first. An empty or missing checkout
        /// value leaves the current field unchanged rather than clearing it.
        /// </summary>
        public override StringHash Parameters
        {
            get {
                StringHash hash = new StringHash ();
                hash ["root"] = Root;
                hash ["checkout"] = (Checkout == null) ? "" : Checkout.FullName;
                hash ["checkoutrepo"] = (CheckoutRepository == null) ? "" : CheckoutRepository;
                return hash;
            }

            set {
                SetRoot (value ["root"]);
                if (value ["checkout"] != null && value ["checkout"].Length > 0) {
                    Checkout = new DirectoryInfo (value ["checkout"]);
                }
                if (value ["checkoutrepo"] != null && value ["checkoutrepo"].Length > 0) {
                    CheckoutRepository = value ["checkoutrepo"];
                }
            }
        }

        /// <summary>
        /// Returns the same hash as Parameters; the password is never part of it.
        /// </summary>
        public override StringHash SanitizedParameters
        {
            get {
                return Parameters;
            }
        }

        public string Identity
        {
            get {
                return Root;
            }
        }

        /// <summary>
        /// For the local protocol, the module directory must exist and contain at least one ",v"
        /// file. A local connection without a checkout returns before any cvs process is started.
        /// Otherwise the code runs "login" (only when a password is set) and then "version"; a
        /// nonzero exit from either throws with the combined stdout and stderr text.
        /// </summary>
        public override void ValidateConnection (IProgressProvider progress)
        {
            if (Protocol == "local") {
                if (!Directory.Exists (ModulePath)) {
                    throw new Exception ("Specified local repository does not exist:\n\n" + ModulePath);
                }

                if (!FileSystem.ContainsFileRecursive (ModulePath, "*,v")) {
                    throw new Exception (
                        "Specified local repository does not contain RCS files (in the form: *,v):\n\n" + ModulePath);
                }

                if (Checkout == null) {
                    return;
                }
            }

            try {
                if (Password.Length > 0) {
                    // Each double quote in the password is escaped as \" so the value stays inside
                    // one quoted argument.
                    using (CvsClientProcessStream cpi = new CvsClientProcessStream (this, "login -password \"" + Password.Replace ("\"", "\\\"") + "\"", null, false, true, true)) {
                        string errors = cpi.StdoutReader.ReadToEnd () + cpi.StderrReader.ReadToEnd ();
                        cpi.WaitForProcessExit ();
                        if (cpi.ExitCode != 0)
                            throw new Exception (errors);
                    }
                }

                using (CvsClientProcessStream cpi = new CvsClientProcessStream (this, "version", null, false, true, true)) {
                    string errors = cpi.StdoutReader.ReadToEnd () + cpi.StderrReader.ReadToEnd ();
                    cpi.WaitForProcessExit ();
                    if (cpi.ExitCode != 0)
                        throw new Exception (errors);
                }
            } catch (Exception e) {
                // Messages are matched in lower case, and "no such user" is checked before the
                // password patterns. Any other failure is rethrown unchanged with "throw", which
                // keeps the original stack trace.
                if (e.Message.ToLower ().IndexOf ("no such user") >= 0)
                    throw new Exception ("No such user on the CVS server", e);
                if (e.Message.ToLower ().IndexOf ("password") >= 0 || e.Message.ToLower ().IndexOf ("authorization failed") >= 0)
                    throw new Exception ("Incorrect password", e);
                throw;
            }
        }

        public override string DisplayString
        {
            get {
                return string.Format ("root={0}, checkout={1}, checkout-module={2}", Root,
                    (Checkout == null) ? "[none]" : Checkout.FullName,
                    (CheckoutRepository == null) ? "[none]" : CheckoutRepository);
            }
        }

        /// <summary>
        /// Resets all four parts, then splits on ':'. Example ":pserver:anon@host:2401/cvsroot"
        /// splits into "", "pserver", "anon@host" and "2401/cvsroot". Step 1 gives UserSpec "anon"
        /// and Server "host". Step 3 normalizes the path to "2401\cvsroot". Step 4 moves "2401"
        /// onto the server, giving "host:2401" and ModulePath "\cvsroot".
        /// </summary>
        private void SetRoot (string root)
        {
            Root = root;
            
            Protocol = "";
            Server = "";
            UserSpec = "";
            ModulePath = "";

            // decompose:
            // :[protocol]:[userspec@][server]:[modulepath]

            string [] parts = root.Split (':');
            // Fewer than three parts means the ":protocol:" prefix is absent, so the root is
            // treated as a local path. The first part is dropped only when
            // Processes.IsLocalMachine accepts it as a machine name; otherwise all parts are
            // rejoined unchanged.
            if (parts.Length < 3) {
                Protocol = "local";
                if (parts.Length > 0) {
                    if (!Processes.IsLocalMachine (parts [0]))
                        ModulePath = string.Join (":", parts);
                    else
                        ModulePath = string.Join (":", parts, 1, parts.Length - 1);
                }
            } else {
                // Lowercasing lets "PSERVER" or "Local" match the lowercase comparisons elsewhere.
                // For local, everything after the protocol is the path, so ":local:C:\cvsroot"
                // gives "C:\cvsroot".
                Protocol = string.Intern (parts [1].ToLower ());
                if (Protocol == "local") {
                    ModulePath = string.Join (":", parts, 2, parts.Length - 2);
                } else {
                    Server = parts [2];
                    ModulePath = string.Join (":", parts, 3, parts.Length - 3);
                }
                // Text before the first colon, as in "x:pserver:host:path", is put in front of the
                // server with a colon, giving "x:host".
                if (parts [0] != null && parts [0].Length > 0) {
                    if (Server != null && Server.Length > 0)
                        Server = parts [0] + ":" + Server;
                    else
                        Server = parts [0];
                }
            }

            // common adjustments:
            // (1) look for '@' in server => split part is user name

            int i = Server.IndexOf ('@');
            if (i >= 0) {
                UserSpec = Server.Substring (0, i);
                Server = Server.Substring (i + 1);
            }

            // (2) if the server is localhost or local machine, then simply ignore the server name
            //     this will ensure that newly-saved connection strings will show this change

            if (Protocol == "local" && Processes.IsLocalMachine (Server)) {
                Server = "";
            }

            // (3) swap '/' for '\\'

            ModulePath = FileSystem.NormalizePath (ModulePath);

            // (4) on cygwin, and maybe others, the server generates a prefix (port) that
            //     needs to be put in the cvs server name to indicate its presence

            if (ModulePath.Length > 0 && Char.IsDigit (ModulePath [0])) {
                // The digit run up to the first backslash, or the whole path if there is none,
                // becomes ":port" on the server, and the rest stays as ModulePath.
                int j = ModulePath.IndexOf ('\\');
                if (j == -1)
                    j = ModulePath.Length;
                Server = Server + ':' + ModulePath.Substring (0, j);
                if (j < ModulePath.Length)
                    ModulePath = ModulePath.Remove (0, j);
                else
                    ModulePath = "";
            }

            // (5) strip local server information from local connections

            if (Protocol == "local") {
                Root = ":local:" + ModulePath;
            }
        }

        /// <summary>
        /// An empty path yields ModulePath. A path that starts with a backslash or is rooted is
        /// returned as is, as is one that ModulePath begins with (compared case-insensitively).
        /// Anything else is joined under ModulePath, so "proj\a" with ModulePath "\cvsroot" gives
        /// "\cvsroot\proj\a".
        /// </summary>
        internal string GetFullRepositoryPath (string repoPath)
        {
            repoPath = FileSystem.NormalizePath (repoPath);
            if (repoPath == null || repoPath.Length == 0)
                return ModulePath;

            // absolute repo path? substitute!
            // OR does the repo path already contain the base repo path? use it!

            if ((repoPath [0] == '\\' || Path.IsPathRooted (repoPath)) ||
                 ModulePath.ToLower ().StartsWith (repoPath.ToLower ()))
                return repoPath;

            // assume relative repo path onto module path

            return FileSystem.Combine (ModulePath, repoPath);
        }

        /// <summary>
        /// Only local connections map to files, so other protocols get null. One leading slash or
        /// backslash is removed so the path is joined under ModulePath instead of replacing it;
        /// "/proj/a.c,v" becomes ModulePath\proj\a.c,v.
        /// </summary>
        internal string GetLocalPathFromServer (string serverPath)
        {
            if (Protocol != "local")
                return null;

            if (serverPath.Length > 0) {
                if (serverPath [0] == '\\' || serverPath [0] == '/') {
                    serverPath = serverPath.Remove (0, 1);
                }
            }

            if (serverPath.Length == 0)
                return ModulePath;

            return FileSystem.NormalizePath (FileSystem.Combine (ModulePath, serverPath));
        }

        /// <summary>
        /// Reverses GetLocalPathFromServer. With ModulePath "\cvsroot", "\cvsroot\proj\a.c,v" gives
        /// "\proj\a.c". The result is null for non-local protocols, for paths outside ModulePath (a
        /// case-sensitive prefix test) and for files whose parent folder is named Attic.
        /// </summary>
        internal string GetServerPathFromLocal (string localPath)
        {
            if (Protocol != "local")
                return null;

            localPath = FileSystem.NormalizePath (localPath);
            if (!localPath.StartsWith (ModulePath))
                return null;

            string path = localPath.Substring (ModulePath.Length);
            if (path.EndsWith (",v"))
                path = path.Remove (path.Length - 2, 2);

            path = FileSystem.NormalizePath (path);

            // file sits in Attic
            if (Path.GetFileName (FileSystem.GetParentPath (path)) == "Attic")
                return null;

            return path;
        }

        /// <summary>
        /// Returns null when there is no checkout, or when the server root has no local mapping;
        /// with no server root, the checkout directory is used. Builds a "cvs log -R -S" command,
        /// adding -l when not recursive. Labels, when given, make a "-rMIN::MAX" range; otherwise
        /// dates are clamped to the code's earliest date and to five days past today in UTC, and
        /// written without zero padding, such as 3-2 for March 2. Each output line is written to
        /// the trace log.
        /// </summary>
        internal ICollection ListServerPaths (string serverRootPath, bool recursive,
                                              DateTime minDate, DateTime maxDate,
                                              string minLabel, string maxLabel)
        {
            if (Checkout == null)
                return null;

            string localRootPath;
            if (serverRootPath != null) {
                localRootPath = ProjectLocalPathMap.MapFrom1 (serverRootPath);
                if (localRootPath == null)
                    return null;
            } else {
                localRootPath = Checkout.FullName;
            }

            StringBuilder args = new StringBuilder ("log -R -S");
            if (!recursive)
                args.Append (" -l ");

            if (minLabel == null)
                minLabel = string.Empty;
            if (maxLabel == null)
                maxLabel = string.Empty;

            if (minLabel.Length > 0 || maxLabel.Length > 0) {
                args.AppendFormat (" \"-r{0}::{1}\" ", minLabel, maxLabel);
            } else {
                DateTime earliest = new DateTime (1990, 1, 1);
                DateTime latest = DateTime.UtcNow.Date.AddDays (5);
                if (minDate.CompareTo (earliest) < 0)
                    minDate = earliest;
                if (maxDate.CompareTo (latest) > 0)
                    maxDate = latest;
                args.AppendFormat (" -d \"{0}-{1}-{2}<{3}-{4}-{5}\" ",
                    minDate.Year, minDate.Month, minDate.Day,
                    maxDate.Year, maxDate.Month, maxDate.Day);
            }

            StringCollection colSPI = new StringCollection ();

            using (CvsClientProcessStream cpi = new CvsClientProcessStream (CvsClientProcessStream.GlobalOption.ReadOnlyQuiet, this, args.ToString (), localRootPath, false, true, false)) {
                while (!cpi.StdoutReader.Eof) {
                    Log.Trace ("OUTPUT: {0}", cpi.StdoutReader.ReadLine ());
                }
            }

            return colSPI;
        }

        /// <summary>
        /// Falls back to the current environment user when the root named no user.
        /// </summary>
        public string User
        {
            get {
                if (UserSpec.Length > 0)
                    return UserSpec;
                else
                    return SmartEnvironment.UserName;
            }
        }

        /// <summary>
        /// Gives ":protocol:" when there is no server or the protocol is local, ":protocol:server:"
        /// when there is no user, and ":protocol:user@server:" otherwise.
        /// </summary>
        public string RootSansModule
        {
            get {
                if (Server.Length == 0)
                    return string.Format (":{0}:", Protocol, UserSpec, Server);
                if (Protocol == "local")
                    return string.Format (":{0}:", Protocol, UserSpec, Server);
                if (UserSpec.Length == 0)
                    return string.Format (":{0}:{2}:", Protocol, UserSpec, Server);
                return string.Format (":{0}:{1}@{2}:", Protocol, UserSpec, Server);
            }
        }

        /// <summary>
        /// Holds one mapping from CheckoutRepository to the checkout's full path, or no mapping
        /// when Checkout is null. ListServerPaths relies on it to turn a server path into a local
        /// directory.
        /// </summary>
        public PathMap ProjectLocalPathMap
        {
            get {
                if (_pathMap == null) {
                    _pathMap = new PathMap (false, false);
                    if (Checkout != null) {
                        _pathMap.AddMapping (FileSystem.NormalizePath (CheckoutRepository),
                                             FileSystem.NormalizePath (Checkout.FullName));
                    }
                }

                return _pathMap;
            }
        }
    }
}
