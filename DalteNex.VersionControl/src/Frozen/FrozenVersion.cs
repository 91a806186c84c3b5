using System;

using ArrayList = System.Collections.ArrayList;
using DirectoryInfo = System.IO.DirectoryInfo;
using FileInfo = System.IO.FileInfo;
using FileStream = System.IO.FileStream;
using SerializationInfo = System.Runtime.Serialization.SerializationInfo;
using StreamingContext = System.Runtime.Serialization.StreamingContext;

using DalteNex.Util;

namespace DalteNex.VersionControl.Frozen
{
	/// <summary>
	/// Snapshot of one file version. Text files keep either their line diffs, their full lines or
	/// both, and binary files keep raw bytes, so a reader must handle any of these being null.
	/// </summary>
	[Serializable]
	public class FrozenVersion : IProviderFileVersionNumberOrderable, System.Runtime.Serialization.ISerializable, IXmlExportable
	{
		private string			_name;
		private string			_fullName;
		public  Change			Change;
		public  byte[]			Bytes;
		public  string[]		Lines;
		public  LineDiffCollectionReadOnly
						Diffs;
		public  string[]		LabelsRaw;
		private int				_order;

		//--------------------------------------------------------------------------------------------
		// (((( FOR IProviderFileVersionNumber ))))

		public override bool Equals(object v)
		{
			// check for same underlying version first
			FrozenVersion fv = v as FrozenVersion;
			// Ordinal is compared first as a cheap filter; null or a non-FrozenVersion argument is
			// not equal.
			if (fv == null || fv.Ordinal != Ordinal)
				return false;
			// make sure we are the same version type here (should be impossible to be different types though)
			return VersionNumber.Equals(this, (IProviderFileVersionNumber) v);
		}
		public string VCName
		{
			get
			{
				// Interning gives every caller the same string instance for the provider name.
				return string.Intern("Frozen");
			}
		}
		/// <summary>
		/// From Rule #3 in the description of <see cref="IProviderFileVersionNumber"/>,
		/// the semantics of GetHashCode() are delegated to the <see cref="VersionNumber"/> class.
		/// </summary>
		/// <returns>int</returns>
		public override int GetHashCode()
		{
			// Equals and GetHashCode both go through VersionNumber, so two versions that are equal
			// always hash alike.
			return VersionNumber.GetHashCode(this);
		}
		// (((( END IProviderFileVersionNumber ))))
		//--------------------------------------------------------------------------------------------

		internal static FrozenVersion Local = new FrozenVersion();

		/// <summary>
		/// Local version constructor. Do not use unless explicitly needed.
		/// </summary>
		private FrozenVersion()
		{
			// The sentinel order keeps the shared Local instance after any real version when
			// sorting by Ordinal, as long as callers pass smaller orders.
			_order = 9999999;
		}
		public FrozenVersion(ProviderFile file,
						FrozenFile frozenFile,
						ProviderFileVersion lastVersion,
						ProviderFileVersion version,
						int order)
		{
			Log.Write(LogLevel.Info, "Freezing: {0}; version {1}",
						file.FullName, version.VersionNumber.FullName);

			// a trick!
			if (version.VersionNumber.IsLocal)
			{
				// A local version has no name in the version-control system, so a fixed display
				// name is used for both names.
				_fullName = "Local Version";
				_name = "Local Version";
			}
			else
			{
				_fullName = version.VersionNumber.FullName;
				_name = version.VersionNumber.Name;
			}
			_order = order;
			Change = version.Change;
			LabelsRaw = version.LabelsRaw;

			// Lines are stored only when the previous version has no diffs. With diffs on both
			// sides, the text has to be rebuilt from an earlier version that has Lines.
			if (file.IsTextual)
			{
				// if we have optimized diffs then keep them
				if (version.Diffs != null)
					Diffs = version.Diffs;
				// store the full text only when the previous version has no diffs to rebuild from
				if (lastVersion == null || lastVersion.Diffs == null)
					Lines = version.LoadContentAsLinkedLine().GetLines();
			}
			else
			{
				// non-textual file: just save its raw data
				Bytes = version.LoadContent();
			}
		}

		/// <summary>
		/// Special constructor used very rarely (e.g.: versions not stored in VCS)
		/// </summary>
		public FrozenVersion(string versionName, Change change, byte[] data, int order)
		{
			_fullName = _name = versionName;
			_order = order;
			Change = change;
			Bytes = data;
		}

#region	ISerializable impl

		/// <summary>
		/// The data, lines and diffs keys are written only when set, so reading them may throw.
		/// Each read is wrapped on its own so that one missing key leaves the others loaded.
		/// </summary>
		protected FrozenVersion(SerializationInfo info, StreamingContext context)
		{
			_fullName = info.GetString("fullName");
			_name = info.GetString("name");
			_order = info.GetInt32("sortOrder");
			Change = (Change) info.GetValue("change", typeof(Change));
			LabelsRaw = (string[]) info.GetValue("labels", typeof(string[]));
			try
					{Bytes = (byte[]) info.GetValue("data", typeof(byte[]));}
			catch {} // ignore errors (state could legitimately be missing)
			try
					{Lines = (string[]) info.GetValue("lines", typeof(string[]));}
			catch {} // ignore errors (state could legitimately be missing)
			try
					{Diffs = (LineDiffCollectionReadOnly) info.GetValue("diffs", typeof(LineDiffCollectionReadOnly));}
			catch {} // ignore errors (state could legitimately be missing)
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("fullName", _fullName);
			info.AddValue("name", _name);
			info.AddValue("sortOrder", _order);
			info.AddValue("change", Change);
			info.AddValue("labels", LabelsRaw);
			// Null members are left out here instead of being written as null, which is why the
			// deserializing constructor tolerates missing keys.
			if (Bytes != null)
				info.AddValue("data", Bytes);
			if (Diffs != null)
				info.AddValue("diffs", Diffs);
			if (Lines != null)
				info.AddValue("lines", Lines);
		}

#endregion

#region	IXmlExportable impl
		public void ExportXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("version");
			writer.WriteAttributeString("fullName", _fullName);
			writer.WriteAttributeString("name", _name);
			writer.WriteAttributeString("sortOrder", System.Xml.XmlConvert.ToString(_order));
			// An empty attribute means the member was null, while "0" would mean it exists but is
			// empty. Labels are the exception: null is written as "0".
			writer.WriteAttributeString("numLabels", (LabelsRaw==null?"0":LabelsRaw.Length.ToString()));
			writer.WriteAttributeString("bytes", (Bytes==null?"":Bytes.Length.ToString()));
			writer.WriteAttributeString("diffs", (Diffs==null?"":Diffs.Count.ToString()));
			writer.WriteAttributeString("lines", (Lines==null?"":Lines.Length.ToString()));
			Change.ExportXml(writer);
			writer.WriteEndElement();
		}
#endregion

		public override string ToString()
		{
			return FullName;
		}
		
		public string Name
				{get {return _name;}}
		public string FullName
				{get {return _fullName;}}
		/// <summary>
		/// Only the shared Local instance counts as local, compared by reference. A version built
		/// through a public constructor is never local, even when its name is "Local Version".
		/// </summary>
		public bool IsLocal
				{get {return ReferenceEquals(this, Local);}}
		public ProviderFileVersionType VersionType
				{get {return ProviderFileVersionType.Unknown;}}
		
		// next property is the mechanism to sort FrozenVersions; it was needed basically to make sure
		// the local (i.e.: working) version was always last.
		public int Ordinal
				{get {return _order;}}
	}
}
