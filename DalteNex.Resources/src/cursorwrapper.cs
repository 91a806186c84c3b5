/*
 * Keeps a cursor together with the raw bytes it was built from, so it can be serialized and
 * rebuilt later. Both constructors turn those bytes into a Cursor with CursorConverter, and
 * GetObjectData stores only the bytes, under the name "CursorData".
 */
using System;
using System.Runtime.Serialization; 
using System.Windows.Forms;
using System.ComponentModel; 
using System.Globalization;  

namespace DalteNex.Resources
{
	[Serializable, TypeConverter(typeof(CursorWrapperConverter))]
	public class CursorWrapper : ISerializable
	{                                                                           
        private Cursor _cursor;
        private byte[] _originalFile; 

        /// <summary>
        /// Matches the entry name "CursorData" without regard to case. If no entry matches or its
        /// value is null, both fields stay null. A conversion failure is shown in a message box
        /// instead of being thrown, which leaves _cursor null while _originalFile still holds the
        /// bytes.
        /// </summary>
        internal CursorWrapper(SerializationInfo info, StreamingContext context) 
        {                                                                        
            SerializationInfoEnumerator e = info.GetEnumerator();
 
            if (e == null) return;

            while (e.MoveNext())
            {
                if (String.Compare(e.Name, "CursorData", true,
                    CultureInfo.InvariantCulture) == 0)
                {
                    byte[] oCursorData = (byte[])e.Value;
                    try
                    {
                        if (oCursorData != null)
                        {
                            _originalFile = oCursorData;
                            CursorConverter converter = new CursorConverter();
                            this._cursor = (Cursor)converter.ConvertFrom(this.OriginalFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        } 


        public CursorWrapper(System.IO.Stream stream)
        {
            // The buffer is sized from stream.Length, so the stream must be able to report its
            // length.
            _originalFile = new byte[stream.Length];

            stream.Read(_originalFile, 0, _originalFile.Length);
            CursorConverter converter = new CursorConverter();
            this._cursor = (Cursor)converter.ConvertFrom(_originalFile);
        }

        public Cursor Cursor
        {
            get
            {
                return this._cursor;
            }
        }

        public byte[] OriginalFile
        {
            get
            {
                return _originalFile;
            }
        }

        void ISerializable.GetObjectData(SerializationInfo si, StreamingContext context)
        {
            // Only the bytes are written; the deserialization constructor rebuilds the Cursor from
            // them.
            si.AddValue("CursorData", this.OriginalFile, typeof(byte[]));
        } 
	} 
}
