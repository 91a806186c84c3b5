/*
 * Disposable row sink with row creation, flushing, flush signal and merge.
 */
using System;

namespace DalteNex.Data {
	public interface ITableDataCreator : IDisposable {
		void CreateRow(object[] data, bool checkUnique);
		void Flush();
		bool ShouldFlush {
			get;
		}

		void Merge();
	}
}
