/*
 * Base type for every product, plus the process-wide machinery around the products. Static members
 * keep the product list and the current product. SetCurrent looks an id up in ProductList, resets
 * that product's version flag and raises ProductChanged. Instance getters lazily cache registry
 * keys, the installation directory and the version. In these caches null means "not known yet", so
 * a lookup that fails and stores null is tried again on the next read. The version getters call
 * ReadVersionNumber, which reads a small "v" file under InstallationDirectory; that directory in
 * turn comes from the registry key found by LocalApplicationKey. Static getters build machine and
 * user identity strings from the registry, the system volume serial and the user name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace DalteNex.Util
{
    public abstract class Product : IProduct
    {
        public static DateTime BuildDate = new DateTime(2009, 04, 02);
        public static string CompanyShortName
        {
            get { return "PriraTro"; }
        }

        public static string CompanyName
        {
            get { return "PriraTro"; }
        }

        public static string CompanyNameLegal
        {
            get { return "PriraTro, LLC"; }
        }
        public abstract ProductId Id
        {
            get;
        }
        public abstract string ShortName
        {
            get;
        }
        public abstract string Name
        {
            get;
        }
        public abstract string OptionsName
        {
            get;
        }
        public abstract string SupportEmail
        {
            get;
        }
        public abstract string SupportPhone
        {
            get;
        }
        public abstract string CompanyURL
        {
            get;
        }
        public abstract string ProductURL
        {
            get;
        }
        public abstract string ProductDownloadURL { get; }
        public abstract string PurchaseUrl
        {
            get;
        }
        public abstract string TrialLicenseURL
        {
            get;
        }
        public abstract VersionControlRequirements RequiresVersionControl
        {
            get;
        }
        public abstract bool RequiresCompleteHistory
        {
            get;
        }
        public abstract bool RequiresLocalFiles
        {
            get;
        }
        public abstract bool MultiPathCaching
        {
            get;
        }
        public abstract int ProviderFileCacheSize
        {
            get;
        }

        /// <summary>
        /// Per-instance cache for GetApplicationDataDirectory. Each product has its own, because
        /// the path includes Name.
        /// </summary>
        string _applicationDirectoryCache = null;

        /// <summary>
        /// Used as the version until ReadVersionNumber finds a "v" file. If no file can be read,
        /// Version reports 2.0, Final.
        /// </summary>
        uint _versionMinor = 0;
        uint _versionMajor = 2;
        VersionStage _versionStage = VersionStage.Final;

        public uint VersionBuild
        {
            get { return 2090; }
        }

        /// <summary>
        /// Worked example: with the defaults this gives "2.0 (build 2090)". For any other stage,
        /// placeholder {3} puts the stage's enum name between the minor number and the build.
        /// </summary>
        public string Version
        {
            get
            {
                if(Stage == VersionStage.Final)
                {
                    return string.Format("{0}.{1} (build {2})", VersionMajor, VersionMinor, VersionBuild);
                }

                return string.Format("{0}.{1} {3} (build {2})", VersionMajor, VersionMinor, VersionBuild, Stage); ;
            }
        }
        
        /// <summary>
        /// Each of the three version getters calls ReadVersionNumber first, so the first read of
        /// any of them loads major, minor and stage together.
        /// </summary>
        public virtual uint VersionMajor
        {
            get
            {
                ReadVersionNumber();
                return _versionMajor;
            }
        }
        public virtual uint VersionMinor
        {
            get
            {
                ReadVersionNumber();
                return _versionMinor;
            }
        }
        public virtual VersionStage Stage
        {
            get
            {
                ReadVersionNumber();
                return _versionStage;
            }
        }
        /// <summary>
        /// Packs the major number into the bits above the low byte. For example, 2.0 gives 0x200 =
        /// 512 and 2.1 gives 513. The two parts stay distinct only while the minor number is below
        /// 256.
        /// </summary>
        public uint VersionId
        {
            get { return (VersionMajor << 8) | VersionMinor; }
        }
        /// <summary>
        /// Compares this product's version with a "major.minor.build" string and returns -1, 0 or
        /// 1. Parts run left to right and stop at the first difference. Parts missing from the
        /// string are not compared, so "2" equals any 2.x. Against 2.0 build 2090: "2.0.3000" gives
        /// -1, "1.9" gives 1 and "2.0" gives 0.
        /// </summary>
        public int CompareTo(string version)
        {
            int major = 0;
            int minor = 0;
            int build = 0;
            // A null or empty string compares as equal and returns 0.
            if (version != null && version.Length > 0)
            {
                string[] versionBits = version.Split('.');
                if (versionBits.Length > 0)
                {
                    major = Parse.ToInteger(versionBits[0], 0);
                    // VersionMajor is a uint and major is an int, so C# compares them as long
                    // values. A negative parsed part therefore simply ranks below this version.
                    if (VersionMajor < major)
                    {
                        return -1;
                    }
                    else if (VersionMajor > major)
                    {
                        return 1;
                    }
                    if (versionBits.Length > 1)
                    {
                        minor = Parse.ToInteger(versionBits[1], 0);
                        if (VersionMinor < minor)
                        {
                            return -1;
                        }
                        else if (VersionMinor > minor)
                        {
                            return 1;
                        }
                        if (versionBits.Length > 2)
                        {
                            build = Parse.ToInteger(versionBits[2], 0);
                            if (VersionBuild < build)
                            {
                                return -1;
                            }
                            else if (VersionBuild > build)
                            {
                                return 1;
                            }
                        }
                    }
                }
            }

            return 0;
        }

        static string _ralneRexDirectoryCache = null;
        /// <summary>
        /// Static and shared by all products. It caches a folder named after CompanyName under the
        /// application data directory. Passing create as true calls Directory.CreateDirectory every
        /// time, which does nothing when the folder already exists.
        /// </summary>
        public static string GetPriraTroDataDirectory(bool create)
        {
            if (_ralneRexDirectoryCache == null)
            {
                _ralneRexDirectoryCache = FileSystem.Combine(SmartEnvironment.ApplicationDataDirectory, CompanyName);
            }
            if (create)
            {
                Directory.CreateDirectory(_ralneRexDirectoryCache);
            }
            return _ralneRexDirectoryCache;
        }
        /// <summary>
        /// Works like GetPriraTroDataDirectory, but the folder is named after this product's Name
        /// and the cache belongs to this instance.
        /// </summary>
        public string GetApplicationDataDirectory(bool create)
        {
            if (_applicationDirectoryCache == null)
            {
                _applicationDirectoryCache = FileSystem.Combine(SmartEnvironment.ApplicationDataDirectory, Name);
            }
            if (create)
            {
                Directory.CreateDirectory(_applicationDirectoryCache);
            }
            return _applicationDirectoryCache;
        }
        public static bool InUnitTest
        {
            get
            {
                return false;
            }
        }
        public static bool IsDebug
        {
            get { return false; }
        }
        static string _uniqueMachineUserString = null;
        static string _uniqueMachineString = null;
        /// <summary>
        /// True only when LocalApplicationKey finds an InstallDirectory value under the local
        /// machine hive for this ShortName.
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                return LocalApplicationKey != null;
            }
        }
        /// <summary>
        /// Goes through Current, so calling this before SetCurrent selects BrivoRo as a side
        /// effect.
        /// </summary>
        public static bool IsSuiteApp
        {
            get
            {
                return Product.Current.Id == ProductId.BrivoRo ||
                    Product.Current.Id == ProductId.CodeReviewer ||
                    Product.Current.Id == ProductId.CodeMetrics;
            }
        }
        string _applicationKey = null;
        string _localApplicationKey = null;
        string _companyKey = null;
        string _installationDirectory = null;
        bool _haveReadVersionNumber = false;
        static string _uniqueUserString = null;
        /// <summary>
        /// Needs CompanyKey to succeed first. The second assignment replaces the combined path, so
        /// the key that is kept is SOFTWARE\ plus CompanyName, the same path CompanyKey uses. It is
        /// verified by writing an empty default value under the current user hive, and a failed
        /// write leaves it null for a later retry.
        /// </summary>
        public string ApplicationKey
        {
            get
            {
                if (_applicationKey == null && CompanyKey != null)
                {
                    _applicationKey = FileSystem.Combine(CompanyKey, Name);
                    _applicationKey = "SOFTWARE\\" + Product.CompanyName;
                    if (!RegistryUtils.SetValue(RegistryRoot.CurrentUser, _applicationKey, "", ""))
                    {
                        _applicationKey = null;
                    }
                }
                return _applicationKey;
            }
        }
        /// <summary>
        /// Keeps SOFTWARE\ShortName only if that key under the local machine hive has an
        /// InstallDirectory value. Otherwise it stays null and is checked again on every read.
        /// </summary>
        public string LocalApplicationKey
        {
            get
            {
                if (_localApplicationKey == null)
                {
                    _localApplicationKey = "SOFTWARE\\" + ShortName;
                    if (RegistryUtils.GetValue(RegistryRoot.LocalMachine, _localApplicationKey, "InstallDirectory") == null)
                    {
                        _localApplicationKey = null;
                    }
                }
                return _localApplicationKey;
            }
        }
        /// <summary>
        /// Writing an empty default value under the current user hive both creates the key and
        /// shows it is writable. If the write fails, null is returned and the write is tried again
        /// on the next read.
        /// </summary>
        public string CompanyKey
        {
            get
            {
                if (_companyKey == null)
                {
                    _companyKey = "SOFTWARE\\" + Product.CompanyName;
                    if (!RegistryUtils.SetValue(RegistryRoot.CurrentUser, _companyKey, "", ""))
                    {
                        _companyKey = null;
                    }
                }
                return _companyKey;
            }
        }
        /// <summary>
        /// Computed once and cached, even when it falls back. It always ends with a backslash when
        /// it is non-empty, so callers can append file names such as "v" directly.
        /// </summary>
        public string InstallationDirectory
        {
            get
            {
                if (_installationDirectory == null)
                {
                    // Uses the executing assembly's location instead of the registry, taken only
                    // for the current product. It cuts the path after the first \ch\ and appends a
                    // per-product subdirectory; for example, D:\work\ch\bin\a.dll becomes
                    // D:\work\ch\BrivoRo\. If the path has no \ch\, IndexOf returns -1 and only
                    // the first three characters are kept.
                    if (Product.IsDebug && this == Current)
                    {
                        //for debugging, just assume a particular relationship between executables
                        string executable = Assembly.GetExecutingAssembly().CodeBase;
                        if (executable.StartsWith("file:///"))
                        {
                            executable = executable.Substring(8);
                        }
                        executable = FileSystem.NormalizePath(executable);
                        string subdir = "BrivoRo";
                        if (Id == ProductId.CodePickle)
                        {
                            subdir = "CodePickle";
                        }
                        else if (Id == ProductId.CodeCollab)
                        {
                            subdir = "CodeCollaborator";
                        }

                        _installationDirectory = executable.Substring(0, executable.IndexOf("\\ch\\") + 4) + subdir + "\\";
                    }
                    else
                    {
                        try
                        {
                            _installationDirectory = RegistryUtils.GetValue(RegistryRoot.LocalMachine, LocalApplicationKey, "InstallDirectory");
                            // A missing or empty registry value is turned into an exception on
                            // purpose. It then takes the same fallback path as a registry read
                            // that throws.
                            if (_installationDirectory == null || _installationDirectory.Length == 0)
                            {
                                throw new NullReferenceException("_installationDirectory is null or empty");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write(LogLevel.Notes, "Can't get installation directory: {0}", ex);
                            // Falls back to the folder that holds the running executable.
                            _installationDirectory = FileSystem.GetParentPath(ApplicationPath);
                        }

                        if(_installationDirectory.Length > 0 && _installationDirectory[_installationDirectory.Length - 1] != '\\')
                        {
                            _installationDirectory = _installationDirectory + '\\';
                        }
                    }
                }
                return _installationDirectory;
            }
        }
        /// <summary>
        /// Loads the version from three lines of the "v" file: major, minor and a numeric
        /// VersionStage. It tries InstallationDirectory first, then the folder that holds the
        /// executable. If a later line fails to parse, fields already parsed keep their new values,
        /// and the rest keep their defaults.
        /// </summary>
        void ReadVersionNumber()
        {
            if (!_haveReadVersionNumber)
            {
                // The flag is set before reading, so a failed read is not repeated on every
                // version access. Only SetCurrent clears it again.
                _haveReadVersionNumber = true;
                StreamReader input = null;
                try
                {
                    input = File.OpenText(InstallationDirectory + "v");
                    _versionMajor = uint.Parse(input.ReadLine());
                    _versionMinor = uint.Parse(input.ReadLine());
                    _versionStage = (VersionStage)uint.Parse(input.ReadLine());
                }
                catch (Exception ex)
                {
                    Log.Write(LogLevel.Trace, "Unable to set version number from installation directory: {0}", ex);
                    //It might be the case that we are running in a multi-platform branch
                    //that doesn't have e.g. Code Collaborator as a subdirectory, but we are
                    //interested in compiling it all into one big Code Collaborator.
                    //So, we can also check for a "v" file sitting at the head of the branch-
                    //e.g. the parent directory of "CodeMetrics".
                    try
                    {
                        // The second attempt looks beside the executable's parent path instead of
                        // in the installation directory.
                        input = File.OpenText(FileSystem.Combine(FileSystem.GetParentPath(ApplicationPath), "v"));
                        _versionMajor = uint.Parse(input.ReadLine());
                        _versionMinor = uint.Parse(input.ReadLine());
                        _versionStage = (VersionStage)uint.Parse(input.ReadLine());
                    }
                    catch(Exception ex2)
                    {
                        Log.Write(LogLevel.Trace, "Unable to set version number from application directory: {0}", ex2);
                    }
                }

                // Closes the most recently opened reader.
                if (input != null)
                {
                    input.Close();
                }
            }
        }
        /// <summary>
        /// Every product gets the same executable name inside its own InstallationDirectory; the
        /// trailing backslash there makes plain concatenation work.
        /// </summary>
        public string InstallationApplication
        {
            get
            {
                return InstallationDirectory + "Code Historian.exe";
            }
        }
        public static string ApplicationPath
        {
            get
            {
                return Processes.CurrentExecutable.FullName;
            }
        }
        /// <summary>
        /// Machine string followed directly by the user string, with no separator. It is cached
        /// statically after the first read.
        /// </summary>
        public static string UniqueMachineUserString
        {
            get
            {
                if (_uniqueMachineUserString == null)
                {
                    _uniqueMachineUserString = UniqueMachineString + UniqueUserString;
                }
                return _uniqueMachineUserString;
            }
        }
        /// <summary>
        /// Windows product id, a space, then the system volume serial in hex. The error codes from
        /// SystemDriveSerial format as two's complement; for example, -1 gives FFFFFFFF. The first
        /// result is cached, even one built from an error code.
        /// </summary>
        public static string UniqueMachineString
        {
            get
            {
                if (_uniqueMachineString == null)
                {
                    _uniqueMachineString = string.Format("{0} {1:X}", WindowsProductID, SystemDriveSerial);
                }
                return _uniqueMachineString;
            }
        }
        /// <summary>
        /// Tries user@domain first, then the user name alone, then a fixed text. Whichever attempt
        /// succeeds first is cached for the rest of the process.
        /// </summary>
        public static string UniqueUserString
        {
            get
            {
                if (_uniqueUserString == null)
                {
                    try
                    {
                        _uniqueUserString = SmartEnvironment.UserName + '@' + SmartEnvironment.UserDomainName;
                        return _uniqueUserString;
                    }
                    catch (Exception) { }
                    try
                    {
                        _uniqueUserString = SmartEnvironment.UserName;
                        return _uniqueUserString;
                    }
                    catch (Exception) { }
                    _uniqueUserString = "no user name";
                    return _uniqueUserString;
                }
                else
                {
                    return _uniqueUserString;
                }
            }
        }
        /// <summary>
        /// Reads the ProductId value under the local machine Windows CurrentVersion key. If that
        /// value is missing, it returns a fixed text instead.
        /// </summary>
        static string WindowsProductID
        {
            get
            {
                string result = RegistryUtils.GetValue(RegistryRoot.LocalMachine,
                    "SOFTWARE\\Microsoft\\Windows\\CurrentVersion", "ProductId");
                if (result != null)
                {
                    return result;
                }
                return "no unique windows id";
            }
        }
        /// <summary>
        /// Returns the serial number of the volume that holds the system directory. It returns -1
        /// if the mount point lookup fails, -2 if the volume query fails and -3 on an exception, so
        /// callers can tell the three failures apart.
        /// </summary>
        static int SystemDriveSerial
        {
            get
            {
                try
                {
                    StringBuilder volName = new StringBuilder(100);
                    StringBuilder sysName = new StringBuilder(100);
                    int serNum;
                    int maxLen;
                    int vol;
                    StringBuilder mountPoint = new StringBuilder(1000);
                    // Finds the root of the volume that holds the system directory, such as C:\.
                    // GetVolumeInformation expects a root path like that.
                    if (!GetVolumePathName(SmartEnvironment.SystemDirectory, mountPoint, mountPoint.Capacity))
                    {
                        Log.Write("SystemDriveSerial", "error on GetVolumePathName()");
                        return -1;
                    }
                    if (!GetVolumeInformation(mountPoint.ToString(), volName, volName.Capacity,
                        out serNum, out maxLen, out vol, sysName, sysName.Capacity))
                    {
                        Log.Write("SystemDriveSerial", "error on GetVolumeInformation()");
                        return -2;
                    }
                    return serNum;
                }
                catch (Exception ex)
                {
                    Log.Write("SystemDriveSerial", "exception: {0}", ex);
                    return -3;
                }
            }
        }

        [DllImport("Kernel32.dll")]
        private static extern bool GetVolumeInformation(
            string lpRootPathName,         // address of root directory of the file system
            StringBuilder lpVolumeNameBuffer,     // address of name of the volume
            int nVolumeNameSize,  // length of lpVolumeNameBuffer
            out int lpVolumeSerialNumber,     // address of volume serial number
            out int lpMaximumComponentLength,  // address of system's maximum filename length
            out int lpFileSystemFlags, // address of file system flags
            StringBuilder lpFileSystemNameBuffer, // address of name of file system
            int nFileSystemNameSize  // length of lpFileSystemNameBuffer
        );

        [DllImport("Kernel32.dll")]
        private static extern bool GetVolumePathName(
            string lpszFileName,
            StringBuilder lpszVolumePathName,
            int cchBufferLength
        );
        /// <summary>
        /// Static backing delegate for ProductChanged. The explicit add and remove accessors simply
        /// combine and remove handlers on it.
        /// </summary>
        private static EventHandler _productChanged;
        public static event EventHandler ProductChanged
        {
            add
            {
                _productChanged += value;
            }
            remove
            {
                _productChanged -= value;
            }
        }
        /// <summary>
        /// Switches the process-wide product. Asking for the id that is already current does
        /// nothing: no lookup, no version reset and no event.
        /// </summary>
        public static void SetCurrent(ProductId id)
        {
            if (_current == null || _current.Id != id)
            {
                _current = ProductList.FindById(id);
                // At this point _current has already been set to null, so after the throw the next
                // read of Current falls back to BrivoRo.
                if (_current == null)
                {
                    throw new ApplicationException("Product ID not understood: " + id);
                }
                Log.Write(LogLevel.Debug, "Set Product: {0}", _current.Name);
                // ProductList keeps one instance per product. Clearing the flag makes the next
                // version read reload the "v" file for the newly selected product.
                _current._haveReadVersionNumber = false;

                if (_productChanged != null)
                {
                    // Handlers receive the new product as sender and empty EventArgs.
                    _productChanged(_current, new EventArgs());
                }
            }
        }

        static Product _current = null;
        /// <summary>
        /// Reading this before any SetCurrent call selects BrivoRo, and that raises ProductChanged.
        /// </summary>
        public static Product Current
        {
            get
            {
                if (_current == null)
                {
                    SetCurrent(ProductId.BrivoRo);
                }
                return _current;
            }
        }

        static ProductCollection _productList = null;
        /// <summary>
        /// Built on first use and shared process-wide. It holds seven products, one per id, so
        /// FindById has a single match for each of them.
        /// </summary>
        public static ProductCollection ProductList
        {
            get
            {
                if (_productList == null)
                {
                    _productList = new ProductCollection();
                    
                    _productList.Add(new BrivoRo());
                    _productList.Add(new CodeMetrics());
                    _productList.Add(new CodeReviewer());
					_productList.Add(new DalteNexServer());
					_productList.Add(new CodePickleProduct());
					_productList.Add(new WebServiceProduct());
                    _productList.Add(new CodeCollab());
                }
                return _productList;
            }
        }
    }
}
