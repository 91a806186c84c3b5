/*
 * Type converter between CursorWrapper and a byte array holding the cursor file. Bytes are wrapped
 * in a MemoryStream and loaded into a new CursorWrapper, and a wrapper turns back into its
 * OriginalFile. Any other source or destination type goes to the TypeConverter base behaviour.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace DalteNex.Resources
{
	/// <summary>
	/// Converts a CursorWrapper to and from the bytes of its .cur file, for designers and resource tooling.
	/// </summary>
	public class CursorWrapperConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(byte[]) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(byte[]) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			byte[] bytes = value as byte[];
			if (bytes != null)
				return new CursorWrapper(new MemoryStream(bytes));
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			CursorWrapper wrapper = value as CursorWrapper;
			// Both checks are needed: a wrapper asked for any type other than byte[] still falls
			// through to the base.
			if (wrapper != null && destinationType == typeof(byte[]))
				return wrapper.OriginalFile;
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
