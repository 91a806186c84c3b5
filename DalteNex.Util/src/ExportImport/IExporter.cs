/*
 * Declares paired export and import contracts. An exporter writes labelled values, groups them
 * between StartSection and EndSection or StartList and EndList with a count, and is told Finished
 * at the end. An importer reads values back without labels, in call order, with enums returned as
 * int.
 */
namespace DalteNex.Util.ExportImport
{
	using System;

	/// <summary>
	/// Common interface for objects that support exporting data
	/// </summary>
	public interface IExporter
	{
		void ExportBoolean(string label, bool x);

		void ExportEnum(string label, object x);

		void ExportInt8(string label, byte x);

		void ExportInt16(string label, Int16 x);

		void ExportInt32(string label, int x);

		void ExportInt64(string label, Int64 x);

		void ExportString(string label, string x);

		void ExportDate(string label, DateTime x);

		void StartSection(string label);

		void EndSection(string label);

		void StartList(string label, int count);

		void EndList(string label);

		/// <summary>
		/// Indicates that export is complete.
		/// </summary>
		void Finished();
	}

    /// <summary>
    /// Common interface for objects supporting the import of data
    /// </summary>
    public interface IImporter
    {
        bool ImportBoolean();

        int ImportEnum();

        byte ImportInt8();

        Int16 ImportInt16();

        int ImportInt32();

        Int64 ImportInt64();

        string ImportString();
   
        DateTime ImportDate();

		int StartList();
    }
}
