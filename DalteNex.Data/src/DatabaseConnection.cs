/*
 * Wraps one ADO.NET connection and sends all SQL through a dialect-specific query provider, chosen
 * from the server version string when the connection opens. Every statement passes through
 * CreateQuery, which runs the provider's clean-up, attaches a row limit when one is asked for and
 * binds the current transaction. Higher-level helpers for counts, schema loading, temp tables, key
 * collisions and SQL literals all build on ExecuteDataSet, ExecuteScalar and ExecuteStatement.
 * Dispose closes and releases the connection, and a second call does nothing.
 */
#region Using Directives

using System;
using System.Data;
using System.Text;

using DalteNex.Util;
using static DalteNex.Util.Processes;
#endregion

namespace DalteNex.Data
{
	public class DatabaseConnection : IDisposable
	{
		public delegate bool RowsMatchDelegate(object[] existing, object[] proposed);
		public const bool UsingTransactions = false;

		public DatabaseConnection(IDatabaseConnectivityProvider connectivityProvider)
		{
			_connectivityProvider = connectivityProvider;

			_connection = _connectivityProvider.CreateConnection();

			var serverVersion = _connectivityProvider.GetServerVersion(_connection);
			Log.Write(LogLevel.Debug, "Query Provider Server Version: {0}", OdbcProvider.SanitizeConnection(serverVersion));

			// Checked in order: PostgreSQL (or its psqlODBC driver) first, then two SQL Server
			// variants; any other version string throws.
			if (serverVersion.IndexOf("PostgreSQL") >= 0 || serverVersion.IndexOf("psqlodbc") >= 0)
				_queryProvider = new PostgresProvider();
			else if (serverVersion.IndexOf("SQL Server") >= 0)
				_queryProvider = new SqlServerProvider();
			else if (serverVersion.IndexOf("SQL Native") >= 0)
				_queryProvider = new SqlServerProvider();

			else throw new ApplicationException("Unsupported Database:\n\n" + serverVersion);
		}


		/// <summary>
		/// Leaves the connection and connectivity provider unset, so only members that use the
		/// query provider alone are usable on such an instance.
		/// </summary>
		internal DatabaseConnection(IDatabaseQueryProvider queryProvider)
		{
			_queryProvider = queryProvider;
		}


		#region IDisposable implementation
		public void Dispose()
		{
			// _connection is cleared after disposal, so a repeated Dispose, or a call on an
			// instance built from a query provider alone, skips this block.
			if (_connection != null)
			{
				_connection.Close();
				_connection.Dispose();
				_connection = null;
			}
		}
		#endregion


		#region Provider-property accessors
		
		public bool IsSQLServer
		{
			get { return _queryProvider is SqlServerProvider; }
		}

		public bool IsPostgres
		{
			get { return _queryProvider is PostgresProvider; }
		}

		#endregion
		

		#region Data manipulation methods
		
		// delete all rows from the specified table
		public void TruncateTable(string tableName)
		{
			_queryProvider.TruncateTable(this, tableName);
		}

		public void TruncateTableWithWhereClause(string tableName, string whereClause)
		{
			_queryProvider.TruncateTableWithWhereClause(this,tableName,whereClause);
		}

		// perform the Optimize command for the database
		public void Optimize()
		{
			ExecuteStatement(_queryProvider.GetOptimizeCommand());
		}

		#endregion


		#region Command helpers

		public string CleanUpUpdateWithJoin(string updateCommand)
		{
			return _queryProvider.CleanUpUpdateWithJoin(updateCommand);
		}

		public void CreateTables(string query)
		{
			query = _queryProvider.CleanUpTableCreates(query);
			ExecuteStatement(query);
		}

		public void AlterTables(string query)
		{
			query = _queryProvider.CleanUpTableAlters(query);
			ExecuteStatement(query);
		}

		public void CreateIndex(string table, string column, string indexName)
		{
			ExecuteStatement(_queryProvider.CreateIndex(table,column,indexName));
		}

		public void CreateOneColumnTempTable(string tableName, string columnName, string columnType, object[] insertData) 
		{
			ITableDataCreator tableData = null;
			// A failed drop is ignored so that a table that does not exist yet still gets created.
			try { DropTable(tableName); } 
			catch { /* OK */ }

			try
			{
				// If the commit is not reached, the rollback in the finally block undoes the work.
				// After a successful commit, TransactionCommit has cleared _transaction, so that
				// rollback does nothing.
				TransactionOpen();

				CreateTables(
					"CREATE TABLE " + tableName + " (" + columnName + " " + columnType + ");"
					);

				tableData = GetTableUpdater(tableName);

				var dataArray = new object[1];
				foreach (var val in insertData)
				{
					dataArray[0] = val;

					// The single-element array is reused for every value. It is passed with
					// checkUnique false, so each value is buffered as a direct INSERT into the
					// table.
					tableData.CreateRow(dataArray, false);
				}

				tableData.Flush();

				TransactionCommit();
			}
			finally
			{
				if (tableData != null)
					tableData.Dispose();
				TransactionRollback();
			}
		}

		public void DropTable(string tableName)
		{
			ExecuteStatement("DROP TABLE " + tableName + ";");
		}

		#endregion


		#region Data utility methods

		public bool IsTableEmpty(string tableName)
		{
			// With a row limit of 1, at most one row is read. An empty DataSet, such as the one
			// returned on a NO_DATA error, also counts as empty.
			var outData = ExecuteDataSet(string.Format("SELECT * FROM {0}", tableName), 1);
			return outData.Tables.Count == 0 || outData.Tables[0].Rows.Count < 1;
		}

		public bool DoRowsExist(string tableName, string whereClause)
		{
			// whereClause is appended verbatim after the table name, so it must carry its own
			// WHERE keyword, or be empty to test the whole table.
			var outData = ExecuteDataSet(string.Format("SELECT * FROM {0} {1}", tableName, whereClause), 1);
			return outData.Tables.Count > 0 && outData.Tables[0].Rows.Count >= 1;
		}

		public int GetNumRows(string tableName)
		{
			return int.Parse(ExecuteScalar(
				string.Format("SELECT COUNT(*) FROM {0}", tableName)).ToString());
		}

		public int GetNumRowsWithWhereClause(string tableName, string whereClause)
		{
			return int.Parse(ExecuteScalar(
				string.Format("SELECT COUNT(*) FROM {0} {1}", tableName, whereClause)).ToString());
		}

		#endregion


		#region Table loading

		public DataTable LoadTableSchema(string tableName)
		{
			// Fetching one row makes the adapter fill in column definitions. Clearing the rows
			// then leaves only the schema, and null is returned when the query yields no table.
			var outData = LoadTable(tableName, null, 1);
			if (outData.Tables.Count > 0)
			{
				// remove the included row from the result table
				outData.Tables[0].Clear();

				return outData.Tables[0];
			}
			else
				return null;
		}

		public DataSet LoadTable(string tableName, string[] columns, uint rowLimit)
		{
			var command = new StringBuilder();

			command.Append("SELECT ");

			if (columns == null)
				command.Append("*");

			else
				command.Append(Parse.Join(columns, ","));

			command.AppendFormat(" FROM {0}", tableName);

			return ExecuteDataSet(command.ToString(), rowLimit);
		}

		#endregion

		
		#region Utility

		public string GetPrimary(string tableName)
		{
			Log.Write(LogLevel.DebugL3, "finding primary key for {0}", tableName);
			using (var schema = LoadTableSchema(tableName))
			{
				Log.Write(LogLevel.DebugL3, "loaded table schema for {0}", tableName);

				var keys = schema.PrimaryKey;
				// When no primary key is reported, the first column stands in as the key.
				// Composite keys are rejected below.
				if (keys.Length == 0)
					keys = new [] { schema.Columns[0] };

				if (keys.Length > 1)
					throw new Exception("GetPrimary: expected 1 primary key column, got " + keys.Length);

				Log.Write(LogLevel.DebugL3, "primary key: {0}", keys[0].ColumnName);
				return keys[0].ColumnName;
			}
		}

		public string CreateTempHelperTable(string originalTableName)
		{
			return _queryProvider.CreateTempHelperTable(this, originalTableName);
		}

		public ITableDataCreator GetTableUpdater(string tableName)
		{
			return _queryProvider.GetTableUpdater(this, tableName);
		}
		/// <summary>
		/// Figures out if the exception is a duplicate key exception for this database
		/// </summary>
		/// <param name="ex"></param>
		/// <returns>True if the exception is a duplicate key exception</returns>
		/// <remarks>This is performed by the queryProvider, because each databse implements the exception differently.</remarks>
		public bool IsDuplicateKeyException(Exception ex)
		{
			return _queryProvider.IsDuplicateKeyException(ex);
		}
		
		/// <summary>
		/// Probes for a free key that is either unused or already holds a row that rowMatcher
		/// accepts as the same. For example, if key 5 holds a different row, the collision is
		/// logged and the probe recurses with 6. At Int32.MaxValue it wraps to Int32.MinValue, and
		/// each step adds one more recursion level.
		/// </summary>
		public int FixKeyCollision(int key, string tableName, string keyColumnName, object[] proposed, RowsMatchDelegate rowMatcher)
		{
			// first, check if the key is already in use
			var q = string.Format("SELECT * FROM {0} WHERE {1}={2}",
				tableName, keyColumnName, key);

			DataTableCollection tables;
			try
			{
				tables = ExecuteDataSet(q, 1).Tables;
			}
			catch (NullReferenceException ex)
			{
				Log.Write(LogLevel.Warning, "ExecuteDataSet returned null!");
				throw ex;
			}

			DataTable resultTable;
			try
			{
				resultTable = tables[0];
			}
			catch (NullReferenceException ex)
			{
				Log.Write(LogLevel.Warning, "resultTables is null!");
				throw ex;
			}

			DataRowCollection rows;
			try
			{
				rows = resultTable.Rows;
			}
			catch (NullReferenceException ex)
			{
				Log.Write(LogLevel.Warning, "resultTable is null!");
				throw ex;
			}
			// if no rows match, no collision exists
			if (rows.Count < 1) return key;

			// otherwise, if the rows are essentially the same, just return the current key
			var existing = rows[0].ItemArray;
			// An equivalent row means the proposed data is already stored under this key, so the
			// key is reused instead of being moved.
			if (rowMatcher(existing, proposed))
				return key;

			// the rows are different; there was a hash collision.
			// increment the key and try again
			key = key == Int32.MaxValue ? Int32.MinValue : key + 1;

			// convert the row descriptions to text
			var existingS = new StringBuilder();
			var proposedS = new StringBuilder();
			string argS;
			foreach (var o in existing)
			{
				argS = o == null ? "[null]" : o.ToString();
				// Each value is cut to 80 characters and the values are joined with '|', which
				// keeps the collision log entry bounded.
				argS = argS.Length > 80 ? argS.Substring(0, 80) : argS;

				existingS.Append(argS).Append('|');
			}
			foreach (var o in proposed)
			{
				argS = o == null ? "[null]" : o.ToString();
				argS = argS.Length > 80 ? argS.Substring(0, 80) : argS;

				proposedS.Append(argS).Append('|');
			}

			Log.Write(LogLevel.Info, "Key collision! in table {0}: \nexisting: {1}\n\nvs. proposed: {2}",
				tableName, existingS.ToString(), proposedS.ToString());

			// and call this function again
			return FixKeyCollision(key, tableName, keyColumnName, proposed,
				rowMatcher);
		}

		/// <summary>
		/// Converts a C# data object to a format suitable for putting into a SQL command statement
		/// </summary>
		/// <param name="data">Data to convert</param>
		/// <remarks>Strings returned by this method will be quoted and escaped.</remarks>
		public string ConvertToSqlConstant(object data)
		{
			return _queryProvider.ConvertToSqlConstant(data);
		}
		
		/// <summary>
		/// Each value is prefixed with the separator, and the first separator is then stripped. For
		/// example, "," with {1, "a"} gives ",1,'a'" and then "1,'a'". An empty array gives an
		/// empty string.
		/// </summary>
		public string ConvertToSqlConstant(string separator, object[] values)
		{
			if (values.Length == 0) return string.Empty;

			var argS = new StringBuilder();
			foreach (var val in values)
				argS.Append(separator + ConvertToSqlConstant(val));

			argS.Remove(0, separator.Length);
			return argS.ToString();
		}

		/// <summary>
		/// Pairs the table's columns with values by position, so values needs at least as many
		/// entries as the table has columns. For example, columns id and name with {3, "x"} give
		/// "id = 3, name = 'x'".
		/// </summary>
		public string CreateSetClauses(DataTable table, object[] values)
		{
			if (table.Columns.Count == 0) return string.Empty;

			var argS = new StringBuilder();
			for (var i = 0; i < table.Columns.Count; ++i)
				argS.AppendFormat(", {0} = {1}",
					table.Columns[i].ColumnName, ConvertToSqlConstant(values[i]));

			argS.Remove(0, 2);
			return argS.ToString();
		}

		public string CreateEqualWhereClauses(string[] columnNames, object[] values)
		{
			if (columnNames.Length == 0) return string.Empty;

			var argS = new StringBuilder();
			for (var i = 0; i < columnNames.Length; ++i)
				argS.AppendFormat(" AND {0} = {1}",
					columnNames[i], ConvertToSqlConstant(values[i]));

			// Removing the four characters " AND" leaves a single leading space, as in " a = 1 AND
			// b = 'x'".
			argS.Remove(0, 4);
			return argS.ToString();
		}

		#endregion


		#region Execution

		public DataSet ExecuteDataSet(string command, uint rowLimit)
		{
			var adapter = ExecuteDataAdapter(command, rowLimit);
			var table = new DataSet();
			try
			{
				adapter.Fill(table);
				return table;
			}
			catch (Exception ex)
			{
				// An error whose message starts with NO_DATA is treated as an empty result, and
				// the unfilled DataSet is returned. Any other error propagates.
				if (ex.Message.StartsWith("NO_DATA"))
					// OK, this table is empty
					return table;

				else
					// something else happened, throw this exception
					// so we know to stop adding data
					throw;
			}
			finally
			{
				// The adapter is released whether Fill succeeds or fails. The returned DataSet
				// belongs to the caller.
				if (adapter is IDisposable)
					((IDisposable) adapter).Dispose();
			}
		}

		private static void SetSchema(DataTable table, DataTable schema)
		{
			var primaryList = new System.Collections.ArrayList();
			DataColumn col;
			foreach(DataRow meta in schema.Rows)
			{
				col = new DataColumn(meta.ItemArray[0].ToString(), Type.GetType(meta.ItemArray[5].ToString()));
				col.AutoIncrement = Boolean.Parse(meta.ItemArray[13].ToString());
				col.AllowDBNull = Boolean.Parse(meta.ItemArray[8].ToString());
				try
				{
					col.MaxLength = Int32.Parse(meta.ItemArray[3].ToString());
				}
// ReSharper disable EmptyGeneralCatchClause
				catch { }
// ReSharper restore EmptyGeneralCatchClause
				col.ReadOnly = Boolean.Parse(meta.ItemArray[9].ToString());
				col.Unique = Boolean.Parse(meta.ItemArray[11].ToString());
				if (Boolean.Parse(meta.ItemArray[12].ToString()))
					primaryList.Add(col);
				table.Columns.Add(col);
			}
			table.PrimaryKey=(DataColumn[])primaryList.ToArray(typeof(DataColumn));
		}
		public IDbDataAdapter ExecuteDataAdapter(string command, uint rowLimit)
		{
			return _connectivityProvider.CreateDataAdaptor(CreateQuery(command, rowLimit));
		}

		public IDataReader ExecuteReader(string command, uint rowLimit, CommandBehavior behavior)
		{
			return CreateQuery(command, rowLimit).ExecuteReader(behavior);
		}

		public object ExecuteScalar(string command)
		{
			// get the single value of the database and verify that
			// exactly one item was returned
			var result = ExecuteDataSet(command, 2).Tables[0];

			if (result.Rows.Count < 1)
				return null;

			// A result with one row and one column is a scalar. More rows or more columns throw
			// NotScalarException, and no rows gives null.
			if (result.Rows.Count > 1 || result.Rows[0].ItemArray.Length > 1)
				throw new NotScalarException();

			return result.Rows[0][0];
		}

		/// <summary>
		/// uint.MaxValue is not below int.MaxValue, so CreateQuery attaches no row limit to the
		/// statement.
		/// </summary>
		public int ExecuteStatement(string command)
		{ return ExecuteStatement(command, uint.MaxValue); }
		public int ExecuteStatement(string command, uint rowLimit)
		{
			using (var q = CreateQuery(command, rowLimit))
			{
				return q.ExecuteNonQuery();
			}
		}

		#endregion


		private IDbCommand CreateQuery(string command, uint rowLimit)
		{
			command = _queryProvider.CleanUpQuery(command);

			// A limit is attached only when it is between 1 and int.MaxValue - 1. Zero or any
			// larger value means the statement runs unlimited.
			if (rowLimit < int.MaxValue && rowLimit > 0)
				// the caller has requested a particular number of rows.
				// make sure we don't try to load more
				command = _queryProvider.AttachQueryRowLimit(command, rowLimit);

			var cmd = _connection.CreateCommand();
			// If setting up the command fails, it is disposed before the exception propagates, so
			// only a fully prepared command reaches the caller.
			try
			{
				cmd.CommandText = command;
				cmd.Connection = _connection;
				cmd.CommandTimeout = 0x0000a8c0; //12 hours.
				cmd.Transaction = _transaction;

				if (Log.LogLevelThreshold >= LogLevel.DebugL3)
				{
					// Commands of 1024 characters or more are logged as their first and last 512
					// characters only, so the two parts never overlap.
					if (command.Length < 1024)
						Log.Write(LogLevel.DebugL3, "CreateQuery: {0}", command);
					else
						Log.Write(LogLevel.DebugL3, "CreateQuery: has {1} total characters; first 512 are: {0}\n\nlast 512 are: {2}",
							command.Substring(0, 512), command.Length, command.Substring(command.Length - 512));
				}
			}
			catch
			{
				cmd.Dispose();
				throw;
			}
			return cmd;
		}

		/// <summary>
		/// The prefix is "sb", then the machine id as at least six uppercase hex digits, then "_".
		/// It is prepended to table names to form helper table names.
		/// </summary>
		public static string helperPrefix = "sb" + ProcessMachineId.ToString("X6") + "_";

		public void TransactionOpen() { }
		/// <summary>
		/// Rollback and commit both dispose the transaction and clear it, so each is a no-op when
		/// no transaction is open.
		/// </summary>
		public void TransactionRollback()
		{
			if (_transaction != null)
			{
				_transaction.Rollback();
				_transaction.Dispose();
				_transaction = null;
			}
		}
		public void TransactionCommit()
		{
			if (_transaction != null)
			{
				_transaction.Commit();
				_transaction.Dispose();
				_transaction = null;
			}
		}

		#region Private data members

		// helpers to get implementation-specific stuff working
		private IDatabaseConnectivityProvider _connectivityProvider;
		/// <summary>
		/// The query provider sets the SQL dialect for every statement and is never null after
		/// either constructor.
		/// </summary>
		private IDatabaseQueryProvider _queryProvider;

		// ADO.NET connection object
		private IDbConnection _connection;
		private IDbTransaction _transaction;

		#endregion
	}
}
