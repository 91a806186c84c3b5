#region Using Directives

using System;

using DalteNex.Util;
#endregion

namespace DalteNex.Data
{
	/// <remarks>
	/// not all commands defined in this interface will be executable by all
	/// database engines.
	/// </remarks>
	public abstract class IDatabaseQueryProvider
	{
		/// <devdoc>When an implementor's query language provides an efficient means of clearing all rows from a table, that method
		/// should be employed here.  If not, simply execute a 'DELETE FROM [tableName]' statement and return.
		/// </devdoc>
		public abstract void TruncateTable(DatabaseConnection db, string tableName);

		public abstract void TruncateTableWithWhereClause(DatabaseConnection db, string tableName, string whereClause);

		public abstract string GetOptimizeCommand();

		public abstract string CleanUpQuery(string query);
		public abstract string CleanUpTableCreates(string query);
		public virtual string CleanUpTableAlters(string query)
		{ return CleanUpTableCreates(query); }
		public abstract string CleanUpUpdateWithJoin(string updateCommand);

		public abstract string AttachQueryRowLimit(string query, uint limit);

		public abstract ITableDataCreator GetTableUpdater(DatabaseConnection db, string tableName);

		public abstract string CreateTempHelperTable(DatabaseConnection db, string originalTableName);

		/// <summary>
		/// Null becomes an unquoted null and int or uint stay unquoted; every other type, DateTime
		/// included, is turned into text and quoted.
		/// </summary>
		public string ConvertToSqlConstant(object data)
		{
			if (data == null)
				return "null";

			if (data is uint || data is int)
				return data.ToString();

			string sqlData;
			// DateTime values are formatted as UTC before quoting, so callers must pass values
			// meant to be read as UTC.
			if (data is DateTime)
				sqlData = Parse.FormatUTCDateTimeForDatabase((DateTime) data);
			else
				sqlData = data.ToString();

			return quoteAndEscape(sqlData);
		}

		protected abstract string quoteAndEscape(string data);

		public abstract string CreateIndex(string table, string column, string indexName);

		public bool IsDuplicateKeyException(Exception ex)
		{
			// The test is a case-insensitive text search; "> 0" means a match at the very first
			// character is not counted.
			return ex.ToString().ToLower().IndexOf("duplicate key") > 0;
		}
	}
}
