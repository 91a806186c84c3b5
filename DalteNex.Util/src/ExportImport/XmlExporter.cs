/*
 * Writes exported values as XML elements through the inherited writer; sections and lists become
 * bare open and close tags, so each Start call needs a matching End call with the same label.
 */
using System;
using System.IO;

namespace DalteNex.Util.ExportImport
{
	public class XmlExporter : SimpleExporter
	{
		public XmlExporter(TextWriter outputStream) : base(outputStream)
		{
		}

		private string Escape (string data)
		{
			// Ampersand is replaced first so the entities added afterwards are not escaped twice.
			return data.Replace ("&", "&amp;")
                       .Replace ("<", "&lt;")
                       .Replace (">", "&gt;");
		}

		override protected void Export (string label, string data)
		{
			writer.WriteLine ("<{0}>{1}</{0}>", label, Escape (data));
		}

		override public void StartSection (string label)
		{
			writer.WriteLine ("<{0}>", label);
		}
		override public void EndSection (string label)
		{
			writer.WriteLine ("</{0}>", label);
		}
		/// <summary>
		/// The count is not written, so a list produces the same markup as a section.
		/// </summary>
		override public void StartList (string label, int count)
		{
			writer.WriteLine ("<{0}>", label);
		}
		override public void EndList (string label)
		{
			writer.WriteLine ("</{0}>", label);
		}

	}
}
