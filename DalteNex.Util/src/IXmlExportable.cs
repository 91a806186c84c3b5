namespace DalteNex.Util
{
	using System.Xml;

	/// <summary>
	/// An IXmlExportable object can write itself to an XmlWriter
	/// as a sequence of nodes.
	/// </summary>
	public interface IXmlExportable
	{
		/// <summary>
		/// Exports itself to an XML writer.
		/// </summary>
		void ExportXml(XmlWriter writer);
	}
}
