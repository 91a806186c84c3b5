using System;
using System.Xml.Serialization;

namespace VaultLib
{
    /// <summary>
    /// Summary description for VaultServiceVersion.
    /// </summary>
	[Serializable()]
	[XmlInclude(typeof(VaultServiceVersion))]
	public abstract class VaultServiceVersionBase
	{
		/// <summary>
		/// Null until set; every string in this hierarchy defaults to null.
		/// </summary>
		protected String _strVersion = null;

		public VaultServiceVersionBase(){}

		public String Version
		{
			set
			{
				_strVersion = value;
			}
			get
			{
				return _strVersion;
			}
		}
	}
    
	/// <summary>
	/// This Service version stuff is used to make sure the client and server
	/// are compatible versions. Since version info is relatively stable on the
	/// server it can be cached on the client and in IIS.
	/// </summary>
	[Serializable()]
	public class VaultServiceVersion : VaultServiceVersionBase
	{
		protected String _strBuildVersion = null;
		protected String _strDotNetVersion = null;
		protected String _strDBMSVersion = null;
		protected String _strOSVersionCaption = null;
		protected String _strOSVersionVersion = null;
		protected String _strOSVersionServicePack = null;
		protected String _strTimeZone = null;

		public VaultServiceVersion(){}

		public String BuildVersion
		{
			set
			{
				_strBuildVersion = value;
			}
			get
			{
				return _strBuildVersion;
			}
		}

		public String DotNetVersion
		{
			set
			{
				_strDotNetVersion = value;
			}
			get
			{
				return _strDotNetVersion;
			}
		}

		public String DBMSVersion
		{
			set
			{
				_strDBMSVersion = value;
			}
			get
			{
				return _strDBMSVersion;
			}
		}

		public String OSVersionCaption
		{
			set
			{
				_strOSVersionCaption = value;
			}
			get
			{
				return _strOSVersionCaption;
			}
		}

		public String OSVersionVersion
		{
			set
			{
				_strOSVersionVersion = value;
			}
			get
			{
				return _strOSVersionVersion;
			}
		}

		public String OSVersionServicePack
		{
			set
			{
				_strOSVersionServicePack = value;
			}
			get
			{
				return _strOSVersionServicePack;
			}
		}

		public String TimeZone
		{
			set
			{
				_strTimeZone = value;
			}
			get
			{
				return _strTimeZone;
			}
		}
	}
}
