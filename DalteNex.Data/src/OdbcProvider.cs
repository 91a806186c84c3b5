/*
 * Implements the connectivity provider over System.Data.Odbc, configured by a single connection
 * string passed to the constructor. CreateConnection opens and returns the connection, and
 * GetServerVersion later casts connections back to OdbcConnection, so only connections from this
 * provider should be passed in. A native library supplies the machine's data source names and
 * descriptions, which GetServerVersion appends when the connection string names a DSN. Passwords
 * are masked before the connection string is logged or returned.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Runtime.InteropServices;
using DalteNex.Util;

namespace DalteNex.Data {
	public class OdbcProvider : IDatabaseConnectivityProvider {
		string		_connectionParameters	;
		[DllImport("PriraTroMsUtil.dll", EntryPoint="BrowseOdbcDataSource", SetLastError=true, CharSet=CharSet.Ansi, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
		static extern int BrowseOdbcDataSource(StringBuilder connection);
		[DllImport("PriraTroMsUtil.dll", EntryPoint="GetDataSourceList", SetLastError=true, CharSet=CharSet.Ansi, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
		static extern int GetDataSourceList(StringBuilder dataSources, StringBuilder descriptions);




		public OdbcProvider(string connectionParameters) {
			_connectionParameters = connectionParameters;
		}

		/// <summary>
		/// Returns an already opened connection that the caller must close; any failure is logged
		/// and rethrown unchanged.
		/// </summary>
		public IDbConnection CreateConnection() {
			try {
				Log.Write(LogLevel.Data, "ODBC: Create Connection: {0}", SanitizeConnection(_connectionParameters));
				System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection(_connectionParameters);
				conn.Open();
				Log.Write(LogLevel.Data, "ODBC Server Version: {0}", ServerVersion(conn));
				return conn;
			}
			catch (Exception ex) {
				Log.Write(LogLevel.Error, "ODBC: Create Connection: Failed: {0}", ex);
				throw;
			}
		}

		public IDbDataAdapter CreateDataAdaptor(IDbCommand cmd) {
			System.Data.Odbc.OdbcDataAdapter da = new System.Data.Odbc.OdbcDataAdapter((System.Data.Odbc.OdbcCommand) cmd);
			// Filled rows stay in the Added state instead of being accepted, so a later Update
			// would treat them as inserts.
			da.AcceptChangesDuringFill = false;
			// Update stops with an exception at the first failing row.
			da.ContinueUpdateOnError = false;
			return da;
		}

		public string GetServerVersion(IDbConnection conn) {
			// Result reads "version; driver; masked connection string", then "; dsn" and ";
			// description" when they are found.
			string ret = ServerVersion(conn) + "; " + ((System.Data.Odbc.OdbcConnection) conn).Driver;
			ret += "; " + SanitizeConnection(_connectionParameters);
			StringHash	connSplit	= ParseDsn(_connectionParameters);
			string dsn				= connSplit["dsn"];
			if (dsn!=null) {
				ret += "; " + dsn;
				StringHash	dsnsDesc	= GetOdbcDataSources();
				if (dsnsDesc[dsn]!=null)
					ret += "; " + dsnsDesc[dsn];
			}
			return ret;
		}

		internal static StringHash ParseDsn(string dsn) {
			return StringHash.FromString(dsn, "=", ";", true, true);
		}

		internal static string SanitizeConnection(string connection) {
			// The capture group is the PWD value up to the next semicolon, masked with '*'.
			return RegexUtils.Strikeout(connection, @".*PWD=([^;]*).*", '*');
		}

		public static StringHash GetOdbcDataSources() {
			// Both native output buffers start with 10 KB capacity.
			StringBuilder	dataSources		= new StringBuilder(10*1024);
			StringBuilder	descriptions	= new StringBuilder(10*1024);
			// A zero return is treated as failure, with the data source buffer's text used as the
			// error message.
			if (GetDataSourceList(dataSources, descriptions)==0)
				throw new Exception("ODBC Error: " + dataSources);
			
			StringHash				ret				= new StringHash();
			StringCollection		dsns			= Parse.Split(dataSources, ";;;;;;;;;");
			StringCollection		descs			= Parse.Split(descriptions, ";;;;;;;;;");
			Log.Write(LogLevel.Data, " DSN: {0}", dataSources);
			Log.Write(LogLevel.Data, "Desc: {0}", descriptions);
			
			// Pairs names and descriptions by index, stops at the shorter list and skips empty
			// names.
			for (int i=0; i<dsns.Count && i<descs.Count; i++)
				if (dsns[i].Length>0)
					ret[dsns[i]] = descs[i];
			return ret;
		}


		private string ServerVersion(IDbConnection conn) {
			try {
				return ((System.Data.Odbc.OdbcConnection) conn).ServerVersion;
			}
			catch (Exception e) {
				Log.Write(LogLevel.Warning, "Error getting server version: {0}", e);
				// If the driver cannot report a version, "1.0" is returned instead of failing.
				return "1.0";
			}
		}
	}
}
