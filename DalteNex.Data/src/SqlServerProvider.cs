/*
 * Adapts the shared SQL behaviour to SQL Server. Quoting only doubles single quotes, and row
 * limits are applied with SET ROWCOUNT. Helper tables get a '#' prefix, which makes them local
 * temporary tables for the session.
 */
#region Using Directives

using System;

using DalteNex.Util;
#endregion

namespace DalteNex.Data
{
	public class SqlServerProvider : SqlQueryBase
	{
		public SqlServerProvider()
		{ }

		protected override string quoteAndEscape(string data)
		{ return '\'' + data.Replace("'", "''") + '\''; }

		/// <summary>
		/// The ROWCOUNT is reset to 0 after the query so later statements are unlimited. For
		/// example, a limit of 200 gives "SET ROWCOUNT 200; &lt;query&gt; SET ROWCOUNT 0;".
		/// </summary>
		public override string AttachQueryRowLimit(string query, uint limit)
		{
			return string.Format(
				"SET ROWCOUNT {0}; {1} SET ROWCOUNT 0;",
				limit, query);
		}

		public override string CleanUpQuery(string query)
		{
			query = base.CleanUpQuery(query);
			return query;
		}

		public override string CreateTempHelperTable(DatabaseConnection db, string originalTableName)
		{
			var helperTableName = '#' + DatabaseConnection.helperPrefix + originalTableName;

			// if this table already exists, drop it first
			try
			{
				db.DropTable(helperTableName);
			}
			catch { /* OK */ }

			db.ExecuteStatement(
				"SELECT * INTO " + helperTableName + " FROM " + originalTableName + " WHERE 0=1;"
				);
			return helperTableName;
		}
	}
}
