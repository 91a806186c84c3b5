/*
 * Supplies SQL Server connections through SqlClient, and each connection is already open when
 * CreateConnection returns. The adapter and version methods cast their arguments to SqlClient
 * types, so they accept only objects that this provider created.
 */
#region Using Directives

using System;
using System.Data;
using System.Data.SqlClient;

using DalteNex.Util;
#endregion

namespace DalteNex.Data
{
	public class SqlServerConnectionProvider : IDatabaseConnectivityProvider
	{
		public SqlServerConnectionProvider(string connectionParameters)
		{
			_connectionParameters = connectionParameters;
		}

		#region IDatabaseConnectivityProvider Implementation

		public IDbConnection CreateConnection()
		{
			var conn = new SqlConnection(_connectionParameters);
			conn.Open();
			Log.Write(LogLevel.Debug, "SQL Server Version: {0}", conn.ServerVersion);

			return conn;
		}

		public IDbDataAdapter CreateDataAdaptor(IDbCommand cmd)
		{ return new SqlDataAdapter((SqlCommand)cmd); }

		public string GetServerVersion(IDbConnection conn)
		{ return ((SqlConnection) conn).ServerVersion; }

		#endregion

		private string _connectionParameters;
	}
}
