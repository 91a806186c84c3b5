//csharp
using System;
using System.Collections;
using System.Xml;

using DalteNex.Util;

namespace DalteNex.VersionControl.Frozen
{
	/// <summary>
	/// Versions from the constructor get order values 1, 2, 3 and so on, and Insert gives each
	/// prepended entry a lower one, so any ordering by these values keeps prepended entries first.
	/// </summary>
	[Serializable]
	public class FrozenVersionCollection : CollectionBase, IXmlExportable
	{
		/// <summary>
		/// Counter that Insert decrements before each use, so prepended entries get -1, then -2,
		/// and so on; the constructor only reads it into a local copy and never advances it.
		/// </summary>
		public int _insert_order = 0;

		public FrozenVersionCollection(ProviderFile file, FrozenFile frozenFile,
			ProviderFileVersionCollectionReadOnly versions, IProgressProvider progress)
		{
			int order = _insert_order;
			ProviderFileVersion previous = null;

			if ((versions != null) && (versions.Count > 0))
			{
				// Differences are loaded through the last version in the list before any
				// FrozenVersion is created.
				file.LoadDifferences(versions[versions.Count - 1], progress);

				foreach (ProviderFileVersion version in versions)
				{
					// Each entry gets the version listed before it as previous (null for the first
					// one) and the next order number.
					InnerList.Add(
						new FrozenVersion(file, frozenFile, previous, version, ++order));
					previous = version;
				}
			}
		}

		public void ExportXml(XmlWriter writer)
		{
			writer.WriteStartElement("versions");
			
			foreach (FrozenVersion version in this)
				version.ExportXml(writer);

			writer.WriteEndElement();
		}

		///<summary>Used when a deleted file exists in the server, but not locally</summary>
		public void Insert(string versionName, Change change, byte[] data)
		{
			// Goes to index 0 with the next lower order value.
			InnerList.Insert(0, new FrozenVersion(versionName, change, data, --_insert_order));
		}

	} // class

} // namespace
