/*
 * Joins column names and types into a comma-separated list. For example, {"id","n"} with
 * {"int","text"} gives "id int,n text". dataTypes needs at least as many entries as columnNames.
 */
#region Using Directives

using System.Text;
#endregion

namespace DalteNex.Data
{
	internal sealed class Util
	{
		public static string CreateDataTypes(string[] columnNames,
			string[] dataTypes)
		{
			if (columnNames.Length == 0) return string.Empty;

			var argS = new StringBuilder();
			for (var i = 0; i < columnNames.Length; ++i)
				argS.AppendFormat(",{0} {1}", columnNames[i], dataTypes[i]);

			argS.Remove(0, 1);
			return argS.ToString();
		}
	}
}
