/*
 * Holds shared compile-time constants: a latest-version marker, the root name and path separator,
 * active flags, the admin account name and ID, and the MD5 digest size, plus a separate set of
 * distinct string keys for cached lookup data.
 */
namespace VaultLib
{
	/// <summary>
	/// Summary description for VaultDefines.
	/// </summary>
	public class VaultDefine
	{
		public const int		Latest                 = -1;
		public const string		RootName                = "$";
		public const char		PathSeparator           = '/';


		public const bool		Inactive				=false;
		public const bool		Active					=true;

		public const int		ActiveItem				=1;


		public const string		AdminName				= "admin";
		public const int		AdminID					= 1;

		/// <summary>
		/// 16 bytes, the length of an MD5 digest (128 bits).
		/// </summary>
		public const int		MD5HashCodeSize			= 16;

	}

    //Cache keys to data that Dragnet is accessing:
    public class DragnetCacheKeys
    { 
        /// <summary>
        /// Each key value must stay unique, or two kinds of cached data would share one entry.
        /// </summary>
        public const string TYPE = "type";
        public const string STATUS = "status";
        public const string PRIORITY = "priority";
        public const string ASSIGNEE = "assignee";
        public const string RESOLVER = "resolver";
        public const string CATEGORY = "category";
        public const string MILESTONE = "milestone";
        public const string PLATFORM = "platform";
        public const string TIMEEST = "timeest";
        public const string CUSTOMLABELS = "customlabels";
    }
}
