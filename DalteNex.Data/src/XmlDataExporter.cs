/*
 * Exports by writing the whole DataSet that owns the table as XML, so the table must belong to
 * one.
 */
using System.Data;

namespace DalteNex.Data {
	public class XmlDataExporter : IDataExporter {
		public string Name {
			get { return "XML (Data)"; }
		}

		public string Extension {
			get { return "xml"; }
		}

		public void Export(string path, System.Data.DataTable dataTable) {
			dataTable.DataSet.WriteXml(path);
		}
	}
}
