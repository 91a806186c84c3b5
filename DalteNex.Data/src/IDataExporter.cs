/*
 * Contract for exporters that write a DataTable to a file path.
 */
using System.Data;

namespace DalteNex.Data {
	public interface IDataExporter {
		string Name {
			get;
		}

		string Extension {
			get;
		}

		void Export(string path, DataTable dataTable);
	}
}
