/*
 * Groups table data creators so they can be flushed, merged and disposed together. FlushAll and
 * MergeAll visit every creator even after one throws, log each failure, and rethrow the last
 * exception caught once all have run.
 */
using System;
using System.Collections;
using DalteNex.Util;

namespace DalteNex.Data {
	public class TableDataCreatorCollection : CollectionBase, IDisposable {
		public TableDataCreatorCollection() {
		}

		public void Add(ITableDataCreator x) {
			base.InnerList.Add(x);
		}


		/// <summary>
		/// Stops at the first creator that asks to be flushed.
		/// </summary>
		public bool ShouldFlushAny {
			get {
				foreach (ITableDataCreator t in this)
					if (t.ShouldFlush)
						return true;
				return false;
			}
		}

		public void FlushAll() {
			bool			gotError	= false;
			Exception		e			= new Exception();
			
			foreach (ITableDataCreator t in this) {
				try {
					t.Flush();
				}
				catch (Exception x) {
					Log.Write(LogLevel.Error, "Error flushing table: {0}", x);
					gotError	= true;
					e			= x;
				}
			}

			if (gotError)
				throw e;
		}


		public void MergeAll() {
			bool			gotError	= false;
			Exception		e			= new Exception();
			
			foreach (ITableDataCreator t in this) {
				try {
					t.Merge();
				}
				catch (Exception x) {
					Log.Write(LogLevel.Error, "Error merging temp table: {0}", x);
					gotError	= true;
					e			= x;
				}
			}

			if (gotError)
				throw e;
		}




		/// <summary>
		/// Disposes every creator, then empties the list so none is disposed twice.
		/// </summary>
		public void Dispose() {
			foreach (ITableDataCreator t in this)
				t.Dispose();
			Clear();
		}
	}
}
