/*
 * Holds the SQL behaviour shared by the concrete query providers: string quoting, truncation,
 * query clean-up, update-with-join rewriting, helper tables and index creation. Subclasses
 * override only the parts where their dialect differs, such as quoting or row limits.
 */
#region Using Directives

using System;
using System.Text.RegularExpressions;

using DalteNex.Util;
#endregion

namespace DalteNex.Data
{
	public abstract class SqlQueryBase : IDatabaseQueryProvider
	{
		private const int rowsToDelete = 200;
		/// <summary>
		/// Backslashes are doubled and single quotes are doubled, then the result is wrapped in
		/// quotes. For example, O'B\x becomes 'O''B\\x'.
		/// </summary>
		protected override string quoteAndEscape(string data)
		{ return '\'' + data.Replace("\\", "\\\\").Replace("'", "''") + '\''; }

		public override void TruncateTable(DatabaseConnection db, string tableName)
		{ db.ExecuteStatement("TRUNCATE TABLE " + tableName); }

		public override void TruncateTableWithWhereClause(DatabaseConnection db, string tableName, string whereClause)
		{
			var q = string.Format("DELETE FROM {0} {1}", tableName, whereClause);

			// Deletes run in batches of rowsToDelete rows and repeat until no matching row is
			// left, so each statement touches at most 200 rows.
			while (db.DoRowsExist(tableName, whereClause))
			{
				db.ExecuteStatement(q, rowsToDelete);
			}
		}

		public override string GetOptimizeCommand()
		{ return "SELECT 1"; }

		public override string CleanUpQuery(string query)
		{
			query = query.Trim();
			// An empty query becomes "SELECT 0;", and a terminating semicolon is always ensured.
			if (query.Length == 0) 
				query = "SELECT 0;";
			if (query[query.Length - 1] != ';')
				query += ';';
			return query;
		}

		public override string CleanUpTableCreates(string query)
		{ return query; }

		private static Regex tableNameRegex = new Regex(@"^\s*UPDATE\s*(\S*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Puts the updated table into the FROM list right after the keyword. For example, "UPDATE
		/// a SET x = t.x FROM h t WHERE ..." becomes "UPDATE a SET x = t.x FROM a, h t WHERE ...".
		/// Commands without FROM are returned unchanged.
		/// </summary>
		public override string CleanUpUpdateWithJoin(string updateCommand)
		{
			var match = tableNameRegex.Match(updateCommand);
			var tableName = match.Groups[1].ToString();

			var fromMatch = Regex.Match(updateCommand, @"\bFROM\b", RegexOptions.IgnoreCase);
			if (!fromMatch.Success)
				return updateCommand;
			var fromIndex = fromMatch.Index + 4;
			return updateCommand.Insert(fromIndex, " " + tableName + ",");
		}

		public override ITableDataCreator GetTableUpdater(DatabaseConnection db, string tableName)
		{ return new SqlTableDataCreator(db, tableName); }

		public override string CreateTempHelperTable(DatabaseConnection db, string originalTableName)
		{
			var helperTableName = DatabaseConnection.helperPrefix + originalTableName;

			// if this table already exists, drop it first
			try { db.DropTable(helperTableName); }
			catch { /* OK */ }

			// WHERE 0=1 copies the column layout of the original table with no rows. Any earlier
			// helper table of the same name is dropped first, and a failed drop is ignored.
			db.ExecuteStatement(
				"SELECT * INTO " + helperTableName + " FROM " + originalTableName + " WHERE 0=1;"
				);

			return helperTableName;
		}

		public override string CreateIndex(string table, string column, string indexName)
		{
			return string.Format("CREATE INDEX {0} ON {1} ({2});",
				indexName,
				table,
				column);
		}
	}
}
