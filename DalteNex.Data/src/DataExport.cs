/*
 * Finds the data exporters by scanning this assembly for classes that implement IDataExporter, and
 * builds the set only once, on first use. The static constructor registers the executing assembly
 * with Introspection before any static member runs, so the scan can find the classes. The cached
 * instances back both the sorted name list and the lookup by name.
 */
#region Using Directives

using System;
using System.Collections;
using System.Reflection;

using DalteNex.Util;
#endregion

namespace DalteNex.Data
{
	public sealed class DataExport
	{
		public static string[] DataExporterNames
		{
			get
			{
				// The array is sized to the cached collection, so it holds exactly one entry per
				// exporter instance.
				var names = new string[DataExporterObjects.Count];
				var i = 0;
				foreach (IDataExporter exporter in DataExporterObjects)
				{
					names[i++] = exporter.Name;
				}
				Array.Sort(names);

				return names;
			}
		}

		public static IDataExporter GetExporterByName(string name)
		{
			foreach (IDataExporter exporter in DataExporterObjects)
			{
				// The match is exact and case-sensitive, and null is returned when no exporter has
				// this name.
				if (exporter.Name == name)
				{
					return exporter;
				}
			}
			return null;
		}

		private static ICollection DataExporterObjects
		{
			get
			{
				if (_dataExporterObjectsCache == null)
					_dataExporterObjectsCache = Introspection.GetConstructedClassesByInterface(typeof (IDataExporter));
				return _dataExporterObjectsCache;
			}
		}

		static DataExport()
		{
			Introspection.AddAssembly(Assembly.GetExecutingAssembly());
		}

		private static ICollection _dataExporterObjectsCache;
	}
}
