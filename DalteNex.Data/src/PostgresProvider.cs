#region Using Directives

using System;

using DalteNex.Util;
#endregion

namespace DalteNex.Data
{
	public class PostgresProvider : SqlQueryBase
	{
		private const string odbcUserName = "reporter";
		public static DatabaseConnection GetCodeReportsStandardConnection(bool client, string database)
		{
			// create a new connection based on the short & standard DSN names
			var dsn = string.Format(
				"Driver={0};Database={1};DisallowPremature=0;Username={2};Password=;Port=5432;Servername=localhost;Readonly=0;Protocol=6.4;RowVersioning=0",
				client ? "DalteNex" : "DalteNex Server",
				database,
				odbcUserName);
			
			return new DatabaseConnection(new OdbcProvider(dsn));
		}
		
		/// <summary>
		/// E'' keeps the backslash escapes of the base class working when the server has
		/// standard_conforming_strings on (the default since PostgreSQL 9.1).
		/// </summary>
		protected override string quoteAndEscape(string data)
		{ return 'E' + base.quoteAndEscape(data); }

		public override string CleanUpTableCreates(string query)
		{
			query = base.CleanUpTableCreates(query);
			// Plain text replace, so "datetime" anywhere in the text is changed, in names as well.
			query = query.Replace("datetime", "timestamp");
			return query;
		}

		public override string CleanUpUpdateWithJoin(string updateCommand)
		{
			return updateCommand;
		}

		public override string AttachQueryRowLimit(string query, uint limit)
		{
			// don't do ANYTHING if this is a deletion command
			if (query.ToUpper().Trim().IndexOf("DELETE") == 0)
				return query; // no changes required

			if (query.ToUpper().IndexOf(" LIMIT ") < 0)
			{
				var index = query.LastIndexOf(';');
				// Goes before the final ';', which CleanUpQuery makes sure is present.
				return query.Insert(index, " LIMIT " + limit);
			}
			return query;
		}

		public override void TruncateTableWithWhereClause(DatabaseConnection db, string tableName, string whereClause)
		{
			// One DELETE with no row cap, unlike the base loop.
			db.ExecuteStatement(string.Format("DELETE FROM {0} {1}", tableName, whereClause));
		}

		public override void TruncateTable(DatabaseConnection db, string tableName)
		{
			db.ExecuteStatement("TRUNCATE " + tableName);
		}
	}
}
