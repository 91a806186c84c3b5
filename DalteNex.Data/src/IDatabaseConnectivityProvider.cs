/*
 * Creates ODBC-style connections and data adapters, and reports server version text.
 */
using System.Data;

namespace DalteNex.Data {
	public interface IDatabaseConnectivityProvider {
		IDbConnection CreateConnection();
		IDbDataAdapter CreateDataAdaptor(IDbCommand cmd);
		string GetServerVersion(IDbConnection conn);
	}
}
