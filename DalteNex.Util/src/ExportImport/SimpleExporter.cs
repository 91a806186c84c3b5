/*
 * Turns each typed value into text with its ToString result and hands it, with its label, to the
 * abstract Export method, so a subclass only decides how label and text reach the shared writer.
 * Section and list markers do nothing unless a subclass overrides them.
 */
using System;
using System.IO;

namespace DalteNex.Util.ExportImport
{
    public abstract class SimpleExporter : IExporter
    {
        /// <summary>
        /// Set by the constructor and never closed here; Finished only flushes it.
        /// </summary>
        protected TextWriter writer;
        protected abstract void Export(string label, string data);
        
        protected SimpleExporter(TextWriter outputStream)
        {
            writer = outputStream;
        }

        public void Finished()
        {
            writer.Flush();
		}

        public void ExportBoolean(string label, bool x)
        {
            // Produces "True" or "False", capitalized.
            Export(label, x.ToString());
        }

        public void ExportInt8(string label, byte x)
        {
            Export(label, x.ToString());
        }

        public void ExportInt16(string label, Int16 x)
        {
            Export(label, x.ToString());
        }

        public void ExportInt32(string label, Int32 x)
        {
            Export(label, x.ToString());
        }

        public void ExportInt64(string label, Int64 x)
        {
            Export(label, x.ToString());
        }

        public void ExportEnum(string label, object x)
        {
            Export(label, x.ToString());
        }

        public void ExportString(string label, string x)
        {
            Export(label, x.ToString());
        }

        public void ExportDate(string label, System.DateTime x)
        {
            // Uses the current culture's default format, so the text can differ between machines.
            Export(label, x.ToString());
        }

        /// <summary>
        /// Empty hooks, so nesting and list counts are dropped unless overridden.
        /// </summary>
        public virtual void StartSection(string label)
        {
        }
        public virtual void EndSection(string label)
        {
        }
        public virtual void StartList(string label, int count)
        {
        }
        public virtual void EndList(string label)
        {
        }
    }
}
