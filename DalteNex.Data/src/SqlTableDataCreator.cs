#region Using Directives

using System;
using System.Data;
using System.Text;

using DalteNex.Util;
#endregion

namespace DalteNex.Data
{
	internal sealed class SqlTableDataCreator : ITableDataCreator, IDisposable
	{
		private const string tempAlias = "t";

		private StringBuilder commandText;

		private string primaryKeyColumnName;
		private DataTable metaTable;

		private string tableName;
		private DatabaseConnection db;

		private string helperName;

		// really only used for tuning connection performance
		private int MaxCommandText
		{
			get
			{
				if (Product.Current.Stage >= VersionStage.Alpha)
					// seems to work without glitches
					return 32768;

				return 1024;
			}
		}

		private IntArray addedKeys = new IntArray();

		public SqlTableDataCreator(DatabaseConnection dbConnection, string table)
		{
			db = dbConnection;
			tableName = table;

			// The helper table is created at construction and dropped in Dispose.
			commandText = new StringBuilder(MaxCommandText);

			helperName = db.CreateTempHelperTable(tableName);
		}

		public void CreateRow(object[] data, bool checkUnique)
		{
			// The first value must be a boxed int primary key; any other type makes the cast
			// throw.
			var key = (int) data[0];

			if (checkUnique)
			{
				// find the primary key name for this table and cache that
				// value if we haven't already.
				if (primaryKeyColumnName == null)
					primaryKeyColumnName = db.GetPrimary(tableName);

				// similarly, cache the interesting portion of the table schema
				// so we can compare non-key columns correctly
				if (metaTable == null)
					metaTable = db.LoadTableSchema(tableName);

				// unless we've already added a row with this primary key
				if (!addedKeys.ContainsSorted(key))
				{
					// add the statement to the helper table commands
					commandText.AppendFormat("INSERT INTO {0} VALUES ({1});\r\n",
						helperName, db.ConvertToSqlConstant(",", data));

					addedKeys.InsertSorted(key);
				}
			}
			else
			{
				commandText.AppendFormat("INSERT INTO {0} VALUES ({1});\r\n",
					tableName, db.ConvertToSqlConstant(",", data));
				addedKeys.InsertSorted(key);
			}
		}

		private string SetClausesForUpdateFlush
		{
			get
			{
				// Empty until a checked row has loaded the schema.
				if (metaTable == null || metaTable.Columns.Count == 0) return string.Empty;

				var argS = new StringBuilder();
				for (var i = 0; i < metaTable.Columns.Count; ++i)
					argS.AppendFormat(", {0} = {1}.{0}", metaTable.Columns[i].ColumnName, tempAlias);

				argS.Remove(0, 2);
				return argS.ToString();
			}
		}

		public void Flush()
		{ ExecuteBufferedCommands(); }

		private void ExecuteBufferedCommands()
		{
			if (commandText.Length > 0)
			{
				db.ExecuteStatement(commandText.ToString());
				commandText.Remove(0, commandText.Length);
			}
		}

		public void Merge()
		{
			// unless no data in this table, update any rows colliding with the primary key(s)
			if (metaTable != null && primaryKeyColumnName != null)
			{
				// Updates rows whose keys already exist from the helper table; the INSERT after
				// adds the keys that are new.
				var updateCommand = db.CleanUpUpdateWithJoin(string.Format(
					"UPDATE {0} SET {1} FROM {2} {4} WHERE {0}.{3}={4}.{3};\r\n",
					tableName,
					SetClausesForUpdateFlush,
					helperName, //= temporary table
					primaryKeyColumnName,
					tempAlias));

				commandText.Append(updateCommand);

				// add any data not already in the table
				commandText.AppendFormat(
					"INSERT INTO {0} SELECT {1}.* FROM {1} LEFT OUTER JOIN {0} ON {1}.{2}={0}.{2} WHERE {0}.{2} IS NULL;\r\n",
					tableName, helperName, primaryKeyColumnName
					);
			}
			// execute all remaining commands
			ExecuteBufferedCommands();
			// The helper table is emptied so the next merge starts clean while the table is kept
			// for reuse.
			db.TruncateTable(helperName);
			addedKeys.Clear();
		}

		public bool ShouldFlush
		{
			get
			{ return commandText.Length >= (MaxCommandText * 9 / 10); }
		}

		public void Dispose()
		{
			// delete the helper table
			try
			{
				db.DropTable(helperName);
			}
			catch
			{ /* OK */ }

			// close the dataTable grabbed
			if (metaTable != null)
			{
				metaTable.Dispose();
				metaTable = null;
			}
		}
	}
}
