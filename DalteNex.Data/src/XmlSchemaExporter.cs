/*
 * Exports only the XML schema of the table's owning DataSet to the given path, not its rows.
 */
#region Using Directives

using System.Data;
#endregion

namespace DalteNex.Data
{
	public class XmlSchemaExporter : IDataExporter
	{
		public string Name
		{
			get { return "XML (Schema)"; }
		}

		public string Extension
		{
			get { return "xml"; }
		}

		public void Export(string path, DataTable dataTable)
		{
			dataTable.DataSet.WriteXmlSchema(path);
		}
	}
}
