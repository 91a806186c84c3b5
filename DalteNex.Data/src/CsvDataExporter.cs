/*
 * Writes a DataTable to a CSV file: a header line of escaped column captions, then one line per
 * row, with each field escaped and joined with commas. One string array sized to the column count
 * is refilled for the header and for every row.
 */
#region Using Directives

using System.Data;
using System.IO;

using DalteNex.Util;

#endregion

namespace DalteNex.Data
{
	public class CsvDataExporter : IDataExporter
	{
		public string Name
		{
			get { return "CSV (Comma Separated Value)"; }
		}

		public string Extension
		{
			get { return "csv"; }
		}

		public void Export(string path, DataTable dataTable)
		{
 			// Overwrites any existing file at path.
 			var writer = new StreamWriter(path, false);
			try
			{
				var line = new string[dataTable.Columns.Count];
				for (var i = 0; i < line.Length; ++i)
					line[i] = EscapeCsvData(dataTable.Columns[i].Caption);

				// The header uses column captions, not column names.
				WriteCsvLine(writer, line);

				for (var row =0; row < dataTable.Rows.Count; ++row)
				{
					for (var i = 0; i < line.Length; ++ i)
						line[i] = EscapeCsvData(dataTable.Rows[row].ItemArray[i].ToString());
						
					WriteCsvLine(writer, line);
				}
			}
			finally
			{
				writer.Close();
			}
		}

		private void WriteCsvLine(TextWriter writer, string[] data)
		{
			writer.WriteLine(Parse.Join(data, ","));
		}

		private string EscapeCsvData(string data)
		{
			// A field holding a comma, quote or line break is wrapped in quotes with inner quotes
			// doubled, so a"b becomes "a""b".
			if (data.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
				return '"' + data.Replace("\"", "\"\"") + '"';

			return data;
		}
	}
}
