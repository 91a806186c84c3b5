using System;
using System.Runtime.Serialization;

using DalteNex.Util;

namespace DalteNex.VersionControl.SourceSafe
{
	/// <summary>
	/// Connection parameters for a SourceSafe database.
	/// The VssDatabase instance is opened on first use.
	/// </summary>
	[Serializable]
	public class SourceSafeConnection : IProviderConnectionParameters,
		ISerializable
	{
		#region State

		private VssDatabase _db = null;
		/// <summary>
		/// [SRCSAFE]\srcsafe.INI
		/// </summary>
		private string _srcSafeIni = null;
		/// <summary>
		/// [USER]\ss.INI or DEFAULT.USR
		/// </summary>
		private string _username = null;
		/// <summary>
		/// [USER]\ss.INI
		/// </summary>
		private string _password = null;

		#endregion

		#region Construction

		/// <summary>
		/// Connects to a SourceSafe database.
		/// </summary>
		/// <param name="srcSafeIniPath">Pathname of the srcsafe.INI file, or an empty string.</param>
		/// <param name="username">Username to use when connecting to the database, or an empty string.</param>
		/// <param name="password">Password to use when connecting to the database, or an empty string.</param>
		public SourceSafeConnection(string srcSafeIniPath, string username,
			string password)
		{
			_srcSafeIni = srcSafeIniPath;
			_username = username;
			_password = password;
		}

		#region Serialization

		/// <summary>
		/// Only the parameter hash is restored; the database handle is reopened lazily on first
		/// use.
		/// </summary>
		protected SourceSafeConnection(SerializationInfo info,
			StreamingContext context)
		{
			// Keys must match those written by the Parameters getter: srcsafeini, username,
			// password.
			Parameters = StringHash.FromSerializationInfo(info, "parameters");
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("parameters", Parameters);
		}

		#endregion

		#endregion

		public override string DisplayString
		{
			get
			{
				return String.Format("srcsafe.INI={0}, username={1}",
					_srcSafeIni, _username);
			}
		}

		#region IProviderConnectionParameters methods

		public override StringHash Parameters
		{
			get
			{
				StringHash result = new StringHash();
				result["srcsafeini"] = _srcSafeIni;
				result["username"] = _username;
				result["password"] = _password;
				return result;
			}
			set
			{
				_srcSafeIni = value["srcsafeini"];
				_username = value["username"];
				_password = value["password"];
			}
		}
		public override StringHash SanitizedParameters
		{
			get
			{
				// Works on a fresh copy from Parameters, so masking never touches the stored
				// password.
				StringHash parms = Parameters;
				// Each password character becomes one asterisk, so "abc" shows as "***" and the
				// length stays visible.
				parms["password"] = new string('*', parms["password"].Length);
				return parms;
			}
		}
		
		public override void ValidateConnection(IProgressProvider progress)
		{
			if(progress != null)
			{
				progress.Activity = "Checking database configuration...";
			}

			// Reading the configuration forces the database to open, so bad credentials or paths
			// surface here.
			if(!Database.GetConfiguration(null).IsValid)
			{
				throw new Exception("Found no data in srcsafe.ini or [USER]\\ss.ini");
			}
		}
		#endregion

		#region IConnection methods

		public string Username
		{
			get
			{
				return Database.Username;
			}
		}
		internal VssDatabase Database
		{
			get
			{
				// Opened once per instance; later changes to Parameters do not reopen an existing
				// handle.
				if(_db == null)
				{
					_db = new VssDatabase(_srcSafeIni, _username, _password);
				}
				return _db;
			}
		}

		#endregion
	}
}
